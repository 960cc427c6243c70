<%@ Page Language="C#" AutoEventWireup="true" Inherits="ProjectSum.changePasswd" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>修改密码</title>
</head>
<body>
    <h3>修改密码</h3>
    <table>
        <tr><td>用户名：</td><td><select id="Id" onchange="bindName()"></select></td></tr>
        <tr><td>姓名：</td><td id="Name"></td></tr>
        <tr><td>新密码：</td><td><input type="password" id="Passwd" /></td></tr>
        <tr><td></td><td><input type="button" value="修改" onclick="save()" /></td></tr>
    </table>
    <div id="msg" style="color:red"></div>
    <script type="text/javascript">
        function $(id) { return document.getElementById(id); }
        function call(method, args, done) {
            var xhr = new XMLHttpRequest();
            xhr.open("POST", "changePasswd.aspx/" + method, true);
            xhr.setRequestHeader("Content-Type", "application/json; charset=utf-8");
            xhr.onload = function () {
                var r = JSON.parse(xhr.responseText).d, i = r.indexOf("|");
                if (parseInt(r.substring(0, i)) > 0) done(r.substring(i + 1));
                else $("msg").innerHTML = r.substring(i + 1);
            };
            xhr.send(JSON.stringify(args));
        }
        function bindName() { call("bindName", { strId: $("Id").value }, function (n) { $("Name").innerHTML = n; }); }
        call("bindId", {}, function (opts) {
            $("Id").innerHTML = opts;
            $("Id").value = "<%: Session["USERID"] %>";
            bindName();
        });
        function save() {
            call("setPasswd", { strPasswd: $("Passwd").value, strId: $("Id").value }, function () { $("msg").innerHTML = "密码修改成功"; });
        }
    </script>
</body>
</html>
