<%@ Page Language="C#" AutoEventWireup="true" Inherits="ProjectSum.projectDetail" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>项目详情</title>
</head>
<body>
    <h3>项目详情 <a href="ProjectView.aspx">返回列表</a></h3>
    <table>
        <tr><td>项目名称：</td><td><input type="text" id="ProjectName" size="60" /></td></tr>
        <tr><td>委托单位：</td><td><select id="Owner"></select></td></tr>
        <tr><td>业务类型：</td><td><select id="BizType"></select></td></tr>
        <tr><td>委托日期：</td><td><input type="text" id="AttorneyDate" /></td></tr>
        <tr><td>报告日期：</td><td><input type="text" id="ReportDate" /></td></tr>
        <tr><td>报告编号：</td><td><input type="text" id="ReportSerial" /></td></tr>
        <tr><td>送审金额：</td><td><input type="text" id="Submit" />元</td></tr>
        <tr><td>审定金额：</td><td><input type="text" id="Approve" />元</td></tr>
        <tr><td>造价咨询费：</td><td><input type="text" id="Cost" />元 <label><input type="checkbox" id="BillPlan" />按公式计算</label> 公式：<input type="text" id="Formula" /></td></tr>
        <tr><td>委托方式：</td><td><select id="AttorneyType"><option>总局委托</option><option>自主委托</option></select></td></tr>
        <tr><td>OA日期：</td><td><input type="text" id="OADate" /></td></tr>
        <tr><td>归档：</td><td><select id="Archive"><option>未归档</option><option>已归档</option></select></td></tr>
        <tr><td>开票：</td><td><select id="Request"><option>未开票</option><option>待开票</option><option>已开票</option></select></td></tr>
        <tr><td>编号1：</td><td><input type="text" id="Code1" /></td></tr>
        <tr><td>编号2：</td><td><input type="text" id="Code2" /></td></tr>
        <tr><td>扫描：</td><td><select id="Scan"><option></option><option>未扫描</option><option>已扫描</option></select></td></tr>
        <tr><td>备注：</td><td><input type="text" id="Remark" size="60" /></td></tr>
        <tr><td>造价员：</td><td><input type="text" id="Zjy" /></td></tr>
        <tr><td>造价师：</td><td><input type="text" id="Zjs" /></td></tr>
        <tr><td>盖章日期：</td><td><input type="text" id="StampDate" /></td></tr>
        <tr><td>项目类型：</td><td><select id="ProType"><option>工程</option><option>货物</option><option>服务</option></select></td></tr>
        <tr><td>状态：</td><td><select id="ProStatus"><option>激活</option><option>取消</option></select></td></tr>
        <tr><td>负责人：</td><td id="OpName"></td></tr>
        <tr><td>修改说明：</td><td><input type="text" id="Note" size="60" /></td></tr>
        <tr><td></td><td><label><input type="checkbox" id="Mail" />发邮件</label>
            <input type="button" value="保存" onclick="save()" /> <input type="button" value="删除" onclick="del()" /></td></tr>
    </table>
    <div id="msg" style="color:red"></div>
    <h4>操作记录</h4>
    <div id="history"></div>
    <script type="text/javascript">
        // getDetail 的字段顺序（其后为 Op、Name）
        var cols = ["ProjectName", "Owner", "BizType", "AttorneyDate", "ReportDate", "ReportSerial", "Submit", "Approve", "Cost", "AttorneyType",
            "OADate", "Archive", "Request", "Code1", "Code2", "Scan", "Remark", "Zjy", "Zjs", "StampDate", "ProType", "ProStatus", "Formula", "BillPlan"];
        var names = ["项目名称", "委托单位", "业务类型", "委托日期", "报告日期", "报告编号", "送审金额", "审定金额", "造价咨询费", "委托方式",
            "OA日期", "归档", "开票", "编号1", "编号2", "扫描", "备注", "造价员", "造价师", "盖章日期", "项目类型", "状态", "公式", "按公式计算"];
        var serial = (/[?&]Serial=(\d+)/i.exec(location.search) || [])[1] || "";
        var old = [];
        function $(id) { return document.getElementById(id); }
        function call(url, args, done) {
            var xhr = new XMLHttpRequest();
            xhr.open("POST", url, true);
            xhr.setRequestHeader("Content-Type", "application/json; charset=utf-8");
            xhr.onload = function () { done(JSON.parse(xhr.responseText).d); };
            xhr.send(JSON.stringify(args));
        }
        function val(c) { return c == "BillPlan" ? ($(c).checked ? "1" : "0") : $(c).value; }
        function setVal(c, v) {
            if (c == "BillPlan") { $(c).checked = v == "1"; return; }
            var e = $(c);
            if (e.tagName == "SELECT") {
                e.value = v;
                if (e.value != v) { e.add(new Option(v, v)); e.value = v; }
            } else e.value = v;
        }
        function load() {
            call("taizhangdetail.aspx/getDetail", { strSerial: serial }, function (r) {
                var d = r.substring(r.indexOf("^") + 1);
                if (parseInt(r) < 1) { $("msg").innerHTML = parseInt(r) == 0 ? "该项目不存在" : d; return; }
                old = d.split("|");
                for (var i = 0; i < cols.length; i++) setVal(cols[i], old[i]);
                $("OpName").textContent = old[25] + "（" + old[24] + "）";
            });
            call("taizhangdetail.aspx/getOpRec", { strSerial: serial }, function (r) {
                $("history").innerHTML = r.substring(r.indexOf("^") + 1);
            });
        }
        function bind(method, id, done) {
            call("project_new.aspx/" + method, {}, function (r) {
                if (parseInt(r) > 0) $(id).innerHTML = r.substring(r.indexOf("|") + 1);
                done();
            });
        }
        bind("bindOwner", "Owner", function () { bind("bindBizType", "BizType", load); });

        function save() {
            // 修改内容（Request 放在最前，UpdateData 按它记录操作）；说明以“名称：内容”、“$”分行
            var set = ["Request='" + val("Request").replace(/'/g, "''") + "'"], note = [];
            for (var i = 0; i < cols.length; i++) {
                if (cols[i] != "Request") set.push(cols[i] + "='" + val(cols[i]).replace(/'/g, "''") + "'");
                if (val(cols[i]) != old[i])
                    note.push(names[i] + "：" + old[i] + " → " + val(cols[i]));
            }
            if ($("Note").value != "") note.push("说明：" + $("Note").value);
            var data = serial + "|" + set.join(",") + "|" + ($("Mail").checked ? "1" : "0") + "|" + (note.length ? note.join("$") : "保存：无修改");
            call("taizhangdetail.aspx/UpdateData", { strDatas: data }, function (r) {
                $("msg").innerHTML = parseInt(r) > 0 ? "保存成功" : r.substring(r.indexOf("|") + 1);
                if (parseInt(r) > 0) { $("Note").value = ""; load(); }
            });
        }
        function del() {
            if (!confirm("确定删除该项目？")) return;
            call("taizhangdetail.aspx/DeleteData", { strSerial: serial }, function (r) {
                if (parseInt(r) > 0) location.href = "ProjectView.aspx";
                else $("msg").innerHTML = r.substring(r.indexOf("|") + 1);
            });
        }
    </script>
</body>
</html>
