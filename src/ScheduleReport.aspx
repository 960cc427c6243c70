<%@ Page Language="C#" AutoEventWireup="true" Inherits="ProjectSum.ScheduleReport" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>工作报表</title>
</head>
<body>
    <h3>工作报表</h3>
    <table>
        <tr><td>委托单位：</td><td><select id="Owner"><option>全部</option></select></td></tr>
        <tr><td>业务类型：</td><td><select id="BizType"><option>全部</option></select></td></tr>
        <tr><td>状态：</td><td><select id="Status"><option>全部</option></select></td></tr>
        <tr><td>经办人：</td><td><select id="Op"><option>全部</option></select></td></tr>
        <tr><td>年份：</td><td><select id="Year"><option>全部</option></select></td></tr>
        <tr><td></td><td><input type="button" value="生成报表" onclick="report()" /></td></tr>
    </table>
    <div id="msg"></div>
    <script type="text/javascript">
        function call(method, args, done) {
            var xhr = new XMLHttpRequest();
            xhr.open("POST", "ScheduleReport.aspx/" + method, true);
            xhr.setRequestHeader("Content-Type", "application/json; charset=utf-8");
            xhr.onload = function () {
                var r = JSON.parse(xhr.responseText).d, i = r.indexOf("|");
                if (parseInt(r.substring(0, i)) > 0) done(r.substring(i + 1));
                else document.getElementById("msg").innerHTML = r.substring(i + 1);
            };
            xhr.send(JSON.stringify(args));
        }
        var ids = ["Owner", "BizType", "Status", "Op", "Year"];
        ids.forEach(function (id) { call("bind" + id, {}, function (s) { document.getElementById(id).innerHTML = s; }); });
        function report() {
            var v = ids.map(function (id) { return document.getElementById(id).value; });
            document.getElementById("msg").innerHTML = "正在生成……";
            call("setReport", { strParms: v.join("$") }, function (f) {
                document.getElementById("msg").innerHTML = "<a href='Document/" + encodeURIComponent(f) + "' download>" + f + "</a>";
            });
        }
    </script>
</body>
</html>
