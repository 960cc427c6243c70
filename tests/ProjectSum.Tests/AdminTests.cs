/*
 * Drives the site's admin pages over HTTP through Site clients and checks or seeds the database
 * directly with Db helpers. It covers owners and their logistics, business types, users,
 * own-password changes, login records and the operation log. Page-method replies are compared as a
 * status, a separator ('|', or '^' for user details) and text. PostBack replays an ASP.NET grid
 * postback for paging. Several tests delete the rows they add in finally blocks, so repeated runs
 * don't collide. A theory checks that every protected page method refuses anonymous callers and,
 * on admin pages, signed-in non-admins.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace ProjectSum.Tests
{
    // Owners, business types, users, passwords, login records, operation log.
    public class AdminTests
    {
        // A grid's paging link clicked in the browser: post the form back with its hidden fields.
        static string PostBack(Site site, string page, string html, string target, string arg)
        {
            // Collects every hidden field whose name starts with two underscores, such as the view
            // state, so the server accepts the postback. The regex needs name to come before value
            // in the tag. Values are HTML-decoded because the page encodes them in attributes.
            var fields = new Dictionary<string, string>();
            foreach (Match m in Regex.Matches(html, "name=\"(__\\w+)\"[^>]*value=\"([^\"]*)\""))
                fields[m.Groups[1].Value] = WebUtility.HtmlDecode(m.Groups[2].Value);
            fields["__EVENTTARGET"] = target;
            fields["__EVENTARGUMENT"] = arg;
            // Fails the test on any non-success status, naming the page, instead of returning an
            // error page.
            HttpResponseMessage r = site.Http.PostAsync(page, new FormUrlEncodedContent(fields)).Result;
            Assert.True(r.IsSuccessStatusCode, page);
            return r.Content.ReadAsStringAsync().Result;
        }

        [Fact]
        public void NewOwnerWithLogisticsShowsOnLastPage_AndSameIdSerialGivesMessage()
        {
            var site = Site.SignedIn();
            // Takes milliseconds mod 400000 on top of 2147000000, so the id runs from 2147000000
            // to 2147399999. That stays below int.MaxValue (2147483647) and changes between runs.
            int id = 2147000000 + (int)(DateTime.Now.Ticks / 10000 % 400000);
            string name = Db.Unique("单位");
            var args = new { strOwner = id + "|1|" + name + "|91T|地址|电话|账号|银行", strLogistics = id + "|收件地址|收件人|138|定位" };
            try
            {
                Assert.Equal("2|", site.PageMethod("OwnerNew.aspx", "InsertData", args));
                Assert.Equal(1L, Db.Scalar("select count(*) from Logistics where Id=@p0", id));
                // A second insert with the same id and serial must be refused with "-1|" followed
                // by a non-empty message, checked by the length test.
                string dup = site.PageMethod("OwnerNew.aspx", "InsertData", args);
                Assert.StartsWith("-1|", dup);
                Assert.True(dup.Length > 3);
                // Ten more owners share the id with serials 2 to 11, named name2 to name11. The
                // newest, name11, must then be missing from the grid's first page.
                Db.Exec("insert into Owner(Id,Serial,Name) select @p0,s,@p1||s from generate_series(2,11) s", id, name);
                string html = site.Get("OwnerView.aspx");
                Assert.DoesNotContain(name + "11", html);
                html = PostBack(site, "OwnerView.aspx", html, "GridView1", "Page$Last");
                // The Logistics row was inserted by id alone, yet the serial-11 row still shows
                // the recipient block after five empty cells. So logistics are matched on Id only.
                Assert.Contains(name + "11</td><td>&nbsp;</td><td>&nbsp;</td><td>&nbsp;</td><td>&nbsp;</td><td>&nbsp;</td><td class=\"pre\">收件地址：收件地址\n收件姓名：收件人", html);
            }
            finally
            {
                Db.Exec("delete from Owner where Id=@p0", id);
                Db.Exec("delete from Logistics where Id=@p0", id);
            }
        }

        [Fact]
        public void BizTypeListDetailUpdate_AndDeleteRenumbers()
        {
            var site = Site.SignedIn();
            string a = Db.Unique("类型A"), a2 = Db.Unique("类型A2"), b = Db.Unique("类型B");
            // Two ids in a row past the current maximum keep the new types at the end of the list,
            // where the last grid page shows them.
            int n = Convert.ToInt32(Db.Scalar("select max(Id) from BizType")) + 1;
            Db.Exec("insert into BizType(Id,Name) values(@p0,@p1),(@p2,@p3)", n, a, n + 1, b);
            try
            {
                string html = PostBack(site, "BizTypeView.aspx", site.Get("BizTypeView.aspx"), "GridView1", "Page$Last");
                Assert.Contains("href=\"BizTypeDetail.aspx?Id=" + (n + 1) + "\">" + b + "<", html);
                Assert.Equal("1|" + a, site.PageMethod("BizTypeDetail.aspx", "getDetail", new { strId = n.ToString() }));
                // strDatas is the id, a pipe, then a set-clause fragment of column='value' pairs.
                Assert.Equal("1|", site.PageMethod("BizTypeDetail.aspx", "UpdateData", new { strDatas = n + "|Name='" + a2 + "'" }));
                Assert.Equal("1|" + a2, site.PageMethod("BizTypeDetail.aspx", "getDetail", new { strId = n.ToString() }));
                // Deleting n must return "2|" and move b down from n+1 to n. The next line checks
                // that renumbering.
                Assert.Equal("2|", site.PageMethod("BizTypeDetail.aspx", "DeleteData", new { strId = n.ToString() }));
                Assert.Equal(b, Db.Scalar("select Name from BizType where Id=@p0", n));
            }
            finally
            {
                // Cleans up by name because the ids shift after the delete.
                Db.Exec("delete from BizType where Name in (@p0,@p1,@p2)", a, a2, b);
            }
        }

        [Fact]
        public void UserListLinksDetailAndLoginRecords_TrackMailHiddenBelowLevel4()
        {
            var site = Site.SignedIn();
            // The signed-in user is deleted in finally, so this Site session is used for nothing
            // after the block.
            Db.Exec("update Signon set Name='0' where Id=@p0", site.UserId);
            try
            {
                string html = site.Get("userView.aspx");
                Assert.Contains("href=\"UserDetail.aspx?Id=" + site.UserId + "\"", html);
                Assert.Contains("href=\"LoginDetail.aspx?Id=" + site.UserId + "\"", html);
                Assert.Contains("登录邮件", html);
            }
            finally
            {
                Db.Exec("delete from Signon where Id=@p0", site.UserId);
            }
            // An Admin at level 3 still sees the user list but not the mail and login-tracking
            // columns, which need level 4.
            string low = Site.SignedIn("Admin", 3).Get("userView.aspx");
            Assert.Contains("姓名", low);
            Assert.DoesNotContain("登录邮件", low);
            Assert.DoesNotContain("记录登录", low);
        }

        [Fact]
        public void UserDetailShowsUpdatesAndDeletes()
        {
            var site = Site.SignedIn();
            string id = Db.NewUser("User", 1);
            // Expects the name Db.NewUser gives ("测试" plus the id), then the Track and Mail flags,
            // after a '^' status separator.
            Assert.Equal("1^测试" + id + "|N|N", site.PageMethod("UserDetail.aspx", "getDetail", new { strId = id }));
            Assert.Equal("1|", site.PageMethod("UserDetail.aspx", "UpdateData", new { strDatas = id + "|Name='新名',Track='Y',Mail='N'" }));
            Assert.Equal("1^新名|Y|N", site.PageMethod("UserDetail.aspx", "getDetail", new { strId = id }));
            // A user delete replies "1|", unlike the business-type delete's "2|".
            Assert.Equal("1|", site.PageMethod("UserDetail.aspx", "DeleteData", new { strId = id }));
            Assert.Equal(0L, Db.Scalar("select count(*) from Signon where Id=@p0", id));
        }

        [Fact]
        public void NewUserSignsInWith123_AndExistingIdGivesMessage()
        {
            var site = Site.SignedIn();
            string id = Db.Unique("n");
            try
            {
                Assert.Equal("1|", site.PageMethod("usernew.aspx", "addUser", new { strParam = id + "|新用户|N|N" }));
                // A fresh, unsigned Site must sign in with the new user's starting password, 123.
                Assert.StartsWith("1|", new Site().PageMethod("Login.aspx", "CheckAuth", new { userId = id, password = "123" }));
                string dup = site.PageMethod("usernew.aspx", "addUser", new { strParam = id + "|重复|N|N" });
                Assert.StartsWith("-1|", dup);
                Assert.True(dup.Length > 3);
            }
            finally
            {
                Db.Exec("delete from Signon where Id=@p0", id);
            }
        }

        [Fact]
        public void UserChangesOwnPasswordThenSignsInWithIt()
        {
            // Signs in as a level-1 User to check that a non-admin can reach the page and change
            // their own password.
            var site = Site.SignedIn("User", 1);
            Assert.Contains(site.UserId, site.Get("changePasswd.aspx"));
            string ids = site.PageMethod("changePasswd.aspx", "bindId", new { });
            Assert.Contains("<option>" + site.UserId + "</option>", ids);
            // The id list offers the caller's own id but not the admin account.
            Assert.DoesNotContain("<option>admin</option>", ids);
            Assert.Equal("1|测试" + site.UserId, site.PageMethod("changePasswd.aspx", "bindName", new { strId = site.UserId }));
            Assert.Equal("1|", site.PageMethod("changePasswd.aspx", "setPasswd", new { strPasswd = "新pw9", strId = site.UserId }));
            Assert.StartsWith("1|", new Site().PageMethod("Login.aspx", "CheckAuth", new { userId = site.UserId, password = "新pw9" }));
        }

        [Fact]
        public void LoginRecordsListTrackedUsersSignIn()
        {
            // The third argument "Y" creates the user with tracking on. Only a tracked user's
            // sign-in is expected in the login records.
            string id = Db.NewUser("User", 1, "Y");
            Assert.StartsWith("1|", new Site().PageMethod("Login.aspx", "CheckAuth", new { userId = id, password = "pw" }));
            string html = Site.SignedIn().Get("LoginDetail.aspx?Id=" + id);
            // Exactly one record is expected, from the loopback address of the test client.
            Assert.Contains("<td>" + id + "</td><td>127.0.0.1</td>", html);
            Assert.Contains("共1条记录", html);
        }

        [Fact]
        public void OperationLogSplitsFileRemark()
        {
            var site = Site.SignedIn();
            string file = Db.Unique("文件") + ".xlsx";
            // The Remark holds the file name and the result joined by '$'. The view must show them
            // in separate cells.
            Db.Exec("insert into OpRec(Type,Serial,Id,Op,Remark,OpTs) values('O',0,@p0,'博奥组表',@p1,now())", site.UserId, file + "$处理成功");
            try
            {
                string html = site.Get("OpRecView.aspx");
                Assert.Contains("<td>O</td><td>0</td><td>" + file + "</td><td>测试" + site.UserId + "</td><td>博奥组表</td><td>处理成功</td>", html);
            }
            finally
            {
                Db.Exec("delete from OpRec where Remark=@p0", file + "$处理成功");
            }
        }

        // Page methods skip Page_Load: admin pages refuse anonymous and non-admin callers, 修改密码 refuses anonymous ones.
        [Theory]
        [InlineData("BizTypeDetail.aspx", "getDetail", "strId", "|")]
        [InlineData("BizTypeDetail.aspx", "UpdateData", "strDatas", "|")]
        [InlineData("BizTypeDetail.aspx", "DeleteData", "strId", "|")]
        [InlineData("OwnerNew.aspx", "InsertData", "strOwner,strLogistics", "|")]
        [InlineData("UserDetail.aspx", "getDetail", "strId", "^")]
        [InlineData("UserDetail.aspx", "UpdateData", "strDatas", "|")]
        [InlineData("UserDetail.aspx", "DeleteData", "strId", "|")]
        [InlineData("usernew.aspx", "addUser", "strParam", "|")]
        [InlineData("changePasswd.aspx", "bindId", "", "|")]
        [InlineData("changePasswd.aspx", "bindName", "strId", "|")]
        [InlineData("changePasswd.aspx", "setPasswd", "strPasswd,strId", "|")]
        public void PageMethodsRefuseAnonymousAndNonAdmin(string page, string method, string names, string sep)
        {
            // Every parameter the method takes gets the same dummy id, so the call is well formed
            // and only the caller's rights decide the reply.
            var args = new Dictionary<string, object>();
            foreach (string name in names.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                args[name] = "999999999";
            // changePasswd.aspx is the only page open to non-admins. Anonymous callers get 未登录
            // there and 无权限 on admin pages.
            bool admin = page != "changePasswd.aspx";
            Assert.Equal("-1" + sep + (admin ? "无权限" : "未登录"), new Site().PageMethod(page, method, args));
            if (admin)
                Assert.Equal("-1" + sep + "无权限", Site.SignedIn("User", 4).PageMethod(page, method, args));
        }

        [Fact]
        public void UserChangesNoPasswordAboveOwnLevel()
        {
            string admin = Db.NewUser("Admin", 4);
            Assert.Equal("-1|无权限", Site.SignedIn("User", 1).PageMethod("changePasswd.aspx", "setPasswd", new { strPasswd = "x", strId = admin }));
            // The stored password must be unchanged after the refused change.
            Assert.Equal("*pw", Db.Scalar("select Password from Signon where Id=@p0", admin));
        }

        [Fact]
        public void DetailUpdatesTakeOnlyThePagesColumns()
        {
            var site = Site.SignedIn();
            string id = Db.NewUser("User", 1);
            // A column the page doesn't show, here IdGroup, makes the whole update fail with 参数无效,
            // and the group stays User.
            Assert.Equal("-1|参数无效", site.PageMethod("UserDetail.aspx", "UpdateData", new { strDatas = id + "|Name='新名',IdGroup='Admin'" }));
            Assert.Equal("User", Db.Scalar("select IdGroup from Signon where Id=@p0", id));
            // Id is refused as a column as well, even for an id that doesn't exist.
            Assert.Equal("-1|参数无效", site.PageMethod("BizTypeDetail.aspx", "UpdateData", new { strDatas = "999999999|Id='1'" }));
        }

        [Fact]
        public void AdminPageSendsOthersToLogoff()
        {
            HttpResponseMessage r = Site.SignedIn("User", 4).Response("OwnerView.aspx");
            // The response follows redirects, so the final request path shows where a non-admin
            // ends up.
            Assert.EndsWith("/logoff.aspx", r.RequestMessage.RequestUri.AbsolutePath, StringComparison.OrdinalIgnoreCase);
        }
    }
}
