<%@ Page Language="C#" AutoEventWireup="true" Inherits="ProjectSum.Mobile.Login" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <meta name="viewport" content="width=device-width, initial-scale=1" />
    <title>登录</title>
</head>
<body>
    <form id="Form1" runat="server">
        <p>用户名：<asp:TextBox ID="txtUserId" runat="server" /></p>
        <p>密码：<asp:TextBox ID="txtPassword" runat="server" TextMode="Password" /></p>
        <p><asp:Button ID="btnLogin" runat="server" Text="登录" OnClick="btnLogin_Click" /></p>
    </form>
</body>
</html>
