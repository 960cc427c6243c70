/*
 * Builds a fee summary workbook for one or more owners, and answers two lookups for the page's
 * script through static web methods. Each method returns a "count|payload" string, where a count
 * below 1 means failure. setReport copies an Excel template and creates the nine shared styles. It
 * then calls requestRpt once per owner sheet to write the project rows, a SUM total and the footer
 * text, and calls accountRpt to fill the account sheet when only one owner is chosen. With several
 * owners it adds a 合计 sheet whose formula adds up the total cell of each sheet, using the row
 * number that requestRpt returns.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.IO;
using System.Web;
using System.Web.SessionState;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Services;
using System.Security.Cryptography;
using System.Net.Mail;

using DBAccess;

using Aspose.Cells;

namespace ProjectSum
{
    public class DReport : System.Web.UI.Page
    {
        /// <summary>
        /// setReport creates these from the workbook it is building, and requestRpt and accountRpt
        /// read them. Those helpers therefore depend on setReport having set all nine earlier in
        /// the same call on the same thread. Each run replaces all of them.
        /// </summary>
        [ThreadStatic] private static Aspose.Cells.Style style1;     //每个请求在自己的线程中设置并使用
        [ThreadStatic] private static Aspose.Cells.Style style2;
        [ThreadStatic] private static Aspose.Cells.Style style3;
        [ThreadStatic] private static Aspose.Cells.Style style4;
        [ThreadStatic] private static Aspose.Cells.Style style5;
        [ThreadStatic] private static Aspose.Cells.Style style6;
        [ThreadStatic] private static Aspose.Cells.Style style7;
        [ThreadStatic] private static Aspose.Cells.Style style8;
        [ThreadStatic] private static Aspose.Cells.Style style9;

        /// <summary>
        /// Only the first GET is checked here: a session whose IDGROUP is missing or is not "Admin"
        /// is sent to logoff.aspx. Postbacks are not checked here, and each web method below does
        /// its own ToolKit.Allowed check.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!this.Page.IsPostBack && (string)Session["IDGROUP"] != "Admin")
            {
                Response.Redirect("logoff.aspx");
            }
        }


        /// <summary>
        /// Returns the other owner names that share an Id in the Owner table with strOwner and have
        /// TaiZhang rows for strRequest, as "n|A,B". When Retrieve gives n below 1, its message is
        /// returned in place of the names.
        /// </summary>
        [WebMethod]
        public static string getRelative(string strOwner,string strRequest)
        {
            // The access check runs before any query. A refusal has the same shape as a query
            // failure: a count of -1 followed by the message.
            if (!ToolKit.Allowed("Admin"))
            {
                return "-1|无权限";
            }
            string strResult = null;
            DataTable dt = new DataTable();

            string strSQL = "select distinct Owner from TaiZhang a join ";
            // The innermost query finds the Id stored for strOwner, and the middle one lists every
            // Name under that Id. The join therefore keeps TaiZhang rows of every owner grouped
            // with strOwner, and the final condition then removes strOwner itself.
            strSQL += "(select Name from Owner where Id = (select distinct Id from Owner where Name='" + sqlText(strOwner) + "')) b ";
            strSQL += "on a.Owner=b.Name where Owner<>'" + sqlText(strOwner) + "' and Request='" + sqlText(strRequest) + "'";

            SqlAccess dataOp = new SqlAccess();
            int n = dataOp.Retrieve(strSQL, out dt, out strResult);
            if (n < 1) return n.ToString() + "|" + strResult;

            // Each name is prefixed with a comma and the first comma is cut off at the return, so
            // rows A and B give "A,B".
            strResult = "";
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                strResult += "," + dt.Rows[i]["Owner"];
            }
            return n.ToString() + "|" + strResult.Substring(1);
        }


        /// <summary>
        /// Fills an owner drop-down. strParm must hold request, project type, project status and
        /// year separated by '|'; with fewer than four parts the indexing throws. The answer is
        /// "n|" followed by one &lt;option&gt; per distinct owner, ordered by the Owner table's Id
        /// and Serial, or Retrieve's message when n is below 1.
        /// </summary>
        [WebMethod]
        public static string bindOwner(string strParm)
        {
            if (!ToolKit.Allowed("Admin"))
            {
                return "-1|无权限";
            }
            string[] par = strParm.Split('|');
            string strRequest = par[0];
            string strProType = par[1];
            string strProStatus = par[2];
            string strYear = par[3];

            StringBuilder sbListX = new StringBuilder();
            string strResult = null;

            // Characters 13 to 16 of reportserial (1-based in SQL) are cast to int and compared
            // with the year. sqlNumber turns a non-integer year into NULL, and because a
            // comparison with NULL is never true, no rows match in that case.
            string strSQL = "select distinct Owner,b.Id,b.Serial from TaiZhang a join Owner b on a.owner=b.name  where request='" + sqlText(strRequest) + "' and  CAST(SUBSTRING(reportserial,13,4) as int)<=" + sqlNumber(strYear);
            // The value 全部 means "no filter", so a condition is added only for a concrete type or
            // status.
            if(strProType !="全部")
            {
                strSQL += " and ProType='" + sqlText(strProType) + "'";
            }
            if (strProStatus != "全部")
            {
                strSQL += " and ProStatus='" + sqlText(strProStatus) + "'";
            }
            strSQL += " order by b.Id,b.Serial";

            SqlAccess dataOp = new SqlAccess();
            DataTable dt = new DataTable();
            int n = dataOp.Retrieve(strSQL, out dt, out strResult);
            if (n < 1) {
                sbListX.Append(strResult);
            } else {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Only the first column, Owner, is written. b.Id and b.Serial are selected
                    // because in a DISTINCT query the ORDER BY may use only selected columns.
                    sbListX.Append("<option>" + dt.Rows[i][0].ToString() + "</option>");
                }
            }

            return n.ToString() + "|" + sbListX.ToString();
        }


        /// <summary>
        /// Builds the summary workbook and returns "n|file name" on success, or n below 1 with a
        /// message. strParm holds owners, request, project type, status and year separated by '$',
        /// where owners is a comma list. Any exception sets n to -1, and the finally block removes
        /// the partly written file.
        /// </summary>
        [WebMethod]
        public static string setReport(string strParm)
        {
            if (!ToolKit.Allowed("Admin"))
            {
                return "-1|无权限";
            }
            string strRst = "";
            int n = 0;

            string[] pars = strParm.Split('$');
            string strOwner = pars[0];
            string strRequest = pars[1];
            string strProType = pars[2];
            string strProStatus = pars[3];
            string strYear = pars[4];

            // This switches to "1" for owners in the BizType-ordered list and is passed on to
            // every requestRpt call.
            string strOrderby = "0";   //0表示按ReportSerial排序，其他表示按BizCode排序

            string[] owners = strOwner.Split(',');

            string savePath = "";
            string financeRptA = "";

            try
            {
                // A millisecond timestamp is added to the name so that requests made in different
                // milliseconds get different paths; File.Copy below throws when the target file
                // already exists.
                string uniqueId = string.Format("{0:yyyyMMddHHmmssfff}", System.DateTime.Now);

                string tempFile = ToolKit.getBaseDir() + "Template\\海之特工程造价咨询费用汇总表.xlsx";

                // The name always carries the year and the request. It adds the owner only when
                // exactly one is chosen, and each filter only when it is not 全部. For example, one
                // owner with both filters at 全部 gives year, request, owner and timestamp.
                string strFileX = "海之特工程造价咨询费用汇总表_" + strYear + "_" + strRequest;
                if (owners.Length == 1) strFileX += "_" + strOwner;
                if (strProType != "全部") strFileX += "_" + strProType;
                if (strProStatus != "全部") strFileX += "_" + strProStatus;
                strFileX += "_" + uniqueId + ".xlsx";

                // Owner or filter text can contain characters that a file name may not hold.
                // Throwing here reaches the catch before any file exists, so there is nothing to
                // delete.
                if (strFileX.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                {
                    throw new Exception("文件名包含无效字符：" + strFileX);
                }

                savePath = ToolKit.getBaseDir() + "Document\\" + strFileX;

                // Levels below 4 get an operation record of type R that names the file, written
                // before the workbook is built. If OpRec reports fewer than one row, the thrown
                // message becomes the result.
                if (Convert.ToInt16(HttpContext.Current.Session["AUTHLEVEL"]) < 4)
                { //权限级别4表示管理员
                    if (ToolKit.OpRec("R", Convert.ToInt32(ToolKit.getNewId("OpRec", " where Type='R'")), (string)HttpContext.Current.Session["USERID"], "对账报表", strFileX, out strRst) < 1)
                    {
                        throw new Exception(strRst);
                    }
                }

                // The template is copied first and then opened from the copy, so the Save at the
                // end writes to the copy and the template file stays unchanged.
                System.IO.File.Copy(tempFile, savePath);
                Workbook workbookX = new Workbook(savePath);

                // Style roles: 1 is the title; 2 and 3 are centered and left-aligned bordered
                // wrapped cells; 4 and 5 are right-aligned numbers, with 5 bold for totals; 6 to 9
                // have no borders and are used for notes, labels and the 合计 sheet.
                style1 = workbookX.CreateStyle();
                style1.VerticalAlignment = TextAlignmentType.Center;
                style1.HorizontalAlignment = TextAlignmentType.Center;
                style1.Font.Name = "宋体";
                style1.Font.Size = 16;
                style1.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;     //单元格样式增加表格线
                style1.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;
                style1.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin;
                style1.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;

                style2 = workbookX.CreateStyle();
                style2.VerticalAlignment = TextAlignmentType.Center;
                style2.HorizontalAlignment = TextAlignmentType.Center;
                style2.IsTextWrapped = true;
                style2.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;     //单元格样式增加表格线
                style2.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;
                style2.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin;
                style2.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;

                style3 = workbookX.CreateStyle();
                style3.VerticalAlignment = TextAlignmentType.Center;
                style3.HorizontalAlignment = TextAlignmentType.Left;
                style3.IsTextWrapped = true;
                style3.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;     //单元格样式增加表格线
                style3.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;
                style3.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin;
                style3.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;

                style4 = workbookX.CreateStyle();
                style4.VerticalAlignment = TextAlignmentType.Center;
                style4.HorizontalAlignment = TextAlignmentType.Right;
                style4.Number = 2;
                style4.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;     //单元格样式增加表格线
                style4.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;
                style4.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin;
                style4.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;

                style5 = workbookX.CreateStyle();
                style5.VerticalAlignment = TextAlignmentType.Center;
                style5.HorizontalAlignment = TextAlignmentType.Right;
                style5.Number = 2;
                style5.Font.IsBold = true;
                style5.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;     //单元格样式增加表格线
                style5.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;
                style5.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin;
                style5.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;

                style6 = workbookX.CreateStyle();
                style6.VerticalAlignment = TextAlignmentType.Center;
                style6.HorizontalAlignment = TextAlignmentType.Center;
                style6.IsTextWrapped = true;

                style7 = workbookX.CreateStyle();
                style7.VerticalAlignment = TextAlignmentType.Center;
                style7.HorizontalAlignment = TextAlignmentType.Left;
                style7.Font.IsBold = true;

                style8 = workbookX.CreateStyle();
                style8.VerticalAlignment = TextAlignmentType.Center;
                style8.HorizontalAlignment = TextAlignmentType.Right;
                style8.IsTextWrapped = true;

                style9 = workbookX.CreateStyle();
                style9.VerticalAlignment = TextAlignmentType.Center;
                style9.HorizontalAlignment = TextAlignmentType.Left;

                if (owners.Length == 1)
                {
                    // Index of the account sheet: 1 in the template, and 2 once a second data
                    // sheet is inserted in front of it.
                    int dataRows = 1;
                    // The test is a substring match on the comma-joined literal. Matching owners
                    // get one sheet per AttorneyType instead of one combined sheet.
                    if ("calteren,北海裕泰工艺有限责任公司".Contains(strOwner) )
                    {
                        //单位内有总局委托与自主委托时，sheet1为总局委托，其后插入的sheet为自主委托
                        workbookX.Worksheets.Insert(1, SheetType.Worksheet).Copy(workbookX.Worksheets[0]);     //先插入空白sheet,需要复制格式（否则会吧数据复制过来了）
                        
                        workbookX.Worksheets[0].Name = strOwner + "_总局委托";
                        // The first sheet receives the 总局委托 rows. The 自主委托 sheet is filled only
                        // when this call did not fail.
                        n = requestRpt(workbookX.Worksheets[0], strOwner, strRequest, "总局委托", strProType, strProStatus, strYear, strOrderby, out strRst);                        
                        // n1 keeps the first sheet's result so that an empty second sheet does not
                        // turn the whole report into a failure.
                        int n1 = n;
                        workbookX.Worksheets[1].Name = strOwner + "_自主委托";
                        if (n >= 0) n = requestRpt(workbookX.Worksheets[1], strOwner, strRequest, "自主委托", strProType, strProStatus, strYear, strOrderby, out strRst);
                        if (n == 0) n = n1;     //自主委托没有数据时，以总局委托为准
                        dataRows++;
                    }
                    else
                    {
                        // Owners in this list get their rows sorted by BizCode and then
                        // ReportSerial, instead of by ReportSerial alone.
                        if ("weltarel,金港服饰有限责任公司".Contains(strOwner))
                        {
                            strOrderby = "1";
                        }
                        workbookX.Worksheets[0].Name = strOwner;
                        n = requestRpt(workbookX.Worksheets[0], strOwner, strRequest, "全部", strProType, strProStatus, strYear, strOrderby, out strRst);
                    }

                    //输出单位账户信息
                    if (n > 0)
                    {
                        // n is the total's row number when there is data, 0 when there is none and
                        // negative on error, so account details are written only for a sheet that
                        // has rows.
                        accountRpt(workbookX.Worksheets[dataRows], strOwner);
                    }
                }
                else
                {
                    workbookX.Worksheets.RemoveAt(1);   //删除第二个工作表，第二个工作表作为拷贝用
                    // Each owner adds the keys owner_总局委托 and owner_自主委托 when it matches the
                    // split-type list, and owner_全部 otherwise. These keys drive both the sheet
                    // names and the requestRpt arguments.
                    ArrayList sheetNames = new ArrayList();
                    for (int i = 0; i < owners.Length; i++)
                    {
                        if ("calteren,北海裕泰工艺有限责任公司".Contains(owners[i]))
                        {
                            sheetNames.Add(owners[i] + "_总局委托");
                            sheetNames.Add(owners[i] + "_自主委托"); 
                        }
                        else
                        {
                            sheetNames.Add(owners[i] + "_全部");
                        }
                    }

                    workbookX.Worksheets[0].Name = sheetNames[0].ToString().Replace("_全部", ""); //要先改名，否则addCopy可能会加名为“owners[0]”的sheet
                    // Removing _全部 gives single-type sheets the bare owner name. The formula below
                    // applies the same replacement so that its sheet references match these names.
                    for (int i = 1; i < sheetNames.Count ; i++)
                    {
                        // Each copy is appended after the existing sheets, so it lands at index i.
                        // Sheet 0 has no rows yet at this point, so the copies carry only the
                        // template layout.
                        workbookX.Worksheets.AddCopy(0);
                        workbookX.Worksheets[i].Name = sheetNames[i].ToString().Replace("_全部", "");     //除去“_全部”
                    }

                    //插入合计行，合计计算公式
                    workbookX.Worksheets.Insert(sheetNames.Count, SheetType.Worksheet);
                    // The 合计 sheet goes right after the last owner sheet, at index
                    // sheetNames.Count.
                    workbookX.Worksheets[sheetNames.Count].Name = "合计";
                    
                    string strFormula = "";
                    for (int i = 0; i < sheetNames.Count; i++)
                    {
                        // Splitting the key at '_' recovers the owner and the AttorneyType. A type
                        // of 全部 makes requestRpt skip the AttorneyType filter.
                        string[] sa = sheetNames[i].ToString().Split('_');
                        strOwner = sa[0];
                        string o_type = sa[1];

                        // This is the same BizType ordering switch as in the single-owner branch.
                        if ("weltarel,金港服饰有限责任公司".Contains(strOwner))
                        {
                            strOrderby = "1";
                        }

                        n = requestRpt(workbookX.Worksheets[i], strOwner, strRequest, o_type, strProType, strProStatus, strYear, strOrderby, out strRst);                       
                        // An error stops the loop and leaves n negative, so the finally block
                        // deletes the file.
                        if (n < 0) break;

                        // requestRpt returns at least 4 when rows were written (total row n+3 with
                        // n ≥ 1). Only such sheets add their total cell; for example, a sheet
                        // named A with 5 rows adds "+A!H8".
                        if (n > 3)
                        {
                            strFormula += "+" + (strOwner + "_" + o_type).Replace("_全部","") + "!H" + n;
                            // For a sheet with data, strRst lists its zero-cost projects. Each
                            // sheet's list is appended behind a comma.
                            if (strRst != "") financeRptA += "," + strRst;                            
                        }
                    }
                    if (n == 0 && strFormula != "") n = 1;     //最后一个单位没有数据时，其他单位有数据仍保留报表

                    workbookX.Worksheets[sheetNames.Count].Cells[0, 0].PutValue("合计（元）");
                    // The leading '+' is dropped, so two sheets with data give, for example,
                    // "=A!H8+B!H12".
                    workbookX.Worksheets[sheetNames.Count].Cells[0, 1].Formula = "="+ strFormula.Substring(1);
                    workbookX.Worksheets[sheetNames.Count].Cells[0, 0].SetStyle(style7);
                    workbookX.Worksheets[sheetNames.Count].Cells[0, 1].SetStyle(style7);

                   // The zero-cost projects are listed in column B from row index 2 on; the first
                   // one sits beside the label in column A.
                   if (financeRptA.StartsWith(","))
                   {
                       workbookX.Worksheets[sheetNames.Count].Cells[2, 0].PutValue("咨询费为0的项目");
                        workbookX.Worksheets[sheetNames.Count].Cells[2, 0].SetStyle(style9);
                        string[] sa = financeRptA.Substring(1).Split(',');
                        for (int i = 0; i < sa.Length; i++)
                        {
                            workbookX.Worksheets[sheetNames.Count].Cells[i + 2, 1].PutValue(sa[i]);
                            workbookX.Worksheets[sheetNames.Count].Cells[i + 2, 1].SetStyle(style9);
                        }
                    }

                    //调整合计表列宽
                    workbookX.Worksheets[sheetNames.Count].AutoFitColumns();
                }

                // The finally block deletes this saved file again whenever n ends below 1.
                workbookX.Save(savePath);

                if (n > 0) strRst = strFileX;     //失败时文件将被删除，保留错误信息
            }
            catch (Exception ex)
            {
                strRst = ex.Message;
                n = -1;
            }
            finally
            {
                if (n < 1 && savePath != "" && System.IO.File.Exists(savePath))
                {
                    System.IO.File.Delete(savePath);	// 如果创建失败，删除已创建的文件
                }
            }

            return n.ToString() + "|" + strRst;

        }

 

        /// <summary>
        /// Writes one owner sheet: the matching TaiZhang rows from row index 2 (Excel row 3) in
        /// columns A–H, then a total row, the contract text, a company line and a date. It returns
        /// n+3, the Excel row of the total; for example, 5 rows fill Excel rows 3–7 and the total
        /// is in row 8. With no rows it writes a note and returns 0; on error it returns -1 with
        /// the message in strResult.
        /// </summary>
        static int requestRpt(Worksheet sheetX, string strOwner, string strRequest, string strAttorneyType, string strProType, string strProStatus, string strYear, string strOrderby,out string strResult)
        {
            strResult = "";
            int n = 0;

            try
            {
                Regex rex = new Regex(@"^[+]{0,1}(\d+)$|^[+]{0,1}(\d+\.\d+)$");  //验证数字字符串正则表达式

                // Counts rows that are not archived. A nonzero count changes the layout of the
                // total row.
                int yellowRows = 0;

                DataTable dt = new DataTable();
                SqlAccess dataOp = new SqlAccess();

                // BizCode ranks the four listed BizType values 0 to 3 and everything else 4, so
                // ordering by it groups rows by business type.
                string strSQL = "select ";  //按BizCode排序时，需要下列语句
                strSQL += "case BizType ";  
                strSQL += "when '预算审核' then 0 ";
                strSQL += "when '货物采购预算审核' then 1 ";                
                strSQL += "when '结算审核' then 2 ";
                strSQL += "when '货物采购结算审核' then 3 ";
                strSQL += "else 4 end as BizCode,";
                strSQL += "ProjectName,Owner,BizType,ReportSerial,Submit,Approve,BillPlan,Cost,Archive from TaiZhang where Request='" + sqlText(strRequest) + "' and ";
                strSQL += " CAST(SUBSTRING(reportserial,13,4) as int)<=" + sqlNumber(strYear) + " and Owner='" + sqlText(strOwner) + "' ";

                if(strAttorneyType!="全部") strSQL += " and AttorneyType='" + sqlText(strAttorneyType) + "' ";
                if (strProType != "全部") strSQL += " and ProType='" + sqlText(strProType) + "' ";
                if (strProStatus != "全部") strSQL += " and ProStatus='" + sqlText(strProStatus) + "' ";

                if (strOrderby == "0") //按ReportSerial（提交序号）排序
                {
                    strSQL += "order by ReportSerial";
                }
                else                 //按BizType类别排序
                {
                    strSQL += "order by BizCode,ReportSerial";
                }

                n = dataOp.Retrieve(strSQL, out dt, out strResult);
                // A failed query leaves the sheet untouched and passes Retrieve's message up
                // through strResult.
                if (n < 0) return n;            //查询出错，返回错误

                if (n == 0)      //未检索出记录，返回值为行数（0）
                {
                    sheetX.Cells[2, 1].PutValue(strOwner + "_" + strAttorneyType + "没有数据");
                    return 0;
                }

                //咨询费为0的项目
                string financeRptX = "";

                for (int i = 0; i < dt.Rows.Count; i++)
                {                   
                    string id = (i + 1).ToString().Trim();
                    string projectname = dt.Rows[i]["ProjectName"].ToString().Trim();
                    string cost_owner = dt.Rows[i]["Owner"].ToString().Trim();
                    string biztype = dt.Rows[i]["BizType"].ToString().Trim();
                    string serial = dt.Rows[i]["ReportSerial"].ToString().Trim();
                    string submit = dt.Rows[i]["Submit"].ToString().Trim();
                    string approve = dt.Rows[i]["Approve"].ToString().Trim();
                    string billplan = dt.Rows[i]["BillPlan"].ToString().Trim();
                    string cost = dt.Rows[i]["Cost"].ToString().Trim();
                    string archive = dt.Rows[i]["Archive"].ToString().Trim();

                    if (Convert.ToDouble(cost) == 0)
                    {
                        financeRptX += ",(" + cost_owner + ")" + serial.Substring(12);
                    }

                    // The true flag asks Aspose to convert numeric text into a number, so amounts
                    // become numbers while "/" stays text.
                    sheetX.Cells[i + 2, 0].PutValue(id,true);
                    sheetX.Cells[i + 2, 1].PutValue(projectname);
                    sheetX.Cells[i + 2, 2].PutValue(cost_owner);
                    sheetX.Cells[i + 2, 3].PutValue(biztype);
                    sheetX.Cells[i + 2, 4].PutValue(serial);
                    string result,formulaX;
                    // The call receives the raw amounts, the column letters F and G and the Excel
                    // row i+3, so the formula text it returns can refer to this row's cells.
                    // result is compared with the minimum fee below, and formulaX is shown in the
                    // cell note.
                    string attorneyFormula = ToolKit.getCostFormula(strOwner, biztype, Convert.ToDouble(submit), Convert.ToDouble(approve), billplan,"F", "G", i + 3, out result, out formulaX);

                    // Zero amounts are replaced by "/" only after the fee formula has received the
                    // numbers.
                    submit = Convert.ToDouble(submit) == 0 ?"/":submit;
                    approve = Convert.ToDouble(approve) == 0 ? "/" : approve;

                    sheetX.Cells[i + 2, 5].PutValue(submit, true);
                    sheetX.Cells[i + 2, 6].PutValue(approve, true);
                    sheetX.Cells[i + 2, 0].SetStyle(style2); 
                    for (int j = 1; j < 5; j++)
                    {
                        sheetX.Cells[i + 2, j].SetStyle(style3);        //水平居左
                    }
                    for (int j = 5; j < 8; j++)
                    {
                        sheetX.Cells[i + 2, j].SetStyle(style4);        //水平居右，2位小数
                    }
                    
                    // Without a formula, the stored Cost is written only when it is nonzero, so a
                    // zero-cost row leaves H empty and adds nothing to the SUM.
                    if (attorneyFormula == "")
                    {
                        if (Convert.ToDouble(cost) != 0)
                        {
                            sheetX.Cells[i + 2, 7].PutValue(cost, true);
                        }
                    }
                    else
                    {
                        // The minimum fee is 1000, or 500 for owners in the list whose Submit is
                        // below 300000.
                        double minCost = 1000;
                        string minCostProvider = "桂中监狱,桂中农工商有限责任公司,gardazo,南宁东环工贸有限责任公司,女子监狱,达信制衣有限责任公司";

                        if(minCostProvider.IndexOf(cost_owner)>-1 && Convert.ToDouble(dt.Rows[i]["Submit"].ToString().Trim())<300000)
                        {
                            minCost = 500;
                        }
                        //不足最低收费时按最低收费计算
                        if (Convert.ToDouble(result) < minCost && Convert.ToDouble(cost) == minCost)
                        {
                            // Reached when the formula gives less than the minimum and the stored
                            // Cost equals it, for example result 800 with Cost 1000. The stored
                            // value is written, and a cell comment shows the formula, its
                            // expansion, the result and the minimum rule.
                            sheetX.Cells[i + 2, 7].PutValue(cost, true);
                            int j = sheetX.Comments.Add(i + 2, 7);
                            Comment commentX = sheetX.Comments[j];
                            commentX.Note = attorneyFormula + "\n=" + formulaX + "\n=" + result + "\n不足" + minCost + "元，按" + minCost + "元计算。";
                        }
                        else
                        {
                            // Otherwise the ROUND formula is written only when Cost is at least
                            // the minimum. A lower Cost, such as 0, leaves H empty.
                            if (Convert.ToDouble(cost) >= minCost)
                            {
                                sheetX.Cells[i + 2, 7].Formula = "=ROUND(" + attorneyFormula + ",2)";
                            }
                        }
                    }

                    // Rows whose Archive is not 已归档 get a yellow fill on columns A–H. Each cell's
                    // own style is read first, so its borders, alignment and number format are
                    // kept.
                    if (archive != "已归档")
                    {
                        for (int j = 0; j < 8; j++)
                        {
                            Aspose.Cells.Style styleX = sheetX.Cells[i + 2, j].GetStyle();
                            styleX.ForegroundColor = System.Drawing.Color.Yellow;
                            styleX.Pattern = BackgroundType.Solid;
                            sheetX.Cells[i + 2, j].SetStyle(styleX);
                        }
                        yellowRows++;
                    }

                    sheetX.AutoFitRow(i + 2);;
                    // The height is auto-fitted to the wrapped text, then 6 is added.
                    sheetX.Cells.SetRowHeight(i + 2, sheetX.Cells.GetRowHeight(i + 2) + 6);
                }
 
                // Drops the leading comma so that strResult holds a plain comma list.
                if (financeRptX.StartsWith(",")) financeRptX = financeRptX.Substring(1);

                sheetX.Cells[0,0].SetStyle(style1);
                for (int i = 0; i < 8; i++)
                {
                    sheetX.Cells[1,i].SetStyle(style2);
                }

                // With unarchived rows, columns A–F hold the yellow note and the label moves to G.
                // Otherwise A–G are merged into one right-aligned label.
                if (yellowRows > 0)
                {
                    sheetX.Cells.Merge(n + 2, 0, 1, 6);
                    sheetX.Cells[n + 2, 0].SetStyle(style6);
                    sheetX.Cells[n + 2, 0].PutValue("★说明：黄色背景表示该项目审核报告尚未返回海之特归档");
                    
                    Aspose.Cells.Style styleX = sheetX.Cells[n + 2, 0].GetStyle();
                    styleX.ForegroundColor = System.Drawing.Color.Yellow;
                    styleX.Pattern = BackgroundType.Solid;
                    sheetX.Cells[n + 2, 0].SetStyle(styleX);

                    sheetX.Cells[n + 2, 6].SetStyle(style2);
                    sheetX.Cells[n + 2, 6].PutValue("合计：");
                }
                else
                {
                    sheetX.Cells.Merge(n + 2, 0, 1, 7);
                    sheetX.Cells[n + 2, 0].SetStyle(style8);
                    sheetX.Cells[n + 2, 0].PutValue("合计：");
                }

                // The SUM covers H3 down to the last data row. For n = 5 it is H3:H7, and it sits
                // in H8, the row number this method returns.
                sheetX.Cells[n + 2, 7].Formula = "=SUM(H3:H" +  (n + 2).ToString() + ")";
                sheetX.Cells[n + 2, 7].SetStyle(style5);        //全水平居右
                sheetX.AutoFitRow(n + 2);
                sheetX.Cells.SetRowHeight(n + 2, sheetX.Cells.GetRowHeight(n + 2) + 6);

                // Row n+3 holds the contract text, merged across A–H, with the fixed height that
                // getSpecLaw chooses instead of an auto-fit.
                sheetX.Cells.Merge(n + 3, 0, 1, 8);

                
                int rowHeight;
                string context = getSpecLaw(strOwner, out rowHeight);

                sheetX.Cells[n + 3, 0].PutValue(context);
                for (int i = 0; i < 8; i++)
                {
                    sheetX.Cells[n + 3, i].SetStyle(style3);
                }
                sheetX.Cells.SetRowHeight(n + 3, rowHeight);

                // Row n+4 stays empty. The company line and the signing date follow in rows n+5
                // and n+6.
                sheetX.Cells.Merge(n + 5, 0, 1, 8);
                sheetX.Cells[n + 5, 0].PutValue("海之特工程管理有限公司");
                sheetX.AutoFitRow(n + 5);
                sheetX.Cells.SetRowHeight(n + 5, sheetX.Cells.GetRowHeight(n + 5) + 6);

                sheetX.Cells.Merge(n + 6, 0, 1, 8);
                DateTime theDate = DateTime.Now;
                string signDate = String.Format("{0:yyyy-MM-dd}", theDate);
                sheetX.Cells[n + 6, 0].PutValue("日期：" + signDate);
                sheetX.AutoFitRow(n + 6);
                sheetX.Cells.SetRowHeight(n + 6, sheetX.Cells.GetRowHeight(n + 6) + 6);
                strResult = financeRptX;
            }
            catch (Exception ex)
            {
                n = -1;
                strResult = ex.Message;
                // Returning here skips the n+3 below, so an error stays negative.
                return n;       //出错，返回负数
            }

            return n+3;   //返回合计所在的行号
        }

        /// <summary>
        /// 为每个单位输出单位账户信息
        /// </summary>
        /// <param name="sheetX">数据表指针</param>
        /// <param name="strOwner">要OUTPUT的单位</param>
        static void accountRpt(Worksheet sheetX, string strOwner)
        {
            // Writes the owner's record into column B, row indexes 1–6, of the account sheet. The
            // lookup must return exactly one row.
            string strSQL = "select Name,TaxNum,Address,Phone,BankAccount,BankName from Owner where Name='" + sqlText(strOwner) + "'";
            string strResult = "";
            DataTable dt = new DataTable();
            SqlAccess dataOp = new SqlAccess();
            int n = dataOp.Retrieve(strSQL, out dt, out strResult);
            // No record, a query error or more than one record instead puts a yellow message in
            // the merged cells of row index 8, columns A–B, and leaves the fields empty.
            if (n < 1 || dt.Rows.Count >1 )
            {
                string strMsg = "";

                sheetX.Cells.Merge(8, 0, 1, 2);
                sheetX.Cells.SetRowHeight(8, 18);
                sheetX.Cells[8, 0].SetStyle(style6);
                sheetX.Cells[8, 1].SetStyle(style6);
                if (n == 0)
                {
                    strMsg = "还没有" + strOwner + "的账户信息，请填写并提交接口人";
                }
                else if (n < 0)
                {
                    strMsg = strResult;
                }
                else
                {
                    strMsg = "有重复记录，请确认";
                }
                sheetX.Cells[8, 0].PutValue(strMsg);
                

                for (int i = 0; i < 2; i++)
                {
                    Aspose.Cells.Style styleX = sheetX.Cells[8, i].GetStyle();
                    styleX.ForegroundColor = System.Drawing.Color.Yellow;
                    styleX.Pattern = BackgroundType.Solid;
                    sheetX.Cells[8, i].SetStyle(styleX);
                }

                return;
            }

            string name = dt.Rows[0]["Name"].ToString().Trim();
            string taxnum = dt.Rows[0]["TaxNum"].ToString().Trim();
            string address = dt.Rows[0]["Address"].ToString().Trim();
            string phone = dt.Rows[0]["Phone"].ToString().Trim();
            string bankaccount = dt.Rows[0]["BankAccount"].ToString().Trim();
            string bankname = dt.Rows[0]["BankName"].ToString().Trim();

            sheetX.Cells[1, 1].PutValue(name);
            sheetX.Cells[2, 1].PutValue(taxnum);
            sheetX.Cells[3, 1].PutValue(address);
            sheetX.Cells[4, 1].PutValue(phone);
            sheetX.Cells[5, 1].PutValue(bankaccount);
            sheetX.Cells[6, 1].PutValue(bankname);
        }

        //D财务报表输出的特殊计费文本
        static string getSpecLaw(string strOwner, out int row_height)
        {
            // Chooses the contract text printed under each sheet's total and its row height. Two
            // pairs of owner names get their own text and height, and every other owner gets the
            // default clauses with 147.
            string special_law = "";
            row_height = 147;

            switch (strOwner)
                {
                    case "weltarel":
                    case "金港服饰有限责任公司":
                        row_height = 80;
                        special_law += "造价咨询费：\n";
                        special_law += "1、（0-20万）： 预算每单500元，结算每单500元。\n";
                        special_law += "2、（20-100万）： 预算按送审造价的3‰计费，结算按审定造价的3‰加核减造价的4%计费，审核服务费不足1000元的，按照1000元计 。货物采购造价服务费 预算审核按2.5‰计，结算审核按审定价1.5‰加核减额4%计。\n";
                        special_law += "3、100万元以上项目，按lorvolia与海之特工程管理有限公司签订的《建设项目造价咨询合同》第4条约定计算造价服务费。";
                        break;

                    case "鹿州监狱":
                    case "石榴河农工商有限责任公司":
                        row_height = 64;
                        special_law += "造价咨询合同条款：\n";
                        special_law += "一、20万元以下项目，造价服务费500元/个；20万元以上（含20万元），100万元以下项目，按广西壮族自治区鹿州监狱与海之特工程管理有限公司签订的《建设项目造价咨询合同》第4条约定计算造价服务费。\n";
                        special_law += "二、100万元以上项目，按lorvolia与海之特工程管理有限公司签订的《建设项目造价咨询合同》第4条约定计算造价服务费。";
                        break;

                    default:
                        special_law += "造价咨询合同条款：\n";
                        special_law += "4.1甲方将项目委托乙方审核时，按以下费率结算审核服务费用。\n";
                        special_law += "4.1.1招标工程量清单及控制价审核按送审造价的3‰计算服务费。\n";
                        special_law += "4.1.2竣工结算审核服务费包括基本费加效益费两部分组成。审定造价在1000万元以下（含1000万元）的基本费用，按审定造价的3‰计算，效益费按核减造价的4%计算；审定造价在1000万元以上的竣工结算服务费，其中1000万元的基本费用，按审定造价的3‰计算，超出1000万元部分的基本费按审定造价的1‰计算，效益费按核减造价的4%计算。\n";
                        special_law += "4.1.3货物采购造价服务费，预算审核按2.5‰计算，结算审核按审定价1.5‰加核减额的4%计算。\n";
                        // Clause 4.1.4 depends on whether the owner name contains the tested
                        // literal.
                        if (strOwner.Contains("mimevo"))
                        {
                            special_law += "4.1.4计量审计造价服务费按送审金额3‰下浮70%计算。\n";
                        }
                        else
                        {
                            special_law += "4.1.4全过程跟踪造价服务费参照桂价费〔2013〕88号文和桂价协字〔2019〕15号文标准下浮30%以上计算，具体费率由甲方及下属各单位根据所需要的服务内容与造价咨询公司商定。\n";
                        }
                        special_law += "4.2 按上述基本费计算的审核服务费不足1000元，按1000元付费。";
                        break;
                }

                return special_law;
        }

        //D业务报表输出的特殊计费文本
        static string getCommonLaw(string strOwner)
        {
            // Builds the same text as the default branch of getSpecLaw, without a row height.
            string special_law = "造价咨询合同条款：\n";
            special_law += "4.1甲方将项目委托乙方审核时，按以下费率结算审核服务费用。\n";
            special_law += "4.1.1招标工程量清单及控制价审核按送审造价的3‰计算服务费。\n";
            special_law += "4.1.2竣工结算审核服务费包括基本费加效益费两部分组成。审定造价在1000万元以下（含1000万元）的基本费用，按审定造价的3‰计算，效益费按核减造价的4%计算；审定造价在1000万元以上的竣工结算服务费，其中1000万元的基本费用，按审定造价的3‰计算，超出1000万元部分的基本费按审定造价的1‰计算，效益费按核减造价的4%计算。\n";
            special_law += "4.1.3货物采购造价服务费，预算审核按2.5‰计算，结算审核按审定价1.5‰加核减额的4%计算。\n";
            if (strOwner.Contains("mimevo"))
            {
                special_law += "4.1.4计量审计造价服务费按送审金额3‰下浮70%计算。\n";
            }
            else
            {
                special_law += "4.1.4全过程跟踪造价服务费参照桂价费〔2013〕88号文和桂价协字〔2019〕15号文标准下浮30%以上计算，具体费率由甲方及下属各单位根据所需要的服务内容与造价咨询公司商定。\n";
            }
            special_law += "4.2 按上述基本费计算的审核服务费不足1000元，按1000元付费。";

            return special_law;
        }

        //SQL字符串常量中的单引号转义
        static string sqlText(string value)
        {
            // Doubling single quotes keeps the value inside the SQL literal, so a'b becomes a''b.
            // null becomes an empty string.
            return value == null ? "" : value.Replace("'", "''");
        }

        //SQL中的整数值，非整数时为NULL
        static string sqlNumber(string value)
        {
            int number;
            // Parsing and reprinting the value means only an integer reaches the SQL. Text such as
            // "2x", or an empty string, becomes NULL.
            return int.TryParse(value, out number) ? number.ToString() : "NULL";
        }
    }
}
