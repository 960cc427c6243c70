using System;
using System.Collections;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using DBAccess;
using System.Text;
using System.Web.Services;

namespace ProjectSum
{
    public class changePasswd : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack && Session["IDGROUP"] == null)
            {
                Response.Redirect("logoff.aspx");
                return;
            }
        }
        private static string Quote(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
        [WebMethod]
        public static string bindId()
        {
            if (!ToolKit.Allowed(null))
            {
                return "-1|未登录";
            }
            StringBuilder sbId = new StringBuilder();
            string strError = null;
            // Convert.ToInt16 turns a missing AUTHLEVEL into 0. With AUTHLEVEL 3, accounts at
            // levels 3 and below are listed in Id order.
            string sql = "select Id from signon where AuthLevel<=" + Convert.ToInt16(System.Web.HttpContext.Current.Session["AUTHLEVEL"]) + " order by Id";
            DBAccess.SqlAccess myDb = new SqlAccess();
            DataTable dtTP;
            int iRec = myDb.Retrieve(sql, out dtTP, out strError);
            if (iRec < 1)
            {
                sbId.Append(strError);
            }
            else
            {
                for (int i = 0; i < dtTP.Rows.Count; i++)
                {
                    // Each Id becomes one option element whose text also serves as its value.
                    sbId.Append("<option>" + dtTP.Rows[i][0].ToString() + "</option>");
                }
            }
            return iRec + "|" + sbId.ToString();
        }
        [WebMethod]
        public static string bindName(string strId)
        {
            if (!ToolKit.Allowed(null))
            {
                return "-1|未登录";
            }
            string strError = null;
            string sql = "select Name from signon where Id='" + Quote(strId) + "' COLLATE Chinese_PRC_CS_AI_WS";
            DBAccess.SqlAccess myDb = new SqlAccess();

            // Returns the Name followed by '|' and any error text.
            return myDb.getValue(sql, out strError).ToString() + "|" + strError;
        }

        [WebMethod]
        public static string setPasswd(string strPasswd, string strId)
        {
            if (!ToolKit.Allowed(null))
            {
                return "-1|未登录";
            }
            // Starts as an empty string so the check below can tell "no row" apart from a reported
            // error.
            string strError = "";
            int iRec = 0;
            try
            {
                DataTable dtTP = new DataTable();
                DBAccess.SqlAccess myDb = new SqlAccess();
                // 只能修改本页列表中的用户（权限级别不高于本人）
                if (myDb.Retrieve("select Id from signon where Id=@p0 and AuthLevel<=@p1", new object[] { strId, Convert.ToInt16(System.Web.HttpContext.Current.Session["AUTHLEVEL"]) }, out dtTP, out strError) < 1)
                {
                    // Fewer than one row means the Id does not exist or is above the caller's
                    // level. This blocks the update.
                    throw new Exception(strError == "" ? "无权限" : strError);
                }
                // The stored value is the new password prefixed with '*', so "abc" is written as
                // "*abc".
                string sql = "update  Signon set Password='*" + Quote(strPasswd) + "' where Id='" + Quote(strId) + "' ";
                ArrayList sqlArray = new ArrayList();
                sqlArray.Add(sql);
                iRec = myDb.OpDb(sqlArray, out strError);
                // Zero rows updated is treated as a failure, like an error.
                if (iRec < 1)
                {
                    throw new Exception(strError);
                }
            }
            catch (Exception ae)
            {
                // Every failure, including the permission check, ends up as "-1|message".
                iRec = -1;
                strError = ae.Message;
            }
            return iRec + "|" + strError;
        }
    }
}
