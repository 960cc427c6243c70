/*
 * Tests the budget-compilation pages against a running site and its database. Rows are inserted
 * straight into BianZhi with NewBianZhi, driven through the list page, the detail page's page
 * methods and the upload handler, and removed with Delete in finally blocks. Each test signs in
 * through Site, then checks both the text a page returns and what Db reads back. The replies
 * asserted here begin with a status and a separator: "1" on success, "2" after a delete, "-1" when
 * the caller is not signed in. Book builds the uploaded workbook.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using NPOI.XSSF.UserModel;
using Xunit;

namespace ProjectSum.Tests
{
    // 预算编制：列表、详情（更新、邮件、删除）、读取定案单
    public class BianZhiTests
    {
        // 直接在数据库中建一条预算编制（页面没有新增功能）
        static int NewBianZhi(string op, string name, string owner, string status = "激活")
        {
            // The next serial is the current maximum plus one: a highest Serial of 41 gives 42,
            // and on an empty table coalesce turns the null maximum into 0, so the first row gets
            // 1.
            int serial = Convert.ToInt32(Db.Scalar("select coalesce(max(Serial),0)+1 from BianZhi"));
            // The fixed columns are what DetailShowsUpdatesWithMailAndDeletes expects back from
            // getDetail, in order. Cost '500' is also the value the anonymous test checks was left
            // untouched.
            Db.Exec("insert into BianZhi(Serial,Op,ProjectName,Owner,AttorneyDate,ReportDate,Approve,Cost,Archive,Request,Scan,ProType,ProStatus,BillPlan) " +
                "values(@p0,@p1,@p2,@p3,'2026-01-02','2026-01-05','10000','500','未归档','未开票','未扫描','预算',@p4,'0')", serial, op, name, owner, status);
            return serial;
        }

        static void Delete(params int[] serials)
        {
            // OpRec rows of type 'B' for the same serial go too, because the UpdateData calls in
            // these tests add operation records. Running after DeleteData has already removed the
            // row is harmless.
            foreach (int s in serials) Db.Exec("delete from BianZhi where Serial=@p0; delete from OpRec where Type='B' and Serial=@p0", s);
        }

        [Fact]
        public void ListFiltersAndLinksRows_NonAdminSeesOnlyOwn()
        {
            Site admin = Site.SignedIn(), user = Site.SignedIn("User", 1);
            string mine = Db.Unique("管理员编制"), theirs = Db.Unique("用户编制"), owner = Db.Unique("单位");
            // The owner row gets a random Id of at least 100000 so the finally block can remove
            // exactly that row by Id.
            int id = new Random().Next(100000, int.MaxValue);
            Db.Exec("insert into Owner(Id,Serial,Name) values(@p0,1,@p1)", id, owner);
            // The admin's row is given the cancelled status and the user's row keeps the default
            // active status. That difference is what the status filter below separates.
            int a = NewBianZhi(admin.UserId, mine, owner, "取消"), b = NewBianZhi(user.UserId, theirs, owner);
            try
            {
                string html = admin.Get("BianZhiView.aspx");
                // The name must sit inside a link to the detail page for serial a; the backslash
                // escapes the regex "?".
                Assert.Matches("BianZhiDetail.aspx\\?Serial=" + a + "'><span id=\"\\w+\">" + mine, html);
                Assert.Contains(theirs, html);
                // This posts back as a WebForms dropdown change. It names drpProStatus as the
                // event target and copies __VIEWSTATE out of the GET response so the server can
                // restore the page before applying the filter.
                var form = new FormUrlEncodedContent(new Dictionary<string, string> { { "__EVENTTARGET", "drpProStatus" }, { "drpProStatus", "取消" },
                    { "drpOrder", "降序" }, { "__VIEWSTATE", Regex.Match(html, "id=\"__VIEWSTATE\" value=\"([^\"]*)\"").Groups[1].Value } });
                string cancelled = admin.Http.PostAsync("BianZhiView.aspx", form).Result.Content.ReadAsStringAsync().Result;
                // With the filter set to cancelled, only the admin's cancelled row is listed, and
                // the user's active row drops out.
                Assert.Contains(mine, cancelled);
                Assert.DoesNotContain(theirs, cancelled);
                string own = user.Get("BianZhiView.aspx");
                Assert.Contains(theirs, own);
                Assert.DoesNotContain(mine, own);
                // The non-admin sees only the one row they own, even though the admin's row is in
                // the table at the same time.
                Assert.Contains("共1条记录", own);
            }
            finally
            {
                Delete(a, b);
                Db.Exec("delete from Owner where Id=@p0", id);
            }
        }

        [Fact]
        public void DetailShowsUpdatesWithMailAndDeletes()
        {
            Site site = Site.SignedIn();
            int id = new Random().Next(100000, int.MaxValue);
            string owner = Db.Unique("单位"), name = Db.Unique("编制项目"), phone = Db.Unique("0771");
            // The Owner and Logistics rows share one Id. The unique phone lets the mail assertion
            // pick out the mail sent by this test.
            Db.Exec("insert into Owner(Id,Serial,Name) values(@p0,1,@p1); insert into Logistics(Id,Address,Name,Phone) values(@p0,'南宁市','张三',@p2)", id, owner, phone);
            int serial = NewBianZhi(site.UserId, name, owner);
            try
            {
                Assert.Contains("getDetail", site.Get("BianZhiDetail.aspx?Serial=" + serial));
                var s = new { strSerial = serial.ToString() };
                // getDetail answers "1^" followed by fields joined by "|": name, owner, the two
                // dates, approve, cost, an empty field, archive state and request state. All of
                // these come from NewBianZhi.
                Assert.StartsWith("1^" + name + "|" + owner + "|2026-01-02|2026-01-05|10000|500||未归档|未开票|", site.PageMethod("BianZhiDetail.aspx", "getDetail", s));
                // The time is taken before the update so MailsSince only returns mails sent by
                // this call onward.
                DateTime since = DateTime.UtcNow;
                // strDatas is serial, assignment list, flag and note, joined by "|". Both calls
                // that expect a mail pass 1 as the flag.
                Assert.Equal("1|", site.PageMethod("BianZhiDetail.aspx", "UpdateData", new { strDatas = serial + "|Request='待开票',Cost='600'|1|申请开票" }));
                Assert.Contains("|600||未归档|待开票|", site.PageMethod("BianZhiDetail.aspx", "getDetail", s));
                Assert.Contains(">申请开票<", site.PageMethod("BianZhiDetail.aspx", "getOpRec", s));
                // The mail carries the phone from the Logistics row and the cost as just updated,
                // 600 rather than 500.
                Assert.Contains(Site.MailsSince(since), m => m.Contains("projects@mail.example") && m.Contains("联系电话：" + phone) && m.Contains("预算编制费：600元"));
                Assert.Equal("2|", site.PageMethod("BianZhiDetail.aspx", "DeleteData", s));
                // count(*) comes back as a long, hence 0L.
                Assert.Equal(0L, Db.Scalar("select count(*) from BianZhi where Serial=@p0", serial));
            }
            finally
            {
                Delete(serial);
                Db.Exec("delete from Owner where Id=@p0; delete from Logistics where Id=@p0", id);
            }
        }

        [Fact]
        public void DetailMethodsRefuseAnonymous_ValuesAsParameters_RemarkShownAsText()
        {
            Site site = Site.SignedIn(), anonymous = new Site();
            int serial = NewBianZhi(site.UserId, Db.Unique("编制项目"), "某单位");
            var s = new { strSerial = serial.ToString() };
            try
            {
                // The two read methods answer with "^" after the status, while UpdateData and
                // DeleteData below use "|".
                Assert.Equal("-1^未登录", anonymous.PageMethod("BianZhiDetail.aspx", "getDetail", s));
                Assert.Equal("-1^未登录", anonymous.PageMethod("BianZhiDetail.aspx", "getOpRec", s));
                Assert.Equal("-1|未登录", anonymous.PageMethod("BianZhiDetail.aspx", "UpdateData", new { strDatas = serial + "|Cost='1'|0|改" }));
                Assert.Equal("-1|未登录", anonymous.PageMethod("BianZhiDetail.aspx", "DeleteData", s));
                // Cost is still 500, so the refused UpdateData changed nothing.
                Assert.Equal(1L, Db.Scalar("select count(*) from BianZhi where Serial=@p0 and Cost='500'", serial));
                DateTime since = DateTime.UtcNow;
                // Remark holds a doubled quote and a comma, and the note holds HTML tags. Both are
                // checked after the update.
                Assert.Equal("1|", site.PageMethod("BianZhiDetail.aspx", "UpdateData", new { strDatas = serial + "|Request='未开票',Remark='甲''乙, 丙'|1|说明：<b>改</b>" }));
                // The owner name here has no Logistics row, so the mail shows the no-address
                // placeholder.
                Assert.Contains(Site.MailsSince(since), m => m.Contains("收件地址：(无)") && m.Contains("预算编制费：500元")); // 委托单位没有快递信息
                // The stored Remark has a single quote, and the comma stayed inside the value
                // instead of splitting the assignment list.
                Assert.Equal("甲'乙, 丙", Db.Scalar("select Remark from BianZhi where Serial=@p0", serial));
                // The note comes back HTML-encoded, so its tags are shown as text.
                Assert.Contains("&lt;b&gt;改&lt;/b&gt;", site.PageMethod("BianZhiDetail.aspx", "getOpRec", s));
            }
            finally { Delete(serial); }
        }

        /// <summary>
        /// Builds an xlsx with the given number of sheets and writes four text lines into column B
        /// of rows 0, 2, 4 and 6 of the second sheet. A count below 2 makes GetSheetAt(1) throw.
        /// </summary>
        static byte[] Book(int sheets)
        {
            var book = new XSSFWorkbook();
            for (int i = 0; i < sheets; i++) book.CreateSheet("表" + i);
            string[] lines = { "JS-2026-0001", "原编号：12.345", "某某建设有限公司", "2026年3月5日" };
            for (int i = 0; i < lines.Length; i++) book.GetSheetAt(1).CreateRow(i * 2).CreateCell(1).SetCellValue(lines[i]);
            var ms = new MemoryStream();
            book.Write(ms);
            return ms.ToArray();
        }

        [Fact]
        public void ReadingADingAnDanGivesItsFourValues_TooFewSheetsGivesMessage()
        {
            Site site = Site.SignedIn("User", 1);
            Assert.Contains("BianZhiNewHandler.ashx", site.Get("BianZhiNew.aspx"));
            // The reply is "1$" and then four values. The label before the colon is dropped from
            // the second line, and the written-out date becomes a dashed date without leading
            // zeros.
            Assert.Equal("1$JS-2026-0001|12.345|某某建设有限公司|2026-3-5", site.PostFiles("BianZhiNewHandler.ashx", new { }, Site.File("定案单.xlsx", Book(4))));
            // Two sheets are still refused with a format error, even though sheet index 1 holds
            // the data.
            Assert.Equal("-1$文件“少表.xlsx”处理失败。\n原因：上传文件格式错误", site.PostFiles("BianZhiNewHandler.ashx", new { }, Site.File("少表.xlsx", Book(2))));
            string name = Db.Unique("定案单");
            Assert.Equal("-1$文件“" + name + ".aspx”处理失败。\n原因：上传文件格式错误", site.PostFiles("BianZhiNewHandler.ashx", new { }, Site.File(name + ".aspx", Book(4))));
            // The refused .aspx upload must leave no file starting with the unique name in
            // src/History. The path is relative to the test's working directory.
            Assert.Empty(Directory.GetFiles("../../../../../src/History", name + "*"));
            Assert.Equal("-1$未登录", new Site().PostFiles("BianZhiNewHandler.ashx", new { }, Site.File("定案单.xlsx", Book(4))));
        }
    }
}
