<%@ Page Language="C#" AutoEventWireup="true" Inherits="ProjectSum.auditUpload" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>博奥组表</title>
</head>
<body>
    <h3>博奥组表</h3>
    <form id="form1" runat="server" onsubmit="return false;">
        <table>
            <tr><td>报告编号：</td><td><input type="text" id="strRepSerial" onchange="bindProType()" /></td>
                <td rowspan="6" valign="top"><div id="repList" onclick="pickRep(event)" style="cursor:pointer"></div></td></tr>
            <tr><td>项目类别：</td><td><select id="strProType" onchange="bindAudit()"><option>预算</option><option>结算</option></select></td></tr>
            <tr><td>表格类型：</td><td><select id="strAuditText"></select></td></tr>
            <tr><td>博奥导出表：</td><td><input type="file" id="file" accept=".xls,.xlsx" onchange="listSheets()" /></td></tr>
            <tr><td>选择表格：</td><td><div id="sheets"></div></td></tr>
            <tr><td></td><td><input type="button" value="导入" onclick="upload()" /></td></tr>
        </table>
        <div id="msg"></div>
    </form>
    <script type="text/javascript">
        // 预算：送审→Aaudit，审核→Baudit；结算：合同→Aaudit，送审→Baudit，审核→Caudit
        var tables = { "预算": ["送审", "审核"], "结算": ["合同", "送审", "审核"] };
        function $(id) { return document.getElementById(id); }
        function pageMethod(method, args, done) {
            var xhr = new XMLHttpRequest();
            xhr.open("POST", "auditUpload.aspx/" + method, true);
            xhr.setRequestHeader("Content-Type", "application/json; charset=utf-8");
            xhr.onload = function () { done(JSON.parse(xhr.responseText).d); };
            xhr.send(JSON.stringify(args));
        }
        function post(url, form, done) {
            var xhr = new XMLHttpRequest();
            xhr.open("POST", url, true);
            xhr.onload = function () { done(xhr.responseText); };
            xhr.send(form);
        }
        function bindAudit() {
            var list = tables[$("strProType").value], html = "";
            for (var i = 0; i < list.length; i++) html += "<option>" + list[i] + "</option>";
            $("strAuditText").innerHTML = html;
        }
        function bindRepSerial() {
            pageMethod("bindRepSerial", {}, function (r) { $("repList").innerHTML = r.substring(r.indexOf("|") + 1); });
        }
        function pickRep(e) {
            if (e.target.className != "RepSerial") return;
            $("strRepSerial").value = e.target.id;
            bindProType();
        }
        function bindProType() {
            pageMethod("bindProType", { strRepSerial: $("strRepSerial").value }, function (r) {
                var t = r.substring(r.indexOf("|") + 1);
                if (r.split("|")[0] == "1" && tables[t]) { $("strProType").value = t; bindAudit(); }
            });
        }
        function listSheets() {
            $("sheets").innerHTML = "";
            if ($("file").files.length == 0) return;
            var form = new FormData();
            form.append("strApp", "博奥组表");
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
            if ($("strRepSerial").value == "") { $("msg").innerHTML = "请输入报告编号"; return; }
            if ($("file").files.length == 0 || sheets.length == 0) { $("msg").innerHTML = "请选择文件和表格"; return; }
            var proType = $("strProType").value, audit = $("strAuditText").value;
            var form = new FormData();
            form.append("strRepSerial", $("strRepSerial").value);
            form.append("strProType", proType);
            form.append("strAuditType", ["Aaudit", "Baudit", "Caudit"][tables[proType].indexOf(audit)]);
            form.append("strAuditText", audit);
            form.append("strSheets", sheets.join(","));
            form.append("file", $("file").files[0]);
            $("msg").innerHTML = "正在导入……";
            post("auditUploadHandler.ashx", form, function (r) { $("msg").innerHTML = r; bindRepSerial(); });
        }
        bindAudit();
        bindRepSerial();
    </script>
</body>
</html>
