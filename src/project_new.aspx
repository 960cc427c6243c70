<%@ Page Language="C#" AutoEventWireup="true" Inherits="ProjectSum.projectNew" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>新建项目</title>
</head>
<body>
    <h3>新建项目</h3>
    <form id="form1" runat="server" onsubmit="return false;">
        <div>从文件读取（审核报告.docx、定案单.xlsx、造价软件导出的.xls/.xlsx）：<input type="file" id="files" multiple="multiple" onchange="importFiles()" /></div>
        <table>
            <tr><td>项目名称：</td><td><input type="text" id="ProjectName" size="60" /></td></tr>
            <tr><td>委托单位：</td><td><select id="Owner"></select></td></tr>
            <tr><td>业务类型：</td><td><select id="BizType"></select></td></tr>
            <tr><td>委托日期：</td><td><input type="text" id="AttorneyDate" /></td></tr>
            <tr><td>报告日期：</td><td><input type="text" id="ReportDate" /></td></tr>
            <tr><td>报告编号：</td><td><input type="text" id="ReportSerial" value="<%= getReportSerial() %>" /></td></tr>
            <tr><td>送审金额：</td><td><input type="text" id="Submit" value="0" />元</td></tr>
            <tr><td>审定金额：</td><td><input type="text" id="Approve" value="0" />元</td></tr>
            <tr><td>造价咨询费：</td><td><input type="text" id="Cost" value="0" />元 <label><input type="checkbox" id="BillPlan" />按公式计算</label> 公式：<input type="text" id="Formula" /></td></tr>
            <tr><td>委托方式：</td><td><select id="AttorneyType"><option>总局委托</option><option>自主委托</option></select></td></tr>
            <tr><td>OA日期：</td><td><input type="text" id="OADate" /></td></tr>
            <tr><td>归档：</td><td><select id="Archive"><option>未归档</option><option>已归档</option></select></td></tr>
            <tr><td>开票：</td><td><select id="Request"><option>未开票</option><option>待开票</option><option>已开票</option></select></td></tr>
            <tr><td>项目类型：</td><td><select id="ProType"><option>工程</option><option>货物</option><option>服务</option></select></td></tr>
            <tr><td>负责人：</td><td><select id="Op"></select></td></tr>
            <tr><td></td><td><label><input type="checkbox" id="Mail" />发邮件（制作快递单）</label></td></tr>
            <tr><td></td><td><input type="button" value="保存" onclick="save()" /></td></tr>
        </table>
        <div id="msg" style="color:red;white-space:pre-line"></div>
    </form>
    <script type="text/javascript">
        function $(id) { return document.getElementById(id); }
        function call(method, args, done) {
            var xhr = new XMLHttpRequest();
            xhr.open("POST", "project_new.aspx/" + method, true);
            xhr.setRequestHeader("Content-Type", "application/json; charset=utf-8");
            xhr.onload = function () { done(JSON.parse(xhr.responseText).d); };
            xhr.send(JSON.stringify(args));
        }
        function bind(method, id, value) {
            call(method, {}, function (r) {
                var i = r.indexOf("|");
                if (parseInt(r) < 0) $("msg").innerHTML = r.substring(i + 1);
                else { $(id).innerHTML = r.substring(i + 1); if (value) $(id).value = value; }
            });
        }
        bind("bindOwner", "Owner");
        bind("bindBizType", "BizType");
        bind("bindOp", "Op", "<%= HttpUtility.JavaScriptStringEncode((string)Session["USERID"]) %>");

        function save() {
            var ids = ["ProjectName", "Owner", "BizType", "AttorneyDate", "ReportDate", "ReportSerial", "Submit", "Approve", "BillPlan",
                "Cost", "AttorneyType", "OADate", "Archive", "Request", "ProType", "Formula", "Op"];
            var a = [];
            for (var i = 0; i < ids.length; i++)
                a.push(ids[i] == "BillPlan" ? ($("BillPlan").checked ? "1" : "0") : $(ids[i]).value);
            var op = $("Op");
            a.push(op.selectedIndex < 0 ? "" : op.options[op.selectedIndex].text);
            a.push($("Mail").checked ? "1" : "0");
            call("InsertData", { strDatas: a.join("|") }, function (r) {
                $("msg").innerHTML = r.substring(r.indexOf("|") + 1);
            });
        }

        // 读取文件：结果为 n$$$类型$$结果$$数据##…（审核报告、定案单、其它）
        function setSel(id, v, label) {
            $(id).value = v;
            return $(id).value == v ? "" : label + "“" + v + "”不在列表中\n";
        }
        function importFiles() {
            var fd = new FormData(), fs = $("files").files;
            if (fs.length == 0) return;
            for (var i = 0; i < fs.length; i++) fd.append("file" + i, fs[i]);
            $("msg").innerHTML = "正在读取…";
            var xhr = new XMLHttpRequest();
            xhr.open("POST", "importHandler.ashx", true);
            xhr.onload = function () {
                var r = xhr.responseText.split("$$$"), note = "";
                if (r[0] != "1") { $("msg").textContent = r[1] || xhr.responseText; return; }
                var parts = r[1].split("##");
                for (var k = 0; k < parts.length; k++) {
                    var p = parts[k].split("$$");
                    if (p[0] != "1") continue;
                    if (p[1] != "1") { note += p[2] + "\n"; continue; }
                    var d = p[2].split("|");
                    if (k == 0) {
                        $("ReportSerial").value = d[0];
                        note += setSel("BizType", d[1], "业务类型");
                        $("ProjectName").value = d[2];
                        note += setSel("Owner", d[3], "委托单位");
                        $("AttorneyDate").value = d[4];
                        $("Submit").value = d[5].replace(/,/g, "");
                        $("Approve").value = d[6].replace(/,/g, "");
                        $("ReportDate").value = d[7];
                        note += "造价公司：" + d[8] + "\n";
                    } else if (k == 1) {
                        $("Submit").value = d[0];
                        $("Approve").value = d[1];
                        $("ProjectName").value = d[2];
                    } else {
                        note += setSel("BizType", d[2], "业务类型");
                        note += "文件共" + d[0] + "页，" + d[1] + "\n";
                    }
                }
                $("msg").textContent = "读取完成\n" + note;
            };
            xhr.send(fd);
        }
    </script>
</body>
</html>
