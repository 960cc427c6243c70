<%@ Page Language="C#" AutoEventWireup="true" Inherits="ProjectSum.BizTypeView" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>业务类型</title>
</head>
<body>
    <form id="form1" runat="server">
        <h3>业务类型</h3>
        <asp:GridView ID="GridView1" runat="server" AutoGenerateColumns="false" AllowPaging="true"
            OnRowDataBound="GridView_RowDataBound" OnPageIndexChanging="GridView_PageIndexChanging" OnPageIndexChanged="GridView_PageIndexChanged">
            <PagerSettings Mode="NumericFirstLast" FirstPageText="首页" LastPageText="末页" />
            <Columns>
                <asp:BoundField DataField="Id" HeaderText="编号" />
                <asp:HyperLinkField DataTextField="Name" DataNavigateUrlFields="Id" DataNavigateUrlFormatString="BizTypeDetail.aspx?Id={0}" HeaderText="业务类型" />
            </Columns>
        </asp:GridView>
        <asp:Label ID="lblCount" runat="server" />
    </form>
</body>
</html>
