<%@ Page Language="C#" AutoEventWireup="true" Inherits="ProjectSum.UserNew" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>新增用户</title>
</head>
<body>
    <h3>新增用户 <a href="userView.aspx">用户列表</a></h3>
    <table>
        <tr><td>用户名：</td><td><input id="Id" /></td></tr>
        <tr><td>姓名：</td><td><input id="Name" /></td></tr>
        <tr><td>记录登录：</td><td><select id="Track"><option>N</option><option>Y</option></select></td></tr>
        <tr><td>登录邮件：</td><td><select id="Mail"><option>N</option><option>Y</option></select></td></tr>
        <tr><td></td><td><input type="button" value="保存" onclick="save()" /></td></tr>
    </table>
    <div id="msg" style="color:red"></div>
    <script type="text/javascript">
        function v(id) { return document.getElementById(id).value; }
        function save() {
            var xhr = new XMLHttpRequest();
            xhr.open("POST", "usernew.aspx/addUser", true);
            xhr.setRequestHeader("Content-Type", "application/json; charset=utf-8");
            xhr.onload = function () {
                var r = JSON.parse(xhr.responseText).d, i = r.indexOf("|");
                document.getElementById("msg").innerHTML = parseInt(r.substring(0, i)) > 0 ? "新增用户成功，初始密码为123" : r.substring(i + 1);
            };
            xhr.send(JSON.stringify({ strParam: [v("Id"), v("Name"), v("Track"), v("Mail")].join("|") }));
        }
    </script>
</body>
</html>
