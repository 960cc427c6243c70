/*
 * Serves an admin-only report screen through page methods: five bind methods fill the filter
 * drop-downs with distinct t_schedule values, and setReport builds an Excel report from the chosen
 * filters. Each page method checks ToolKit.Allowed("Admin") itself, since static page methods do
 * not run Page_Load, and returns a "code|payload" string. setReport copies a template workbook
 * into the Document folder, fills it through Aspose.Cells and returns the new file name, deleting
 * the copy when no rows match or the query fails.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using DBAccess;
using System.Data.Common;
using System.IO;
using Aspose.Cells;
using System.Drawing;

namespace ProjectSum
{
    public class ScheduleReport : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Only the first GET is checked here; postbacks pass through, and the page methods
            // rely on their own Allowed call.
            if (!Page.IsPostBack && (string)Session["IDGROUP"] != "Admin")
                Response.Redirect("logoff.aspx");
        }

        [System.Web.Services.WebMethod]
        public static string bindOwner()
        {
            if (!ToolKit.Allowed("Admin"))
                return "-1|无权限";
            // With select distinct, SQL Server requires the order-by columns in the select list,
            // so b.Id and b.Serial are selected even though flag 1 uses only the first column.
            string strSql = "select distinct Owner,b.Id,b.Serial from t_schedule a join Owner b on a.Owner=b.Name order by b.Id,b.Serial";
            return getSelOption(strSql, 1);
        }

        [System.Web.Services.WebMethod]
        public static string bindBizType()
        {
            if (!ToolKit.Allowed("Admin"))
                return "-1|无权限";
            string strSql = "select distinct BizType,b.Id from t_schedule a join BizType b on a.BizType=b.Name order by b.Id";
            return getSelOption(strSql, 1);
        }

        [System.Web.Services.WebMethod]
        public static string bindStatus()
        {
            if (!ToolKit.Allowed("Admin"))
                return "-1|无权限";
            string strSql = "select distinct Status from t_schedule order by Status";
            return getSelOption(strSql, 1);
        }

        [System.Web.Services.WebMethod]
        public static string bindOp()
        {
            if (!ToolKit.Allowed("Admin"))
                return "-1|无权限";
            // Flag 2 makes the option value the Op id and its text the signon Name, so the list
            // shows names but filters by id.
            string strSql = "select distinct Op,Name from t_schedule a join signon b on a.Op=b.id order by Op";
            return getSelOption(strSql, 2);
        }

        [System.Web.Services.WebMethod]
        public static string bindYear()
        {
            if (!ToolKit.Allowed("Admin"))
                return "-1|无权限";
            // Years are the first four characters of AttoDate, newest first; this relies on
            // AttoDate being text that starts with the year.
            string strSql = "select distinct substring(AttoDate,1,4) as year from t_schedule order by year desc";
            return getSelOption(strSql, 1);
        }


        /// <summary>
        /// Turns column 0 (flag 1), or column 0 as value and column 1 as text (flag 2), into option
        /// tags led by "全部", which setReport treats as no filter. If Retrieve returns 0 or less,
        /// its code is passed on with whatever message it put in strResult. For example, if
        /// Retrieve returns 2 for rows A and B with flag 1, the reply is
        /// "2|&lt;option&gt;全部&lt;/option&gt;&lt;option&gt;A&lt;/option&gt;&lt;option&gt;B&lt;/option&gt;".
        /// </summary>
        public static string getSelOption(string strSql,  int flag)
        {   
            string strResult = "没有数据";
            int iResult = 0;
            if (flag != 1 && flag!=2)
            {
                return "-1|flag参数错误";
            }
            DataTable dt = new DataTable();
            SqlAccess sa = new SqlAccess();
            iResult = sa.Retrieve(strSql, out dt, out strResult);
            if (iResult > 0)
            {
                strResult = "<option>全部</option>";
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                     if(flag==1)
                        strResult += "<option>" + dt.Rows[i][0].ToString() + "</option>";
                     else
                         strResult += "<option value='"+dt.Rows[i][0].ToString()+"'>" + dt.Rows[i][1].ToString() + "</option>";
                }
            }
            return iResult + "|" + strResult;
        }

        [System.Web.Services.WebMethod]
        public static string setReport(string strParms)
        {
            if (!ToolKit.Allowed("Admin"))
                return "-1|无权限";
            string strResult = "没有数据";
            int iResult = 0;
            // strParms must hold five '$'-separated fields: owner, biz type, status, op, year.
            // Fewer fields make the indexing throw here, before the try, so the call fails instead
            // of returning a code.
            string[] vParms = strParms.Split('$');
            string strOwner = vParms[0].Replace("'", "''");
            string strBizType = vParms[1].Replace("'", "''");
            string strStatus = vParms[2].Replace("'", "''");
            string strOp = vParms[3].Replace("'", "''");
            string strYear = vParms[4].Replace("'", "''");
            // The millisecond timestamp gives each call its own file name, because File.Copy
            // throws when the target already exists.
            string strToday = string.Format("{0:yyyyMMddHHmmssfff}", DateTime.Now);       // 获取系统时间
            string strSrcExlFile = ToolKit.getBaseDir() + "Template\\工作计划.xlsx";
            string strDesExlFile = "工作报表_"+strToday+".xlsx";
            string strDesExlFilePath = ToolKit.getBaseDir() + "Document\\" + strDesExlFile;
            try
            {
                // For authority levels below 4, a type "R" OpRec entry with a new id is written
                // before the report is built. If that returns below 1, the thrown message becomes
                // the payload with code -1 and no file is copied.
                if (Convert.ToInt16(HttpContext.Current.Session["AUTHLEVEL"]) < 4 && ToolKit.OpRec("R", Convert.ToInt32(ToolKit.getNewId("OpRec", " where Type='R'")), (string)HttpContext.Current.Session["USERID"], "工作计划", strDesExlFile, out strResult) < 1)
                    throw new Exception(strResult);
                File.Copy(strSrcExlFile, strDesExlFilePath);
                Workbook dstExcel = new Workbook(strDesExlFilePath);
                Worksheet dstSheet = dstExcel.Worksheets[0];
                DataTable dt = new DataTable();
                SqlAccess sa = new SqlAccess();
                string strSql = "select Serial,ProjName,Owner,BizType,AttoDate,Progress,PlanDate,ActuDate,Status,AttoType,Name from t_schedule a join signon b on a.op=b.id ";
                string strSubSql = "";
                if (strOwner != "全部")
                {
                    strSubSql += "and Owner='" + strOwner + "' ";
                }
                if (strBizType != "全部")
                {
                    strSubSql += "and BizType='"+ strBizType +"' ";
                }
                if (strStatus != "全部")
                {
                    strSubSql += "and Status='" + strStatus + "' ";
                }
                if (strOp != "全部")
                {
                    strSubSql += "and Op='" + strOp + "' ";
                }
                if (strYear != "全部")
                {
                    strSubSql += "and substring(AttoDate,1,4)='"+strYear+"' ";
                }
                if (strSubSql != "")
                {
                    // Substring(4) drops the leading "and " of the first clause, e.g. "and
                    // Owner='X' and Status='Y' " becomes "Owner='X' and Status='Y' ". Each clause
                    // ends in a space, so "order by" can follow directly.
                    strSql += "where " +strSubSql.Substring(4);
                }
                strSql += "order by AttoDate desc, Serial desc";
                iResult = sa.Retrieve(strSql, out dt, out strResult);
                // Retrieve gives 0 for no rows and below 0 for an error; both delete the copied
                // template so no empty report remains in Document.
                if (iResult == 0)
                {
                    File.Delete(strDesExlFilePath);
                    return "0|没有满足条件的数据";
                }
                else if (iResult < 1)
                {
                    File.Delete(strDesExlFilePath);
                    return iResult + "|读取数据时发生错误";
                }
                else
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        string Serial = dt.Rows[i][0].ToString().Trim();
                        string ProjName = dt.Rows[i][1].ToString().Trim();
                        string Owner = dt.Rows[i][2].ToString().Trim();
                        string BizType = dt.Rows[i][3].ToString().Trim();
                        string AttoDate = dt.Rows[i][4].ToString().Trim();
                        string Progress = dt.Rows[i][5].ToString().Trim();
                        string PlanDate = dt.Rows[i][6].ToString().Trim();
                        string ActuDate = dt.Rows[i][7].ToString().Trim();
                        string aStatus = dt.Rows[i][8].ToString().Trim();
                        string AttoType = dt.Rows[i][9].ToString().Trim();
                        string Op = dt.Rows[i][10].ToString().Trim();
                        // Rows start at index 2, below the template's header rows. Serial is put
                        // with the convert flag so numeric text is stored as a number.
                        dstSheet.Cells[(i + 2), 0].PutValue(Serial,true);
                        dstSheet.Cells[(i + 2), 1].PutValue(ProjName);
                        dstSheet.Cells[(i + 2), 2].PutValue(Owner);
                        dstSheet.Cells[(i + 2), 3].PutValue(BizType);
                        dstSheet.Cells[(i + 2), 4].PutValue(AttoDate);
                        dstSheet.Cells[(i + 2), 5].PutValue(Progress);
                        dstSheet.Cells[(i + 2), 6].PutValue(PlanDate);
                        dstSheet.Cells[(i + 2), 7].PutValue(ActuDate);
                        dstSheet.Cells[(i + 2), 8].PutValue(aStatus);
                        // A row whose status is "处理中" gets a solid yellow status cell; the style
                        // is read, changed and set back on the cell.
                        if (aStatus == "处理中")
                        {
                            Aspose.Cells.Style tempStyle = dstSheet.Cells[(i + 2), 8].GetStyle();
                            tempStyle.ForegroundColor = Color.Yellow;
                            tempStyle.Pattern = BackgroundType.Solid;
                            dstSheet.Cells[(i + 2), 8].SetStyle(tempStyle);
                        }
                        dstSheet.Cells[(i + 2), 9].PutValue(AttoType);
                        dstSheet.Cells[(i + 2), 10].PutValue(Op);
                        dstSheet.Cells.SetRowHeight((i + 2), 25);
                    }
                    // The payload is only the file name; the saved file itself stays in the
                    // Document folder.
                    dstExcel.Save(strDesExlFilePath);
                    strResult = strDesExlFile;
                }
            }
            catch (Exception e)
            {
                strResult = e.Message;
                iResult = -1;
            }
            return iResult + "|" + strResult;
        }
    
    }
}
