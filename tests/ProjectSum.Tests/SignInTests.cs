/*
 * Signs in to the running site through each entry point it offers and checks the answers. The
 * entry points are the Start page's redirect, the Login page method, the Mobile Login postback
 * form and the web service over form POST and SOAP. Each test makes its own user through
 * Db.NewUser with password "pw" and its own Site session, so no test depends on another's cookies
 * or rows. Outcomes are read from redirected URLs, page text, page-method result strings, the
 * LoginRec table and the mail pickup folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace ProjectSum.Tests
{
    public class SignInTests
    {
        [Fact]
        public void StartSendsDesktopAndPhoneBrowsersToTheirLogin()
        {
            // HttpClient follows redirects, so RequestMessage.RequestUri is the final page after
            // Start.aspx redirects; only the User-Agent differs between the two sessions.
            Assert.EndsWith("/Login.aspx", new Site().Response("Start.aspx").RequestMessage.RequestUri.AbsolutePath);
            var phone = new Site("Mozilla/5.0 (iPhone; CPU iPhone OS 17_0 like Mac OS X) Mobile/15E148");
            Assert.EndsWith("/Mobile/Login.aspx", phone.Response("Start.aspx").RequestMessage.RequestUri.AbsolutePath);
        }

        [Fact]
        public void LoginRefusesWrongPasswordAndUnknownUser()
        {
            string id = Db.NewUser("User", 1);
            var site = new Site();
            // CheckAuth answers "code|message"; a real id with a bad password gives -3, while a
            // nonexistent id (the real id plus "x") gives -2.
            Assert.Equal("-3|密码错误", site.PageMethod("Login.aspx", "CheckAuth", new { userId = id, password = "wrong" }));
            Assert.Equal("-2|用户不存在", site.PageMethod("Login.aspx", "CheckAuth", new { userId = id + "x", password = "pw" }));
            // After only failed logins the session is not signed in, so the main page redirects to
            // Logoff.aspx.
            Assert.Contains("Logoff.aspx", site.Response("ProjectSum.aspx").RequestMessage.RequestUri.AbsolutePath);
            // The login page's script must still call the CheckAuth page method that the
            // assertions above use.
            Assert.Contains("CheckAuth", site.Get("Login.aspx"));
        }

        [Fact]
        public void LoginOpensMainPageAndLogoffEndsTheSession()
        {
            var site = Site.SignedIn("User", 1);
            string main = site.Get("ProjectSum.aspx");
            Assert.Contains("startApp.aspx", main);
            Assert.Contains("ProjectView.aspx", main);
            // Logging off answers with a page pointing back to Login.aspx, and the same cookie
            // session is then treated as signed out.
            Assert.Contains("Login.aspx", site.Get("logoff.aspx"));
            Assert.EndsWith("/Logoff.aspx", site.Response("ProjectSum.aspx").RequestMessage.RequestUri.AbsolutePath);
        }

        [Fact]
        public void LoginWithTrackAndMailWritesLoginRecordAndSendsMail()
        {
            // Taken before the login, so MailsSince picks up only mail written from here on, with
            // its one-second margin.
            DateTime since = DateTime.UtcNow;
            // Track and Mail set to "Y" turn on the login record and the notification mail checked
            // below.
            string id = Db.NewUser("User", 1, "Y", "Y");
            Assert.StartsWith("1|", new Site().PageMethod("Login.aspx", "CheckAuth", new { userId = id, password = "pw" }));
            // The id is unique, so exactly one LoginRec row proves this login wrote one record;
            // PostgreSQL count(*) returns bigint, hence 1L.
            Assert.Equal(1L, Db.Scalar("select count(*) from LoginRec where Id=@p0", id));
            Assert.Contains(Site.MailsSince(since), m => m.Contains(id + " has login ProjectSum successfully"));
        }

        /// <summary>
        /// Expects the name attribute before value in the same tag; when nothing matches, the
        /// failed group's Value is an empty string.
        /// </summary>
        static string Field(string html, string name) =>
            Regex.Match(html, "name=\"" + name + "\"[^>]*value=\"([^\"]*)\"").Groups[1].Value;

        /// <summary>
        /// The form is read first in the same session, because a WebForms postback needs the page's
        /// hidden state fields; btnLogin carries the button's caption so the server raises its
        /// click.
        /// </summary>
        static HttpResponseMessage MobileLogin(Site site, string id, string pw)
        {
            string html = site.Get("Mobile/Login.aspx");
            var form = new Dictionary<string, string>
            {
                ["__VIEWSTATE"] = Field(html, "__VIEWSTATE"),
                ["__VIEWSTATEGENERATOR"] = Field(html, "__VIEWSTATEGENERATOR"),
                ["__EVENTVALIDATION"] = Field(html, "__EVENTVALIDATION"),
                ["txtUserId"] = id,
                ["txtPassword"] = pw,
                ["btnLogin"] = "登录",
            };
            return site.Http.PostAsync("Mobile/Login.aspx", new FormUrlEncodedContent(form)).Result;
        }

        [Fact]
        public void MobileLoginAlertsOnFailureAndOpensMenuOnSuccess()
        {
            string id = Db.NewUser("User", 1);
            var site = new Site();
            // A failed mobile login stays on the page and answers with a script alert containing
            // the password error message.
            Assert.Contains("alert('密码错误')", MobileLogin(site, id, "wrong").Content.ReadAsStringAsync().Result);
            HttpResponseMessage ok = MobileLogin(site, id, "pw");
            // On success the post redirects to the menu frame set, which shows the user's Name as
            // made by Db.NewUser.
            Assert.EndsWith("/Mobile/MFrmSet.aspx", ok.RequestMessage.RequestUri.AbsolutePath);
            Assert.Contains("测试" + id, ok.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void WebServiceAnswersOverHttpPost()
        {
            var site = new Site();
            string id = Db.NewUser("User", 1);
            // Posts URL-encoded fields to WebService1.asmx/method; the service answers with an
            // XML-wrapped value, so the checks look for >true< and >false<.
            Func<string, Dictionary<string, string>, string> post = (method, form) =>
                site.Http.PostAsync("WebService1.asmx/" + method, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
            Assert.Contains("Hello World", post("HelloWorld", new Dictionary<string, string>()));
            Assert.Contains(">true<", post("check_login", new Dictionary<string, string> { ["id"] = id, ["password"] = "pw" }));
            Assert.Contains(">false<", post("check_login", new Dictionary<string, string> { ["id"] = id, ["password"] = "x" }));
            // The same check_login call as a SOAP 1.1 envelope; the SOAPAction header names the
            // operation, and the result comes back in check_loginResult.
            var soap = new StringContent("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                + "<check_login xmlns=\"http://tempuri.org/\"><id>" + id + "</id><password>pw</password></check_login></soap:Body></soap:Envelope>", Encoding.UTF8, "text/xml");
            soap.Headers.Add("SOAPAction", "\"http://tempuri.org/check_login\"");
            Assert.Contains("<check_loginResult>true</check_loginResult>", site.Http.PostAsync("WebService1.asmx", soap).Result.Content.ReadAsStringAsync().Result);
        }
    }
}
