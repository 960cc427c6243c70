/*
 * Drives the running site as a browser and prepares and reads its database for the tests. Each
 * Site owns one HttpClient whose CookieContainer keeps one session across Get, Response,
 * PageMethod, PostFiles and Download calls. Relative paths are resolved against BaseUrl. Db opens
 * a new PostgreSQL connection for each Exec or Scalar call and binds values positionally as @p0,
 * @p1, and so on. NewUser and Unique give each test its own user, and MailsSince reads back mail
 * the site dropped in a pickup folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Script.Serialization;
using Npgsql;
using Xunit;

// One site and one database for all: classes run one after another, as the site's own serials
// (max+1, taken outside the insert's transaction) would collide under parallel writers.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ProjectSum.Tests
{
    // A browser's session on the started site: cookies, pages, page methods and uploads.
    public class Site
    {
        /// <summary>
        /// Relative paths are joined to this base, so an override needs a trailing slash or its
        /// last path segment gets replaced.
        /// </summary>
        public static readonly string BaseUrl = Environment.GetEnvironmentVariable("PROJECTSUM_URL") ?? "http://127.0.0.1:8080/";
        /// <summary>
        /// MailsSince returns no mails when this folder does not exist.
        /// </summary>
        public static readonly string MailDir = "/tmp/projectsum-mail";
        public readonly CookieContainer Cookies = new CookieContainer();
        public readonly HttpClient Http;
        static readonly JavaScriptSerializer Json = new JavaScriptSerializer();

        /// <summary>
        /// The default is a desktop browser string; a phone string makes the site route to its
        /// Mobile pages.
        /// </summary>
        public Site(string userAgent = "Mozilla/5.0 (X11; Linux x86_64) Chrome/120.0")
        {
            Http = new HttpClient(new HttpClientHandler { CookieContainer = Cookies }) { BaseAddress = new Uri(BaseUrl) };
            Http.DefaultRequestHeaders.UserAgent.ParseAdd(userAgent);
        }

        // A new user of the given group and level (password "pw"), signed in.
        public static Site SignedIn(string idGroup = "Admin", int authLevel = 4)
        {
            string id = Db.NewUser(idGroup, authLevel);
            Site site = new Site();
            // "1|" is CheckAuth's success answer; after it the session cookie in Cookies marks
            // this Site as signed in.
            Assert.StartsWith("1|", site.PageMethod("Login.aspx", "CheckAuth", new { userId = id, password = "pw" }));
            site.UserId = id;
            return site;
        }

        public string UserId;

        public HttpResponseMessage Response(string path) => Http.GetAsync(path).Result;

        /// <summary>
        /// Fails the test with the path and status code instead of returning an error page's text.
        /// </summary>
        public string Get(string path)
        {
            HttpResponseMessage r = Response(path);
            Assert.True(r.IsSuccessStatusCode, path + ": " + (int)r.StatusCode);
            return r.Content.ReadAsStringAsync().Result;
        }

        // POST application/json to Page.aspx/Method; returns the "d" string.
        public string PageMethod(string page, string method, object args)
        {
            // The JSON object's property names must match the page method's parameter names;
            // ASP.NET wraps the return value in a "d" member, which is read as a string.
            var content = new StringContent(Json.Serialize(args), Encoding.UTF8, "application/json");
            HttpResponseMessage r = Http.PostAsync(page + "/" + method, content).Result;
            string body = r.Content.ReadAsStringAsync().Result;
            Assert.True(r.IsSuccessStatusCode, page + "/" + method + ": " + body);
            return (string)Json.Deserialize<Dictionary<string, object>>(body)["d"];
        }

        // POST multipart/form-data with form fields and files (name → content), names in UTF-8 as a browser sends them.
        public string PostFiles(string path, object fields, params KeyValuePair<string, byte[]>[] files)
        {
            // A fresh GUID in the boundary keeps it from occurring in the field values or file
            // bytes.
            string boundary = "----ProjectSumTest" + Guid.NewGuid().ToString("N");
            var body = new MemoryStream();
            Action<string> write = text => { byte[] b = Encoding.UTF8.GetBytes(text); body.Write(b, 0, b.Length); };
            // Fields come from the public properties of the passed object, usually an anonymous
            // one; each value is written through string concatenation, so null becomes empty.
            foreach (var p in fields.GetType().GetProperties())
                write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + p.Name + "\"\r\n\r\n" + p.GetValue(fields) + "\r\n");
            foreach (var f in files)
            {
                // Every file goes under the same form name "file", and its name is written as
                // UTF-8 bytes without escaping.
                write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"" + f.Key + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
                body.Write(f.Value, 0, f.Value.Length);
                write("\r\n");
            }
            // The closing boundary with its trailing "--" ends the multipart body.
            write("--" + boundary + "--\r\n");
            var content = new ByteArrayContent(body.ToArray());
            // Added without validation so the header keeps the exact boundary written in the body.
            content.Headers.TryAddWithoutValidation("Content-Type", "multipart/form-data; boundary=" + boundary);
            // The status code is not checked here, so callers see error pages as text.
            HttpResponseMessage r = Http.PostAsync(path, content).Result;
            return r.Content.ReadAsStringAsync().Result;
        }

        public static KeyValuePair<string, byte[]> File(string name, byte[] content) => new KeyValuePair<string, byte[]>(name, content);

        // The bytes behind a download link that the site returned.
        public byte[] Download(string link) => Http.GetByteArrayAsync(link).Result;

        // Mail messages dropped in the pickup folder since the given time: "To\nSubject\nbody", decoded.
        public static string[] MailsSince(DateTime since) =>
            Directory.Exists(MailDir) ? Directory.GetFiles(MailDir, "*.eml").Where(f => System.IO.File.GetLastWriteTimeUtc(f) >= since.AddSeconds(-1))
                .Select(f => Decode(System.IO.File.ReadAllText(f))).ToArray() : new string[0];

        /// <summary>
        /// Turns a raw pickup .eml file into "To\nSubject\nbody" so tests can match the text with
        /// plain Contains.
        /// </summary>
        static string Decode(string eml)
        {
            // Headers end at the first blank line; CRLF is tried first, then a bare LF.
            int split = eml.IndexOf("\r\n\r\n") >= 0 ? eml.IndexOf("\r\n\r\n") : eml.IndexOf("\n\n");
            string head = eml.Substring(0, split), body = eml.Substring(split).Trim();
            // A multiline match anchored at a line start; it also takes folded continuation lines
            // that begin with a space or tab, and a missing header yields "".
            Func<string, string> header = name => System.Text.RegularExpressions.Regex.Match(head, "^" + name + ": (.*(\r?\n[ \t].*)*)", System.Text.RegularExpressions.RegexOptions.Multiline).Groups[1].Value;
            // Each UTF-8 B-encoded word is replaced by its text, and the whitespace after it is
            // removed so split words join; for example "=?UTF-8?B?SGk=?=" becomes "Hi".
            string subject = System.Text.RegularExpressions.Regex.Replace(header("Subject"), @"=\?utf-8\?B\?([^?]*)\?=\s*", m => Encoding.UTF8.GetString(Convert.FromBase64String(m.Groups[1].Value)), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // Only a base64 transfer encoding is decoded; any other body is returned as it stands.
            if (header("Content-Transfer-Encoding").Trim() == "base64") body = Encoding.UTF8.GetString(Convert.FromBase64String(body));
            return header("To") + "\n" + subject + "\n" + body;
        }
    }

    // The site's database, for making and checking test data.
    public static class Db
    {
        public static readonly string ConnectionString = "Host=127.0.0.1;Port=5432;Database=projectsum;Username=projectsum;Password=projectsum";

        static NpgsqlCommand Command(NpgsqlConnection conn, string sql, object[] values)
        {
            var cmd = new NpgsqlCommand(sql, conn);
            for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
            return cmd;
        }

        /// <summary>
        /// Returns the affected row count; the connection is closed when the call ends.
        /// </summary>
        public static int Exec(string sql, params object[] values)
        {
            using (var conn = new NpgsqlConnection(ConnectionString))
            {
                conn.Open();
                return Command(conn, sql, values).ExecuteNonQuery();
            }
        }

        public static object Scalar(string sql, params object[] values)
        {
            using (var conn = new NpgsqlConnection(ConnectionString))
            {
                conn.Open();
                return Command(conn, sql, values).ExecuteScalar();
            }
        }

        /// <summary>
        /// Shared by every Unique call and incremented atomically, so two calls in the same
        /// millisecond still differ; for example, the third call at 14:03:05.123 gives
        /// "u1403051233".
        /// </summary>
        static int counter;
        // A name no other test uses.
        public static string Unique(string prefix) => prefix + DateTime.Now.ToString("HHmmssfff") + System.Threading.Interlocked.Increment(ref counter);

        /// <summary>
        /// The Name is "测试" plus the id, which the mobile menu test looks for.
        /// </summary>
        public static string NewUser(string idGroup, int authLevel, string track = "N", string mail = "N")
        {
            string id = Unique("u");
            // Track and Mail default to "N"; LoginWithTrackAndMailWritesLoginRecordAndSendsMail
            // passes "Y" to get its login record and mail.
            Exec("insert into Signon(Id,Password,IdGroup,AuthLevel,Name,Track,Mail) values(@p0,'*pw',@p1,@p2,@p3,@p4,@p5)", id, idGroup, authLevel, "测试" + id, track, mail);
            return id;
        }
    }
}
