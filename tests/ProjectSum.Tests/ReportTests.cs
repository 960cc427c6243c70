/*
 * Covers the admin-only report pages: seed Owner and TaiZhang rows directly with Db, call a report
 * page method, download the file it names from Document/, and open it with NPOI to check cells,
 * formulas, comments and text. Row writes a ledger row with fixed defaults and returns its Serial;
 * Clean removes everything seeded under one owner Id in a finally block. Value evaluates a cell's
 * formula, and Logged checks the OpRec type R entry that a report writes. Replies are "code|file
 * name", so Substring(2) yields the file name when the code has a single digit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NPOI.SS.UserModel;
using NPOI.XWPF.Extractor;
using NPOI.XWPF.UserModel;
using ICell = NPOI.SS.UserModel.ICell;
using Xunit;

namespace ProjectSum.Tests
{
    // Reports: stamping ledger, fee statement (and ToolKit.getCostFormula through it), invoice request and payment letter, courier labels.
    public class ReportTests
    {
        /// <summary>
        /// One Random shared by every test in the class. Random is not thread-safe, so NewId locks
        /// on it.
        /// </summary>
        static readonly Random Rnd = new Random();

        /// <summary>
        /// Ids fall between 100000000 and 1999999999, kept apart from the smaller ids used by
        /// seeding elsewhere.
        /// </summary>
        static int NewId() { lock (Rnd) return Rnd.Next(100000000, 2000000000); }

        /// <summary>
        /// Owners seeded under one Id with different Serial values belong together: getRelative for
        /// the first returns the second, and Clean removes them all at once.
        /// </summary>
        static string Owner(int id, int serial, string name)
        {
            Db.Exec("insert into Owner(Id,Serial,Name,TaxNum,Address,Phone,BankAccount,BankName) values(@p0,@p1,@p2,'91450000MA5','南宁市民族大道1号','0771-1234567','4500123','工商银行')", id, serial, name);
            return name;
        }

        // a ledger row (待开票, 已归档); the report number carries a 12-character prefix before the year
        static int Row(string owner, string project, string biz, string submit, string approve, string billPlan, string cost, string reportSerial)
        {
            // Serial is taken as max+1 inside the same insert and handed back by returning.
            // StampDate takes its year from characters 12 to 15 of the report number, so
            // "IXLERIO-H13-2078-001" gives "2078-03-05".
            return Convert.ToInt32(Db.Scalar("insert into TaiZhang(Serial,ProjectName,Owner,BizType,ReportSerial,Submit,Approve,BillPlan,Cost,AttorneyType,Archive,Request,ProType,ProStatus,Zjy,Zjs,StampDate,Op) "
                + "select coalesce(max(Serial),0)+1,@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p7,'总局委托','已归档','待开票','工程','激活','李工','王工',@p8,'admin' from TaiZhang returning Serial",
                project, owner, biz, reportSerial, submit, approve, billPlan, cost, reportSerial.Substring(12, 4) + "-03-05"));
        }

        /// <summary>
        /// Ledger rows go first, because they are found through the Owner names that the next
        /// statement deletes.
        /// </summary>
        static void Clean(int id)
        {
            Db.Exec("delete from TaiZhang where Owner in (select Name from Owner where Id=@p0)", id);
            Db.Exec("delete from Owner where Id=@p0", id);
            Db.Exec("delete from Logistics where Id=@p0", id);
        }

        /// <summary>
        /// File names hold Chinese text and parentheses, so they are escaped before being put into
        /// the path.
        /// </summary>
        static byte[] File(Site site, string name) => site.Download("Document/" + Uri.EscapeDataString(name));

        /// <summary>
        /// WorkbookFactory picks the workbook format from the downloaded bytes.
        /// </summary>
        static IWorkbook Book(Site site, string name) => WorkbookFactory.Create(new MemoryStream(File(site, name)));

        static string Word(Site site, string name) => new XWPFWordExtractor(new XWPFDocument(new MemoryStream(File(site, name)))).Text;

        /// <summary>
        /// Evaluates the cell's formula. For a cell holding a plain number, NumberValue is that
        /// number itself.
        /// </summary>
        static double Value(ICell c) => c.Sheet.Workbook.GetCreationHelper().CreateFormulaEvaluator().Evaluate(c).NumberValue;

        // an ordinary user's report writes its OpRec row
        static void Logged(Site site, string op, string remark) =>
            Assert.Equal(1L, Db.Scalar("select count(*) from OpRec where Type='R' and Id=@p0 and Op=@p1 and Remark=@p2", site.UserId, op, remark));

        /// <summary>
        /// Uses a year no other row uses (2078), so bindYear must list it and the 工程$激活$2078 report
        /// includes this row. The file name has the form 2078造价台账表(1-n).xlsx.
        /// </summary>
        [Fact]
        public void StampingLedger_YearListAndWorkbookWithTheRow()
        {
            var site = Site.SignedIn("Admin", 2);
            int id = NewId();
            string owner = Owner(id, 1, Db.Unique("台账单位")), project = Db.Unique("台账项目");
            try
            {
                Row(owner, project, "结算审核", "1000000", "900000", "0", "5000", "IXLERIO-H13-2078-001");
                Assert.Contains("<option>2078</option>", site.PageMethod("PReport.aspx", "bindYear", new { }));
                string r = site.PageMethod("PReport.aspx", "setReport", new { strParms = "工程$激活$2078" });
                Assert.Matches(@"^1\|2078造价台账表\(1-\d+\)\.xlsx$", r);
                Logged(site, "盖章报表", r.Substring(2));
                ISheet s = Book(site, r.Substring(2)).GetSheetAt(0);
                IRow row = null;
                // Data starts at row index 2, below the headers. The row is found by the project
                // name in column E.
                for (int i = 2; i <= s.LastRowNum; i++)
                    if (s.GetRow(i).GetCell(4).StringCellValue == project) row = s.GetRow(i);
                Assert.Equal("IXLERIO-H13-2078-001", row.GetCell(3).StringCellValue);
                // The stamp date 2078-03-05 is shown as 20780305.
                Assert.Equal("20780305", row.GetCell(1).ToString());
                // The formula points at its own row: RowNum is 0-based, while the reference is
                // 1-based.
                Assert.Equal("M" + (row.RowNum + 1) + "-L" + (row.RowNum + 1), row.GetCell(13).CellFormula);
                // Approved minus submitted: 900000 − 1000000 = −100000.
                Assert.Equal(-100000, Value(row.GetCell(13)));
            }
            finally { Clean(id); }
        }

        /// <summary>
        /// Two owners under one Id are reported together: one sheet each, plus a 合计 sheet. The
        /// reply code here is 4, and the file name starts with the report title, the year and the
        /// request state.
        /// </summary>
        [Fact]
        public void FeeStatement_TwoRelatedOwners_OneSheetEachAndTotalOverThem()
        {
            var site = Site.SignedIn("Admin", 2);
            int id = NewId();
            string a = Owner(id, 1, Db.Unique("汇总甲")), b = Owner(id, 2, Db.Unique("汇总乙"));
            try
            {
                Row(a, "甲项目", "预算审核", "1000000", "0", "1", "3000", "IXLERIO-H13-2026-001");
                Row(b, "乙项目", "预算审核", "500000", "0", "0", "2500", "IXLERIO-H13-2026-002");
                string owners = site.PageMethod("DReport.aspx", "bindOwner", new { strParm = "待开票|全部|全部|2026" });
                Assert.Contains("<option>" + a + "</option>", owners);
                Assert.Equal("1|" + b, site.PageMethod("DReport.aspx", "getRelative", new { strOwner = a, strRequest = "待开票" }));
                // The owner names are comma-separated, followed by the $-separated filters that
                // bindOwner took with "|".
                string r = site.PageMethod("DReport.aspx", "setReport", new { strParm = a + "," + b + "$待开票$全部$全部$2026" });
                Assert.StartsWith("4|海之特工程造价咨询费用汇总表_2026_待开票_", r);
                Logged(site, "对账报表", r.Substring(2));
                IWorkbook wb = Book(site, r.Substring(2));
                Assert.Equal(new[] { a, b, "合计" }, new[] { wb.GetSheetName(0), wb.GetSheetName(1), wb.GetSheetName(2) });
                Assert.Equal("乙项目", wb.GetSheet(b).GetRow(2).GetCell(1).StringCellValue);
                ICell total = wb.GetSheet("合计").GetRow(0).GetCell(1);
                // The total adds cell H4 of each owner's sheet, so the sheet names are written
                // into the formula as they stand.
                Assert.Equal(a + "!H4+" + b + "!H4", total.CellFormula);
                // 3000 + 2500 = 5500, the two rows' fees.
                Assert.Equal(5500, Value(total));
            }
            finally { Clean(id); }
        }

        // SQL Server casts the empty year of a short report number to 0: such a row does not take the owner list down
        [Fact]
        public void FeeStatement_OwnerListWithEmptyReportNumber()
        {
            var site = Site.SignedIn();
            int id = NewId();
            string owner = Owner(id, 1, Db.Unique("无编号单位"));
            try
            {
                // Only the key columns are set, and ReportSerial is left empty.
                Db.Exec("insert into TaiZhang(Serial,ProjectName,Owner,ReportSerial,Request) select coalesce(max(Serial),0)+1,'无编号项目',@p0,'','待开票' from TaiZhang", owner);
                Assert.Contains("<option>" + owner + "</option>", site.PageMethod("DReport.aspx", "bindOwner", new { strParm = "待开票|全部|全部|2026" }));
            }
            finally { Clean(id); }
        }

        // one ledger row of one owner through DReport: its consulting fee cell H3
        static ICell Fee(string owner, string biz, string submit, string approve, string billPlan, string cost)
        {
            // Seeds one owner and one row, runs the statement for that owner alone, and returns
            // the fee cell. Clean runs before the caller inspects the cell, which is fine because
            // the workbook is already in memory.
            var site = Site.SignedIn();
            int id = NewId();
            // A full name ending in 公司 is used verbatim, since those owners carry their own terms.
            // Any other name passes through Db.Unique.
            string name = Owner(id, 1, owner.EndsWith("公司") ? owner : Db.Unique(owner));
            try
            {
                Row(name, "计费项目", biz, submit, approve, billPlan, cost, "IXLERIO-H13-2026-001");
                string r = site.PageMethod("DReport.aspx", "setReport", new { strParm = name + "$待开票$全部$全部$2026" });
                Assert.StartsWith("4|", r);
                // The sheet is named after the owner; row index 2 and column index 7 make cell H3.
                return Book(site, r.Substring(2)).GetSheet(name).GetRow(2).GetCell(7);
            }
            finally { Clean(id); }
        }

        /// <summary>
        /// Each case pins the formula and value of cell H3. Worked examples: the 结算审核 case with
        /// 1,000,000 submitted and 900,000 approved gives 900000×0.003 + 100000×0.04 = 6700. The
        /// case with 12,000,000 submitted and 11,000,000 approved gives 30000 + 1000000×0.001 +
        /// 1000000×0.04 = 71000. mimevo gives 2000000×0.003×0.3 = 1800. When billPlan is "0", or
        /// for the two fixed-term owners, the cell holds a plain number equal to the cost column.
        /// </summary>
        [Theory]
        [InlineData("单位", "预算审核", "1000000", "0", "1", "3000", "ROUND(F3*0.003,2)", 3000)]
        [InlineData("单位", "货物采购预算审核", "1000000", "0", "1", "2500", "ROUND(F3*0.0025,2)", 2500)]
        [InlineData("单位", "结算审核", "1000000", "900000", "1", "6700", "ROUND(G3*0.003+(F3-G3)*0.04,2)", 6700)]
        [InlineData("单位", "结算审核", "12000000", "11000000", "1", "71000", "ROUND(10000000*0.003+(G3-10000000)*0.001+(F3-G3)*0.04,2)", 71000)]
        [InlineData("单位", "货物采购结算审核", "1000000", "900000", "1", "5350", "ROUND(G3*0.0015+(F3-G3)*0.04,2)", 5350)]
        [InlineData("mimevo", "计量审计", "2000000", "0", "1", "1800", "ROUND(F3*0.003*(1-0.7),2)", 1800)]
        [InlineData("单位", "货物采购预算审核", "400000", "0", "1", "1000", "ROUND(F3*0.0025,2)", 1000)]
        [InlineData("单位", "预算审核", "1000000", "0", "0", "2600", "", 2600)]
        [InlineData("金港服饰有限责任公司", "预算审核", "150000", "0", "1", "500", "", 500)]
        [InlineData("达信制衣有限责任公司", "预算审核", "0", "0", "1", "500", "", 500)]
        public void FeeStatement_ConsultingFeeByContractTerms(string owner, string biz, string submit, string approve, string billPlan, string cost, string formula, double fee)
        {
            ICell h = Fee(owner, biz, submit, approve, billPlan, cost);
            // An empty expected formula means the cell must hold a number, not a formula.
            if (formula == "") Assert.Equal(CellType.Numeric, h.CellType);
            else Assert.Equal(formula, h.CellFormula);
            // The value is compared to two decimal places.
            Assert.Equal(fee, Value(h), 2);
        }

        [Fact]
        public void FeeStatement_FeeBelowMinimum_ChargesMinimumWithNote()
        {
            // 200000×0.003 = 600, which is under the 1000 minimum, so the cell holds 1000 and a
            // comment gives the working.
            ICell h = Fee("单位", "预算审核", "200000", "0", "1", "1000");
            Assert.Equal(1000, h.NumericCellValue);
            Assert.Equal("F3*0.003\n=200000*0.003\n=600\n不足1000元，按1000元计算。", h.CellComment.String.String);
        }

        // a row that cannot be read fails the statement instead of returning a broken one
        [Fact]
        public void FeeStatement_UnreadableRow_Fails()
        {
            var site = Site.SignedIn();
            int id = NewId();
            string owner = Owner(id, 1, Db.Unique("待定单位"));
            try
            {
                // "待定" stands in the submitted amount, where a number is needed, so setReport must
                // answer "-1|".
                Row(owner, "待定项目", "预算审核", "待定", "0", "1", "3000", "IXLERIO-H13-2026-001");
                Assert.StartsWith("-1|", site.PageMethod("DReport.aspx", "setReport", new { strParm = owner + "$待开票$全部$全部$2026" }));
            }
            finally { Clean(id); }
        }

        // a last sheet without rows (a related owner's, or a split owner's 自主委托) keeps the report
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void FeeStatement_LastSheetWithoutRows_KeepsTheReport(bool split)
        {
            // The split case uses the single owner calteren; the other case adds a related owner
            // that has no rows. Either way the last sheet is empty, and the report must still come
            // back.
            var site = Site.SignedIn();
            int id = NewId();
            string a = Owner(id, 1, split ? "calteren" : Db.Unique("有数据单位")), owners = split ? a : a + "," + Owner(id, 2, Db.Unique("无数据单位"));
            try
            {
                Row(a, "有数据项目", "预算审核", "1000000", "0", "0", "3000", "IXLERIO-H13-2026-001");
                string r = site.PageMethod("DReport.aspx", "setReport", new { strParm = owners + "$待开票$全部$全部$2026" });
                // Any positive code is accepted, so the file name is cut after the first "|"
                // instead of at a fixed offset.
                Assert.Matches(@"^[1-9]\d*\|海之特", r);
                // The only seeded row's fee, 3000, is read from H3 of the first sheet.
                Assert.Equal(3000, Value(Book(site, r.Substring(r.IndexOf('|') + 1)).GetSheetAt(0).GetRow(2).GetCell(7)));
            }
            finally { Clean(id); }
        }

        /// <summary>
        /// Two rows of one owner yield two Word files: an invoice request and a payment letter,
        /// named in the reply and separated by "#". Their fees, 3000 + 2500 = 5500, appear on the
        /// invoice request in figures and in Chinese capitals, next to the owner's tax number from
        /// Owner.
        /// </summary>
        [Fact]
        public void InvoiceRequestAndPaymentLetter_TwoWordFiles()
        {
            var site = Site.SignedIn("Admin", 2);
            int id = NewId();
            string owner = Owner(id, 1, Db.Unique("开票单位"));
            try
            {
                Row(owner, "办公楼维修", "预算审核", "1000000", "0", "1", "3000", "IXLERIO-H13-2026-001");
                Row(owner, "道路改造", "结算审核", "1000000", "900000", "1", "2500", "IXLERIO-H13-2026-002");
                Assert.Contains("<option>" + owner + "</option>", site.PageMethod("MoneySubmit.aspx", "bindOwner", new { strYear = "2026" }));
                // Owner, request state, a filter, the year and a final flag, joined by "$"; the
                // OpRec remark is this string with "_" in place of "$".
                string data = owner + "$待开票$全部$2026$0";
                string r = site.PageMethod("MoneySubmit.aspx", "setReport", new { strData = data });
                Logged(site, "开票请款", data.Replace("$", "_"));
                // files[0] is the invoice request and files[1] the payment letter.
                string[] files = r.Substring(2).Split('#');
                Assert.StartsWith("1|开票申请（" + owner + "）", r);
                Assert.StartsWith("请款函（" + owner + "）", files[1]);
                string kp = Word(site, files[0]), qk = Word(site, files[1]);
                Assert.Contains("开票金额：￥5500.00元（大写：人民币伍仟伍佰元整）", kp);
                Assert.Contains("纳税人识别号：91450000MA5", kp);
                Assert.Contains("道路改造", kp);
                Assert.Contains("广西壮族自治区" + owner + "：", qk);
                Assert.Contains("IXLERIO-H13-2026-002", qk);
            }
            finally { Clean(id); }
        }

        // a fee not known yet (empty) is listed but not summed
        [Fact]
        public void InvoiceRequestAndPaymentLetter_RowWithoutFee()
        {
            var site = Site.SignedIn();
            int id = NewId();
            string owner = Owner(id, 1, Db.Unique("空费用单位"));
            try
            {
                Row(owner, "办公楼维修", "预算审核", "1000000", "0", "1", "3000", "IXLERIO-H13-2026-001");
                // The cost is empty, so both documents must show only the other row's 3000.
                Row(owner, "道路改造", "结算审核", "1000000", "900000", "1", "", "IXLERIO-H13-2026-002");
                string r = site.PageMethod("MoneySubmit.aspx", "setReport", new { strData = owner + "$待开票$全部$2026$0" });
                Assert.StartsWith("1|", r);
                foreach (string f in r.Substring(2).Split('#'))
                    Assert.Contains("￥3000.00元", Word(site, f));
            }
            finally { Clean(id); }
        }

        /// <summary>
        /// Seeds a courier row for the owner and two ledger rows, checks that the label grid offers
        /// the second row by its Serial, then builds labels for both rows. The label shows the
        /// courier address in C1, the last three characters of the report number with the project
        /// name in C4, and the count of chosen rows in C6.
        /// </summary>
        [Fact]
        public void CourierLabels_GridAndWorkbookForChosenRows()
        {
            var site = Site.SignedIn("Admin", 2);
            int id = NewId();
            string owner = Owner(id, 1, Db.Unique("快递单位"));
            Db.Exec("insert into Logistics(Id,Address,Name,Phone,Position) values(@p0,'南宁市中华路8号','李四','13900000000','办公室')", id);
            try
            {
                int s1 = Row(owner, "一号楼", "预算审核", "100", "0", "0", "500", "IXLERIO-H13-2026-007");
                int s2 = Row(owner, "二号楼", "预算审核", "100", "0", "0", "500", "IXLERIO-H13-2026-008");
                // The grid must offer each row as a choice whose value is the row's Serial.
                Assert.Contains("value='" + s2 + "'", site.Get("Lable.aspx"));
                // The chosen Serials are comma-separated.
                string r = site.PageMethod("Lable.aspx", "setReport", new { strSerial = s1 + "," + s2 });
                Assert.StartsWith("1|快递标签_", r);
                Logged(site, "快递标签", r.Substring(2));
                ISheet s = Book(site, r.Substring(2)).GetSheetAt(0);
                Assert.Equal("南宁市中华路8号", s.GetRow(0).GetCell(2).StringCellValue);
                // "(007)" comes from the end of IXLERIO-H13-2026-007.
                Assert.Equal("(007)一号楼", s.GetRow(3).GetCell(2).StringCellValue);
                // Two chosen rows give 2个资料袋.
                Assert.Equal("2个资料袋", s.GetRow(5).GetCell(2).StringCellValue);
            }
            finally { Clean(id); }
        }

        // the pages' own check (group Admin) holds for their page methods
        [Theory]
        [InlineData("Lable.aspx", "setReport", "strSerial=1")]
        [InlineData("MoneySubmit.aspx", "bindOwner", "strYear=2026")]
        [InlineData("MoneySubmit.aspx", "setReport", "strData=单位$待开票$全部$2026$0")]
        [InlineData("PReport.aspx", "bindYear", "")]
        [InlineData("PReport.aspx", "setReport", "strParms=工程$激活$2026")]
        [InlineData("DReport.aspx", "getRelative", "strOwner=单位&strRequest=待开票")]
        [InlineData("DReport.aspx", "bindOwner", "strParm=待开票|全部|全部|2026")]
        [InlineData("DReport.aspx", "setReport", "strParm=单位$待开票$全部$全部$2026")]
        public void ReportPageMethods_OnlyForAdmin(string page, string method, string args)
        {
            var a = new Dictionary<string, object>();
            // args is a query-like string: pairs split on "&", then each pair split on "=". The
            // empty string for bindYear yields no arguments.
            foreach (string p in args.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                a[p.Split('=')[0]] = p.Split('=')[1];
            Assert.Equal("-1|无权限", new Site().PageMethod(page, method, a));
            Assert.Equal("-1|无权限", Site.SignedIn("User", 4).PageMethod(page, method, a));
        }
    }
}
