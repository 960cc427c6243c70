/*
 * Drives the project ledger pages of the site through a signed-in Site, and checks what they leave
 * in the database (through Db) and in captured mail. NewOwner seeds an owner together with its
 * courier row. Insert reads the serial that the new-project page proposes, submits the nineteen
 * pipe-separated fields built by Fields, and then looks up the stored Serial by project name, so
 * every project name comes from Db.Unique. Mail gathers the messages captured since a given time,
 * appends every base64 body it can decode, and returns the first one that contains the text, or an
 * empty string.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using NPOI.XSSF.UserModel;
using NPOI.XWPF.UserModel;
using Xunit;

namespace ProjectSum.Tests
{
    // 项目台账：新建项目（含读取文件）、项目列表、项目详情
    public class LedgerTests
    {
        // 委托单位及其快递信息；返回单位名称
        static string NewOwner(string phone)
        {
            // The Owner row and the Logistics row share this one id, which is how the courier row
            // (and the phone that the mail tests search for) is tied to the owner.
            int id = new Random().Next(100000, int.MaxValue);
            string name = Db.Unique("单位");
            // Db.Unique keeps the name apart from other runs, since the owner dropdown and the
            // list filter match on the name.
            Db.Exec("insert into Owner(Id,Serial,Name) values(@p0,1,@p1)", id, name);
            Db.Exec("insert into Logistics(Id,Address,Name,Phone) values(@p0,'南宁市','张三',@p1)", id, phone);
            return name;
        }

        // InsertData 的19个字段
        static string Fields(Site site, string name, string owner, string serial, string mail) =>
            string.Join("|", name, owner, "结算审核", "2026-03-05", "2026-03-10", serial, "1000", "900", "0", "50",
                "自主委托", "", "未归档", "未开票", "工程", "", site.UserId, "测试" + site.UserId, mail);

        /// <summary>
        /// The mail flag is the nineteenth field; tests pass "1" only when they expect a
        /// notification mail. The returned Serial is found by project name, so the name must not
        /// already be in TaiZhang.
        /// </summary>
        static string Insert(Site site, string name, string owner, string mail = "0")
        {
            // The serial field must carry the page's own proposal, so it is read fresh before each
            // insert.
            string serial = ProposedSerial(site);
            // A refused insert fails here with the page's reply, before the Serial lookup could
            // fail with a less clear error.
            Assert.StartsWith("1|新增项目成功", site.PageMethod("project_new.aspx", "InsertData", new { strDatas = Fields(site, name, owner, serial, mail) }));
            // Db.Scalar returns an object, so the Serial is turned into a string for use in the
            // page-method arguments and the SQL text of the callers.
            return Db.Scalar("select Serial from TaiZhang where ProjectName=@p0", name).ToString();
        }

        /// <summary>
        /// Captures the value attribute of the element with id ReportSerial from the page HTML.
        /// When there is no match, Groups[1].Value is an empty string rather than an exception.
        /// </summary>
        static string ProposedSerial(Site site) =>
            Regex.Match(site.Get("project_new.aspx"), "id=\"ReportSerial\" value=\"([^\"]*)\"").Groups[1].Value;

        // 含有 text 的邮件（base64 部分解码后）
        static string Mail(DateTime since, string text) => Site.MailsSince(since).Select(m =>
            m + string.Concat(Regex.Matches(m, @"\r?\n\r?\n([A-Za-z0-9+/=\r\n]+)").Cast<Match>().Select(x =>
            { try { return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(x.Groups[1].Value)); } catch { return ""; } })))
            .FirstOrDefault(m => m.Contains(text)) ?? "";

        /// <summary>
        /// Fills the three dropdowns, inserts with mail on, and then checks the ledger row, the
        /// creation history and the mail that was sent.
        /// </summary>
        [Fact]
        public void NewProjectWritesRowHistoryAndMail()
        {
            Site site = Site.SignedIn();
            // The phone is unique so that the mail search below can only hit the mail for this
            // owner, whose courier row holds that phone.
            string phone = Db.Unique("0771"), owner = NewOwner(phone), name = Db.Unique("新项目");
            Assert.Contains("<option>" + owner + "</option>", site.PageMethod("project_new.aspx", "bindOwner", new { }));
            Assert.Contains("<option>结算审核</option>", site.PageMethod("project_new.aspx", "bindBizType", new { }));
            Assert.Contains("value='" + site.UserId + "'", site.PageMethod("project_new.aspx", "bindOp", new { }));
            // Taken before the insert, so mail from earlier tests is not searched.
            DateTime since = DateTime.UtcNow;
            string serial = Insert(site, name, owner, "1");
            // Four of the values come from Fields (business type, approved 900, commission type,
            // project type). The status 激活 is not among the submitted fields, so it is set by the
            // server.
            Assert.Equal("结算审核|900|自主委托|工程|激活", Db.Scalar("select BizType||'|'||Approve||'|'||AttorneyType||'|'||ProType||'|'||ProStatus from TaiZhang where Serial=" + serial));
            // The OpRec row of type P records the user's id, the request field value 未开票 as Op,
            // and the remark 创建.
            Assert.Equal(site.UserId + "|未开票|创建", Db.Scalar("select Id||'|'||Op||'|'||Remark from OpRec where Type='P' and Serial=" + serial));
            // Finding the mail by the courier phone shows that the server joined the owner's
            // Logistics row into the message.
            string mail = Mail(since, "联系电话：" + phone);
            Assert.Contains("项目名称：" + name, mail);
        }

        /// <summary>
        /// A bar inside a value would shift every later field once the data is split on "|", so the
        /// server must refuse the whole record.
        /// </summary>
        [Fact]
        public void InsertDataRejectsAFieldWithBar()
        {
            Site site = Site.SignedIn();
            // The serial "X" never reaches the table, because the data is refused.
            string data = Fields(site, "名称|含竖线", NewOwner("1"), "X", "0");
            Assert.Equal("-1|上传数据含有非法字符\"|\"", site.PageMethod("project_new.aspx", "InsertData", new { strDatas = data }));
        }

        /// <summary>
        /// The proposed number is a 12-character prefix, then "2026-", then three digits, so
        /// Substring(17) is the running number; for example "IXLERIO-H13-2026-321" gives "321".
        /// </summary>
        [Fact]
        public void ReportSerialAdvancesWithinTheYear()
        {
            Site site = Site.SignedIn();
            string first = ProposedSerial(site);
            Assert.Matches(@"^.{12}2026-\d{3}$", first);
            // One insert in between must raise the next proposal.
            Insert(site, Db.Unique("编号"), NewOwner("1"));
            string next = ProposedSerial(site);
            // The two running numbers are compared as integers. The message shows both numbers if
            // the check fails.
            Assert.True(int.Parse(next.Substring(17)) > int.Parse(first.Substring(17)), first + " then " + next);
        }

        /// <summary>
        /// Builds a Word report, a settlement sheet named 定案单 and a two-sheet export workbook in
        /// memory, then posts all three to the import handler. The reply is "1$$$" followed by one
        /// "1$$1$$"-prefixed segment per file, joined by "##". In the expected reply, 建设单位 loses
        /// its leading 广西, both Chinese dates become ISO dates, and the report amounts keep their
        /// thousands separators, while the sheet amounts come back with two decimals.
        /// </summary>
        [Fact]
        public void ImportReadsReportSheetAndExport()
        {
            var doc = new XWPFDocument();
            foreach (string p in new[] { "南宁某某造价咨询有限公司", "造价咨询报告", "报告编号：IXLERIO-H13-2026-321", "业务类别：结算审核",
                "工程名称：某路改造工程", "建设单位：广西某某局", "委托日期：2026年3月5日", "分部分项工程费",
                "送审金额1,234.50元，审定金额1,000.00元，净核减234.50元。", "二〇二六年三月十日" })
                doc.CreateParagraph().CreateRun().SetText(p);
            var book = new XSSFWorkbook();
            var sheet = book.CreateSheet("定案单");
            for (int i = 0; i < 4; i++) sheet.SetColumnWidth(i, 4000);
            // The project name sits in the first cell of row 0. The amounts are in the 合计 row,
            // under the headers placed in columns 2 and 3 of row 1.
            sheet.CreateRow(0).CreateCell(0).SetCellValue("工程名称：某路改造工程");
            var row = sheet.CreateRow(1);
            row.CreateCell(2).SetCellValue("送审造价");
            row.CreateCell(3).SetCellValue("审定造价");
            row = sheet.CreateRow(2);
            row.CreateCell(0).SetCellValue("合计");
            // Numeric cells, not text: the reply shows them as 1234.50 and 1000.00.
            row.CreateCell(2).SetCellValue(1234.5);
            row.CreateCell(3).SetCellValue(1000);
            // The third file carries only two named, empty sheets; its segment in the reply is
            // built from that file.
            var export = new XSSFWorkbook();
            export.CreateSheet("封面");
            export.CreateSheet("汇总");
            string r = Site.SignedIn().PostFiles("importHandler.ashx", new { },
                Site.File("某路审核报告.docx", Bytes(doc.Write)), Site.File("某路定案单.xlsx", Bytes(book.Write)),
                Site.File("某路招标控制价.xlsx", Bytes(export.Write)));
            Assert.Equal("1$$$1$$1$$IXLERIO-H13-2026-321|结算审核|某路改造工程|某某局|2026-03-05|1,234.50|1,000.00|2026-03-10|南宁某某造价咨询有限公司"
                + "##1$$1$$1234.50|1000.00|某路改造工程##1$$1$$2|招标控制价|货物采购预算审核", r);
        }

        /// <summary>
        /// Runs an NPOI Write against a MemoryStream. ToArray copies the whole buffer whatever the
        /// position, and it still works after the stream has been closed.
        /// </summary>
        static byte[] Bytes(Action<Stream> write)
        {
            var ms = new MemoryStream();
            write(ms);
            return ms.ToArray();
        }

        [Fact]
        public void ImportReportsAFileItCannotRead()
        {
            // Three bytes are not a valid xlsx package, so the handler must answer "-1$$$" and
            // name the file rather than throw.
            string r = Site.SignedIn().PostFiles("importHandler.ashx", new { }, Site.File("坏的定案单.xlsx", new byte[] { 1, 2, 3 }));
            Assert.StartsWith("-1$$$文件“坏的定案单.xlsx”处理失败。", r);
        }

        /// <summary>
        /// An admin filtering by a fresh owner sees exactly the two projects inserted for it, one
        /// by the admin and one by the user. The user's own list holds only the user's project.
        /// </summary>
        [Fact]
        public void ListShowsProjectsAndNonAdminOnlyOwn()
        {
            Site admin = Site.SignedIn(), user = Site.SignedIn("User", 1);
            string owner = NewOwner("1"), adminProj = Db.Unique("管理员项目"), userProj = Db.Unique("用户项目");
            string serial = Insert(admin, adminProj, owner);
            Insert(user, userProj, owner);
            // The first GET supplies the __VIEWSTATE that the postback needs.
            string html = admin.Get("ProjectView.aspx");
            // 按委托单位筛选（AutoPostBack）
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { { "__EVENTTARGET", "drpOwner" }, { "drpOwner", owner },
                { "__VIEWSTATE", Regex.Match(html, "id=\"__VIEWSTATE\" value=\"([^\"]*)\"").Groups[1].Value } });
            // Posting __EVENTTARGET=drpOwner with the chosen value stands in for the dropdown's
            // AutoPostBack.
            string all = admin.Http.PostAsync("ProjectView.aspx", form).Result.Content.ReadAsStringAsync().Result;
            Assert.Contains("共2条记录", all);
            // Quotes are turned into single quotes, so the link matches whichever quote style the
            // grid writes.
            Assert.Contains("taizhangdetail.aspx?Serial=" + serial + "'><span id=", all.Replace("\"", "'"));
            Assert.Contains(adminProj, all);
            // The user's page is fetched without a filter; the restriction to the user's own rows
            // must come from the page itself.
            string own = user.Get("ProjectView.aspx");
            Assert.Contains(userProj, own);
            Assert.DoesNotContain(adminProj, own);
        }

        /// <summary>
        /// The UpdateData data is "serial|set clause|mail flag|history text". With flag 1 the reply
        /// starts with "1|" and a mail is sent. DeleteData answers "2|" and removes the row.
        /// </summary>
        [Fact]
        public void DetailShowsUpdatesAndDeletes()
        {
            Site site = Site.SignedIn();
            string owner = NewOwner(Db.Unique("0772")), name = Db.Unique("详情项目"), serial = Insert(site, name, owner);
            // A plain GET of the detail page must render without an error page before its page
            // methods are called.
            Assert.DoesNotContain("Error", site.Get("taizhangdetail.aspx?Serial=" + serial));
            // getDetail answers "1^" followed by the fields, starting with name, owner and
            // business type.
            Assert.StartsWith("1^" + name + "|" + owner + "|结算审核|", site.PageMethod("taizhangdetail.aspx", "getDetail", new { strSerial = serial }));
            Assert.Contains("创建", site.PageMethod("taizhangdetail.aspx", "getOpRec", new { strSerial = serial }));
            DateTime since = DateTime.UtcNow;
            string r = site.PageMethod("taizhangdetail.aspx", "UpdateData",
                new { strDatas = serial + "|Request='待开票',Approve='800'|1|审定金额：900 → 800" });
            Assert.StartsWith("1|", r);
            // The mail for the update carries unchanged fields such as the commission type as
            // well.
            Assert.Contains("委托方式：自主委托", Mail(since, "项目名称：" + name));
            Assert.Contains("待开票", site.PageMethod("taizhangdetail.aspx", "getOpRec", new { strSerial = serial }));
            Assert.Equal("800", Db.Scalar("select Approve from TaiZhang where Serial=" + serial));
            Assert.StartsWith("2|", site.PageMethod("taizhangdetail.aspx", "DeleteData", new { strSerial = serial }));
            // The count is compared with 0L, so it has to come back as a 64-bit integer.
            Assert.Equal(0L, Db.Scalar("select count(*) from TaiZhang where Serial=" + serial));
        }

        /// <summary>
        /// An anonymous Site gets "未登录" from every ledger page method. The separator is "^" for the
        /// detail reads and "|" for the other methods.
        /// </summary>
        [Theory]
        [InlineData("taizhangdetail.aspx", "getDetail", "strSerial", "-1^")]
        [InlineData("taizhangdetail.aspx", "getOpRec", "strSerial", "-1^")]
        [InlineData("taizhangdetail.aspx", "UpdateData", "strDatas", "-1|")]
        [InlineData("taizhangdetail.aspx", "DeleteData", "strSerial", "-1|")]
        [InlineData("project_new.aspx", "bindOwner", null, "-1|")]
        [InlineData("project_new.aspx", "bindBizType", null, "-1|")]
        [InlineData("project_new.aspx", "bindOp", null, "-1|")]
        [InlineData("project_new.aspx", "InsertData", "strDatas", "-1|")]
        public void PageMethodsRefuseAnAnonymousCaller(string page, string method, string arg, string sep)
        {
            var args = new Dictionary<string, object>();
            // Methods that take an argument get a value shaped like UpdateData data. The dropdown
            // methods get an empty argument set.
            if (arg != null) args[arg] = "0|Request='待开票'|0|x";
            Assert.Equal(sep + "未登录", new Site().PageMethod(page, method, args));
        }

        /// <summary>
        /// UpdateData rejects a serial that is not a plain number and a set clause naming a column
        /// outside the form (Op). A doubled quote inside a value is stored as a single quote, and
        /// the history text comes back HTML-encoded from getOpRec. With mail flag 0, the reply is
        /// exactly "2|".
        /// </summary>
        [Fact]
        public void DetailTakesOnlyTheFormsColumnsAndEncodesHistory()
        {
            Site site = Site.SignedIn();
            string serial = Insert(site, Db.Unique("参数项目"), NewOwner("1"));
            Assert.Equal("-1|参数无效", site.PageMethod("taizhangdetail.aspx", "UpdateData", new { strDatas = "x" + serial + "|Request='待开票'|0|x" }));
            Assert.Equal("-1|参数无效", site.PageMethod("taizhangdetail.aspx", "UpdateData", new { strDatas = serial + "|Request='待开票',Op='x'|0|x" }));
            // 'O''Neil' is an SQL string literal, so the stored Remark reads O'Neil.
            Assert.Equal("2|", site.PageMethod("taizhangdetail.aspx", "UpdateData", new { strDatas = serial + "|Request='待开票',Remark='O''Neil'|0|说明：<b>x</b>" }));
            Assert.Equal("O'Neil", Db.Scalar("select Remark from TaiZhang where Serial=" + serial));
            Assert.Contains("&lt;b&gt;x&lt;/b&gt;", site.PageMethod("taizhangdetail.aspx", "getOpRec", new { strSerial = serial }));
        }

        [Fact]
        public void MailGoesOutForAnOwnerWithoutLogistics()
        {
            Site site = Site.SignedIn();
            string owner = Db.Unique("无快递单位"), name = Db.Unique("无快递项目");
            // The owner gets no Logistics row, so the mail has no courier address to join.
            Db.Exec("insert into Owner(Id,Serial,Name) values(@p0,1,@p1)", new Random().Next(100000, int.MaxValue), owner);
            DateTime since = DateTime.UtcNow;
            string serial = Insert(site, name, owner, "1");
            // The update, with the mail flag on, must still succeed for an owner that has no
            // courier row.
            Assert.StartsWith("1|", site.PageMethod("taizhangdetail.aspx", "UpdateData", new { strDatas = serial + "|Request='待开票'|1|x" }));
            // The first mail found for the project must show the placeholder (无) as the delivery
            // address.
            Assert.Contains("收件地址：(无)", Mail(since, "项目名称：" + name));
        }

        /// <summary>
        /// A combined owner is written as names joined by "&amp;". The dropdown lists the single
        /// owner once, even though it appears in two Owner names, and filtering by it finds both
        /// the single-owner project and the combined one.
        /// </summary>
        [Fact]
        public void OwnerFilterFindsCombinedOwnersAndListsEachOnce()
        {
            Site admin = Site.SignedIn();
            // "both" is a fresh name joined by "&" to the owner from NewOwner.
            string owner = NewOwner("1"), both = Db.Unique("甲") + "&" + owner, name = Db.Unique("联合项目");
            Db.Exec("insert into Owner(Id,Serial,Name) values(@p0,1,@p1)", new Random().Next(100000, int.MaxValue), both);
            Insert(admin, Db.Unique("单独项目"), owner);
            Insert(admin, name, both);
            string html = admin.Get("ProjectView.aspx");
            // Matches the exact option tag, so two listings of the same owner would fail
            // Assert.Single.
            Assert.Single(Regex.Matches(html, "<option value=\"" + owner + "\">").Cast<Match>());
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { { "__EVENTTARGET", "drpOwner" }, { "drpOwner", owner },
                { "__VIEWSTATE", Regex.Match(html, "id=\"__VIEWSTATE\" value=\"([^\"]*)\"").Groups[1].Value } });
            string list = admin.Http.PostAsync("ProjectView.aspx", form).Result.Content.ReadAsStringAsync().Result;
            // Two records: the project under the owner alone plus the project under the combined
            // name.
            Assert.Contains("共2条记录", list);
            Assert.Contains(name, list);
        }
    }
}
