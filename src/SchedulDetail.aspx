<%@ Page Language="C#" AutoEventWireup="true" Inherits="ProjectSum.SchedulDetail" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>工作计划详情</title>
</head>
<body>
    <h3>工作计划详情 <a href="ScheduleView.aspx">工作计划列表</a></h3>
    <table>
        <tr><td>项目名称：</td><td><input id="ProjName" size="60" /></td></tr>
        <tr><td>委托单位：</td><td><input id="Owner" size="60" /></td></tr>
        <tr><td>业务类型：</td><td><input id="BizType" /></td></tr>
        <tr><td>委托日期：</td><td><input id="AttoDate" /></td></tr>
        <tr><td>委托方式：</td><td><input id="AttoType" /></td></tr>
        <tr><td>计划完成日期：</td><td><input id="PlanDate" /></td></tr>
        <tr><td>实际完成日期：</td><td><input id="ActuDate" /></td></tr>
        <tr><td>状态：</td><td><input id="Status" list="statusList" /><datalist id="statusList"><option>处理中</option><option>已完成</option></datalist></td></tr>
        <tr><td>进度：</td><td><textarea id="Progress" rows="6" cols="60"></textarea></td></tr>
        <tr><td>报告编号：</td><td><input id="ReportSerial" size="30" /> <input type="button" value="取号" onclick="document.getElementById('ReportSerial').value='<%= getReportSerial() %>'" /></td></tr>
        <tr><td>经办人：</td><td id="Name"></td></tr>
        <tr><td>操作备注：</td><td><input id="OpRemark" size="60" /></td></tr>
        <tr><td></td><td><input type="button" value="保存" onclick="save()" /> <input type="button" value="删除" onclick="del()" /></td></tr>
    </table>
    <div id="msg" style="color:red"></div>
    <h4>操作记录</h4>
    <div id="history"></div>
    <script type="text/javascript">
        var strSerial = new URLSearchParams(location.search).get("Serial");
        // getDetail: ProjName|Owner|BizType|AttoDate|Progress|PlanDate|ActuDate|Status|AttoType|Op|Name|ReportSerial
        var cols = ["ProjName", "Owner", "BizType", "AttoDate", "Progress", "PlanDate", "ActuDate", "Status", "AttoType"];
        function call(method, args, sep, done) {
            var xhr = new XMLHttpRequest();
            xhr.open("POST", "SchedulDetail.aspx/" + method, true);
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
                document.getElementById("Name").textContent = v[10];
                document.getElementById("ReportSerial").value = v[11];
            });
            call("getOpRec", { strSerial: strSerial }, "^", function (s) { document.getElementById("history").innerHTML = s; });
        }
        load();
        function save() {
            var set = [], all = cols.concat(["ReportSerial"]);
            for (var i = 0; i < all.length; i++)
                set.push(all[i] + "='" + document.getElementById(all[i]).value.replace(/'/g, "''") + "'");
            call("UpdateData", { strDatas: strSerial + "|" + set.join(",") + "|" + document.getElementById("OpRemark").value }, "|", function () {
                document.getElementById("msg").innerHTML = "保存成功";
                load();
            });
        }
        function del() {
            if (confirm("确定删除？"))
                call("DeleteData", { strSerial: strSerial }, "|", function () { location.href = "ScheduleView.aspx"; });
        }
    </script>
</body>
</html>
