<%@ Page Language="C#" AutoEventWireup="true" Inherits="ProjectSum.DReport" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>费用汇总表</title>
</head>
<body>
    <h3>工程造价咨询费用汇总表</h3>
    <table>
        <tr><td>开票：</td><td><select id="Request" onchange="bindOwner()"><option>待开票</option><option>未开票</option><option>已开票</option></select></td></tr>
        <tr><td>项目类别：</td><td><select id="ProType" onchange="bindOwner()"><option>全部</option><option>工程</option><option>货物</option><option>服务</option></select></td></tr>
        <tr><td>状态：</td><td><select id="ProStatus" onchange="bindOwner()"><option>全部</option><option>激活</option><option>取消</option></select></td></tr>
        <tr><td>年份：</td><td><select id="Year" onchange="bindOwner()"></select></td></tr>
        <tr><td>委托单位：</td><td><select id="Owner" multiple="multiple" size="12" style="min-width:240px" onchange="relative()"></select><br />（选一个单位时同时选中同一单位编号的关联单位；按Ctrl可多选）</td></tr>
        <tr><td></td><td><input type="button" value="生成汇总表" onclick="report()" /></td></tr>
    </table>
    <div id="msg"></div>
    <script type="text/javascript">
        function $(id) { return document.getElementById(id); }
        function call(url, args, done, quiet) {
            var xhr = new XMLHttpRequest();
            xhr.open("POST", url, true);
            xhr.setRequestHeader("Content-Type", "application/json; charset=utf-8");
            xhr.onload = function () {
                var r = JSON.parse(xhr.responseText).d, i = r.indexOf("|");
                if (parseInt(r.substring(0, i)) > 0) done(r.substring(i + 1));
                else if (!quiet) $("msg").innerHTML = r.substring(i + 1) || "没有数据";
            };
            xhr.send(JSON.stringify(args));
        }
        function bindOwner() {
            $("Owner").innerHTML = "";
            var p = [$("Request").value, $("ProType").value, $("ProStatus").value, $("Year").value];
            call("DReport.aspx/bindOwner", { strParm: p.join("|") }, function (s) { $("msg").innerHTML = ""; $("Owner").innerHTML = s; });
        }
        call("PReport.aspx/bindYear", {}, function (s) { $("Year").innerHTML = s; bindOwner(); });
        function relative() {
            var o = $("Owner");
            if (o.selectedOptions.length != 1) return;
            call("DReport.aspx/getRelative", { strOwner: o.value, strRequest: $("Request").value }, function (s) {
                s.split(",").forEach(function (name) {
                    var opt = Array.prototype.filter.call(o.options, function (x) { return x.text == name; })[0];
                    if (!opt) { opt = new Option(name); o.add(opt); }
                    opt.selected = true;
                });
            }, true);
        }
        function report() {
            var owners = Array.prototype.map.call($("Owner").selectedOptions, function (x) { return x.text; });
            if (owners.length == 0) { $("msg").innerHTML = "请选择委托单位"; return; }
            var p = [owners.join(","), $("Request").value, $("ProType").value, $("ProStatus").value, $("Year").value];
            $("msg").innerHTML = "正在生成……";
            call("DReport.aspx/setReport", { strParm: p.join("$") }, function (f) {
                $("msg").innerHTML = "<a href='Document/" + encodeURIComponent(f) + "' download>" + f + "</a>";
            });
        }
    </script>
</body>
</html>
