<%@ Page Language="C#" AutoEventWireup="true" Inherits="ProjectSum.BianZhiDetail" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>预算编制详情</title>
</head>
<body>
    <h3>预算编制详情 <a href="BianZhiView.aspx">预算编制列表</a></h3>
    <table id="fields"></table>
    <table>
        <tr><td>经办人：</td><td id="Name"></td></tr>
        <tr><td>操作备注：</td><td><input id="OpRemark" size="60" /></td></tr>
        <tr><td></td><td><label><input type="checkbox" id="Mail" />发送更新邮件</label></td></tr>
        <tr><td></td><td><input type="button" value="保存" onclick="save()" /> <input type="button" value="删除" onclick="del()" /></td></tr>
    </table>
    <div id="msg" style="color:red"></div>
    <h4>操作记录</h4>
    <div id="history"></div>
    <script type="text/javascript">
        var strSerial = new URLSearchParams(location.search).get("Serial");
        var cols = ["ProjectName", "Owner", "AttorneyDate", "ReportDate", "Approve", "Cost", "OADate", "Archive", "Request", "Code1", "Code2",
            "Scan", "Remark", "Zjy", "Zjs", "StampDate", "ProType", "ProStatus", "Formula", "BillPlan"];
        var names = ["项目名称", "委托单位", "委托日期", "编制日期", "招标控制价", "预算编制费", "OA日期", "归档", "开票", "编码1", "编码2",
            "扫描", "备注", "造价员", "造价师", "盖章日期", "项目类型", "项目状态", "计算公式", "按公式收费(1)"];
        for (var i = 0; i < cols.length; i++)
            document.getElementById("fields").insertRow(-1).innerHTML = "<td>" + names[i] + "：</td><td><input id='" + cols[i] + "' size='60' /></td>";
        function call(method, args, sep, done) {
            var xhr = new XMLHttpRequest();
            xhr.open("POST", "BianZhiDetail.aspx/" + method, true);
            xhr.setRequestHeader("Content-Type", "application/json; charset=utf-8");
            xhr.onload = function () {
                var r = JSON.parse(xhr.responseText).d, i = r.indexOf(sep);
                if (parseInt(r.substring(0, i)) > 0) done(r.substring(i + 1));
                else document.getElementById("msg").innerHTML = r.substring(i + 1);
            };
            xhr.send(JSON.stringify(args));
        }
        function load() {
            call("getDetail", { strSerial: strSerial }, "^", function (s) {
                var v = s.split("|");
                for (var i = 0; i < cols.length; i++) document.getElementById(cols[i]).value = v[i];
                document.getElementById("Name").textContent = v[21];
            });
            call("getOpRec", { strSerial: strSerial }, "^", function (s) { document.getElementById("history").innerHTML = s; });
        }
        load();
        function save() {
            var set = [];
            for (var i = 0; i < cols.length; i++)
                set.push(cols[i] + "='" + document.getElementById(cols[i]).value.replace(/'/g, "''") + "'");
            var mail = document.getElementById("Mail").checked ? "1" : "0";
            call("UpdateData", { strDatas: strSerial + "|" + set.join(",") + "|" + mail + "|" + document.getElementById("OpRemark").value }, "|", function () {
                document.getElementById("msg").innerHTML = "保存成功";
                load();
            });
        }
        function del() {
            if (confirm("确定删除？"))
                call("DeleteData", { strSerial: strSerial }, "|", function () { location.href = "BianZhiView.aspx"; });
        }
    </script>
</body>
</html>
