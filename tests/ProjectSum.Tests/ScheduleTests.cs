/*
 * Covers the work plan pages: the list with paging and the owner filter, the detail methods, the
 * new-plan form and the work report. NewPlans seeds t_schedule rows directly with consecutive
 * Serials, named name0 through name(count−1), under the fixed owner 某单位. Delete clears them by Op,
 * and every test passes its own site.UserId as Op, so cleanup reaches only its own rows. Page
 * postbacks reuse the __VIEWSTATE from a preceding GET.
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
    // 工作计划：列表、详情、新建、工作报表
    public class ScheduleTests
    {
        // 直接在数据库中建工作计划，返回第一条的序号
        static int NewPlans(string op, string name, string attoDate, int count = 1)
        {
            Db.Exec("insert into Owner(Id,Serial,Name) values(930000,1,'某单位') on conflict do nothing"); // 列表只列出委托单位表中有的单位
            // Read before the insert: the rows get serial through serial+count−1, and the first
            // one is returned.
            int serial = Convert.ToInt32(Db.Scalar("select coalesce(max(Serial),0)+1 from t_schedule"));
            // generate_series yields g = 0..count−1, so count 11 gives name0…name10 at
            // serial…serial+10. E'' turns \n into a real line break inside Progress.
            Db.Exec("insert into t_schedule(Serial,ProjName,Owner,BizType,AttoDate,AttoType,PlanDate,Op,Status,Progress) " +
                "select @p0+g,@p1||g,'某单位','结算审核',@p2,'自主委托','2026-06-30',@p3,'处理中',E'接受委托\\n收集资料' from generate_series(0,@p4-1) g",
                serial, name, attoDate, op, count);
            return serial;
        }

        /// <summary>
        /// History rows go first, because they are found through the plans that the second
        /// statement deletes. The shared owner 930000 is removed as well.
        /// </summary>
        static void Delete(string op) =>
            Db.Exec("delete from OpRec where Type='S' and Serial in (select Serial from t_schedule where Op=@p0); delete from t_schedule where Op=@p0; delete from Owner where Id=930000", op);

        /// <summary>
        /// With eleven plans, name10 (the last Serial) is on the first page, and the first plan is
        /// reached only through Page$2.
        /// </summary>
        [Fact]
        public void ListLinksRowsAndPages()
        {
            Site site = Site.SignedIn();
            string name = Db.Unique("计划");
            int first = NewPlans(site.UserId, name, "2099-12-31", 11);
            try
            {
                string html = site.Get("ScheduleView.aspx");
                Assert.Matches("SchedulDetail.aspx\\?Serial=" + (first + 10) + "'><span id=\"\\w+\">" + name + "10<", html);
                // The progress cell ends with its second line, 收集资料.
                Assert.Contains("收集资料</td><td class=\"CellCss1\">", html);
                // A GridView1 event target with argument Page$2 is the postback a pager link
                // sends.
                var form = new FormUrlEncodedContent(new Dictionary<string, string> { { "__EVENTTARGET", "GridView1" }, { "__EVENTARGUMENT", "Page$2" },
                    { "__VIEWSTATE", Regex.Match(html, "id=\"__VIEWSTATE\" value=\"([^\"]*)\"").Groups[1].Value } });
                string page2 = site.Http.PostAsync("ScheduleView.aspx", form).Result.Content.ReadAsStringAsync().Result;
                Assert.Contains("SchedulDetail.aspx?Serial=" + first + "'", page2);
            }
            finally { Delete(site.UserId); }
        }

        /// <summary>
        /// Owner 930001 holds both a and "a&amp;b". The first plan is given owner "a&amp;b" and the
        /// second owner "a". The dropdown must list a once, and filtering by a must find both
        /// plans.
        /// </summary>
        [Fact]
        public void OwnerListSplitsJointOwnersOnce_FilterFindsTheirPlans()
        {
            Site site = Site.SignedIn();
            string a = Db.Unique("甲单位"), b = Db.Unique("乙单位"), name = Db.Unique("联合计划");
            int serial = NewPlans(site.UserId, name, "2026-01-05", 2);
            Db.Exec("insert into Owner(Id,Serial,Name) values(930001,1,@p0),(930001,2,@p0||'&'||@p1); update t_schedule set Owner=@p0||'&'||@p1 where Serial=@p2; " +
                "update t_schedule set Owner=@p0 where Serial=@p2+1", a, b, serial);
            try
            {
                string html = site.Get("ScheduleView.aspx");
                Assert.Single(Regex.Matches(html, "<option value=\"" + a + "\">"));
                var form = new FormUrlEncodedContent(new Dictionary<string, string> { { "__EVENTTARGET", "drpOwner" }, { "drpOwner", a },
                    { "__VIEWSTATE", Regex.Match(html, "id=\"__VIEWSTATE\" value=\"([^\"]*)\"").Groups[1].Value } });
                string filtered = site.Http.PostAsync("ScheduleView.aspx", form).Result.Content.ReadAsStringAsync().Result;
                Assert.Contains(name + "0<", filtered);
                Assert.Contains(name + "1<", filtered);
            }
            finally
            {
                Delete(site.UserId);
                Db.Exec("delete from Owner where Id=930001");
            }
        }

        [Fact]
        public void DetailAndReportMethodsRefuseNonAdmin_RemarkShownAsText()
        {
            // A User-group caller is refused on the detail and report methods; reads answer with
            // "^" and writes with "|".
            Site site = Site.SignedIn(), user = Site.SignedIn("User", 1);
            var s = new { strSerial = NewPlans(site.UserId, Db.Unique("计划"), "2026-01-05").ToString() };
            try
            {
                Assert.Equal("-1^无权限", user.PageMethod("SchedulDetail.aspx", "getDetail", s));
                Assert.Equal("-1^无权限", user.PageMethod("SchedulDetail.aspx", "getOpRec", s));
                // An anonymous UpdateData is refused too.
                Assert.Equal("-1|无权限", new Site().PageMethod("SchedulDetail.aspx", "UpdateData", new { strDatas = s.strSerial + "|Status='已完成'|完成" }));
                Assert.Equal("-1|无权限", user.PageMethod("SchedulDetail.aspx", "DeleteData", s));
                Assert.Equal("-1|无权限", user.PageMethod("ScheduleReport.aspx", "bindOwner", new { }));
                Assert.Equal("-1|无权限", user.PageMethod("ScheduleReport.aspx", "setReport", new { strParms = "全部$全部$全部$全部$全部" }));
                // The status is still 处理中, so the refused update wrote nothing.
                Assert.Equal(1L, Db.Scalar("select count(*) from t_schedule where Status='处理中' and Serial=" + s.strSerial));
                // A signed-in caller's update answers "2|", and its HTML history text comes back
                // encoded.
                Assert.Equal("2|", site.PageMethod("SchedulDetail.aspx", "UpdateData", new { strDatas = s.strSerial + "|Status='已完成'|<i>按期</i>" }));
                Assert.Contains("&lt;i&gt;按期&lt;/i&gt;", site.PageMethod("SchedulDetail.aspx", "getOpRec", s));
            }
            finally { Delete(site.UserId); }
        }

        [Fact]
        public void DetailShowsUpdatesAndDeletes_NonNumericSerialIsRefused()
        {
            Site site = Site.SignedIn();
            string name = Db.Unique("计划");
            var s = new { strSerial = NewPlans(site.UserId, name, "2026-01-05").ToString() };
            try
            {
                Assert.Contains("getOpRec", site.Get("SchedulDetail.aspx?Serial=" + s.strSerial));
                // getDetail answers "1^" followed by the fields. The empty field after 2026-06-30
                // is the actual date, which the update below fills with 2026-05-01.
                Assert.Equal("1^" + name + "0|某单位|结算审核|2026-01-05|接受委托\n收集资料|2026-06-30||处理中|自主委托|" + site.UserId + "|测试" + site.UserId + "|",
                    site.PageMethod("SchedulDetail.aspx", "getDetail", s));
                Assert.Equal("2|", site.PageMethod("SchedulDetail.aspx", "UpdateData", new { strDatas = s.strSerial + "|Status='已完成',ActuDate='2026-05-01'|按期完成" }));
                Assert.Contains("|2026-05-01|已完成|", site.PageMethod("SchedulDetail.aspx", "getDetail", s));
                Assert.Contains(">已完成<", site.PageMethod("SchedulDetail.aspx", "getOpRec", s));
                // A serial that is not a plain number is refused before any lookup.
                Assert.Equal("-1^参数无效", site.PageMethod("SchedulDetail.aspx", "getDetail", new { strSerial = "1 or 1=1" }));
                Assert.Equal("2|", site.PageMethod("SchedulDetail.aspx", "DeleteData", s));
                Assert.Equal(0L, Db.Scalar("select count(*) from t_schedule where Serial=" + s.strSerial));
            }
            finally { Delete(site.UserId); }
        }

        [Fact]
        public void NewPlanWritesRowAndHistory()
        {
            Site site = Site.SignedIn();
            string name = Db.Unique("新计划");
            // The new-plan page fills its owner list from the project page's bindOwner.
            Assert.Contains("project_new.aspx/bindOwner", site.Get("ScheduletNew.aspx"));
            try
            {
                // Eight fields: name, owner, business type, commission date, commission type, plan
                // date, Op and progress.
                Assert.Equal("1|数据插入成功！", site.PageMethod("ScheduletNew.aspx", "InsertData",
                    new { strDatas = name + "|某单位|结算审核|2026-02-01|总局委托|2026-03-01|" + site.UserId + "|已接受委托" }));
                // The status 处理中 is not among the submitted fields, so the server sets it.
                Assert.Equal("某单位|结算审核|2026-02-01|总局委托|2026-03-01|处理中|已接受委托", Db.Scalar(
                    "select Owner||'|'||BizType||'|'||AttoDate||'|'||AttoType||'|'||PlanDate||'|'||Status||'|'||Progress from t_schedule where ProjName=@p0", name));
                // The insert writes one history row of type S with Op 处理中.
                Assert.Equal(1L, Db.Scalar("select count(*) from OpRec a join t_schedule b on a.Serial=b.Serial where Type='S' and a.Op='处理中' and ProjName=@p0", name));
                // Data with only three fields must be refused.
                Assert.StartsWith("-1|", site.PageMethod("ScheduletNew.aspx", "InsertData", new { strDatas = "只有|三个|字段" }));
            }
            finally { Delete(site.UserId); }
        }

        [Fact]
        public void ReportWritesWorkbookFromTemplate_NoRowsGivesMessage()
        {
            Site site = Site.SignedIn();
            string name = Db.Unique("报表计划");
            // The year 2031 comes from AttoDate and appears in bindYear.
            NewPlans(site.UserId, name, "2031-04-01", 2);
            try
            {
                Assert.Contains("<option value='" + site.UserId + "'>", site.PageMethod("ScheduleReport.aspx", "bindOp", new { }));
                Assert.Contains("<option>2031</option>", site.PageMethod("ScheduleReport.aspx", "bindYear", new { }));
                Assert.Contains("setReport", site.Get("ScheduleReport.aspx"));
                // For 2030 there are no matching plans, and the reply is a code-0 message instead
                // of a file.
                Assert.Equal("0|没有满足条件的数据", site.PageMethod("ScheduleReport.aspx", "setReport", new { strParms = "全部$全部$全部$" + site.UserId + "$2030" }));
                string r = site.PageMethod("ScheduleReport.aspx", "setReport", new { strParms = "某单位$结算审核$处理中$" + site.UserId + "$2031" });
                // Success is code 2, with a file name holding 17 digits.
                Assert.Matches("^2\\|工作报表_\\d{17}\\.xlsx$", r);
                var sheet = new XSSFWorkbook(new MemoryStream(site.Download("Document/" + Uri.EscapeDataString(r.Substring(2))))).GetSheetAt(0);
                // Headers are in template row 1; data starts at row 2.
                Assert.Equal("项目名称", sheet.GetRow(1).GetCell(1).StringCellValue);
                // Row 2 holds name1, the later Serial, so the second plan comes before the first.
                Assert.Equal(name + "1", sheet.GetRow(2).GetCell(1).StringCellValue);
                Assert.Equal("接受委托\n收集资料", sheet.GetRow(3).GetCell(5).StringCellValue);
                // Column 10 shows the Op's display name ("测试" + id), not the id itself.
                Assert.Equal("测试" + site.UserId, sheet.GetRow(3).GetCell(10).StringCellValue);
            }
            finally { Delete(site.UserId); }
        }
    }
}
