<%@ Page Language="C#" AutoEventWireup="true" Inherits="ProjectSum.BianZhiView" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>预算编制</title>
    <style>.CellCss1 { background-color: yellow; } .CellCss2 { background-color: pink; }</style>
</head>
<body>
    <form id="form1" runat="server">
        <h3>预算编制</h3>
        <div id="NoContent" runat="server" visible="false">没有预算编制记录</div>
        <div id="Container" runat="server" visible="false">
            委托单位 <asp:DropDownList ID="drpOwner" runat="server" AutoPostBack="true" OnSelectedIndexChanged="drpOwner_SelectedIndexChanged" />
            归档 <asp:DropDownList ID="drpArchive" runat="server" AutoPostBack="true" OnSelectedIndexChanged="drpArchive_SelectedIndexChanged">
                <asp:ListItem>全部</asp:ListItem><asp:ListItem>未归档</asp:ListItem><asp:ListItem>已归档</asp:ListItem>
            </asp:DropDownList>
            开票 <asp:DropDownList ID="drpRequest" runat="server" AutoPostBack="true" OnSelectedIndexChanged="drpRequest_SelectedIndexChanged">
                <asp:ListItem>全部</asp:ListItem><asp:ListItem>未开票</asp:ListItem><asp:ListItem>待开票</asp:ListItem><asp:ListItem>已开票</asp:ListItem>
            </asp:DropDownList>
            <span id="lbOp" runat="server" visible="false">经办人</span> <asp:DropDownList ID="drpOp" runat="server" Visible="false" AutoPostBack="true" OnSelectedIndexChanged="drpOp_SelectedIndexChanged" />
            项目类型 <asp:DropDownList ID="drpProType" runat="server" AutoPostBack="true" OnSelectedIndexChanged="drpProType_SelectedIndexChanged">
                <asp:ListItem>全部</asp:ListItem><asp:ListItem>预算</asp:ListItem><asp:ListItem>结算</asp:ListItem>
            </asp:DropDownList>
            项目状态 <asp:DropDownList ID="drpProStatus" runat="server" AutoPostBack="true" OnSelectedIndexChanged="drpProStatus_SelectedIndexChanged">
                <asp:ListItem>全部</asp:ListItem><asp:ListItem>激活</asp:ListItem><asp:ListItem>取消</asp:ListItem>
            </asp:DropDownList>
            排序 <asp:DropDownList ID="drpOrder" runat="server" AutoPostBack="true" OnSelectedIndexChanged="drpOrder_SelectedIndexChanged">
                <asp:ListItem>降序</asp:ListItem><asp:ListItem>升序</asp:ListItem>
            </asp:DropDownList>
            <asp:GridView ID="GridView1" runat="server" AutoGenerateColumns="false" AllowPaging="true"
                OnRowDataBound="GridView_RowDataBound" OnPageIndexChanging="GridView_PageIndexChanging" OnPageIndexChanged="GridView_PageIndexChanged">
                <PagerSettings Mode="NumericFirstLast" FirstPageText="首页" LastPageText="末页" />
                <Columns>
                    <asp:TemplateField HeaderText="项目名称">
                        <ItemTemplate><a href='BianZhiDetail.aspx?Serial=<%# Eval("Serial") %>'><asp:Label ID="projName" runat="server" Text='<%# Eval("ProjectName") %>' /></a></ItemTemplate>
                    </asp:TemplateField>
                    <asp:BoundField DataField="Owner" HeaderText="委托单位" />
                    <asp:BoundField DataField="ReportDate" HeaderText="编制日期" />
                    <asp:BoundField DataField="Approve" HeaderText="招标控制价" />
                    <asp:BoundField DataField="Cost" HeaderText="编制费" />
                    <asp:BoundField DataField="Archive" HeaderText="归档" />
                    <asp:BoundField DataField="Request" HeaderText="开票" />
                    <asp:BoundField DataField="Scan" HeaderText="扫描" />
                    <asp:TemplateField HeaderText="经办人" Visible="false">
                        <ItemTemplate><asp:Label ID="lbOp" runat="server" Text='<%# Eval("Name") %>' /></ItemTemplate>
                    </asp:TemplateField>
                    <asp:BoundField DataField="ProType" HeaderText="项目类型" />
                    <asp:BoundField DataField="ProStatus" HeaderText="项目状态" />
                </Columns>
            </asp:GridView>
            <asp:Label ID="lblCount" runat="server" />
        </div>
    </form>
</body>
</html>
