<%@ Page Language="C#" AutoEventWireup="true" Inherits="ProjectSum.OwnerView" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>委托单位</title>
    <style>.pre { white-space: pre-line; }</style>
</head>
<body>
    <form id="form1" runat="server">
        <h3>委托单位 <a href="OwnerNew.aspx">新增委托单位</a></h3>
        <asp:GridView ID="GridView1" runat="server" AutoGenerateColumns="false" AllowPaging="true"
            OnRowDataBound="GridView_RowDataBound" OnPageIndexChanging="GridView_PageIndexChanging" OnPageIndexChanged="GridView_PageIndexChanged">
            <PagerSettings Mode="NumericFirstLast" FirstPageText="首页" LastPageText="末页" />
            <Columns>
                <asp:BoundField DataField="Id" HeaderText="编号" />
                <asp:BoundField DataField="Serial" HeaderText="序号" />
                <asp:BoundField DataField="Name" HeaderText="单位名称" />
                <asp:BoundField DataField="TaxNum" HeaderText="税号" />
                <asp:BoundField DataField="Address" HeaderText="地址" />
                <asp:BoundField DataField="Phone" HeaderText="电话" />
                <asp:BoundField DataField="BankAccount" HeaderText="银行账号" />
                <asp:BoundField DataField="BankName" HeaderText="开户行" />
                <asp:BoundField DataField="lAddress" HeaderText="收件信息" ItemStyle-CssClass="pre" />
            </Columns>
        </asp:GridView>
        <asp:Label ID="lblCount" runat="server" />
    </form>
</body>
</html>
