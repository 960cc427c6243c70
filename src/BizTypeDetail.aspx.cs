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
            if (!IsPostBack && (string)Session["IDGROUP"] != "Admin")
                Response.Redirect("logoff.aspx");
        }



        // 页面初始化前，从数据库中读取数据
        [WebMethod]
        public static string getDetail(string strId)
        {
            long nId;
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
            string[] d1 = strDatas.Split(new char[] { '|' });
            long nId;
            if (!long.TryParse(d1[0], out nId))
                return "-1|无效的编号";
            string strCmd = "update BizType set " + d1[1] + " where Id=" + nId;
            ArrayList Cmd = new ArrayList();
            Cmd.Add(strCmd);
            string strRes = null;
            SqlAccess acc = new SqlAccess();
            int nRes = acc.OpDb(Cmd, out strRes);
            return nRes.ToString() + "|" + strRes;
        }

        // 删除记录
        [WebMethod]
        public static string DeleteData(string strId)
        {
            long nId;
            if (!long.TryParse(strId, out nId))
                return "-1|无效的编号";

            ArrayList Cmd = new ArrayList();

            string strCmd = "delete from BizType where Id=" + nId;
            Cmd.Add(strCmd);

            strCmd = "update BizType set id=id-1 where Id>" + nId;
            Cmd.Add(strCmd);

            string strRes = null;
            SqlAccess acc = new SqlAccess();
            int nRes = acc.OpDb(Cmd, out strRes);
            return nRes.ToString() + "|" + strRes;
        }
    }
}
