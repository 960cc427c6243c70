<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>博奥除冗</title>
</head>
<body>
    <h3>博奥除冗</h3>
    <table>
        <tr><td>表格类型：</td><td><select id="strAuditType"><option>合同</option><option selected="selected">送审</option><option>审核</option></select></td></tr>
        <tr><td>博奥导出表：</td><td><input type="file" id="file" accept=".xls,.xlsx" onchange="listSheets()" /></td></tr>
        <tr><td>选择表格：</td><td><div id="sheets"></div></td></tr>
        <tr><td></td><td><input type="button" value="除冗" onclick="upload()" /></td></tr>
    </table>
    <div id="msg"></div>
    <script type="text/javascript">
        function $(id) { return document.getElementById(id); }
        function post(url, form, done) {
            var xhr = new XMLHttpRequest();
            xhr.open("POST", url, true);
            xhr.onload = function () { done(xhr.responseText); };
            xhr.send(form);
        }
        function listSheets() {
            $("sheets").innerHTML = "";
            $("msg").innerHTML = "";
            if ($("file").files.length == 0) return;
            var form = new FormData();
            form.append("strApp", "博奥除冗");
            form.append("file", $("file").files[0]);
            post("auditSheet.ashx", form, function (r) {
                var i = r.indexOf("|");
                if (r.substring(0, i) == "1") $("sheets").innerHTML = r.substring(i + 1);
                else $("msg").innerHTML = r.substring(i + 1);
            });
        }
        function upload() {
            var checks = document.getElementsByName("sheet"), sheets = [];
            for (var i = 0; i < checks.length; i++) if (checks[i].checked) sheets.push(checks[i].id);
            if ($("file").files.length == 0 || sheets.length == 0) { $("msg").innerHTML = "请选择文件和表格"; return; }
            var form = new FormData();
            form.append("strAuditType", $("strAuditType").value);
            form.append("strAuditText", $("strAuditType").value);
            form.append("strSheets", sheets.join(","));
            form.append("file", $("file").files[0]);
            $("msg").innerHTML = "正在处理……";
            post("auditSlimHandler.ashx", form, function (r) { $("msg").innerHTML = r; });
        }
    </script>
</body>
</html>
