<%@ Page Language="C#" AutoEventWireup="true" Inherits="ProjectSum.BizTypeDetail" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>业务类型详情</title>
</head>
<body>
    <h3>业务类型详情 <a href="BizTypeView.aspx">业务类型列表</a></h3>
    <table>
        <tr><td>编号：</td><td id="Id"></td></tr>
        <tr><td>业务类型：</td><td><input id="Name" /></td></tr>
        <tr><td></td><td><input type="button" value="保存" onclick="save()" /> <input type="button" value="删除" onclick="del()" /></td></tr>
    </table>
    <div id="msg" style="color:red"></div>
    <script type="text/javascript">
        var strId = new URLSearchParams(location.search).get("Id");
        document.getElementById("Id").innerHTML = strId;
        function call(method, args, done) {
            var xhr = new XMLHttpRequest();
            xhr.open("POST", "BizTypeDetail.aspx/" + method, true);
            xhr.setRequestHeader("Content-Type", "application/json; charset=utf-8");
            xhr.onload = function () {
                var r = JSON.parse(xhr.responseText).d, i = r.indexOf("|");
                if (parseInt(r.substring(0, i)) > 0) done(r.substring(i + 1));
                else document.getElementById("msg").innerHTML = r.substring(i + 1);
            };
            xhr.send(JSON.stringify(args));
        }
        call("getDetail", { strId: strId }, function (name) { document.getElementById("Name").value = name; });
        function save() {
            var name = document.getElementById("Name").value.replace(/'/g, "''");
            call("UpdateData", { strDatas: strId + "|Name='" + name + "'" }, function () { document.getElementById("msg").innerHTML = "保存成功"; });
        }
        function del() {
            if (confirm("删除后其后的编号将依次减一，确定删除？"))
                call("DeleteData", { strId: strId }, function () { location.href = "BizTypeView.aspx"; });
        }
    </script>
</body>
</html>
