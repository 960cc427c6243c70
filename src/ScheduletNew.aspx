<%@ Page Language="C#" AutoEventWireup="true" Inherits="ProjectSum.ScheduletNew" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>新建工作计划</title>
</head>
<body>
    <h3>新建工作计划 <a href="ScheduleView.aspx">工作计划列表</a></h3>
    <table>
        <tr><td>项目名称：</td><td><input id="ProjName" size="60" /></td></tr>
        <tr><td>委托单位：</td><td><select id="Owner"></select></td></tr>
        <tr><td>业务类型：</td><td><select id="BizType"></select></td></tr>
        <tr><td>委托日期：</td><td><input id="AttoDate" type="date" /></td></tr>
        <tr><td>委托方式：</td><td><select id="AttoType"><option>总局委托</option><option>自主委托</option></select></td></tr>
        <tr><td>计划完成日期：</td><td><input id="PlanDate" type="date" /></td></tr>
        <tr><td>经办人：</td><td><select id="Op"></select></td></tr>
        <tr><td>进度：</td><td><textarea id="Progress" rows="6" cols="60"></textarea></td></tr>
        <tr><td></td><td><input type="button" value="保存" onclick="save()" /></td></tr>
    </table>
    <div id="msg" style="color:red"></div>
    <script type="text/javascript">
        function call(url, args, done) {
            var xhr = new XMLHttpRequest();
            xhr.open("POST", url, true);
            xhr.setRequestHeader("Content-Type", "application/json; charset=utf-8");
            xhr.onload = function () {
                var r = JSON.parse(xhr.responseText).d, i = r.indexOf("|");
                if (parseInt(r.substring(0, i)) > 0) done(r.substring(i + 1));
                else document.getElementById("msg").innerHTML = r.substring(i + 1);
            };
            xhr.send(JSON.stringify(args));
        }
        call("project_new.aspx/bindOwner", {}, function (s) { document.getElementById("Owner").innerHTML = s; });
        call("project_new.aspx/bindBizType", {}, function (s) { document.getElementById("BizType").innerHTML = s; });
        call("project_new.aspx/bindOp", {}, function (s) { document.getElementById("Op").innerHTML = s; });
        function save() {
            var ids = ["ProjName", "Owner", "BizType", "AttoDate", "AttoType", "PlanDate", "Op", "Progress"], v = [];
            for (var i = 0; i < ids.length; i++) v.push(document.getElementById(ids[i]).value);
            call("ScheduletNew.aspx/InsertData", { strDatas: v.join("|") }, function (s) { document.getElementById("msg").innerHTML = s; });
        }
    </script>
</body>
</html>
