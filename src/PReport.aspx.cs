/*
 * Builds the yearly cost ledger workbook for administrators. bindYear offers the years found in
 * TaiZhang report serials. setReport first creates two per-thread cell styles, then copies an
 * Excel template to a timestamped file. It fills the first sheet from TaiZhang through requestRpt1
 * and the second from BianZhi through requestRpt2. It saves the result under a name carrying the
 * first sheet's row count and deletes the working copy. Both web methods answer "count|text"
 * strings for client script.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Services;
using System.Data;
using DBAccess;
using System.IO;
using Aspose.Cells;

namespace ProjectSum
{
    public partial class PReport : System.Web.UI.Page
    {
        [WebMethod]
        public static string bindYear()
        {
            // Static web methods do not run Page_Load, so the admin check is repeated here.
            if (!ToolKit.Allowed("Admin"))
            {
                return "-1|无权限";
            }
            string strResult = null;
            // SQL SUBSTRING is 1-based, so the year is characters 13 to 16 of ReportSerial, listed
            // newest first.
            string strSql = "select distinct substring(ReportSerial,13,4) as proYear "
                + "from TaiZhang order by substring(ReportSerial,13,4) desc";
            SqlAccess ma = new SqlAccess();
            DataTable dt;
            int ir = ma.Retrieve(strSql, out dt, out strResult);
            if (ir > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Options are appended to whatever text Retrieve left in strResult.
                    strResult += "<option>" + dt.Rows[i][0].ToString() + "</option>";
                }
            }
            return ir + "|" + strResult;
        }
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!this.Page.IsPostBack)
            {
                if ((string)Session["IDGROUP"] != "Admin")
                {
                    Response.Redirect("logoff.aspx");
                }
            }
        }
        [WebMethod]
        public static string setReport(string strParms)
        {
            if (!ToolKit.Allowed("Admin"))
            {
                return "-1|无权限";
            }
            string strResult = "没有数据";
            int ir = 0;
            // strParms is "type$status$year", and the first two parts are either a value or "全部".
            string[] sArray = strParms.Split('$');
            string strProType = sArray[0];
            string strProStatus = sArray[1];
            string strYear = sArray[2];
            
            // The millisecond timestamp gives each request its own working copy of the template.
            string osDate = String.Format("{0:yyyyMMddHHmmssfff}", DateTime.Now);
            string TempFileName = ToolKit.getBaseDir() + "Template\\造价台账表.xls";
            string FileName = strYear + "造价台账表_" + osDate + ".xlsx";
            string DocDir = ToolKit.getBaseDir() + "Document\\";
            string FullFileName = DocDir + FileName;
            // strYear comes from the client and becomes part of the file name, so the path is
            // checked to stay inside the Document folder.
            if (!IsInFolder(FullFileName, DocDir))
            {
                return "-1|文件名无效";
            }
            try
            {
                File.Copy(TempFileName, FullFileName);
                Workbook workbookList = new Workbook(FullFileName);

                ////构造样式
                style1 = workbookList.CreateStyle();//新建一个样式
                // The styles go into thread-static fields that requestRpt1 and requestRpt2 read,
                // so they must be built before either is called.
                style1.VerticalAlignment = TextAlignmentType.Center;
                style1.HorizontalAlignment = TextAlignmentType.Left;
                style1.IsTextWrapped = true;
                style1.Font.Name = "宋体";
                style1.Font.Size = 10;
                style1.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
                style1.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin;
                style1.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;
                style1.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;

                style2 = workbookList.CreateStyle();//新建一个样式
                // style2 starts as a copy of style1 and differs only in right alignment and number
                // format; it is used for the amount columns.
                style2.Copy(style1);
                style2.HorizontalAlignment = TextAlignmentType.Right;
                style2.Number=2;

                // On success requestRpt1 puts its row count in strResult, which becomes part of
                // the final file name.
                ir = requestRpt1(workbookList.Worksheets[0], strProType, strProStatus, strYear, out strResult);
                if (ir > 0)
                {
                    string strMax1 = strResult;
                    ir = requestRpt2(workbookList.Worksheets[1], strProType, strProStatus, strYear, out strResult);
                    // The second sheet may be empty: zero is accepted, and only a negative result
                    // stops the save.
                    if (ir >= 0)
                    {
                        // With 37 ledger rows, the name is the year followed by
                        // "造价台账表(1-37).xlsx".
                        FileName = strYear + "造价台账表(1-" + strMax1 + ").xlsx";
                        string SaveFileName = DocDir + FileName;
                        if (!IsInFolder(SaveFileName, DocDir))
                        {
                            throw new Exception("文件名无效");
                        }
                        // The saved file is separate from the working copy, which the finally
                        // block removes.
                        workbookList.Save(SaveFileName);
                        strResult = FileName;
                        ir = 1;
                    }
                }
                string strMessage = "";
                // Users with AUTHLEVEL below 4 get a log entry of type "R". It is written whether
                // or not a report was saved, and a failed log write turns the whole result into an
                // error.
                if (Convert.ToInt16(HttpContext.Current.Session["AUTHLEVEL"]) < 4)
                {
                    if (ToolKit.OpRec("R", Convert.ToInt32(ToolKit.getNewId("OpRec", " where Type='R'")),
                        HttpContext.Current.Session["USERID"].ToString(), "盖章报表", FileName, out strMessage) < 1)
                    {
                        throw new Exception(strMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a non-numeric amount in requestRpt1, is returned as
                // "-1|message".
                strResult = ex.Message;
                ir = -1;
            }
            finally
            {
                // The working copy is deleted on every path through the try, whether it succeeded
                // or failed.
                if (File.Exists(FullFileName))
                {
                    File.Delete(FullFileName);
                }
            }
            return ir + "|" + strResult;
        }
        /// <summary>
        /// Resolves both paths to full form and checks, ignoring case, that the file lies below the
        /// folder. The trailing separator keeps "Document" from matching a sibling such as
        /// "DocumentX". A path that GetFullPath rejects counts as outside.
        /// </summary>
        private static bool IsInFolder(string path, string folder)
        {
            try
            {
                string full = Path.GetFullPath(path);
                string baseFull = Path.GetFullPath(folder);
                if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    baseFull += Path.DirectorySeparatorChar;
                }
                return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }
        [ThreadStatic] private static Aspose.Cells.Style style1;     //每个请求在自己的线程中设置并使用
        [ThreadStatic] private static Aspose.Cells.Style style2;
        /// <summary>
        /// Writes one ledger row per TaiZhang record of the year, starting at the third sheet row
        /// below the template header. On success it returns 1 with the row count in strMaxSerail.
        /// When no rows come back it returns Retrieve's result with its message.
        /// </summary>
        private static int requestRpt1(Worksheet sheetX, string strProType, string strProStatus, string strYear, out string strMaxSerail)
        {
            string strSql = "";
            string strResult = "";
            strMaxSerail = "";
            DataTable dt = new DataTable();
            SqlAccess ma = new SqlAccess();
            strSql = "select StampDate,ReportSerial,ProjectName,Owner,BizType,Zjy,Zjs,Submit,Approve from TaiZhang ";
            strSql += "where SUBSTRING(ReportSerial,13,4)='" + strYear.Replace("'", "''") + "' ";
            if (strProType != "全部")
            {
                strSql += "and ProType='" + strProType.Replace("'", "''") + "' ";
            }
            if (strProStatus != "全部")
            {
                strSql += "and ProStatus='" + strProStatus.Replace("'", "''") + "' ";
            }
            strSql += "order by ReportSerial";
            int ir = ma.Retrieve(strSql, out dt, out strResult);
            if (ir < 1)
            {
                strMaxSerail = strResult;
                return ir;
            }
            strMaxSerail = dt.Rows.Count.ToString();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                string strRow = (i + 1).ToString();
                string strDate = dt.Rows[i][0].ToString().Trim();
                string strSerial = dt.Rows[i][1].ToString().Trim();
                string strProjName = dt.Rows[i][2].ToString().Trim();
                string strOwner = dt.Rows[i][3].ToString().Trim();
                string strBiz = dt.Rows[i][4].ToString().Trim();
                string strUnitJ = dt.Rows[i][5].ToString().Trim();
                string strUnitS = dt.Rows[i][6].ToString().Trim();
                string strSubmit = dt.Rows[i][7].ToString().Trim();
                if (Convert.ToDouble(strSubmit) == 0)
                {
                    strSubmit = "/";
                }
                string strApprove = dt.Rows[i][8].ToString().Trim();
                if (Convert.ToDouble(strApprove) == 0)
                {
                    strApprove = "/";
                }
                // PutValue with true stores numeric-looking text as a number in the cell.
                sheetX.Cells[i + 2, 0].PutValue(strRow, true);
                // The stamp date is written without dashes into both column 1 and column 2.
                sheetX.Cells[i + 2, 1].PutValue(strDate.Replace("-", ""), true);
                sheetX.Cells[i + 2, 2].PutValue(strDate.Replace("-", ""), true);
                sheetX.Cells[i + 2, 3].PutValue(strSerial);
                sheetX.Cells[i + 2, 4].PutValue(strProjName);
                sheetX.Cells[i + 2, 5].PutValue(strOwner);
                // Column 6 gets the same fixed text on every row.
                sheetX.Cells[i + 2, 6].PutValue("王明");
                sheetX.Cells[i + 2, 7].PutValue(strBiz);
                sheetX.Cells[i + 2, 9].PutValue(strUnitJ);
                sheetX.Cells[i + 2, 10].PutValue(strUnitS);
                sheetX.Cells[i + 2, 11].PutValue(strSubmit, true);
                sheetX.Cells[i + 2, 12].PutValue(strApprove, true);
                // Cell indices are zero-based but formulas use Excel's 1-based rows. For i=0 the
                // cell index is 2, which is row 3, so the adjustment is =M3-L3: approved minus
                // submitted.
                string strAdjust = "=M" + (i + 3) + "-L" + (i + 3);
                // With no submitted amount there is nothing to subtract, so "/" replaces the
                // formula.
                if (strSubmit == "/")
                {
                    sheetX.Cells[i + 2, 13].PutValue("/");
                }
                else
                {
                    sheetX.Cells[i + 2, 13].Formula = strAdjust;
                }
                // All 16 columns get the bordered style, including ones left empty; then the three
                // amount columns switch to the right-aligned style.
                for (int j = 0; j < 16; j++)
                {
                    sheetX.Cells[i + 2, j].SetStyle(style1);
                }
                sheetX.Cells[i + 2, 11].SetStyle(style2);
                sheetX.Cells[i + 2, 12].SetStyle(style2);
                sheetX.Cells[i + 2, 13].SetStyle(style2);
                sheetX.Cells.SetRowHeight(i + 2, 25);
            }
            return 1;
        }
        /// <summary>
        /// Fills the second sheet the same way from BianZhi rows whose ReportDate starts with the
        /// year. It writes a fixed business type and only the approved amount. It returns 1 when
        /// rows were written, otherwise Retrieve's result.
        /// </summary>
        private static int requestRpt2(Worksheet sheetX, string strProType, string strProStatus, string strYear, out string strResult)
        {
            strResult = "";
            DataTable dt = new DataTable();
            SqlAccess ma = new SqlAccess();
            string strSql = "select StampDate,ProjectName,Owner,Zjy,Zjs,Approve from BianZhi ";
            strSql += "where SUBSTRING(ReportDate,1,4)='" + strYear.Replace("'", "''") + "' ";
            if (strProType != "全部")
            {
                strSql += "and ProType='" + strProType.Replace("'", "''") + "' ";
            }
            if (strProStatus != "全部")
            {
                strSql += "and ProStatus='" + strProStatus.Replace("'", "''") + "' ";
            }
            strSql += "order by Serial";
            int ir = ma.Retrieve(strSql, out dt, out strResult); ;
            if (ir < 1)
            {
                return ir;
            }
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                string strRow = (i + 1).ToString();
                string strDate = dt.Rows[i][0].ToString().Trim();
                string strProjName = dt.Rows[i][1].ToString().Trim();
                string strOwner = dt.Rows[i][2].ToString().Trim();
                string strUnitJ = dt.Rows[i][3].ToString().Trim();
                string strUnitS = dt.Rows[i][4].ToString().Trim();
                string strApprove = dt.Rows[i][5].ToString().Trim();
                // A zero amount becomes "/", and non-numeric text throws up to setReport.
                if (Convert.ToDouble(strApprove) == 0)
                {
                    strApprove = "/";
                }
                sheetX.Cells[i + 2, 0].PutValue(strRow, true);
                sheetX.Cells[i + 2, 1].PutValue(strDate.Replace("-", ""), true);
                sheetX.Cells[i + 2, 2].PutValue(strDate.Replace("-", ""), true);
                sheetX.Cells[i + 2, 4].PutValue(strProjName);
                sheetX.Cells[i + 2, 5].PutValue(strOwner);
                sheetX.Cells[i + 2, 6].PutValue("王明");
                sheetX.Cells[i + 2, 7].PutValue("预算编制");
                sheetX.Cells[i + 2, 9].PutValue(strUnitJ);
                sheetX.Cells[i + 2, 10].PutValue(strUnitS);
                sheetX.Cells[i + 2, 12].PutValue(strApprove, true);
                for (int j = 0; j < 16; j++)
                {
                    sheetX.Cells[i + 2, j].SetStyle(style1);
                }
                sheetX.Cells[i + 2, 12].SetStyle(style2);
                sheetX.Cells.SetRowHeight(i + 2, 25);
            }
            return 1;
        }
    }
}
