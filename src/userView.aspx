<%@ Page Language="C#" AutoEventWireup="true" Inherits="ProjectSum.UserView" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>用户</title>
</head>
<body>
    <form id="form1" runat="server">
        <h3>用户 <a href="usernew.aspx">新增用户</a></h3>
        <asp:GridView ID="GridView1" runat="server" AutoGenerateColumns="false" AllowPaging="true"
            OnRowDataBound="GridView_RowDataBound" OnPageIndexChanging="GridView_PageIndexChanging" OnPageIndexChanged="GridView_PageIndexChanged">
            <PagerSettings Mode="NumericFirstLast" FirstPageText="首页" LastPageText="末页" />
            <Columns>
                <asp:HyperLinkField DataTextField="Id" DataNavigateUrlFields="Id" DataNavigateUrlFormatString="UserDetail.aspx?Id={0}" HeaderText="用户名" />
                <asp:BoundField DataField="Name" HeaderText="姓名" />
                <asp:BoundField DataField="Track" HeaderText="记录登录" />
                <asp:BoundField DataField="Mail" HeaderText="登录邮件" />
                <asp:HyperLinkField Text="登录记录" DataNavigateUrlFields="Id" DataNavigateUrlFormatString="LoginDetail.aspx?Id={0}" HeaderText="登录记录" />
            </Columns>
        </asp:GridView>
        <asp:Label ID="lblCount" runat="server" />
    </form>
</body>
</html>
