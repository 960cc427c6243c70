<%@ Page Language="C#" AutoEventWireup="true" Inherits="ProjectSum.UserDetail" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>用户详情</title>
</head>
<body>
    <h3>用户详情 <a href="userView.aspx">用户列表</a> <a id="rec" href="#">登录记录</a></h3>
    <table>
        <tr><td>用户名：</td><td id="Id"></td></tr>
        <tr><td>姓名：</td><td><input id="Name" /></td></tr>
        <tr><td>记录登录：</td><td><select id="Track"><option>Y</option><option>N</option></select></td></tr>
        <tr><td>登录邮件：</td><td><select id="Mail"><option>Y</option><option>N</option></select></td></tr>
        <tr><td></td><td><input type="button" value="保存" onclick="save()" /> <input type="button" value="删除" onclick="del()" /></td></tr>
    </table>
    <div id="msg" style="color:red"></div>
    <script type="text/javascript">
        var strId = new URLSearchParams(location.search).get("Id");
        document.getElementById("Id").innerHTML = strId;
        document.getElementById("rec").href = "LoginDetail.aspx?Id=" + encodeURIComponent(strId);
        function $(id) { return document.getElementById(id); }
        function call(method, args, sep, done) {
            var xhr = new XMLHttpRequest();
            xhr.open("POST", "UserDetail.aspx/" + method, true);
            xhr.setRequestHeader("Content-Type", "application/json; charset=utf-8");
            xhr.onload = function () {
                var r = JSON.parse(xhr.responseText).d, i = r.indexOf(sep);
                if (parseInt(r.substring(0, i)) > 0) done(r.substring(i + 1));
                else $("msg").innerHTML = r.substring(i + 1) || "没有该用户";
            };
            xhr.send(JSON.stringify(args));
        }
        call("getDetail", { strId: strId }, "^", function (d) {
            d = d.split("|");
            $("Name").value = d[0]; $("Track").value = d[1]; $("Mail").value = d[2];
        });
        function q(id) { return id + "='" + $(id).value.replace(/'/g, "''") + "'"; }
        function save() {
            call("UpdateData", { strDatas: strId + "|" + [q("Name"), q("Track"), q("Mail")].join(",") }, "|", function () { $("msg").innerHTML = "保存成功"; });
        }
        function del() {
            if (confirm("确定删除该用户？"))
                call("DeleteData", { strId: strId }, "|", function () { location.href = "userView.aspx"; });
        }
    </script>
</body>
</html>
