/*
 * Serves an admin-only page that reads, renames or deletes one BizType row by its numeric Id. Page
 * load sends any session whose IDGROUP is not Admin to logoff.aspx. Each static web method repeats
 * the ToolKit.Allowed check and returns a string of the form code|message. The code is -1 for a
 * rejected request and otherwise the number returned by the SqlAccess call.
 */
using System;
using System.Web.UI;
using System.Web.Services;
using DBAccess;
using System.Data.SqlClient;
using System.Collections;

namespace ProjectSum
{
    // 业务类型详情页
    public partial class BizTypeDetail : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // The group is checked only on first load; postbacks are not checked here, and each
            // web method does its own check.
            if (!IsPostBack && (string)Session["IDGROUP"] != "Admin")
                Response.Redirect("logoff.aspx");
        }



        // 页面初始化前，从数据库中读取数据
        [WebMethod]
        public static string getDetail(string strId)
        {
            if (!ToolKit.Allowed("Admin"))
            {
                return "-1|无权限";
            }
            long nId;
            // Only a parsed long is joined into the command text; input such as "12a" fails here
            // and returns -1 before any SQL is built.
            if (!long.TryParse(strId, out nId))
                return "-1|无效的编号";
            string strRes = null;
            string strCmd = "select Name from BizType where Id=" + nId;
            SqlAccess acc = new SqlAccess();
            int nRes = acc.getValue(strCmd, out strRes);
            return nRes + "|" + strRes;
        }

        // 保存修改
        [WebMethod]
        public static string UpdateData(string strDatas)
        {
            if (!ToolKit.Allowed("Admin"))
            {
                return "-1|无权限";
            }
            // strDatas is split on |, with d1[0] taken as the Id and d1[1] passed to
            // ToolKit.SetClause for the Name column.
            string[] d1 = strDatas.Split(new char[] { '|' });
            long nId;
            if (!long.TryParse(d1[0], out nId))
                return "-1|无效的编号";
            // 修改的值作为参数
            ArrayList values = new ArrayList();
            // SetClause builds the SET text and adds its parameter values to the values list; a
            // null result means the input was refused.
            string strSet = ToolKit.SetClause(d1[1], "Name", values);
            if (strSet == null)
                return "-1|参数无效";
            string strCmd = "update BizType set " + strSet + " where Id=" + nId;
            ArrayList Cmd = new ArrayList();
            // Each command entry pairs the SQL text with its parameter array, whereas DeleteData
            // adds bare strings.
            Cmd.Add(new object[] { strCmd, values.ToArray() });
            string strRes = null;
            SqlAccess acc = new SqlAccess();
            int nRes = acc.OpDb(Cmd, out strRes);
            return nRes.ToString() + "|" + strRes;
        }

        // 删除记录
        [WebMethod]
        public static string DeleteData(string strId)
        {
            if (!ToolKit.Allowed("Admin"))
            {
                return "-1|无权限";
            }
            long nId;
            if (!long.TryParse(strId, out nId))
                return "-1|无效的编号";

            ArrayList Cmd = new ArrayList();

            string strCmd = "delete from BizType where Id=" + nId;
            Cmd.Add(strCmd);

            // This runs after the delete in the same batch and moves every higher Id down by one,
            // so Ids stay contiguous; deleting 3 from 1..5 turns 4 and 5 into 3 and 4.
            strCmd = "update BizType set id=id-1 where Id>" + nId;
            Cmd.Add(strCmd);

            string strRes = null;
            SqlAccess acc = new SqlAccess();
            int nRes = acc.OpDb(Cmd, out strRes);
            return nRes.ToString() + "|" + strRes;
        }
    }
}
