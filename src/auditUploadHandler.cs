/*
 * Handles an uploaded Excel workbook: it saves the file under the History folder with a timestamp
 * added to its name, then ToolKit.SlimBoaoRpt parses the chosen sheets into a DataTable.
 * SlimResultTalbe turns that table into one batch of SQL statements and runs it through
 * SqlAccess.OpDb. ProcessRequest writes a success or failure message to the response. Its finally
 * block logs an operation record when the session's AUTHLEVEL is below 4, deletes the saved file
 * only on success, and ends the response. For later audit stages, Part names are matched against
 * those saved by an earlier import of the same RepSerial.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Web;
using System.Web.SessionState;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using DBAccess;

namespace ProjectSum
{
    /// <summary>
    /// IRequiresSessionState gives the handler access to Session, which the finally block needs for
    /// AUTHLEVEL and USERID.
    /// </summary>
    public class auditUploadHandler : IHttpHandler, IRequiresSessionState
    {

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ClearContent();
            context.Response.ContentType = "text/html";
            context.Response.Charset = "UTF-8";
            string msg = null;
            //获取基地信息
            string strRepSerial = null;
            //获取项目类别
            string strProType = null;
            string strAuditType = null; //审核类型，Aaudit-预算送审，Baudit-预算审核，Caudit-结算送审，Caudit-结算审核
            string strAuditText = null;
            //获取文件名
            string strFilename = null;
            string strName = null;
            string strSheets = null; //选择的工程
            int rst = 0;
            string strPath = "";
            string strOpResult = "成功";
            try
            {
                strRepSerial = context.Request.Form["strRepSerial"];
                strProType = context.Request.Form["strProType"];
                strAuditType = context.Request.Form["strAuditType"];
                strAuditText = context.Request.Form["strAuditText"];
                strSheets = context.Request.Form["strSheets"];

                // If no file was posted, this indexing throws, and the catch reports a failure
                // with an empty file name.
                HttpPostedFile UploadFile = context.Request.Files[0];

                //生成文件名
                string dn = string.Format("{0:yyyyMMddHHmmss}", DateTime.Now);
                // Lower-casing makes the extension check case-insensitive, so "Plan.XLSX" passes
                // as "plan.xlsx".
                strFilename = Path.GetFileName(UploadFile.FileName).ToLower();
                if (Path.GetExtension(strFilename) != ".xls" && Path.GetExtension(strFilename) != ".xlsx")
                    throw new Exception("文件格式错误，只能上传.xls或.xlsx文件");
                // Since ".xlsx" begins with ".xls", one LastIndexOf handles both extensions:
                // "plan.xlsx" gives strName "plan" and strEx ".xlsx". The file is saved as plan_
                // plus a 14-digit timestamp plus .xlsx.
                strName = strFilename.Substring(0, strFilename.LastIndexOf(".xls")); //去掉“.xlsx”或“.xls”
                string strEx = strFilename.Substring(strFilename.LastIndexOf(".xls")); //文件扩展名
                strPath = ToolKit.getBaseDir() + "History\\" + strName + "_" + dn + strEx;
                UploadFile.SaveAs(strPath);


                string strProjName = null;
                string rptType;
                DataTable dt_result;

                // A result below 1 means parsing failed. The message is HTML-encoded, and then
                // only the br and red span tags are restored, so ToolKit's markup renders while
                // sheet names from the file show as plain text.
                if (ToolKit.SlimBoaoRpt(strPath, strSheets, out strProjName, out rptType, out dt_result, out msg) < 1)
                    throw new Exception(HttpUtility.HtmlEncode(msg).Replace("&lt;br&gt;", "<br>").Replace("&lt;span style=&#39;color:red&#39;&gt;", "<span style='color:red'>").Replace("&lt;/span&gt;", "</span>")); //表名来自上传文件，显示前编码

                if (SlimResultTalbe(dt_result, strRepSerial, strProType, strAuditType, strAuditText, strProjName, rptType, out msg) < 1)
                    throw new Exception(msg);

                rst = 1;
                msg = "文件\"" + HttpUtility.HtmlEncode(strFilename) + "\"处理成功";
                context.Response.Write(msg);
            }
            catch (Exception e)
            {
                // The logged result has br tags turned into full stops so the operation record
                // stays plain text, while the response below keeps the markup.
                strOpResult = "失败（" + e.Message.Replace("<br>", "。") + "）";
                rst = -1;
                context.Response.Write("文件\"" + HttpUtility.HtmlEncode(strFilename) + "\"处理失败<br>原因：" + e.Message);
            }
            finally
            {
                // Convert.ToInt16 turns a missing session value into 0, so a session without
                // AUTHLEVEL is logged as well.
                if (Convert.ToInt16(HttpContext.Current.Session["AUTHLEVEL"]) < 4)
                {
                    string Type = "O";
                    Int32 OpId = Convert.ToInt32(ToolKit.getNewId("OpRec", " where Type='O'"));
                    string OpUser = (string)HttpContext.Current.Session["USERID"];
                    string OpName = "博奥组表";
                    //OpDesc的内容规定用 $ 分割，若有变动，相应地方也需改动
                    string OpDesc = strFilename + "$" + strOpResult + "（" + strRepSerial + "_" + strProType + "_" + strAuditText + "）";
                    ToolKit.OpRec(Type, OpId, OpUser, OpName, OpDesc, out msg);
                }

                // rst reaches 1 only after parsing and saving both succeed, so failed uploads stay
                // in History.
                if (rst >= 1)
                {
                    if (File.Exists(strPath)) File.Delete(strPath);
                }
                context.Response.End();
            }
        }

        //将轻微化后的datatable进行表的插入操作
        public int SlimResultTalbe(DataTable dt, string strRepSerial, string strProType, string strAuditType, string strAuditText, string strProjName, string rptType, out string strResult)
        {
            // Returns OpDb's result on success, -1 on any failure, and -2 when the database
            // reports truncation. Statements only accumulate in arrSql and run in one OpDb call,
            // so nothing is written unless every row was built.
            int retRst = 0;
            strResult = "";

            // The three deletes come first so that the batch replaces any earlier import for this
            // RepSerial instead of adding to it.
            ArrayList arrSql = new ArrayList();
            arrSql.Add("delete from " + strAuditType + " where RepSerial='" + SqlEscape(strRepSerial) + "'");
            arrSql.Add("delete from ProType where RepSerial='" + SqlEscape(strRepSerial) + "'");
            arrSql.Add("delete from AuditType where RepSerial='" + SqlEscape(strRepSerial) + "' and AuditType='" + SqlEscape(strAuditText) + "'");
            try
            {
                // strAuditType is concatenated into table names, so it is limited to letters,
                // digits and underscores.
                if (!IsSafeTableName(strAuditType))
                    throw new Exception("审核类型无效");

                //先App数据库查询，该基地该工程是否已经在前面导入
                string sql = "";
                SqlAccess sa = new SqlAccess();
                DataTable dtTmp = new DataTable();
                // For stages after Aaudit, the distinct Parts of the earlier stage are loaded:
                // Caudit reads ABaudit and any other type reads Aaudit. Zero rows means the
                // earlier table has not been imported; a negative result means the query failed.
                if (strAuditType != "Aaudit")
                {
                    string strTable = "Aaudit";
                    if (strAuditType == "Caudit")
                        strTable = "ABaudit";

                    sql = "select distinct Part from " + strTable + " where RepSerial='" + SqlEscape(strRepSerial) + "'";
                    if ((retRst = sa.Retrieve(sql, out dtTmp, out strResult)) == 0)
                        throw new Exception("前面导入的数据找不到相关的项目名称，请确认是否已导入前表。<br>" +
                            "<br>预算项目导入顺序：<span style='color:red'>送审-审核</span>；结算项目导入顺序：<span style='color:red'>合同-送审-审核</span>");
                    else if (retRst < 0)
                        throw new Exception("获取前面导入数据出现异常，请重试");
                }

                DataView dv = new DataView(dt);
                // Sorting by Project and Part puts rows of the same Part next to each other, which
                // oldPart relies on to record each replacement once per run of rows.
                dv.Sort = "Project asc,Part asc,SubPart asc,Id asc";
                dt = dv.ToTable();

                string Id = "", Project = "", Part = "", SubPart = "", Code = "", Item = "", Unit = "", WorkLoad = "", Price = "", Consume = "";
                ArrayList arrayPartReplace = new ArrayList();
                string oldPart = "";
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    Id = dt.Rows[i]["Id"].ToString();
                    Project = dt.Rows[i]["Project"].ToString();
                    Part = dt.Rows[i]["Part"].ToString();

                    #region 单项工程转换
                    //导入的预算表工程汇总，应该只有单项工程，而不允许只有编号的数据
                    //需要按照前表的用于汇总的单项工程名称作为标准，不允许出现单项工程以外的名称
                    //所以需要对此表的编号部分与前表的用于汇总的单项工程名称作比较
                    //然后根据比较的结果实现单项工程的转换
                    bool done = false;
                    // Only Parts containing an underscore are compared, using the text after the
                    // first underscore. For example, "02_Road" matches the earlier "01_Road"
                    // because both end in "Road" and the whole names differ. The row is then
                    // inserted as "01_Road".
                    if (strAuditType != "Aaudit" && Part != "" && Part.IndexOf('_') > -1)
                    {
                        int j = 0;
                        for (; j < dtTmp.Rows.Count; j++)
                        {
                            if (dtTmp.Rows[j][0].ToString() != "" &&
                                dtTmp.Rows[j][0].ToString().IndexOf('_') > -1 &&
                                Part != dtTmp.Rows[j][0].ToString() &&
                                Part.Substring(Part.IndexOf('_') + 1) == dtTmp.Rows[j][0].ToString().Substring(dtTmp.Rows[j][0].ToString().IndexOf('_') + 1))
                            {
                                done = true;
                                break;
                            }
                        }

                        if (done)
                        {
                            // oldPart holds only the last recorded triple, so the same replacement
                            // is added again only if its rows are not consecutive.
                            if (oldPart != (strAuditType + "|" + Part + "|" + dtTmp.Rows[j][0].ToString()))
                            {
                                arrayPartReplace.Add(strAuditType + "|" + Part + "|" + dtTmp.Rows[j][0].ToString());
                                oldPart = strAuditType + "|" + Part + "|" + dtTmp.Rows[j][0].ToString();
                            }

                            // If no earlier Part matches, Part keeps the file's value.
                            Part = dtTmp.Rows[j][0].ToString();
                        }
                    }
                    #endregion

                    SubPart = dt.Rows[i]["SubPart"].ToString();
                    Code = dt.Rows[i]["Code"].ToString();
                    Item = dt.Rows[i]["Item"].ToString();
                    Unit = dt.Rows[i]["Unit"].ToString();
                    WorkLoad = dt.Rows[i]["WorkLoad"].ToString();
                    Price = dt.Rows[i]["Price"].ToString();
                    Consume = dt.Rows[i]["Consume"].ToString();

                    // Every column is inserted as a quoted string, with single quotes doubled by
                    // SqlEscape.
                    sql = "insert into " + strAuditType + "(RepSerial,Id,Project,Part,SubPart,Code,Item,Unit,WorkLoad,Price,Consume) values(" +
                        "'" + SqlEscape(strRepSerial) + "','" + SqlEscape(Id) + "','" + SqlEscape(Project) + "','" + SqlEscape(Part) + "','" + SqlEscape(SubPart) + "','" + SqlEscape(Code) + "','" + SqlEscape(Item) +
                        "','" + SqlEscape(Unit) + "'," + "'" + SqlEscape(WorkLoad) + "','" + SqlEscape(Price) + "','" + SqlEscape(Consume) + "')";
                    arrSql.Add(sql);
                }

                //此步插入操作实现了多规格子目（一个编码对应多个项目名称）的快照更新。类似区域导入操作SaveStatBoth的区域更新
                if (strAuditType == "Baudit")
                {
                    // These deletes and procedure calls come after the inserts in the same batch,
                    // so the procedures work on the rows just added.
                    arrSql.Add("delete from T_ABaudit where RepSerial='" + SqlEscape(strRepSerial) + "'");  //添加到子单位工程分部表中
                    arrSql.Add("delete from ABaudit where RepSerial='" + SqlEscape(strRepSerial) + "'"); //添加到单项工程分部表中
                    arrSql.Add("execute pro_ABaudit '" + SqlEscape(strRepSerial) + "'");   //更新快照
                }

                if (strAuditType == "Caudit")
                {
                    arrSql.Add("delete from T_ABCaudit where RepSerial='" + SqlEscape(strRepSerial) + "'");  //将结算合同子单位分部表导入到结算送审子单位分部和结算审核子单位分部
                    arrSql.Add("execute pro_ABCaudit '" + SqlEscape(strRepSerial) + "'");   //更新快照
                }

                #region 单项工程转换
                // These updates run after the snapshot procedures. In the audit table named by
                // each triple, rows for this RepSerial that carry the earlier name (third field)
                // are set back to this file's name (second field), e.g. "01_Road" back to
                // "02_Road".
                if (arrayPartReplace.Count > 0)
                {
                    for (int i = 0; i < arrayPartReplace.Count; i++)
                        arrSql.Add("update " + arrayPartReplace[i].ToString().Split('|')[0] + " set Part='" + SqlEscape(arrayPartReplace[i].ToString().Split('|')[1]) + "' where Part='" + SqlEscape(arrayPartReplace[i].ToString().Split('|')[2]) + "' and RepSerial='" + SqlEscape(strRepSerial) + "'");
                }
                #endregion

                // The ProType and AuditType rows deleted at the start are re-added last.
                arrSql.Add("insert into ProType(RepSerial,ProjName,ProType,RptType) values('" + SqlEscape(strRepSerial) + "','" + SqlEscape(strProjName) + "','" + SqlEscape(strProType) + "','" + SqlEscape(rptType) + "')");
                arrSql.Add("insert into AuditType(RepSerial,AuditType) values('" + SqlEscape(strRepSerial) + "','" + SqlEscape(strAuditText) + "')");

                if ((retRst = sa.OpDb(arrSql, out strResult)) < 1)
                    throw new Exception(strResult);
            }
            catch (Exception ex)
            {
                retRst = -1;
                strResult = ex.Message;
                // For duplicate-key errors, the text inside the first parentheses is split on
                // commas. Only a list of exactly six values is reworded. Values "R1, 1, 01_A,
                // 03_B, x, y" are shown as "A - B - x - y", keeping the text between the first and
                // second underscores of the third and fourth values.
                if (strResult.Contains("重复"))
                {
                    int pos1 = strResult.IndexOf("(");
                    int pos2 = strResult.IndexOf(")");
                    if (pos1 >= 0 && pos2 > pos1)
                    {
                        strResult = strResult.Substring(pos1 + 1, pos2 - pos1 - 1);
                        string[] ss = strResult.Split(',');
                        if (ss.Length == 6)
                        {
                            if (ss[2].Trim().IndexOf('_') > 0 && ss[3].Trim().IndexOf('_') > 0)
                            {
                                strResult = "以下项目编码和项目名称重复，请检查导入文件<br>" + HttpUtility.HtmlEncode(ss[2].Trim().Split('_')[1]) + " - " + HttpUtility.HtmlEncode(ss[3].Trim().Split('_')[1]) + " - " + HttpUtility.HtmlEncode(ss[4].Trim()) + " - " + HttpUtility.HtmlEncode(ss[5].Trim());
                            }
                        }
                    }
                }
                else if (strResult.Contains("截断字符串"))
                {
                    // -2 lets callers tell an over-long value apart from other failures.
                    retRst = -2;
                    strResult = "项目名称过长，有可能是广龙表格，请选择“项目名称只读取第一行”";
                }
            }

            return retRst;
        }

        private static string SqlEscape(string value)
        {
            // Doubles single quotes, so "O'Neil" becomes "O''Neil". A null stays null and is
            // concatenated as empty, giving ''.
            return value == null ? null : value.Replace("'", "''");
        }

        private static bool IsSafeTableName(string name)
        {
            // A null name passes this check.
            if (name == null)
                return true;
            foreach (char c in name)
            {
                // char.IsLetterOrDigit also accepts non-Latin letters such as Chinese characters,
                // and an empty string passes because the loop never runs.
                if (!char.IsLetterOrDigit(c) && c != '_')
                    return false;
            }
            return true;
        }

        public bool IsReusable
        {
            get
            {
                // Returning false makes ASP.NET use a new handler instance for each request.
                return false;
            }
        }
    }
}
