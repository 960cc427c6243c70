/*
 * Signs a user in from the mobile form. The button handler trims the entered id and password and
 * passes them to SqlAccess.Login_Check. On failure it shows the returned error in a browser alert
 * and stays on the page. On success, an account whose track flag is "Y" gets a login record with
 * the client IP, and optionally a notification mail. The user's id, group, authority level and
 * name then go into session, and the browser is sent to MFrmSet.aspx.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ProjectSum.Mobile
{
    public class Login : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm Form1;
        protected TextBox txtUserId;
        protected TextBox txtPassword;
        protected Button btnLogin;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                txtUserId.Focus();
            }
        }

        protected void btnLogin_Click(object sender, EventArgs e)
        {
            String strId = txtUserId.Text.Trim();
            String strPassword = txtPassword.Text.Trim();

            String strIdGroup, strAuthLevel, strName, strTrack, strPush, strErr;

            DBAccess.SqlAccess sqlAccess = new DBAccess.SqlAccess();
            int rt = sqlAccess.Login_Check(strId, strPassword, out strIdGroup, out strAuthLevel, out strName, out strTrack, out strPush, out strErr);
            // Login_Check reports success with 1 or more; 0 or a negative value counts as a failed
            // login, and strErr holds the message to show.
            if (rt < 1)
            {
                ClientScript.RegisterStartupScript(ClientScript.GetType(), "",
                                                   "<script>alert('" + strErr + "');</script>");
                return;
            }

            if (strTrack == "Y")
            {
                // The forwarded-for header is tried first so the recorded address is the client's
                // when a proxy sits in between; REMOTE_ADDR is used when that header is missing or
                // blank.
                String strIp = HttpContext.Current.Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
                if (string.IsNullOrWhiteSpace(strIp))
                    strIp = HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"];

                System.Collections.ArrayList alSql = new System.Collections.ArrayList();
                // Single quotes are doubled so the id and IP stay inside their SQL literals; a
                // null IP is stored as an empty string.
                alSql.Add("insert into LoginRec(Id,Ip,OpTs) values('" + strId.Replace("'", "''") + "','" + (strIp ?? "").Replace("'", "''") + "',getDate())");
                sqlAccess.OpDb(alSql, out strErr);

                if (strPush == "Y")
                {
                    String strTo = "login-notice@mail.example";
                    ToolKit.SendMail(strTo, strId + " has login successfully", strIp, false, "", out strErr);
                }
            }

            // Other pages read these keys: the ledger detail page requires IDGROUP, and the user
            // page requires it to equal "Admin".
            Session["USERID"] = strId;
            Session["IDGROUP"] = strIdGroup;
            Session["AUTHLEVEL"] = strAuthLevel;
            Session["USERNAME"] = strName;

            Response.Redirect("MFrmSet.aspx");
        }
    }
}
