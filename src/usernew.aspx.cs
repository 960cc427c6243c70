/*
 * Lets an administrator add a user. Page_Load sends any session whose IDGROUP is not "Admin" to
 * logoff.aspx. The addUser WebMethod, gated again by ToolKit.Allowed("Admin"), inserts a Signon
 * row built from a '|'-separated parameter.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Services;

namespace ProjectSum
{
    public class UserNew : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!this.Page.IsPostBack)
            {
                if ((string)Session["IDGROUP"] != "Admin")
                    Response.Redirect("logoff.aspx");
            }
        }

        [WebMethod]
        public static string addUser(string strParam)
        {
            if (!ToolKit.Allowed("Admin"))
            {
                return "-1|无权限";
            }
            String strErr = "";
            int rt = 0;
            // strParam holds the id, name, track flag and mail in that order; each new account
            // gets group 'User' and a fixed initial password value.
            string[] strUser = strParam.Split('|');
            String strId = strUser[0];
            String strName = strUser[1];
            String strTrack = strUser[2];
            String strMail = strUser[3];

            try
            {
                DBAccess.SqlAccess sqlAccess = new DBAccess.SqlAccess();

                // Single quotes in every supplied field are doubled so each stays inside its SQL
                // literal.
                String strSql = "insert into Signon(Id,Password,IdGroup,Name,Track,Mail,Opts) values('" +
                                strId.Replace("'", "''") + "','*123','User','" + strName.Replace("'", "''") + "','" + strTrack.Replace("'", "''") + "','" + strMail.Replace("'", "''") + "',getDate())";

                ArrayList alSql = new ArrayList();
                alSql.Add(strSql);
                rt = sqlAccess.OpDb(alSql, out strErr);
                // A result below 1 is thrown as an exception, so the catch handles database
                // failures and other exceptions the same way and returns "-1|message".
                if (rt < 1)
                {
                    throw (new Exception(strErr));
                }
            }
            catch (Exception e)
            {
                rt = -1;
                strErr = e.Message;
            }

            return rt + "|" + strErr;
        }
    }
}
