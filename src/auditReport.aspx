<%@ Page Language="C#" AutoEventWireup="true" Inherits="ProjectSum.auditReport" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>单表报表</title>
</head>
<body>
    <h3>单表报表</h3>
    <table>
        <tr><td>报告编号：</td><td><select id="repSerial" onchange="bindRep()"></select></td></tr>
        <tr><td>工程名称：</td><td><span id="projName"></span></td></tr>
        <tr><td>项目类别：</td><td><span id="proType"></span></td></tr>
        <tr><td>表格类型：</td><td><select id="auditType"></select></td></tr>
        <tr><td></td><td><input type="button" value="生成报表" onclick="setReport()" /></td></tr>
    </table>
    <div id="msg"></div>
    <script type="text/javascript">
        var rptType = "";
        function $(id) { return document.getElementById(id); }
        function pageMethod(method, args, done) {
            var xhr = new XMLHttpRequest();
            xhr.open("POST", "auditReport.aspx/" + method, true);
            xhr.setRequestHeader("Content-Type", "application/json; charset=utf-8");
            xhr.onload = function () { done(JSON.parse(xhr.responseText).d); };
            xhr.send(JSON.stringify(args));
        }
        function rest(r, sep) { return r.substring(r.indexOf(sep) + 1); }
        function bindRep() {
            var rep = $("repSerial").value;
            $("projName").innerHTML = ""; $("proType").innerHTML = ""; $("auditType").innerHTML = ""; rptType = "";
            if (rep == "") return;
            pageMethod("bindProType", { strRepSerial: rep }, function (r) {
                var a = rest(r, "$").split("|");
                $("projName").innerText = a[0]; $("proType").innerText = a[1] || ""; rptType = a[2] || "";
            });
            pageMethod("bindAuditType", { strRepSerial: rep }, function (r) {
                var a = rest(r, "$").split("|"), html = "";
                if (r.split("$")[0] > 0) for (var i = 0; i < a.length; i++) html += "<option>" + a[i] + "</option>";
                $("auditType").innerHTML = html;
            });
        }
        function setReport() {
            if ($("repSerial").value == "" || $("auditType").value == "") { $("msg").innerHTML = "请选择报告编号和表格类型"; return; }
            $("msg").innerHTML = "正在生成……";
            var data = [$("repSerial").value, $("projName").innerText, $("proType").innerText, $("auditType").value, rptType].join("$");
            pageMethod("setReport", { strData: data }, function (r) {
                var f = rest(r, "|");
                $("msg").innerHTML = r.split("|")[0] == "1" ? "点击以下链接下载结果文件<br><a href='document/" + encodeURIComponent(f) + "' download='" + f + "'>" + f + "</a>" : "生成失败：" + f;
            });
        }
        pageMethod("bindRepSerial", {}, function (r) { $("repSerial").innerHTML = rest(r, "|"); });
    </script>
</body>
</html>
