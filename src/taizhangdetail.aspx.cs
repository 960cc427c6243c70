/*
 * Serves the ledger detail page's AJAX calls through static WebMethods on the TaiZhang table and
 * its OpRec history. Each WebMethod first checks the login with ToolKit.Allowed and returns text,
 * not objects: a result code, a separator ('^' for reads, '|' for writes), then data or an error
 * message. getDetail returns one project's columns joined by '|', and getOpRec returns its history
 * as HTML rows. UpdateData sends a parameterised update and a history insert to OpDb in one list,
 * and can mail a summary built from getDetail. DeleteData removes the row together with its 'P'
 * history.
 */
using System;
using System.Collections;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text;
using System.Data;
using System.Configuration;
using System.Web.Services;

namespace ProjectSum
{
    public class projectDetail : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!this.Page.IsPostBack)
            {
                // The check runs only on the first GET: a session without IDGROUP, which login
                // sets, is sent to logoff.aspx.
                if (Session["IDGROUP"] == null)
                    Response.Redirect("logoff.aspx");
            }
        }

        [WebMethod]
        public static string getDetail(string strSerial)
        {
            if (!ToolKit.Allowed(null))
                return "-1^未登录";
            StringBuilder sb = new StringBuilder();
            String strErr = null;
            long lSerial;
            // Parsing to long means only a number reaches the SQL text; a non-numeric serial
            // returns -1 before any query.
            if (!long.TryParse(strSerial, out lSerial))
                return "-1^Invalid serial";
            String strSql = "select ProjectName,Owner,BizType,AttorneyDate,ReportDate,ReportSerial,Submit,Approve,Cost,AttorneyType,OADate,Archive,Request,Code1,Code2,Scan,Remark,Zjy,Zjs,StampDate,ProType,ProStatus,Formula,BillPlan,Op,b.Name from TaiZhang a join signon b on a.op=b.id where Serial=" + lSerial.ToString();

            DBAccess.SqlAccess sqlAccess = new DBAccess.SqlAccess();
            DataTable Dt;
            // Retrieve's code is passed back as is; below 1, meaning no row or an error, the text
            // after '^' is the error message.
            int rt = sqlAccess.Retrieve(strSql, out Dt, out strErr);
            if (rt < 1)
                sb.Append(strErr);
            else
            {
                // Only Rows[0] is read, so a serial that matched several rows would return just
                // the first.
                sb.Append(Dt.Rows[0][0].ToString().Trim());
                // Columns are joined in SELECT order, and UpdateData reads them by position: 0
                // ProjectName, 1 Owner, 5 ReportSerial, 22 Formula, 23 BillPlan, with the joined
                // b.Name last at 25.
                for (int i = 1; i < Dt.Columns.Count; i++)
                {
                    sb.Append("|" + Dt.Rows[0][i].ToString().Trim());
                }
            }

            return rt.ToString() + "^" + sb.ToString();
        }

        [WebMethod]
        public static string getOpRec(string strSerial)
        {
            if (!ToolKit.Allowed(null))
                return "-1^未登录";
            StringBuilder sb = new StringBuilder();
            String strErr = null;
            long lSerial;
            if (!long.TryParse(strSerial, out lSerial))
                return "-1^Invalid serial";
            // History is limited to Type 'P' and sorted newest first; style 120 formats OpTs on
            // the server as yyyy-mm-dd hh:mi:ss.
            String strSql = "select a.id,Name,Op,Remark,convert(varchar,a.OpTs,120) as opts from OpRec a join Signon b on a.id=b.id where Type='P' and Serial=" + lSerial.ToString() + " order by OpTs desc";

            DBAccess.SqlAccess sqlAccess = new DBAccess.SqlAccess();
            DataTable Dt;
            int rt = sqlAccess.Retrieve(strSql, out Dt, out strErr);
            if (rt < 1)
                sb.Append(strErr);
            else
            {
                sb.Append("<table cellpadding='0' cellspacing='0' border='0'>");
                String str = null;

                for (int i = 0; i < Dt.Rows.Count; i++)
                {
                    // Even rows keep the page background and odd rows are white, giving
                    // alternating stripes.
                    if (i % 2 == 0)
                        sb.Append("<tr style='height:24px;'>");
                    else
                        sb.Append("<tr style='height:24px;background-color:white'>");

                    // Entries are numbered in reverse. With 3 records, the newest (i=0) shows 3
                    // and the oldest shows 1, so the numbers follow chronological order.
                    sb.Append("<td valign='top' align='center' style='width:50px;'>" + (Dt.Rows.Count - i).ToString() + "</td>");
                    sb.Append("<td valign='top' style='width:90px;'>" + HttpUtility.HtmlEncode(Dt.Rows[i][1].ToString().Trim()) + "</td>");
                    sb.Append("<td valign='top' style='width:70px'>" + HttpUtility.HtmlEncode(Dt.Rows[i][2].ToString().Trim()) + "</td>");
                    // The remark is HTML-encoded first and then split into an inner table, so the
                    // inserted tags survive. A full-width colon '：' ends the label cell, and each
                    // '$' starts a new row. For example, 'A：x$B：y' becomes two rows: label A with
                    // value x, and label B with value y.
                    str = "<table cellpadding='0' cellspacing='0' border='0'>" +
                           "<tr><td valign='top' align='left' style='width:90px'>" +
                           HttpUtility.HtmlEncode(Dt.Rows[i][3].ToString().Trim()).Replace("：", "</td><td style='width:295px'>").Replace("$", "</td></tr><tr><td align='left'>") +
                           "</td></tr></table>";
                    sb.Append("<td valign='top' style='width:390px'>" + str + "</td>");
                    sb.Append("<td valign='top' style='width:150px'>" + Dt.Rows[i][4].ToString().Trim() + "</td>");

                    sb.Append("</tr>");
                }

                // A blank white row spanning all five columns closes the table.
                sb.Append("<tr style='height:24px;background-color:white'><td colspan='5'></td></tr>");
                sb.Append("</table>");
            }

            return rt.ToString() + "^" + sb.ToString();
        }

        [WebMethod]
        public static string UpdateData(string strDatas)
        {
            if (!ToolKit.Allowed(null))
                return "-1|未登录";
            // The timestamp is taken once so the TaiZhang update and the OpRec insert carry the
            // same OpTs.
            String strOpTs = String.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);
            // strDatas parts by index: [0] serial, [1] comma-separated name=value assignments, [2]
            // "1" to send the notice mail, [3] remark for the history entry.
            string[] strFD = strDatas.Split('|');
            long lSerial;
            ArrayList alValue = new ArrayList();
            // SetClause gets the assignments and the list of updatable columns and fills alValue.
            // A null return ends the call with -1 before any database work, as a non-numeric
            // serial does.
            String strSet = ToolKit.SetClause(strFD[1], "ProjectName,Owner,BizType,AttorneyDate,ReportDate,ReportSerial,Submit,Approve,Cost,AttorneyType,OADate,Archive,Request,Code1,Code2,Scan,Remark,Zjy,Zjs,StampDate,ProType,ProStatus,Formula,BillPlan", alValue);
            if (!long.TryParse(strFD[0], out lSerial) || strSet == null)
                return "-1|参数无效";
            // 修改的值作为参数
            String strSql = "update TaiZhang set " + strSet + ",OpTs='" + strOpTs + "'";
            strSql += " where Serial=" + lSerial.ToString();
            ArrayList alSql = new ArrayList();
            // The update goes in as an object[] of SQL and values, while the history insert below
            // goes in as plain text; OpDb receives both in the same list.
            alSql.Add(new object[] { strSql, alValue.ToArray() });

            String[] strParamList = strFD[1].Split(',');
            String strRequest = null;
            int i;
            String[] strValue;
            // The Request value is taken from the same assignments, with single quotes removed,
            // and written to OpRec's Op column. If no Request assignment exists, the null
            // concatenates as an empty string.
            for (i = 0; i < strParamList.Length; i++)
            {
                strValue = strParamList[i].Split('=');
                if (strValue[0].Trim() == "Request")
                {
                    strRequest = strValue[1].Trim().Replace("'", "");
                    break;
                }
            }

            // The history row takes the user id from session and the remark from strFD[3], with
            // quotes doubled.
            strSql = "insert into OpRec(Type,Serial,Id,Op,Remark,OpTs) values('P'," +
                     lSerial.ToString() + ",'" +
                     HttpContext.Current.Session["USERID"] + "','" +
                     strRequest + "','" +
                     strFD[3].Replace("'", "''") + "','" + strOpTs + "')";
            alSql.Add(strSql);

            String strErr = null;
            DBAccess.SqlAccess sqlAccess = new DBAccess.SqlAccess();
            int rt = sqlAccess.OpDb(alSql, out strErr);
            // A failed batch returns its code and error at once, so no mail is attempted.
            if (rt < 1)
            {
                return rt.ToString() + "|" + strErr;
            }

            // Mail goes out only when the flag is "1". The saved row is read back through
            // getDetail, so the mail shows stored values; its payload after '^' is split into the
            // column array.
            if (strFD[2] == "1")
            {
                String strDetail = getDetail(strFD[0]);
                string[] strFields = strDetail.Split('^')[1].Split('|');

                // Finds the logistics address, name and phone linked to the owner whose name
                // equals field 1. An empty or null part becomes '(无)', and the three are joined
                // with '|' into one value.
                strSql = "select (case when b.Address is null or b.Address='' then '(无)' else b.Address end)+'|'+" +
                         "(case when b.Name is null or b.Name='' then '(无)' else b.Name end)+'|'+" +
                         "(case when b.Phone is null or b.Phone='' then '(无)' else b.Phone end) " +
                         "from Owner a join Logistics b on a.Id=b.Id where a.Name='" + strFields[1].Replace("'", "''") + "'";
                // As used here, getValue gives below 0 on error, 0 when no row matches, and above
                // 0 with the value returned in strErr.
                rt = sqlAccess.getValue(strSql, out strErr);
                if (rt < 0)
                {
                    return rt.ToString() + "|" + strErr;
                }

                string[] strExpress = (rt > 0 ? strErr : "(无)|(无)|(无)").Split('|');  // 无快递信息时同样显示(无)

                string strContent = "收件地址：" + strExpress[0];
                strContent += "<br>收件姓名：" + strExpress[1];
                strContent += "<br>联系电话：" + strExpress[2];

                strContent += "<br>=============== 项目信息 ===============";
                strContent += "<br>报告编号：" + strFields[5];
                strContent += "<br>项目名称：" + strFields[0];
                strContent += "<br>委托单位：" + strFields[1];
                strContent += "<br>业务类型：" + strFields[2];
                strContent += "<br>委托日期：" + strFields[3];
                strContent += "<br>报告日期：" + strFields[4];
                strContent += "<br>送审金额：" + strFields[6] + "元";
                strContent += "<br>审定金额：" + strFields[7] + "元";
                strContent += "<br>造价咨询费：" + strFields[8] + "元";
                if (strFields[23] == "1")  //是否采用公式编辑工具计算造价咨询费
                    strContent += "，计算公式 = " + strFields[22];
                strContent += "<br>委托方式：" + strFields[9];

                // The recipient comes from the MailTo app setting, and the mail's code replaces rt
                // in the final return.
                string strTo = ConfigurationManager.AppSettings.Get("MailTo");
                rt = ToolKit.SendMail(strTo, "更新：" + strFields[2] + "-" + strFields[0], strContent, false, "", out strErr);
            }

            // Without mail, the code is OpDb's result and the message is whatever strErr holds
            // after it.
            return rt.ToString() + "|" + strErr;
        }

        [WebMethod]
        public static string DeleteData(string strSerial)
        {
            if (!ToolKit.Allowed(null))
                return "-1|未登录";
            long lSerial;
            if (!long.TryParse(strSerial, out lSerial))
                return "-1|Invalid serial";
            // Both deletes, the project row and its 'P' history keyed by the parsed serial, go to
            // OpDb in one list.
            ArrayList alSql = new ArrayList();
            String strSql = "delete from TaiZhang where serial=" + lSerial.ToString();
            alSql.Add(strSql);
            strSql = "delete from OpRec where type='P' and serial=" + lSerial.ToString();
            alSql.Add(strSql);

            String strErr = null;
            DBAccess.SqlAccess sqlAccess = new DBAccess.SqlAccess();
            int rt = sqlAccess.OpDb(alSql, out strErr);
            return rt.ToString() + "|" + strErr;
        }
    }
}
