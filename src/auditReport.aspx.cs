/*
 * Serves the report page through web methods that need a signed-in user. They supply the report
 * serials, the project, type and report kind of a serial, and the audit stages that serial has.
 * setReport picks the audit table from project type and stage, reads its items and passes them to
 * ToolKit.SlimResultRpt. It writes an operation log entry in its finally block, so failed attempts
 * are logged too.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Services;
using System.Text;
using System.Data;
using System.Collections;
using DBAccess;

namespace ProjectSum
{
    public class auditReport : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!this.Page.IsPostBack)
            {
                if (Session["IDGROUP"] == null)
                {
                    Response.Redirect("logoff.aspx");
                }
            }
        }
        [WebMethod]
        public static string bindRepSerial()
        {
            // Static web methods do not run Page_Load, so the login check is repeated here;
            // Allowed is called with no group.
            if (!ToolKit.Allowed(null))
            {
                return "-1|未登录";
            }
            StringBuilder sb = new StringBuilder();
            string strResult = null;
            string strSql = "select RepSerial from ProType order by RepSerial desc";
            SqlAccess ma = new SqlAccess();
            DataTable dt;
            int ir = ma.Retrieve(strSql, out dt, out strResult);
            if (ir < 1)
            {
                sb.Append(strResult);
            }
            else
            {
                // A blank first option lets the list start with nothing chosen.
                sb.Append("<option value=''></option>");
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    sb.Append("<option>" + dt.Rows[i][0].ToString() + "</option>");
                }
            }
            return ir+"|"+sb.ToString();
        }
        [WebMethod]
        public static string bindProType(string strRepSerial)
        {
            if (!ToolKit.Allowed(null))
            {
                return "-1$未登录";
            }
            string strResult = null;
            // The three fields come back joined by '|' in one value, which is why this method
            // separates its count with '$'.
            string strSql = "select ProjName+'|'+ProType+'|'+RptType from ProType where RepSerial='" + (strRepSerial ?? "").Replace("'", "''") + "'";
            SqlAccess ma = new SqlAccess();
            int ir = ma.getValue(strSql, out strResult);
            return ir + "$" + strResult;
        }
        [WebMethod]
        public static string bindAuditType(string strRepSerial)
        {
            if (!ToolKit.Allowed(null))
            {
                return "-1$未登录";
            }
            string strResult = "";
            string strSql = "select AuditType from AuditType where RepSerial='" + (strRepSerial ?? "").Replace("'", "''") + "'";
            SqlAccess ma = new SqlAccess();
            DataTable dt;
            int ir = ma.Retrieve(strSql,out dt,out strResult);
            if (ir > 0)
            {
                // The result lists the stages present in this fixed order, regardless of row
                // order. For example, rows 审核 and 合同 give "合同|审核". Stages outside these three are
                // dropped.
                string[] aType = { "合同", "送审", "审核" };
                ArrayList arrayList = new ArrayList();
                for (int i = 0; i < aType.Length; i++)
                {
                    for (int j = 0; j < dt.Rows.Count; j++)
                    {
                        if (aType[i] == dt.Rows[j][0].ToString())
                        {
                            arrayList.Add(aType[i]);
                            break;
                        }
                    }
                }
                strResult = arrayList.Count > 0 ? arrayList[0].ToString() : "";
                for (int i = 1; i < arrayList.Count; i++)
                {
                    strResult += "|" + arrayList[i].ToString();
                }
            }
            return ir + "$" + strResult;
        }
        [WebMethod]
        public static string setReport(string strData)
        {
            if (!ToolKit.Allowed(null))
            {
                return "-1|未登录";
            }
            string strResult = "";
            int ir = 0;
            // strData is "serial$project$type$stage$report", and all five parts are read.
            string[] sArray = strData.Split('$');
            string RepSerial = sArray[0];
            string strProjName = sArray[1];
            string strProType = sArray[2];
            string strAudit = sArray[3];
            string strRpt = sArray[4];
            string strMsg = "成功";
            try
            {
                DataTable dt = new DataTable();
                SqlAccess ma = new SqlAccess();
                string strSql = "";
                // For 预算 projects, 送审 reads Aaudit and every other stage reads Baudit. For other
                // types, 合同 maps to Aaudit, 送审 to Baudit and any other stage to Caudit.
                if (strProType == "预算")
                {
                    if (strAudit == "送审")
                    {
                        strSql = "Aaudit";
                    }
                    else
                    {
                        strSql = "Baudit";
                    }
                }
                else
                {
                    if (strAudit == "合同")
                    {
                        strSql = "Aaudit";
                    }
                    else if (strAudit == "送审")
                    {
                        strSql = "Baudit";
                    }
                    else
                    {
                        strSql = "Caudit";
                    }
                }
                strSql = "select Id,Project,Part,SubPart,Code,Item,Unit,WorkLoad,Price,Consume from "
                        + strSql + " where RepSerial='" + RepSerial.Replace("'", "''") + "' ";
                strSql += "order by Project,Part,SubPart,Id";
                // An empty or failed read is turned into an exception so the log records a
                // failure.
                ir = ma.Retrieve(strSql, out dt, out strResult);
                if (ir < 1)
                {
                    throw new Exception(strResult);
                }
                string osDate = String.Format("{0:yyyyMMddHHmmss}", DateTime.Now);
                ir = ToolKit.SlimResultRpt(dt, osDate, strAudit, strProjName, strRpt, HttpContext.Current.Session["USERID"].ToString(), out strResult);
            }
            catch (Exception ex)
            {
                // "<br>" is replaced only in the log text, while strResult keeps the raw message.
                strMsg = "失败（" + ex.Message.Replace("<br>", "。") + "）";
                ir = -1;
                strResult = ex.Message;
            }
            finally
            {
                // The type "O" entry carries the project name and the outcome; users with
                // AUTHLEVEL 4 or more are not logged.
                if (Convert.ToInt16(HttpContext.Current.Session["AUTHLEVEL"]) < 4)
                {
                    string strMessage;
                    ToolKit.OpRec("O", Convert.ToInt32(ToolKit.getNewId("OpRec", " where Type='O'")), HttpContext.Current.Session["USERID"].ToString(), "单表报表", strProjName + "$" + strMsg, out strMessage);
                }
            }
            return ir + "|" + strResult;
        }

    }
}
