/*
 * Backs the new-project form with page methods called from the browser. They fill the owner,
 * business type and operator drop-downs and save a new project. Each method checks ToolKit.Allowed
 * first and returns a string "code|text", where code is -1 on refusal or failure and text holds
 * either option HTML or a message. InsertData looks up the owner's courier contact, may mail a
 * notice, writes the project and its creation record, and then compares the chosen operator with
 * the work schedule to build its reply. SqlText doubles single quotes in every text field it
 * places in SQL.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Text;
using System.Web.Services;
using DBAccess;

namespace ProjectSum
{
    public class projectNew : System.Web.UI.Page
    {
        protected HtmlForm form1;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                // Only a missing IDGROUP is checked here; each page method repeats its own check
                // on every call.
                if (Session["IDGROUP"] == null)
                {
                    Response.Redirect("logoff.aspx");
                }
            }
        }

        [WebMethod]
        public static String bindOwner()
        {
            if (!ToolKit.Allowed(null))
            {
                return "-1|未登录";
            }
            StringBuilder strB = new StringBuilder();
            String strErr = null;
            string strSql = "select Name from Owner order by Id,Serial";
            SqlAccess sh = new SqlAccess();
            DataTable dt = null;
            int iResult = sh.Retrieve(strSql, out dt, out strErr);
            // A result below 1 (no rows or an error) sends back the error text instead of options.
            // The code still comes first, so the caller can tell the two apart.
            if (iResult < 1)
            {
                strB.Append(strErr);
            }
            else
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    strB.Append("<option>" + HttpUtility.HtmlEncode(dt.Rows[i][0].ToString()) + "</option>");
                }
            }
            return iResult.ToString() + "|" + strB.ToString();
        }

        [WebMethod]
        public static String bindBizType()
        {
            if (!ToolKit.Allowed(null))
            {
                return "-1|未登录";
            }
            StringBuilder strB = new StringBuilder();
            String strErr = null;
            string strSql = "select Name from BizType order by Id";
            SqlAccess sh = new SqlAccess();
            DataTable dt = null;
            int iResult = sh.Retrieve(strSql, out dt, out strErr);
            if (iResult < 1)
            {
                strB.Append(strErr);
            }
            else
            {
                // An empty first option lets the business type be left unselected.
                strB.Append("<option value=''></option>");
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    strB.Append("<option>" + HttpUtility.HtmlEncode(dt.Rows[i][0].ToString()) + "</option>");
                }
            }
            return iResult.ToString() + "|" + strB.ToString();
        }

        [WebMethod]
        public static String bindOp()
        {
            if (!ToolKit.Allowed(null))
            {
                return "-1|未登录";
            }
            StringBuilder strB = new StringBuilder();
            String strErr = null;
            string strSql = "select Id,Name from Signon order by Name";
            SqlAccess sh = new SqlAccess();
            DataTable dt = null;
            int iResult = sh.Retrieve(strSql, out dt, out strErr);
            if (iResult < 1)
            {
                strB.Append(strErr);
            }
            else
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // The option value is the account Id and the shown text is the name, both
                    // HTML-encoded.
                    strB.Append("<option value='" + HttpUtility.HtmlEncode(dt.Rows[i][0].ToString()) + "'>" +
                        HttpUtility.HtmlEncode(dt.Rows[i][1].ToString()) + "</option>");
                }
            }
            return iResult.ToString() + "|" + strB.ToString();
        }

        [WebMethod]
        public static String InsertData(string strDatas)
        {
            if (!ToolKit.Allowed(null))
            {
                return "-1|未登录";
            }
            string strResult = "没有数据插入";
            int iResult = 0;

            try
            {
                // Expects 19 fields: 0-15 hold project data, 16 the operator Id, 17 the operator
                // name (used only in the reply) and 18 the mail flag. A '|' typed inside any field
                // changes the count, which is why a wrong count is reported as an illegal
                // character.
                string[] aryData = strDatas.Split('|');
                if (aryData.Length != 19)
                {
                    throw new Exception("上传数据含有非法字符\"|\"");
                }

                // The new serial is taken before anything is written, and both inserts below share
                // it.
                string strNewId = ToolKit.getNewId("TaiZhang", "");
                SqlAccess sh = new SqlAccess();
                string strSql;
                strSql = "select (case when b.Address is null or b.Address='' then '(无)' else b.Address end)+'|'+";
                strSql += "(case when b.Name is null or b.Name='' then '(无)' else b.Name end)+'|'+";
                strSql += "(case when b.Phone is null or b.Phone='' then '(无)' else b.Phone end) ";
                // Joins the owner, matched by the name in field 1, to its courier record. Each
                // null or empty column becomes (无), so the three parts always split cleanly.
                strSql += "from Owner a join Logistics b on a.Id=b.Id where a.Name='" + SqlText(aryData[1]) + "'";
                iResult = sh.getValue(strSql, out strResult);
                // A negative code aborts before any mail or insert; zero means the owner has no
                // courier record.
                if (iResult < 0)
                {
                    return iResult.ToString() + "|" + strResult;
                }

                // For example, a found value 'A|B|C' gives three parts. With no record, the
                // placeholders still give three entries for the mail body.
                string[] aryResult = (iResult > 0 ? strResult : "(无)|(无)|(无)").Split('|');  // 无快递信息时同样显示(无)

                // Field order differs from column order: field 16 fills Op, and field 15 fills
                // Formula, which comes after Cost. ProStatus is always set to the active value.
                strSql = "insert into TaiZhang(Serial,Op,ProjectName,Owner,BizType,AttorneyDate,ReportDate,ReportSerial,Submit,Approve,BillPlan,Cost,Formula,AttorneyType,OADate,Archive,Request,ProType,ProStatus,ArcTs,ReqTs,Opts) values(";
                strSql += strNewId + ",'" + SqlText(aryData[16]) + "','" + SqlText(aryData[0]) + "','" + SqlText(aryData[1]) + "','" +
                    SqlText(aryData[2]) + "','" + SqlText(aryData[3]) + "','" + SqlText(aryData[4]) + "','" + SqlText(aryData[5]) + "','" +
                    SqlText(aryData[6]) + "','" + SqlText(aryData[7]) + "','" + SqlText(aryData[8]) + "',";
                strSql += "'" + SqlText(aryData[9]) + "','" + SqlText(aryData[15]) + "','" + SqlText(aryData[10]) + "','" +
                    SqlText(aryData[11]) + "','" + SqlText(aryData[12]) + "','" +
                    SqlText(aryData[13]) + "','" + SqlText(aryData[14]) + "','激活',";
                strSql += "getDate(),getDate(),getDate())";

                // Both statements go to OpDb together. The second records the creating user from
                // the session against the same new serial.
                ArrayList alSql = new ArrayList();
                alSql.Add(strSql);
                strSql = "insert into OpRec(Type,Serial,Id,Op,Remark,OpTs) values('P'," + strNewId + ",'";
                strSql += HttpContext.Current.Session["USERID"];
                strSql += "','未开票','创建',getDate())";
                alSql.Add(strSql);

                // The mail is sent before the database write. A mail failure therefore throws
                // before anything is inserted, while a failed insert can follow a mail that was
                // already sent.
                if (aryData[18] == "1")
                {  // 制作快递单，需要发邮件
                    string strNote = "收件地址：" + aryResult[0];
                    strNote += "<br>收件姓名：" + aryResult[1];
                    strNote += "<br>联系电话：" + aryResult[2];
                    strNote += "<br>=============== 项目信息 ===============";
                    strNote += "<br>报告编号：" + aryData[5];
                    strNote += "<br>项目名称：" + aryData[0];
                    strNote += "<br>委托单位：" + aryData[1];
                    strNote += "<br>业务类型：" + aryData[2];
                    strNote += "<br>委托日期：" + aryData[3];
                    strNote += "<br>报告日期：" + aryData[4];
                    strNote += "<br>送审金额：" + aryData[6] + "元";
                    strNote += "<br>审定金额：" + aryData[7] + "元";
                    strNote += "<br>造价咨询费：" + aryData[9] + "元";
                    // When field 8 is 1, the formula from field 15 is added after the fee.
                    if (aryData[8] == "1")
                    {
                        strNote += "，计算公式 = " + aryData[15];
                    }
                    strNote += "<br>委托方式：" + aryData[10];
                    string strMailTo = ConfigurationManager.AppSettings.Get("MailTo");
                    iResult = ToolKit.SendMail(strMailTo, "新增：" + aryData[2] + "-" + aryData[0],
                        strNote, false, "", out strResult);
                    if (iResult < 1)
                    {  // 发送邮件失败
                        throw new Exception("发送邮件失败，原因：" + strResult);
                    }
                }
                iResult = sh.OpDb(alSql, out strResult);
                if (iResult < 1)
                {
                    throw new Exception("数据插入失败，原因：" + strResult);
                }

                // The reply always ends in the exclamation mark, plus a note when the chosen
                // operator looks unexpected.
                string strOpNote = "！";
                // If the report serial has a scheduled operator whose Id differs from field 16,
                // the reply names both operators. With no schedule entry, a note appears only when
                // the chosen operator is not the current user.
                if (getScheduleOp(aryData[5], out strResult) > 0)
                {
                    if (aryData[16] != strResult.Split('|')[0])
                    {
                        strOpNote += "负责人为" + aryData[17] +
                            "，" + "该报告编号在工作计划的负责人为" + strResult.Split('|')[1] + "。";
                    }
                }
                else if (aryData[16] != (string)HttpContext.Current.Session["USERID"])
                {
                    strOpNote += "负责人为" + aryData[17] + "。";
                }

                iResult = 1;
                strResult = "新增项目成功" + strOpNote;
            }
            catch (Exception ee)
            {
                // Any exception, including the field-count and mail checks above, becomes a -1
                // reply carrying only its message.
                iResult = -1;
                strResult = ee.Message;
            }

            return iResult.ToString() + "|" + strResult;
        }

        /**
         * 获取报告文件编号，格式示例为：IXLERIO-H13-2014-001
         **/
        public string getReportSerial()
        {
            // Reads the highest three-digit suffix among serials of the configured year and
            // returns the next one. It uses 1-based SQL positions 13-16 for the year and 18-20 for
            // the number.
            string strResult = null;
            string strYear = ConfigurationManager.AppSettings.Get("Year");
            string strSql = "select max(cast(substring(ReportSerial,18,3) as int)) from TaiZhang where substring(ReportSerial,13,4)='" +
                strYear + "'";
            SqlAccess sh = new SqlAccess();
            int iCount = sh.getValue(strSql, out strResult);
            // Zero from getValue starts the year at 001. A negative code falls through and returns
            // whatever message getValue set.
            if (iCount == 0)
            {
                strResult = "IXLERIO-H13-" + strYear + "-001";
            }
            else if (iCount > 0)
            {
                // For example, a maximum of 7 gives "8", then "0008", and dropping its first
                // character gives "008".
                strResult = (Convert.ToInt16(strResult) + 1).ToString();
                strResult = "IXLERIO-H13-" + strYear + "-" +
                    ("000" + strResult).Substring(strResult.Length);
            }
            return strResult;
        }

        /**
         *  获取某个报告编号工作计划里的执行人
         **/
        public static int getScheduleOp(string strReportSerial, out string strResult)
        {
            // Returns getValue's code and puts "OpId|Name" of the scheduled operator for the
            // report serial in strResult; InsertData splits it on '|'.
            strResult = null;
            string strSql = "select Op+'|'+name from t_schedule a join signon b on a.Op=b.Id where ReportSerial='" +
                SqlText(strReportSerial) + "'";
            SqlAccess sh = new SqlAccess();
            return sh.getValue(strSql, out strResult);
        }

        private static string SqlText(string strValue)
        {
            // Doubling single quotes keeps a value inside its SQL string literal; null passes
            // through and concatenates as empty.
            return strValue == null ? null : strValue.Replace("'", "''");
        }
    }
}
