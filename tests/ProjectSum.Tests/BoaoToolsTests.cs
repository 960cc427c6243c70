/*
 * Tests the Boao tool handlers, which take an uploaded workbook and answer with HTML holding a
 * download link. Sheet writes literal rows and merges into a workbook, and Bill and Norm use it to
 * lay out the bill and quota sheets these handlers read. Bytes serializes a workbook for upload.
 * Download follows the document link in an answer, and Text and Row read cells from the result.
 * Besides successful runs, the tests cover format messages, the spreadsheet-extension check and
 * HTML encoding of names echoed from the upload.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using Xunit;

namespace ProjectSum.Tests
{
    // Boao tools: de-duplication (auditSlimHandler), old de-duplication (auditProcessHandler), increase/decrease details (addMinusHandler).
    public class BoaoToolsTests
    {
        // A sheet from rows (a string starting with * is bold); merges are {firstRow, lastRow, firstCol, lastCol}.
        static void Sheet(IWorkbook wb, string name, object[][] rows, params int[][] merges)
        {
            // Each call adds its own bold style and font to the workbook.
            ISheet s = wb.CreateSheet(name);
            ICellStyle bold = wb.CreateCellStyle();
            IFont font = wb.CreateFont();
            font.IsBold = true;
            bold.SetFont(font);
            for (int r = 0; r < rows.Length; r++)
            {
                IRow row = s.CreateRow(r);
                for (int c = 0; c < rows[r].Length; c++)
                {
                    // Only double and string values create cells. Null leaves the cell absent, so
                    // an int would also be skipped.
                    if (rows[r][c] is double d) row.CreateCell(c).SetCellValue(d);
                    else if (rows[r][c] is string t)
                    {
                        ICell cell = row.CreateCell(c);
                        // A leading "*" is removed from the text and makes the cell bold.
                        cell.SetCellValue(t.TrimStart('*'));
                        if (t.StartsWith("*")) cell.CellStyle = bold;
                    }
                }
            }
            // Each merge is given inclusively as first row, last row, first column, last column.
            foreach (int[] m in merges) s.AddMergedRegion(new CellRangeAddress(m[0], m[1], m[2], m[3]));
        }

        static byte[] Bytes(IWorkbook wb)
        {
            var ms = new MemoryStream();
            wb.Write(ms);
            return ms.ToArray();
        }

        // 清单 layout: title over 7 columns, 工程名称 in A2, two header rows, headings bold without 序号.
        static void Bill(IWorkbook wb, string name, string a2, int titleCols = 7)
        {
            // Rows are: 0 title, 1 A2, 2–3 headers, 4–5 bold headings, 6 item, 7 a plain note row
            // without a number, 8 heading, 9 item. titleCols sets the title merge width, and 5
            // triggers the title error.
            Sheet(wb, name, new[] {
                new object[] { "分部分项工程和单价措施项目清单与计价表" },
                new object[] { a2 },
                new object[] { "序号", "项目编码", "项目名称", "计量单位", "工程量", "金额(元)" },
                new object[] { null, null, null, null, null, "综合单价", "合价" },
                new object[] { null, null, "*土建工程" },
                new object[] { null, null, "*土石方工程" },
                new object[] { "1", "010101001001", "挖一般土方\n1.土壤类别：三类", "m3", 100.0, 25.5, 2550.0 },
                new object[] { null, null, "说明" },
                new object[] { null, null, "*砌筑工程" },
                new object[] { "2", "010401001001", "砖基础", "m3", 10.0, 400.0, 4000.0 } },
                new[] { 0, 0, 0, titleCols - 1 }, new[] { 1, 1, 0, 6 }, new[] { 2, 3, 0, 0 }, new[] { 2, 3, 1, 1 },
                new[] { 2, 3, 2, 2 }, new[] { 2, 3, 3, 3 }, new[] { 2, 3, 4, 4 }, new[] { 2, 2, 5, 6 });
        }

        // 定额 layout: title over 12 columns; only bold names are read, "一、…" and "…工程" without unit are headings.
        static void Norm(IWorkbook wb, string name, string b3)
        {
            // b3 is the B3 heading, and "名称" instead of "定额名称" is refused. The non-bold "人工" row
            // under the first item is not read.
            Sheet(wb, name, new[] {
                new object[] { "单位工程定额计价表" },
                new object[] { "工程名称：测试工程" },
                new object[] { "定额编号", b3, "单位", "工程量", "单价", "合价" },
                new object[] { null, "*一、土石方" },
                new object[] { "A1-1", "*人工挖土方", "100m3", 1.0, 2000.0, 2000.0 },
                new object[] { null, "人工", "工日", 10.0 },
                new object[] { null, "*二、砌筑" },
                new object[] { null, "*砌筑工程" },
                new object[] { "A3-1", "*砖基础", "10m3", 1.0, 4000.0, 4000.0 } },
                new[] { 0, 0, 0, 11 }, new[] { 1, 1, 0, 11 });
        }

        static string Text(ISheet s, int r, int c)
        {
            ICell cell = s.GetRow(r)?.GetCell(c);
            // Numeric cells print through double.ToString, so 100.0 reads "100". Any other cell
            // reads as its string value.
            return cell == null ? "" : cell.CellType == CellType.Numeric ? cell.NumericCellValue.ToString() : cell.StringCellValue;
        }

        /// <summary>
        /// Joins the first seven columns with "|" so a whole row can be compared at once.
        /// </summary>
        static string Row(ISheet s, int r) => string.Join("|", Enumerable.Range(0, 7).Select(c => Text(s, r, c)));

        // The link the handler returned, downloaded.
        static byte[] Download(Site site, string html)
        {
            // Takes the first href under document/. The answer is shown as the message when there
            // is none.
            Match m = Regex.Match(html, "href='(document/[^']+)'");
            Assert.True(m.Success, html);
            return site.Download(WebUtility.HtmlDecode(m.Groups[1].Value));
        }

        [Fact]
        public void DeDuplication_ListsSheets_ReadsBothLayouts_AndLinkDownloads()
        {
            var site = Site.SignedIn();
            var wb = new XSSFWorkbook();
            Bill(wb, "表-08 分部分项", "工程名称：测试工程");
            Norm(wb, "表-09 定额", "定额名称");
            byte[] file = Bytes(wb);
            string list = site.PostFiles("auditSheet.ashx", new { strApp = "博奥除冗" }, Site.File("slim.xlsx", file));
            Assert.StartsWith("1|", list);
            // The list for 博奥除冗 offers 表-09 定额, which is not named 表-08.
            Assert.Contains("id='表-09 定额'", list);

            // Both sheets are processed into one output sheet.
            string html = site.PostFiles("auditSlimHandler.ashx", new { strAuditType = "送审", strAuditText = "送审", strSheets = "表-08 分部分项,表-09 定额" },
                Site.File("slim.xlsx", file));
            Assert.Contains("处理成功", html);
            ISheet s = new XSSFWorkbook(new MemoryStream(Download(site, html))).GetSheetAt(0);
            Assert.Equal("分部分项工程和单价措施项目清单与计价表", Text(s, 0, 0));
            Assert.Equal("工程名称：测试工程", Text(s, 1, 0));
            Assert.Equal("送审", Text(s, 2, 5));
            // Only the first line of the item name is kept.
            Assert.Equal("1|010101001001|挖一般土方|m3|100|25.5|2550", Row(s, 6));
            Assert.Equal("||土建工程||||", Row(s, 4));
            // Column C from row 4 to the last row: bill headings and items, then quota headings
            // and bold names. The bill's note row and the non-bold "人工" row are dropped.
            Assert.Equal(new[] { "土建工程", "土石方工程", "挖一般土方", "砌筑工程", "砖基础", "一、土石方", "人工挖土方", "二、砌筑", "砌筑工程", "砖基础" },
                Enumerable.Range(4, s.LastRowNum - 3).Select(r => Text(s, r, 2)).ToArray());
            // The quota item continues the numbering at 3 after the two bill items, and its quota
            // code goes in column B.
            Assert.Equal("3|A1-1|人工挖土方|100m3|1|2000|2000", Row(s, 10));

            wb = new XSSFWorkbook();
            Norm(wb, "表-08", "名称");
            html = site.PostFiles("auditSlimHandler.ashx", new { strAuditType = "送审", strAuditText = "送审", strSheets = "表-08" }, Site.File("bad.xlsx", Bytes(wb)));
            Assert.Contains("文件格式错误，B3定位不到定额名称", html);
        }

        [Fact]
        public void OldDeDuplication_WritesFromTemplate_AndWrongTitleOrA2GivesFormatMessage()
        {
            var site = Site.SignedIn();
            var wb = new XSSFWorkbook();
            Bill(wb, "表-08", "工程名称：测试工程");
            string html = site.PostFiles("auditProcessHandler.ashx", new { strTable = "审核", strType = "qingdan", strSheets = "表-08" }, Site.File("旧除冗.xlsx", Bytes(wb)));
            Assert.Contains("处理成功", html);
            // The link name is built from the table text and the file name.
            Assert.Contains("审核_旧除冗_", html);
            IWorkbook result = new XSSFWorkbook(new MemoryStream(Download(site, html)));
            ISheet s = result.GetSheet("表-08");
            Assert.Equal("工程名称：测试工程", Text(s, 1, 0));
            // The header row keeps its labels, with the table text in F3.
            Assert.Equal("项目编码|项目名称|审核", Text(s, 2, 1) + "|" + Text(s, 2, 2) + "|" + Text(s, 2, 5));
            Assert.Equal("||土建工程||||", Row(s, 4));
            Assert.Equal("1|010101001001|挖一般土方|m3|100|25.5|2550", Row(s, 6));
            Assert.Equal("2|010401001001|砖基础|m3|10|400|4000", Row(s, 8));

            wb = new XSSFWorkbook();
            Bill(wb, "表-08", "工程名称：测试工程", 5);
            html = site.PostFiles("auditProcessHandler.ashx", new { strTable = "审核", strType = "qingdan", strSheets = "表-08" }, Site.File("title.xlsx", Bytes(wb)));
            Assert.Contains("文件格式错误，表格标题行错误", html);
            wb = new XSSFWorkbook();
            Bill(wb, "表-08", "项目：测试工程");
            html = site.PostFiles("auditProcessHandler.ashx", new { strTable = "审核", strType = "qingdan", strSheets = "表-08" }, Site.File("a2.xlsx", Bytes(wb)));
            Assert.Contains("文件格式错误，A2定位不到工程名称", html);
        }

        [Fact]
        public void OldDeDuplication_NormMode_NameWithHashGivesWorkingLink()
        {
            var site = Site.SignedIn();
            var wb = new XSSFWorkbook();
            Norm(wb, "表-09", "定额名称");
            string html = site.PostFiles("auditProcessHandler.ashx", new { strTable = "送审", strType = "dinge", strSheets = "表-09" }, Site.File("3#楼定额.xlsx", Bytes(wb)));
            // "#" is removed from the file name in the link, so the download path stays usable.
            Assert.Contains("送审_3楼定额_", html);
            // Row 5 of the output, column C, holds the quota item.
            Assert.Equal("人工挖土方", Text(new XSSFWorkbook(new MemoryStream(Download(site, html))).GetSheet("表-09"), 5, 2));
        }

        // Only .xls/.xlsx names are saved and processed; names with '#' and several dots still work.
        [Fact]
        public void Uploads_TakeOnlySpreadsheetExtensions()
        {
            var site = Site.SignedIn();
            var wb = new XSSFWorkbook();
            Bill(wb, "表-08", "工程名称：测试工程");
            byte[] file = Bytes(wb);
            // One field set carries what each of the five handlers reads.
            var fields = new { strApp = "博奥除冗", strThreshold = "0", strTable = "审核", strType = "qingdan", strSheets = "表-08",
                strRepSerial = Db.Unique("BX"), strProType = "预算", strAuditType = "Aaudit", strAuditText = "送审" };
            foreach (string h in new[] { "addMinusHandler.ashx", "auditProcessHandler.ashx", "auditSheet.ashx", "auditSlimHandler.ashx", "auditUploadHandler.ashx" })
                Assert.Contains("文件格式错误，只能上传.xls或.xlsx文件", site.PostFiles(h, fields, Site.File("清单.xlsx.txt", file)));
            // A name with "#" and several dots is accepted when it ends in .xlsx.
            Assert.Contains("处理成功", site.PostFiles("auditProcessHandler.ashx", fields, Site.File("3#楼.清单.v2.xlsx", file)));
        }

        // File, sheet and form names are shown encoded, on success and on failure.
        [Fact]
        public void Answers_EncodeNamesFromTheUpload()
        {
            var site = Site.SignedIn();
            IWorkbook good = new XSSFWorkbook(), badTitle = new XSSFWorkbook();
            Bill(good, "表-08<b>", "工程名称：测试工程");
            Bill(badTitle, "表-08<b>", "工程名称：测试工程", 5);
            var fields = new { strApp = "博奥除冗", strAuditType = "<b>送审", strAuditText = "送审", strTable = "<b>审核", strType = "qingdan", strSheets = "表-08<b>" };
            foreach (string h in new[] { "auditSheet.ashx", "auditSlimHandler.ashx", "auditProcessHandler.ashx" })
                foreach (byte[] file in new[] { Bytes(good), Bytes(badTitle), new byte[1] })
                {
                    string html = site.PostFiles(h, fields, Site.File("<b>x.xlsx", file));
                    Assert.Contains("&lt;b&gt;", html);
                    // No answer contains the raw tag. It must appear only encoded.
                    Assert.DoesNotContain("<b>", html);
                }
        }

        [Fact]
        public void IncreaseDecreaseDetails_TxtLinkDownloadsWithEachChange()
        {
            var site = Site.SignedIn();
            var wb = new XSSFWorkbook();
            // The sheet has a title merged over A–J, a project row, two header rows, three items
            // and a total row. The submitted and audited headings each span two columns.
            Sheet(wb, "对比表", new[] {
                new object[] { "预算对比表" },
                new object[] { "工程名称：测试工程" },
                new object[] { "序号", "项目名称", "计量单位", "工程量", "送审", null, "审核", null, "核增/减", "备注" },
                new object[] { null, null, null, null, "综合单价", "合价", "综合单价", "合价" },
                new object[] { "1", "挖土方", "m3", 100.0, 10.0, 1000.0, 12.0, 1200.0, 200.0, "单价调整" },
                new object[] { "2", "砌砖墙", "m3", 50.0, 300.0, 15000.0, 280.0, 14000.0, -1000.0, "单价核减" },
                new object[] { "3", "抹灰", "m2", 20.0, 5.0, 100.0, 5.0, 100.0, 0.0 },
                new object[] { "合计" } },
                new[] { 0, 0, 0, 9 }, new[] { 2, 2, 4, 5 }, new[] { 2, 2, 6, 7 });
            // With threshold 500, the 200 increase falls below it and is only summed. The 1000
            // decrease is listed with its remark as the reason. The 0 row counts as no change.
            string html = site.PostFiles("addMinusHandler.ashx", new { strThreshold = "500" }, Site.File("对比表.xlsx", Bytes(wb)));
            Assert.Contains("工程预算", html);
            // The link name includes the signed-in user's id.
            Assert.Contains("对比表_核增减详情_" + site.UserId, html);
            string txt = System.Text.Encoding.UTF8.GetString(Download(site, html));
            Assert.Contains("1、砌砖墙：送审工程量50m3，送审单价300.00元/m3；审核工程量为50m3，审核单价280.00元/m3。此项核减1000.00元。核减原因：单价核减。", txt);
            Assert.DoesNotContain("此项核增", txt);
            Assert.Contains("核增＜500元：200.00元", txt);
            // The total is 200 − 1000 = −800.
            Assert.Contains("合计：-800.00元", txt);
            Assert.Contains("（三）没有增减：共1条记录", txt);
        }
    }
}
