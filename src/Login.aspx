<%@ Page Language="C#" AutoEventWireup="true" Inherits="ProjectSum.Login" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>工程造价项目管理系统 - 登录</title>
</head>
<body>
    <h2>工程造价项目管理系统</h2>
    <form id="loginForm" onsubmit="return checkAuth();">
        <table>
            <tr><td>用户名：</td><td><input type="text" id="userId" /></td></tr>
            <tr><td>密码：</td><td><input type="password" id="password" /></td></tr>
            <tr><td></td><td><input type="submit" value="登录" /></td></tr>
        </table>
        <div id="msg" style="color:red"></div>
    </form>
    <script type="text/javascript">
        function checkAuth() {
            var xhr = new XMLHttpRequest();
            xhr.open("POST", "Login.aspx/CheckAuth", true);
            xhr.setRequestHeader("Content-Type", "application/json; charset=utf-8");
            xhr.onload = function () {
                var r = JSON.parse(xhr.responseText).d;
                if (r.split("|")[0] == "1") {
                    location.href = "ProjectSum.aspx";
                } else {
                    document.getElementById("msg").innerHTML = r.substring(r.indexOf("|") + 1);
                }
            };
            xhr.send(JSON.stringify({ userId: document.getElementById("userId").value, password: document.getElementById("password").value }));
            return false;
        }
    </script>
</body>
</html>
