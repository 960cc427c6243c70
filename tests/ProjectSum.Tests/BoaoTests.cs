/*
 * Tests the import of Boao-exported bill sheets and the reports built from them. Boao writes a
 * workbook in the expected layout from the SongShen (submitted) or ShenHe (audited) row tables.
 * Upload posts that workbook to auditUploadHandler.ashx, and Imported loads both under a fresh
 * report number, submitted first. Tests then call page methods on auditUpload, auditReport and
 * auditCompare, fetch generated workbooks through Downloaded, read cells with Text, and count
 * stored rows with Rows across eight tables for one report number. The failure cases also check
 * that no rows were left behind for their report.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using Xunit;

namespace ProjectSum.Tests
{
    // 博奥组表：导入（auditUpload、auditSheet、auditUploadHandler），单表报表（auditReport），对比报表（auditCompare）
    public class BoaoTests
    {
        /// <summary>
        /// A null number marks a heading row. Boao leaves its first cell empty and makes the whole
        /// row bold.
        /// </summary>
        const string H = null; // 序号为空：粗体标题行

        /// <summary>
        /// The submitted table has two heading levels, a subtotal and a total row, and the import
        /// skips both of those. Its first item name has a second line, and its last amount is text
        /// with a thousands separator, stored as 1500. Eleven rows minus the subtotal and total
        /// give the nine Aaudit rows asserted below.
        /// </summary>
        static readonly object[][] SongShen = {
            new object[] { H, "", "分部分项工程", "", "", "", "" },
            new object[] { H, "", "A.1 土石方工程", "", "", "", "" },
            new object[] { 1, "010101001001", "平整场地\n1.土壤类别：三类土", "m2", 100, 2.5, 250 },
            new object[] { 2, "010101002001", "挖一般土方", "m3", 50, 20, 1000 },
            new object[] { H, "", "分部小计", "", "", "", 1250 },
            new object[] { H, "", "A.4 砌筑工程", "", "", "", "" },
            new object[] { 3, "010401001001", "砖基础", "m3", 10, 400, 4000 },
            new object[] { H, "", "单价措施项目", "", "", "", "" },
            new object[] { H, "", "A.15 脚手架工程", "", "", "", "" },
            new object[] { 4, "011701001001", "综合脚手架", "m2", 100, 15, "1,500" },
            new object[] { H, "", "合计", "", "", "", 6750 } };

        /// <summary>
        /// The audited table drops the brick-foundation item and its subtotal, and lowers two
        /// quantities: 50→40 and 100→90. Together with the submitted table this gives nine paired
        /// T_ABaudit rows, one of them without an audited side.
        /// </summary>
        static readonly object[][] ShenHe = {
            new object[] { H, "", "分部分项工程", "", "", "", "" },
            new object[] { H, "", "A.1 土石方工程", "", "", "", "" },
            new object[] { 1, "010101001001", "平整场地", "m2", 100, 2.5, 250 },
            new object[] { 2, "010101002001", "挖一般土方", "m3", 40, 20, 800 },
            new object[] { H, "", "单价措施项目", "", "", "", "" },
            new object[] { H, "", "A.15 脚手架工程", "", "", "", "" },
            new object[] { 4, "011701001001", "综合脚手架", "m2", 90, 15, 1350 } };

        // 博奥导出表：A1标题合并7列，A2工程名称，第3、4行表头，第5行起为rows {序号, 编码, 名称, 单位, 工程量, 综合单价, 合价}
        static byte[] Boao(string[] sheets, object[][] rows, Action<ISheet> change = null)
        {
            var wb = new XSSFWorkbook();
            ICellStyle bold = wb.CreateCellStyle();
            IFont font = wb.CreateFont();
            font.IsBold = true;
            bold.SetFont(font);
            string[][] head = { new[] { "分部分项工程和单价措施项目清单与计价表" }, new[] { "工程名称：测试工程" },
                new[] { "序号", "项目编码", "项目名称", "计量单位", "工程量", "金额(元)" }, new[] { "", "", "", "", "", "综合单价", "合价" } };
            foreach (string name in sheets)
            {
                ISheet sh = wb.CreateSheet(name);
                // Rows 0–3 hold the title, the project name and the two header rows. GetRow ??
                // CreateRow reuses a row once its first cell has created it.
                for (int r = 0; r < 4; r++)
                    for (int c = 0; c < head[r].Length; c++)
                        (sh.GetRow(r) ?? sh.CreateRow(r)).CreateCell(c).SetCellValue(head[r][c]);
                // The title is merged over A1:G1, and "金额(元)" over F3:G3.
                // WrongLayoutGivesItsMessage replaces the first merge to break the title check.
                sh.AddMergedRegion(new CellRangeAddress(0, 0, 0, 6));
                sh.AddMergedRegion(new CellRangeAddress(2, 2, 5, 6));
                for (int i = 0; i < rows.Length; i++)
                {
                    IRow row = sh.CreateRow(4 + i);
                    for (int c = 0; c < 7; c++)
                    {
                        ICell cell = row.CreateCell(c);
                        // Strings are written as text and other non-null values as numbers. A null
                        // stays an empty cell, which is how H leaves the number blank.
                        if (rows[i][c] is string s) cell.SetCellValue(s);
                        else if (rows[i][c] != null) cell.SetCellValue(Convert.ToDouble(rows[i][c]));
                        if (rows[i][0] == null) cell.CellStyle = bold;
                    }
                }
                // The optional change hook runs on each sheet after it is filled, so it can alter
                // the finished layout.
                change?.Invoke(sh);
            }
            var ms = new MemoryStream();
            wb.Write(ms);
            return ms.ToArray();
        }

        /// <summary>
        /// The sheet list is always "表-08". The kind defaults to 预算, and the settlement test passes
        /// 结算.
        /// </summary>
        static string Upload(Site site, string rep, string table, string text, byte[] file, string kind = "预算") =>
            site.PostFiles("auditUploadHandler.ashx", new { strRepSerial = rep, strProType = kind, strAuditType = table, strAuditText = text, strSheets = "表-08" },
                Site.File("boao.xlsx", file));

        // 一个预算报告编号：先导入送审，再导入审核
        static string Imported(Site site)
        {
            string rep = Db.Unique("BA");
            // The submitted table must be imported before the audited one;
            // AuditedBeforeSubmittedIsRefused shows the reverse order is refused.
            Assert.Equal("文件\"boao.xlsx\"处理成功", Upload(site, rep, "Aaudit", "送审", Boao(new[] { "表-08" }, SongShen)));
            Assert.Equal("文件\"boao.xlsx\"处理成功", Upload(site, rep, "Baudit", "审核", Boao(new[] { "表-08" }, ShenHe)));
            return rep;
        }

        /// <summary>
        /// Sums the row counts for one report number over the import tables. Casting to long
        /// matches the type count(*) returns here.
        /// </summary>
        static long Rows(string rep) => new[] { "Aaudit", "Baudit", "Caudit", "T_ABaudit", "ABaudit", "T_ABCaudit", "ProType", "AuditType" }
            .Sum(t => (long)Db.Scalar("select count(*) from " + t + " where RepSerial=@p0", rep));

        static ISheet Downloaded(Site site, string d)
        {
            Assert.StartsWith("1|", d);
            // The reply is "1|" followed by a file name, which is URL-escaped and fetched under
            // document/. Only the first sheet is returned.
            return WorkbookFactory.Create(new MemoryStream(site.Download("document/" + Uri.EscapeDataString(d.Substring(2))))).GetSheetAt(0);
        }

        /// <summary>
        /// A missing row or cell reads as "". Numeric cells print without a trailing ".0", for
        /// example "40".
        /// </summary>
        static string Text(ISheet sh, int r, int c) => sh.GetRow(r)?.GetCell(c)?.ToString() ?? "";

        [Fact]
        public void ImportSubmittedThenAudited()
        {
            Site site = Site.SignedIn();
            string rep = Imported(site);
            Assert.Equal("1|预算", site.PageMethod("auditUpload.aspx", "bindProType", new { strRepSerial = rep }));
            Assert.Equal("2$送审|审核", site.PageMethod("auditReport.aspx", "bindAuditType", new { strRepSerial = rep }));
            // The project name is taken from A2 without its label, and the report type from the A1
            // title.
            Assert.Equal("测试工程|分部分项工程和单价措施项目清单与计价表", Db.Scalar("select ProjName||'|'||RptType from ProType where RepSerial=@p0", rep));
            // 标题两级（单项工程、分部），小计、合计不读，名称取第一行，数值去掉千位分隔符
            Assert.Equal(9L, Db.Scalar("select count(*) from Aaudit where RepSerial=@p0", rep));
            // Part and SubPart carry a three-digit order prefix, so the first heading at each
            // level is 001. Only the first line of the item name is kept.
            Assert.Equal("001_分部分项工程|001_A.1 土石方工程|250", Db.Scalar("select Part||'|'||SubPart||'|'||Consume from Aaudit where RepSerial=@p0 and Item='平整场地'", rep));
            // The second top-level heading gets 002. A heading row itself has an empty SubPart and
            // Unit.
            Assert.Equal("002_单价措施项目||", Db.Scalar("select Part||'|'||SubPart||'|'||Unit from Aaudit where RepSerial=@p0 and Item='单价措施项目'", rep));
            Assert.Equal("1500", Db.Scalar("select Consume from Aaudit where RepSerial=@p0 and Item='综合脚手架'", rep));
            // 送审与审核对照：砖基础只在送审
            Assert.Equal(9L, Db.Scalar("select count(*) from T_ABaudit where RepSerial=@p0", rep));
            // Only one row has no audited side and a submitted unit: the brick foundation, which
            // is missing from ShenHe.
            Assert.Equal(1L, Db.Scalar("select count(*) from T_ABaudit where RepSerial=@p0 and bId is null and aUnit<>''", rep));
        }

        [Fact]
        public void SheetListAndTable08Message()
        {
            Site site = Site.SignedIn();
            string d = site.PostFiles("auditSheet.ashx", new { strApp = "博奥组表" }, Site.File("a.xlsx", Boao(new[] { "表-01", "表-08", "表-09" }, SongShen)));
            Assert.StartsWith("1|", d);
            // The sheet list comes back as checkboxes, with 表-08 checked and 表-09 offered. 表-01 is
            // not listed at all.
            Assert.Contains("<input type='checkbox' checked='checked' id='表-08' name='sheet' />", d);
            Assert.Contains("id='表-09'", d);
            Assert.DoesNotContain("表-01", d);
            d = site.PostFiles("auditSheet.ashx", new { strApp = "博奥组表" }, Site.File("a.xlsx", Boao(new[] { "表-09" }, SongShen)));
            Assert.StartsWith("-1|", d);
            // Without 表-08 the reply is "-1|" with a message about renaming 表-14 to 表-08.
            Assert.Contains("找不到表-08，请修改表-14名字为表-08", d);
        }

        [Fact]
        public void SingleTableReport()
        {
            Site site = Site.SignedIn();
            string rep = Imported(site);
            // strData joins report, project, kind, audit text and table title with "$".
            ISheet sh = Downloaded(site, site.PageMethod("auditReport.aspx", "setReport",
                new { strData = rep + "$测试工程$预算$审核$分部分项工程和单价措施项目清单与计价表" }));
            Assert.Equal("分部分项工程和单价措施项目清单与计价表", Text(sh, 0, 0));
            Assert.Equal("工程名称：测试工程", Text(sh, 1, 0));
            // F3 shows the chosen audit text.
            Assert.Equal("审核", Text(sh, 2, 5));
            Assert.Equal("|A.1 土石方工程", Text(sh, 5, 0) + "|" + Text(sh, 5, 2));
            // Rows 4–5 are the two headings and rows 6–7 the first two items, so row 7 holds the
            // audited quantities 40 and 800.
            Assert.Equal("2|010101002001|挖一般土方|m3|40|20|800", string.Join("|", Enumerable.Range(0, 7).Select(c => Text(sh, 7, c))));
            // Row 10 is the scaffolding. Its number is 3 because the brick foundation is absent
            // from ShenHe, so numbering runs on without a gap.
            Assert.Equal("3|综合脚手架|1350", Text(sh, 10, 0) + "|" + Text(sh, 10, 2) + "|" + Text(sh, 10, 6));
        }

        [Fact]
        public void SingleTableReport_UserWithOperationLogPast32767()
        {
            Site site = Site.SignedIn("User", 1);
            string rep = Imported(site);
            // A type 'O' record at serial 32767, the largest 16-bit signed value, forces the next
            // report's record to 32768. The test checks setReport still works and records the user
            // there.
            Db.Exec("insert into OpRec(Type,Serial,Id,Op,Remark,OpTs) values('O',32767,@p0,'测试','',now())", site.UserId);
            try
            {
                Assert.DoesNotMatch("^-", site.PageMethod("auditReport.aspx", "setReport", new { strData = rep + "$测试工程$预算$审核$分部分项工程和单价措施项目清单与计价表" }));
                Assert.Equal(site.UserId, Db.Scalar("select Id from OpRec where Type='O' and Serial=32768"));
            }
            finally { Db.Exec("delete from OpRec where Type='O' and Serial>=32767"); }
        }

        [Fact]
        public void ComparisonReport()
        {
            Site site = Site.SignedIn();
            string rep = Imported(site);
            ISheet sh = Downloaded(site, site.PageMethod("auditCompare.aspx", "setReport", new { strData = "预算$" + rep + "$测试工程" }));
            Assert.Equal("工程名称：测试工程", Text(sh, 1, 0));
            // The Roman-style Chinese numerals number the top headings. Columns 2 and 8 hold the
            // submitted and audited names side by side.
            Assert.Equal("一|分部分项工程|分部分项工程", Text(sh, 4, 0) + "|" + Text(sh, 4, 2) + "|" + Text(sh, 4, 8));
            // The brick foundation has no audited name in column 8.
            Assert.Equal("3|砖基础|", Text(sh, 9, 0) + "|" + Text(sh, 9, 2) + "|" + Text(sh, 9, 8));
            Assert.Equal("二|单价措施项目", Text(sh, 10, 0) + "|" + Text(sh, 10, 2));
            Assert.Equal("三|单位工程合计", Text(sh, 13, 0) + "|" + Text(sh, 13, 2));
            Assert.Equal("1|A|分部分项工程和单价措施项目费", Text(sh, 14, 0) + "|" + Text(sh, 14, 1) + "|" + Text(sh, 14, 2));
            IRow total = sh.GetRow(14);
            // Row 14 is the summary. The submitted total is 6750, the audited total
            // 250+800+1350=2400, and the difference 2400−6750=−4350.
            Assert.Equal(new[] { 6750.0, 2400, -4350 }, new[] { 6, 12, 13 }.Select(c => total.GetCell(c).NumericCellValue));
        }

        // 审核缺少分部分项工程，单项工程单价措施项目改号（002→001）只改本报告
        [Fact]
        public void PartRenumberingStaysInItsReport()
        {
            Site site = Site.SignedIn();
            // A normal report is imported first. The second report's audited file starts at the
            // 单价措施项目 heading, because Skip(4) drops the whole 分部分项工程 part.
            string other = Imported(site), rep = Db.Unique("BR");
            Assert.Equal("文件\"boao.xlsx\"处理成功", Upload(site, rep, "Aaudit", "送审", Boao(new[] { "表-08" }, SongShen)));
            Assert.Equal("文件\"boao.xlsx\"处理成功", Upload(site, rep, "Baudit", "审核", Boao(new[] { "表-08" }, ShenHe.Skip(4).ToArray())));
            // The first report's Baudit must still have both part prefixes after the second import
            // renumbers its own parts.
            Assert.Equal("001_分部分项工程,002_单价措施项目", Db.Scalar("select string_agg(distinct Part, ',') from Baudit where RepSerial=@p0", other));
        }

        [Fact]
        public void DeleteOneReport()
        {
            Site site = Site.SignedIn();
            string rep = Imported(site), other = Imported(site);
            Assert.StartsWith("8|", site.PageMethod("auditCompare.aspx", "Delete", new { strRepSerial = rep }));
            Assert.Equal(0L, Rows(rep));
            Assert.NotEqual(0L, Rows(other));
        }

        // 未登录：两页的页面方法都不执行（不清空、不删除、不出报表）
        [Fact]
        public void PageMethodsRefuseAnAnonymousCaller()
        {
            string rep = Imported(Site.SignedIn());
            // Both fields are supplied so every listed method gets the parameter it reads.
            var args = new { strRepSerial = rep, strData = "预算$" + rep + "$测试工程$审核$x" };
            foreach (string m in new[] { "auditCompare.aspx/Empty", "auditCompare.aspx/Delete", "auditCompare.aspx/setReport", "auditReport.aspx/bindRepSerial",
                "auditReport.aspx/bindProType", "auditReport.aspx/bindAuditType", "auditReport.aspx/setReport" })
                Assert.Matches(@"^-1[|$]未登录$", new Site().PageMethod(m.Split('/')[0], m.Split('/')[1], args));
            Assert.NotEqual(0L, Rows(rep));
        }

        [Fact]
        public void EmptyClearsEveryReport()
        {
            Site site = Site.SignedIn();
            string rep = Imported(site);
            Assert.StartsWith("8|", site.PageMethod("auditCompare.aspx", "Empty", new { }));
            // Empty is not limited to one report, so it removes rows imported by any test.
            Assert.Equal(0L, Rows(rep)); // 其他报告的导入数据也一并清空
        }

        [Theory]
        [InlineData(0, "文件格式错误，表格标题行错误")]
        [InlineData(1, "文件格式错误，A2定位不到工程名称")]
        [InlineData(2, "文件格式错误，D3定位不到计量单位")]
        public void WrongLayoutGivesItsMessage(int wrong, string message)
        {
            Site site = Site.SignedIn();
            byte[] file = Boao(new[] { "表-08" }, SongShen, sh =>
            {
                // Case 0 shrinks the title merge to A1:E1, case 1 relabels A2, and case 2 renames
                // the D3 heading.
                if (wrong == 0) { sh.RemoveMergedRegion(0); sh.AddMergedRegion(new CellRangeAddress(0, 0, 0, 4)); }
                if (wrong == 1) sh.GetRow(1).GetCell(0).SetCellValue("项目：测试工程");
                if (wrong == 2) sh.GetRow(2).GetCell(3).SetCellValue("单位");
            });
            string rep = Db.Unique("BF");
            Assert.StartsWith("文件\"boao.xlsx\"处理失败<br>原因：" + message, Upload(site, rep, "Aaudit", "送审", file));
            // A layout failure stores nothing for the report.
            Assert.Equal(0L, Rows(rep));
        }

        [Fact]
        public void AuditedBeforeSubmittedIsRefused()
        {
            Site site = Site.SignedIn();
            string rep = Db.Unique("BO");
            string d = Upload(site, rep, "Baudit", "审核", Boao(new[] { "表-08" }, ShenHe));
            Assert.Contains("前面导入的数据找不到相关的项目名称，请确认是否已导入前表", d);
            // The message names the missing earlier pair, submitted-audited.
            Assert.Contains("送审-审核", d);
            Assert.Equal(0L, Rows(rep));
        }

        [Fact]
        public void DuplicateCodeAndNameIsRefused()
        {
            Site site = Site.SignedIn();
            // The added row repeats the code and the first name line of 挖一般土方. It differs only in
            // its second line, which the import drops, so code and name collide.
            object[][] rows = SongShen.Take(4).Concat(new[] { new object[] { 3, "010101002001", "挖一般土方\n2.挖土深度：2m", "m3", 5, 25, 125 } }).ToArray();
            string d = Upload(site, Db.Unique("BD"), "Aaudit", "送审", Boao(new[] { "表-08" }, rows));
            // The duplicate is reported as part - subpart - code - name.
            Assert.Contains("以下项目编码和项目名称重复，请检查导入文件<br>分部分项工程 - A.1 土石方工程 - 010101002001 - 挖一般土方", d);
        }

        // 对比分析表原样交给核增减详情（addMinusHandler）：模板表头可读，逐条写出审核-送审的核减
        [Theory]
        [InlineData("预算")]
        [InlineData("结算")]
        public void ComparisonGoesIntoIncreaseDecreaseDetails(string kind)
        {
            Site site = Site.SignedIn();
            string rep = kind == "预算" ? Imported(site) : Db.Unique("BJ");
            // Settlement uses three tables: contract, submitted and audited. The contract uses the
            // audited rows, so only audited-minus-submitted shows changes.
            if (kind == "结算") // 合同同审核：只有审核-送审有增减
            {
                Assert.Equal("文件\"boao.xlsx\"处理成功", Upload(site, rep, "Aaudit", "合同", Boao(new[] { "表-08" }, ShenHe), kind));
                Assert.Equal("文件\"boao.xlsx\"处理成功", Upload(site, rep, "Baudit", "送审", Boao(new[] { "表-08" }, SongShen), kind));
                Assert.Equal("文件\"boao.xlsx\"处理成功", Upload(site, rep, "Caudit", "审核", Boao(new[] { "表-08" }, ShenHe), kind));
            }
            string d = site.PageMethod("auditCompare.aspx", "setReport", new { strData = kind + "$" + rep + "$测试工程" });
            Assert.StartsWith("1|", d);
            byte[] file = site.Download("document/" + Uri.EscapeDataString(d.Substring(2)));
            // Threshold 0 lists every change in the details file.
            string html = site.PostFiles("addMinusHandler.ashx", new { strThreshold = "0" }, Site.File("对比.xlsx", file));
            Assert.Contains("工程" + kind + "</span>）处理成功", html);
            // The link in the answer is HTML-decoded before download.
            string txt = Encoding.UTF8.GetString(site.Download(WebUtility.HtmlDecode(Regex.Match(html, "href='([^']+)'").Groups[1].Value)));
            // The item goes from 50×20=1000 to 40×20=800, a decrease of 200.
            Assert.Contains("1、挖一般土方：送审工程量50m3，送审单价20.00元/m3；审核工程量为40m3，审核单价20.00元/m3。此项核减200.00元。", txt);
            Assert.Contains("2、砖基础：送审工程量10m3，送审单价400.00元/m3；审核工程量为0m3。此项核减4000.00元。", txt);
            // The total is −200 for earthwork, −4000 for brick and −150 for scaffolding
            // (1500→1350), giving −4350.
            Assert.Contains("合计：-4350.00元", txt);
        }
    }
}
