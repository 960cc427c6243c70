<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <meta name="viewport" content="width=device-width, initial-scale=1" />
    <title>工程造价项目管理系统</title>
</head>
<body>
    <h3><%= Session["USERNAME"] %></h3>
    <p><a href="../project_new.aspx">新建项目</a></p>
    <p><a href="../ProjectView.aspx">项目台账</a></p>
    <p><a href="../BianZhiView.aspx">预算编制</a></p>
    <p><a href="../ScheduleView.aspx">工作计划</a></p>
    <p><a href="../changePasswd.aspx">修改密码</a></p>
    <p><a href="../logoff.aspx">退出</a></p>
</body>
</html>
