<%@ Page Language="C#" AutoEventWireup="true" Inherits="ProjectSum.MoneySubmit" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>开票请款</title>
</head>
<body>
    <h3>开票申请与请款函</h3>
    <table>
        <tr><td>年份：</td><td><select id="Year" onchange="bindOwner()"></select></td></tr>
        <tr><td>委托单位：</td><td><select id="Owner"></select></td></tr>
        <tr><td>开票：</td><td><select id="Request"><option>待开票</option><option>未开票</option><option>已开票</option></select></td></tr>
        <tr><td>委托方式：</td><td><select id="AttorneyType"><option>全部</option><option>总局委托</option><option>自主委托</option></select></td></tr>
        <tr><td>排序：</td><td><select id="Order"><option value="0">按报告编号</option><option value="1">按业务类型</option></select></td></tr>
        <tr><td></td><td><input type="button" value="生成开票申请和请款函" onclick="report()" /></td></tr>
    </table>
    <div id="msg"></div>
    <script type="text/javascript">
        function $(id) { return document.getElementById(id); }
        function call(url, args, done) {
            var xhr = new XMLHttpRequest();
            xhr.open("POST", url, true);
            xhr.setRequestHeader("Content-Type", "application/json; charset=utf-8");
            xhr.onload = function () {
                var r = JSON.parse(xhr.responseText).d, i = r.indexOf("|");
                if (parseInt(r.substring(0, i)) > 0) done(r.substring(i + 1));
                else $("msg").innerHTML = r.substring(i + 1) || "没有数据";
            };
            xhr.send(JSON.stringify(args));
        }
        function bindOwner() {
            $("Owner").innerHTML = "";
            call("MoneySubmit.aspx/bindOwner", { strYear: $("Year").value }, function (s) { $("msg").innerHTML = ""; $("Owner").innerHTML = s; });
        }
        call("PReport.aspx/bindYear", {}, function (s) { $("Year").innerHTML = s; bindOwner(); });
        function link(f) { return "<a href='Document/" + encodeURIComponent(f) + "' download>" + f + "</a>"; }
        function report() {
            var p = [$("Owner").value, $("Request").value, $("AttorneyType").value, $("Year").value, $("Order").value];
            $("msg").innerHTML = "正在生成……";
            call("MoneySubmit.aspx/setReport", { strData: p.join("$") }, function (s) {
                $("msg").innerHTML = s.split("#").map(link).join("<br />");
            });
        }
    </script>
</body>
</html>
