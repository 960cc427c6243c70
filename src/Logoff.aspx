<%@ Page Language="C#" AutoEventWireup="true" Inherits="ProjectSum.logoff" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>退出</title>
    <script type="text/javascript">top.location.href = "Login.aspx";</script>
</head>
<body><a href="Login.aspx" target="_top">重新登录</a></body>
</html>
