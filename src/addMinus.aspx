<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>核增减详情</title>
</head>
<body>
    <h3>核增减详情</h3>
    <table>
        <tr><td>对比表：</td><td><input type="file" id="file" accept=".xls,.xlsx" /></td></tr>
        <tr><td>金额阈值（元）：</td><td><input type="text" id="strThreshold" value="0" /></td></tr>
        <tr><td></td><td><input type="button" value="生成详情" onclick="upload()" /></td></tr>
    </table>
    <div id="msg"></div>
    <script type="text/javascript">
        function $(id) { return document.getElementById(id); }
        function upload() {
            if ($("file").files.length == 0) { $("msg").innerHTML = "请选择对比表"; return; }
            if (isNaN(parseFloat($("strThreshold").value))) { $("msg").innerHTML = "请输入金额阈值"; return; }
            var form = new FormData();
            form.append("strThreshold", $("strThreshold").value);
            form.append("file", $("file").files[0]);
            var xhr = new XMLHttpRequest();
            xhr.open("POST", "addMinusHandler.ashx", true);
            xhr.onload = function () { $("msg").innerHTML = xhr.responseText; };
            xhr.send(form);
            $("msg").innerHTML = "正在处理……";
        }
    </script>
</body>
</html>
