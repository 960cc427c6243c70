/*
 * Runs an admin-only page for reading, editing and deleting one row of the signon table, chosen by
 * Id. The browser calls the static web methods directly. Those calls do not go through Page_Load,
 * so each method checks ToolKit.Allowed("Admin") itself. Each method returns a status number, a
 * separator and a payload. The status is a row count on success or -1 when access is refused.
 * getDetail separates with '^' and the other two methods with '|'.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Data;
using System.Text;
using System.Web.UI.WebControls;
using System.Collections;
using System.Web.Services;


namespace ProjectSum
{
    public class UserDetail : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Only the first, non-postback request is checked. A missing IDGROUP casts to null,
            // which is not "Admin", so it also redirects.
            if (!Page.IsPostBack && (string)Session["IDGROUP"] != "Admin")
            {
                Response.Redirect("logoff.aspx");
            }
        }
        private static string Quote(string value)
        {
            // Doubles each single quote so the value can sit inside a quoted SQL literal, so
            // O'Neil becomes O''Neil. Null passes through, and string concatenation then turns it
            // into nothing.
            return value == null ? null : value.Replace("'", "''");
        }
        [WebMethod]
        public static string getDetail(string strId)
        {
            if (!ToolKit.Allowed("Admin"))
            {
                return "-1^无权限";
            }
            StringBuilder sbDetail = new StringBuilder();
            string strError = null;
            // The SQL Server collation makes the Id comparison case-sensitive, accent-insensitive
            // and width-sensitive.
            string sql = "select Name,Track,Mail from signon where Id='" + Quote(strId) + "' COLLATE Chinese_PRC_CS_AI_WS";
            DBAccess.SqlAccess myDb = new DBAccess.SqlAccess();
            DataTable dt;
            int iRet = myDb.Retrieve(sql, out dt, out strError);
            if (iRet >= 1)
            {
                // Only the first row is read, and its columns are joined with '|'. For example,
                // Name "Li", Track "3" and Mail "m" give "1^Li|3|m".
                sbDetail.Append(dt.Rows[0][0].ToString().Trim());
                for (int i = 1; i < dt.Columns.Count; i++)
                {
                    sbDetail.Append("|" + dt.Rows[0][i].ToString().Trim());
                }
            }
            else
            {
                // On zero rows or an error, the payload is the error text, which may be empty.
                sbDetail.Append(strError);
            }
            return iRet.ToString() + "^" + sbDetail.ToString();
        }
        [WebMethod]
        public static string UpdateData(string strDatas)
        {
            if (!ToolKit.Allowed("Admin"))
            {
                return "-1|无权限";
            }
            // Expects "Id|changes". Input with no '|' has no second element, so the indexing below
            // throws.
            string[] dataArray = strDatas.Split('|');
            // 修改的值作为参数
            ArrayList values = new ArrayList();
            // Only the listed columns are passed to SetClause, which fills values for the
            // statement. A null result is reported as invalid input.
            string strSet = ToolKit.SetClause(dataArray[1], "Name,Track,Mail", values);
            if (strSet == null)
            {
                return "-1|参数无效";
            }
            string sqlUpdate = "update signon set " + strSet + " where Id='" + Quote(dataArray[0]) + "'";
            ArrayList sqlArray = new ArrayList();
            // Pairs the statement with its parameter values as an object array, whereas DeleteData
            // adds a bare string.
            sqlArray.Add(new object[] { sqlUpdate, values.ToArray() });
            string strError = null;
            DBAccess.SqlAccess myDb = new DBAccess.SqlAccess();
            int iRet = myDb.OpDb(sqlArray, out strError);
            return iRet.ToString() + '|' + strError;
        }
        [WebMethod]
        public static string DeleteData(string strId)
        {
            if (!ToolKit.Allowed("Admin"))
            {
                return "-1|无权限";
            }
            ArrayList sqlArray = new ArrayList();
            string sql = "delete from signon where Id='" + Quote(strId) + "' COLLATE Chinese_PRC_CS_AI_WS";
            sqlArray.Add(sql);
            string strError = null;
            DBAccess.SqlAccess myDB = new DBAccess.SqlAccess();
            int iRec = myDB.OpDb(sqlArray, out strError);
            return iRec.ToString() + '|' + strError;
        }
    }
}
