<%@ Page Language="C#" AutoEventWireup="true" Inherits="ProjectSum.auditCompare" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>对比报表</title>
</head>
<body>
    <h3>对比报表</h3>
    <table>
        <tr><td>报告编号：</td><td><select id="repSerial" onchange="bindRep()"></select></td></tr>
        <tr><td>工程名称：</td><td><span id="projName"></span></td></tr>
        <tr><td>项目类别：</td><td><span id="proType"></span></td></tr>
        <tr><td></td><td><input type="button" value="生成对比表" onclick="setReport()" />
            <input type="button" value="删除该报告数据" onclick="del()" />
            <input type="button" value="清空全部数据" onclick="empty()" /></td></tr>
    </table>
    <div id="msg"></div>
    <script type="text/javascript">
        function $(id) { return document.getElementById(id); }
        function pageMethod(page, method, args, done) {
            var xhr = new XMLHttpRequest();
            xhr.open("POST", page + "/" + method, true);
            xhr.setRequestHeader("Content-Type", "application/json; charset=utf-8");
            xhr.onload = function () { done(JSON.parse(xhr.responseText).d); };
            xhr.send(JSON.stringify(args));
        }
        function rest(r, sep) { return r.substring(r.indexOf(sep) + 1); }
        function bindRepSerial() {
            $("projName").innerHTML = ""; $("proType").innerHTML = "";
            pageMethod("auditReport.aspx", "bindRepSerial", {}, function (r) { $("repSerial").innerHTML = rest(r, "|"); });
        }
        function bindRep() {
            $("projName").innerHTML = ""; $("proType").innerHTML = "";
            if ($("repSerial").value == "") return;
            pageMethod("auditReport.aspx", "bindProType", { strRepSerial: $("repSerial").value }, function (r) {
                var a = rest(r, "$").split("|");
                $("projName").innerText = a[0]; $("proType").innerText = a[1] || "";
            });
        }
        function setReport() {
            if ($("repSerial").value == "") { $("msg").innerHTML = "请选择报告编号"; return; }
            $("msg").innerHTML = "正在生成……";
            var data = [$("proType").innerText, $("repSerial").value, $("projName").innerText].join("$");
            pageMethod("auditCompare.aspx", "setReport", { strData: data }, function (r) {
                var f = rest(r, "|");
                $("msg").innerHTML = r.split("|")[0] == "1" ? "点击以下链接下载结果文件<br><a href='document/" + encodeURIComponent(f) + "' download='" + f + "'>" + f + "</a>" : "生成失败：" + f;
            });
        }
        function del() {
            var rep = $("repSerial").value;
            if (rep == "" || !confirm("确定删除报告编号“" + rep + "”的全部导入数据？")) return;
            pageMethod("auditCompare.aspx", "Delete", { strRepSerial: rep }, function (r) {
                $("msg").innerHTML = r.split("|")[0] > 0 ? "已删除" : "删除失败：" + rest(r, "|");
                bindRepSerial();
            });
        }
        function empty() {
            if (!confirm("确定清空全部报告的导入数据？")) return;
            pageMethod("auditCompare.aspx", "Empty", {}, function (r) {
                $("msg").innerHTML = r.split("|")[0] > 0 ? "已清空" : "清空失败：" + rest(r, "|");
                bindRepSerial();
            });
        }
        bindRepSerial();
    </script>
</body>
</html>
