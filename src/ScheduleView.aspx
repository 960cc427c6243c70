<%@ Page Language="C#" AutoEventWireup="true" Inherits="ProjectSum.ScheduleView" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>工作计划</title>
    <style>.CellCss1 { background-color: yellow; } .CellCss2 { background-color: pink; } td { white-space: pre-line; }</style>
</head>
<body>
    <form id="form1" runat="server">
        <h3>工作计划 <a href="ScheduletNew.aspx">新建计划</a></h3>
        <div id="NoContent" runat="server" visible="false">没有工作计划</div>
        <div id="Container" runat="server" visible="false">
            委托单位 <asp:DropDownList ID="drpOwner" runat="server" AutoPostBack="true" OnSelectedIndexChanged="drpOwner_SelectedIndexChanged" />
            业务类型 <asp:DropDownList ID="drpBizType" runat="server" AutoPostBack="true" OnSelectedIndexChanged="drpBizType_SelectedIndexChanged" />
            状态 <asp:DropDownList ID="drpStatus" runat="server" AutoPostBack="true" OnSelectedIndexChanged="drpStatus_SelectedIndexChanged" />
            经办人 <asp:DropDownList ID="drpOp" runat="server" AutoPostBack="true" OnSelectedIndexChanged="drpOp_SelectedIndexChanged" />
            委托日期 <asp:DropDownList ID="drpOrder" runat="server" AutoPostBack="true" OnSelectedIndexChanged="drpOrder_SelectedIndexChanged">
                <asp:ListItem>降序</asp:ListItem><asp:ListItem>升序</asp:ListItem>
            </asp:DropDownList>
            <asp:GridView ID="GridView1" runat="server" AutoGenerateColumns="false" AllowPaging="true"
                OnRowDataBound="GridView_RowDataBound" OnPageIndexChanging="GridView_PageIndexChanging" OnPageIndexChanged="GridView_PageIndexChanged">
                <PagerSettings Mode="NumericFirstLast" FirstPageText="首页" LastPageText="末页" />
                <Columns>
                    <asp:TemplateField HeaderText="项目名称">
                        <ItemTemplate><a href='SchedulDetail.aspx?Serial=<%# Eval("Serial") %>'><asp:Label ID="projName" runat="server" Text='<%# Eval("ProjName") %>' /></a></ItemTemplate>
                    </asp:TemplateField>
                    <asp:BoundField DataField="Owner" HeaderText="委托单位" />
                    <asp:BoundField DataField="BizType" HeaderText="业务类型" />
                    <asp:BoundField DataField="AttoType" HeaderText="委托方式" />
                    <asp:BoundField DataField="AttoDate" HeaderText="委托日期" />
                    <asp:BoundField DataField="PlanDate" HeaderText="计划完成日期" />
                    <asp:BoundField DataField="ActuDate" HeaderText="实际完成日期" />
                    <asp:TemplateField HeaderText="经办人">
                        <ItemTemplate><asp:Label ID="lbOp" runat="server" Text='<%# Eval("Name") %>' /></ItemTemplate>
                    </asp:TemplateField>
                    <asp:BoundField DataField="Progress1" HeaderText="最新进度" />
                    <asp:TemplateField HeaderText="状态">
                        <ItemTemplate><asp:Label ID="lbStatus" runat="server" Text='<%# Eval("Status") %>' /></ItemTemplate>
                    </asp:TemplateField>
                    <asp:BoundField DataField="ReportSerial1" HeaderText="报告编号" />
                </Columns>
            </asp:GridView>
            <asp:Label ID="lblCount" runat="server" />
        </div>
    </form>
</body>
</html>
