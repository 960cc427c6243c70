<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>读取定案单</title>
</head>
<body>
    <h3>读取定案单</h3>
    <table>
        <tr><td>定案单：</td><td><input type="file" id="file" accept=".xls,.xlsx" /> <input type="button" value="读取" onclick="upload()" /></td></tr>
        <tr><td>升位编码：</td><td id="newCode"></td></tr>
        <tr><td>原编码：</td><td id="oldCode"></td></tr>
        <tr><td>委托单位：</td><td id="ownerDoc"></td></tr>
        <tr><td>签批日期：</td><td id="spDate"></td></tr>
    </table>
    <div id="msg" style="color:red;white-space:pre-wrap"></div>
    <script type="text/javascript">
        var ids = ["newCode", "oldCode", "ownerDoc", "spDate"];
        function upload() {
            var f = document.getElementById("file").files[0];
            if (!f) { alert("请选择定案单文件"); return; }
            var fd = new FormData();
            fd.append("file", f);
            var xhr = new XMLHttpRequest();
            xhr.open("POST", "BianZhiNewHandler.ashx", true);
            xhr.onload = function () {
                var r = xhr.responseText, i = r.indexOf("$"), v = r.substring(i + 1).split("|");
                var ok = parseInt(r.substring(0, i)) > 0;
                for (var j = 0; j < ids.length; j++) document.getElementById(ids[j]).textContent = ok ? v[j] : "";
                document.getElementById("msg").textContent = ok ? "" : r.substring(i + 1);
            };
            xhr.send(fd);
        }
    </script>
</body>
</html>
