<%@ Page Language="C#" AutoEventWireup="true" Inherits="ProjectSum.LoginDetail" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>登录记录</title>
</head>
<body>
    <form id="form1" runat="server">
        <h3>登录记录 <a href="userView.aspx">用户列表</a></h3>
        <asp:GridView ID="GridView1" runat="server" AutoGenerateColumns="false" AllowPaging="true"
            OnRowDataBound="GridView_RowDataBound" OnPageIndexChanging="GridView_PageIndexChanging" OnPageIndexChanged="GridView_PageIndexChanged">
            <PagerSettings Mode="NumericFirstLast" FirstPageText="首页" LastPageText="末页" />
            <Columns>
                <asp:BoundField DataField="Id" HeaderText="用户名" />
                <asp:BoundField DataField="ip" HeaderText="IP地址" />
                <asp:BoundField DataField="opts" HeaderText="登录时间" />
            </Columns>
        </asp:GridView>
        <asp:Label ID="lblCount" runat="server" />
    </form>
</body>
</html>
