<%@ Page Language="C#" AutoEventWireup="true" Inherits="ProjectSum.PReport" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>盖章台账</title>
</head>
<body>
    <h3>造价咨询报告盖章台账</h3>
    <form id="Form1" runat="server" onsubmit="return false;">
        <table>
            <tr><td>项目类别：</td><td><select id="ProType"><option>全部</option><option>工程</option><option>货物</option><option>服务</option></select></td></tr>
            <tr><td>状态：</td><td><select id="ProStatus"><option>全部</option><option>激活</option><option>取消</option></select></td></tr>
            <tr><td>年份：</td><td><select id="Year"></select></td></tr>
            <tr><td></td><td><input type="button" value="生成台账" onclick="report()" /></td></tr>
        </table>
    </form>
    <div id="msg"></div>
    <script type="text/javascript">
        function $(id) { return document.getElementById(id); }
        function call(method, args, done) {
            var xhr = new XMLHttpRequest();
            xhr.open("POST", "PReport.aspx/" + method, true);
            xhr.setRequestHeader("Content-Type", "application/json; charset=utf-8");
            xhr.onload = function () {
                var r = JSON.parse(xhr.responseText).d, i = r.indexOf("|");
                if (parseInt(r.substring(0, i)) > 0) done(r.substring(i + 1));
                else $("msg").innerHTML = r.substring(i + 1) || "没有数据";
            };
            xhr.send(JSON.stringify(args));
        }
        call("bindYear", {}, function (s) { $("Year").innerHTML = s; });
        function report() {
            $("msg").innerHTML = "正在生成……";
            call("setReport", { strParms: $("ProType").value + "$" + $("ProStatus").value + "$" + $("Year").value }, function (f) {
                $("msg").innerHTML = "<a href='Document/" + encodeURIComponent(f) + "' download>" + f + "</a>";
            });
        }
    </script>
</body>
</html>
