<%@ Page Language="C#" AutoEventWireup="true" Inherits="ProjectSum.ProjectView" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>项目台账</title>
    <style>
        .CellCss1 { color: red; }
        .CellCss2 { color: blue; }
        th, td { font-size: 13px; padding: 2px 4px; }
    </style>
</head>
<body>
    <form id="form1" runat="server">
        <div id="NoContent" runat="server" visible="false">没有项目记录</div>
        <div id="Container" runat="server" visible="false">
            项目类型：<asp:DropDownList ID="drpProType" runat="server" AutoPostBack="true" OnSelectedIndexChanged="drpProType_SelectedIndexChanged">
                <asp:ListItem>全部</asp:ListItem><asp:ListItem>工程</asp:ListItem><asp:ListItem>货物</asp:ListItem><asp:ListItem>服务</asp:ListItem>
            </asp:DropDownList>
            状态：<asp:DropDownList ID="drpProStatus" runat="server" AutoPostBack="true" OnSelectedIndexChanged="drpProStatus_SelectedIndexChanged">
                <asp:ListItem>全部</asp:ListItem><asp:ListItem>激活</asp:ListItem><asp:ListItem>取消</asp:ListItem>
            </asp:DropDownList>
            委托单位：<asp:DropDownList ID="drpOwner" runat="server" AutoPostBack="true" OnSelectedIndexChanged="drpOwner_SelectedIndexChanged" />
            业务类型：<asp:DropDownList ID="drpBizType" runat="server" AutoPostBack="true" OnSelectedIndexChanged="drpBizType_SelectedIndexChanged" />
            归档：<asp:DropDownList ID="drpArchive" runat="server" AutoPostBack="true" OnSelectedIndexChanged="drpArchive_SelectedIndexChanged">
                <asp:ListItem>全部</asp:ListItem><asp:ListItem>未归档</asp:ListItem><asp:ListItem>已归档</asp:ListItem>
            </asp:DropDownList>
            开票：<asp:DropDownList ID="drpRequest" runat="server" AutoPostBack="true" OnSelectedIndexChanged="drpRequest_SelectedIndexChanged">
                <asp:ListItem>全部</asp:ListItem><asp:ListItem>未开票</asp:ListItem><asp:ListItem>待开票</asp:ListItem><asp:ListItem>已开票</asp:ListItem>
            </asp:DropDownList>
            <span id="lbOp" runat="server" visible="false">负责人：</span><asp:DropDownList ID="drpOp" runat="server" Visible="false" AutoPostBack="true" OnSelectedIndexChanged="drpOp_SelectedIndexChanged" />
            排序：<asp:DropDownList ID="drpOrder" runat="server" AutoPostBack="true" OnSelectedIndexChanged="drpOrder_SelectedIndexChanged">
                <asp:ListItem>降序</asp:ListItem><asp:ListItem>升序</asp:ListItem>
            </asp:DropDownList>
            <asp:Label ID="lblCount" runat="server" />
            <asp:GridView ID="GridView1" runat="server" AutoGenerateColumns="false" AllowPaging="true"
                OnRowDataBound="GridView_RowDataBound" OnPageIndexChanging="GridView_PageIndexChanging" OnPageIndexChanged="GridView_PageIndexChanged">
                <Columns>
                    <asp:TemplateField HeaderText="项目名称">
                        <ItemTemplate><a href='taizhangdetail.aspx?Serial=<%# Eval("Serial") %>'><asp:Label ID="projName" runat="server" Text='<%# Eval("ProjectName") %>' /></a></ItemTemplate>
                    </asp:TemplateField>
                    <asp:BoundField DataField="Owner" HeaderText="委托单位" />
                    <asp:BoundField DataField="BizType" HeaderText="业务类型" />
                    <asp:BoundField DataField="ReportDate" HeaderText="报告日期" />
                    <asp:BoundField DataField="ReportSerial1" HeaderText="报告编号" />
                    <asp:BoundField DataField="Submit" HeaderText="送审金额" />
                    <asp:BoundField DataField="Approve" HeaderText="审定金额" />
                    <asp:BoundField DataField="Cost" HeaderText="咨询费" />
                    <asp:BoundField DataField="AttorneyType" HeaderText="委托方式" />
                    <asp:TemplateField HeaderText="归档"><ItemTemplate><asp:Label ID="lbArchive" runat="server" Text='<%# Eval("Archive") %>' /></ItemTemplate></asp:TemplateField>
                    <asp:TemplateField HeaderText="开票"><ItemTemplate><asp:Label ID="lbRequest" runat="server" Text='<%# Eval("Request") %>' /></ItemTemplate></asp:TemplateField>
                    <asp:TemplateField HeaderText="扫描"><ItemTemplate><asp:Label ID="lbScan" runat="server" Text='<%# Eval("Scan") %>' /></ItemTemplate></asp:TemplateField>
                    <asp:TemplateField HeaderText="负责人" Visible="false"><ItemTemplate><asp:Label ID="lbOp" runat="server" Text='<%# Eval("Name") %>' /></ItemTemplate></asp:TemplateField>
                    <asp:BoundField DataField="ProType" HeaderText="项目类型" />
                    <asp:BoundField DataField="ProStatus" HeaderText="状态" />
                </Columns>
            </asp:GridView>
        </div>
    </form>
</body>
</html>
