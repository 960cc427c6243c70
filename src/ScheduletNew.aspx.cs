/*
 * Adds a t_schedule entry through a page method. The client sends eight '|'-separated fields, and
 * the entry is inserted with status "处理中" together with an OpRec "S" record for the session user.
 * The reply is "1|..." on success or "-1|reason".
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DBAccess;
using System.Collections;
using System.Data.SqlClient;

namespace ProjectSum
{
    public class ScheduletNew : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack && (string)Session["IDGROUP"] != "Admin")
                Response.Redirect("logoff.aspx");
        }

        [System.Web.Services.WebMethod]
        public static string InsertData(string strDatas)
        {
            string strResult = "没有数据插入";
            int iResult = 0;
            try
            {
                string[] vDatas = strDatas.Split('|');
                // A field containing '|' changes the count, so exactly eight parts are required,
                // in the order ProjName, Owner, BizType, AttoDate, AttoType, PlanDate, Op,
                // Progress.
                if (vDatas.Length != 8)
                    throw new Exception("上传数据含有非法字符\"|\"");
                for (int i = 0; i < vDatas.Length; i++)
                    vDatas[i] = vDatas[i].Replace("'", "''");
                // The new Serial is inlined without quotes in both inserts, so getNewId has to
                // return a numeric string.
                string cSerial = ToolKit.getNewId("t_schedule", "");
                SqlAccess sa = new SqlAccess();
                string strSql = "insert into t_schedule(Serial,ProjName,Owner,BizType,AttoDate,AttoType,PlanDate,Op,Status,Progress,OpTs) values(";
                strSql += cSerial + ",'" + vDatas[0] + "','" + vDatas[1] + "','" + vDatas[2] + "','" + vDatas[3] + "','" + vDatas[4] + "','" + vDatas[5] + "','";
                strSql += vDatas[6] + "','处理中','" + vDatas[7] + "',getDate())";
                ArrayList alstSql = new ArrayList();
                alstSql.Add(strSql);
                //新增工作计划OpRec
                strSql = "insert into OpRec(Type,Serial,Id,Op,Remark,OpTs) values('S'," + cSerial + ",'" + HttpContext.Current.Session["USERID"] + "','处理中','创建',getDate())";
                alstSql.Add(strSql);
                // Both inserts go to OpDb in one list, so the entry and its OpRec record are
                // submitted together.
                iResult = sa.OpDb(alstSql, out strResult);

                if (iResult < 1)
                    throw new Exception("数据插入失败，原因：" + strResult);
                iResult = 1;
                strResult = "数据插入成功！";
            }
            catch (Exception e)
            {
                iResult = -1;
                strResult = e.Message;
            }
            return iResult+"|"+strResult;
        }

    }
}
