/*
 * Authenticates a user through a page method called from the client and replies with a
 * "code|message" string. The credentials go to SqlAccess.Login_Check. Its out values decide
 * whether the client IP is written to LoginRec and whether a notice mail is sent. On success the
 * user id, group, authority level and name are put in Session, where the other pages read IDGROUP,
 * AUTHLEVEL and USERID to gate access and log actions.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections;
using Aspose.Cells;
using Aspose.Words;
using DBAccess;

namespace ProjectSum
{
    public class Login : System.Web.UI.Page   
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {

            }
        }

        // 验证用户名和密码
        [System.Web.Services.WebMethod]
        public static string CheckAuth(string userId, string password)
        {
            //请求结果
            int iResult = 0;
            // 错误信息 
            string strErr = "访问数据失败";

            // user信息
            string idGroup = default(string);
            string strAuth = default(string);
            string strUserName = default(string);
            string needLoginInfo = default(string);
            string needLoginMail = default(string);
            // 声明一个SqlAccess综合数据库访问类
            SqlAccess sa = new SqlAccess();
            // A result below 1 means the check failed or the query erred; strErr then carries the
            // reason back with the code, and no Session value is set.
            iResult = sa.Login_Check(userId, password, out idGroup, out strAuth, out strUserName, out needLoginInfo, out needLoginMail, out strErr);
            if (iResult < 1)
                return iResult + "|" + strErr;

            String checkeduserIP = HttpContext.Current.Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
            //如果客户端使用了代理服务器,则利用HTTP_X_FORWARDED_FOR找到客户端IP地址  
            if (string.IsNullOrWhiteSpace(checkeduserIP))
            {
                //否则直接读取REMOTE_ADDR获取客户端IP地址  
                checkeduserIP = HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"];
            }
            // Only the exact value "Y" from Login_Check turns on this step and the mail step.
            // Neither outcome changes the returned code, but each call overwrites strErr, so the
            // text after "1|" on success is whatever the last call left there.
            if (needLoginInfo == "Y")
            {
                ArrayList alstSql = new ArrayList();
                alstSql.Add("insert into LoginRec(Id,Ip,OpTs) values('" + userId.Replace("'", "''") + "','" + checkeduserIP.Replace("'", "''") + "',getDate())");
                sa.OpDb(alstSql, out strErr);
            }
            if (needLoginMail == "Y")
            {
                string emailaddr = "login-notice@mail.example";
                ToolKit.SendMail(emailaddr, userId+" has login ProjectSum successfully", checkeduserIP, false, "", out strErr);
            }
            // 存储用户ID
            HttpContext.Current.Session["USERID"] = userId;
            // 存储组别
            HttpContext.Current.Session["IDGROUP"] = idGroup;
            // 存储用户权限级别
            HttpContext.Current.Session["AUTHLEVEL"] = strAuth;
            // 存储用户姓名
            HttpContext.Current.Session["USERNAME"] = strUserName;
            iResult = 1;
            // 成功
            return iResult + "|" + strErr;
        }
    }
}
