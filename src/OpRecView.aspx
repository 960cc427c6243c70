<%@ Page Language="C#" AutoEventWireup="true" Inherits="ProjectSum.OpRecView" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>操作记录</title>
</head>
<body>
    <form id="form1" runat="server">
        <h3>操作记录</h3>
        <asp:GridView ID="GridView1" runat="server" AutoGenerateColumns="false" AllowPaging="true"
            OnRowDataBound="GridView_RowDataBound" OnPageIndexChanging="GridView_PageIndexChanging" OnPageIndexChanged="GridView_PageIndexChanged">
            <PagerSettings Mode="NumericFirstLast" FirstPageText="首页" LastPageText="末页" />
            <Columns>
                <asp:BoundField DataField="Type" HeaderText="类型" />
                <asp:BoundField DataField="Serial" HeaderText="序号" />
                <asp:BoundField DataField="ProjName" HeaderText="项目/文件" />
                <asp:BoundField DataField="Name" HeaderText="操作人" />
                <asp:BoundField DataField="Op" HeaderText="操作" />
                <asp:BoundField DataField="Remark" HeaderText="备注" />
                <asp:BoundField DataField="opts" HeaderText="时间" />
            </Columns>
        </asp:GridView>
        <asp:Label ID="lblCount" runat="server" />
    </form>
</body>
</html>
