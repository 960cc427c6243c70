<%@ Page Language="C#" AutoEventWireup="true" Inherits="ProjectSum.Lable" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>快递标签</title>
    <style>
        th, td { font-size: 13px; padding: 2px 4px; }
    </style>
</head>
<body>
    <h3>快递标签（最近14条）</h3>
    <form id="form1" runat="server" onsubmit="return false;">
        <asp:GridView ID="GridView1" runat="server" AutoGenerateColumns="false" AllowPaging="false"
            OnRowDataBound="GridView1_RowDataBound" EmptyDataText="没有快递记录">
            <Columns>
                <asp:TemplateField HeaderText="选择"><ItemTemplate><input type="checkbox" name="Serial" value='<%# Eval("Serial") %>' /></ItemTemplate></asp:TemplateField>
                <asp:BoundField DataField="Serial" HeaderText="序号" />
                <asp:BoundField DataField="ProjectName" HeaderText="项目名称" />
                <asp:BoundField DataField="Owner" HeaderText="委托单位" />
                <asp:BoundField DataField="ReportSerial" HeaderText="报告编号" />
                <asp:BoundField DataField="Id" HeaderText="单位编号" />
                <asp:BoundField DataField="Address" HeaderText="收件地址" />
                <asp:BoundField DataField="Name" HeaderText="收件人" />
                <asp:BoundField DataField="Phone" HeaderText="联系电话" />
            </Columns>
        </asp:GridView>
        <input type="button" value="生成快递标签" onclick="report()" />
    </form>
    <div id="msg"></div>
    <script type="text/javascript">
        function $(id) { return document.getElementById(id); }
        function report() {
            var s = Array.prototype.map.call(document.querySelectorAll("input[name=Serial]:checked"), function (x) { return x.value; });
            if (s.length == 0) { $("msg").innerHTML = "请选择项目"; return; }
            $("msg").innerHTML = "正在生成……";
            var xhr = new XMLHttpRequest();
            xhr.open("POST", "Lable.aspx/setReport", true);
            xhr.setRequestHeader("Content-Type", "application/json; charset=utf-8");
            xhr.onload = function () {
                var r = JSON.parse(xhr.responseText).d, i = r.indexOf("|"), f = r.substring(i + 1);
                $("msg").innerHTML = parseInt(r.substring(0, i)) > 0 ? "<a href='Document/" + encodeURIComponent(f) + "' download>" + f + "</a>" : (f || "没有数据");
            };
            xhr.send(JSON.stringify({ strSerial: s.join(",") }));
        }
    </script>
</body>
</html>
