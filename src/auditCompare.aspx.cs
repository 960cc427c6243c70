/*
 * Builds comparison-analysis Excel reports from audit tables and clears stored audit rows, all
 * through static page web methods that return a "code|message" string. setReport copies a template
 * workbook into the document folder and creates eight cell styles on it. It then hands the first
 * worksheet to requestRpt1 (budget type) or requestRpt2 (any other type). Each of those queries
 * one audit table by report serial and writes item rows, difference and sum formulas, and summary
 * rows. The styles and the row-height scratch value are thread-static fields, so the row builders
 * only see them when setReport has assigned them on the same thread first. Empty and Delete send
 * batches of delete statements to SqlAccess, and Page_Load sends first-time visitors without a
 * session group to the log-off page.
 */
using System;
using System.Linq;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections;
using System.Web.Services;
using System.IO;
using System.Data.SqlClient;
using Aspose.Cells;
using Style = Aspose.Cells.Style;
using DBAccess;

namespace ProjectSum
{
    public partial class auditCompare : System.Web.UI.Page
    {
        /// <summary>
        /// Styles shared by the row builders: style0 is the base (vertically centred, wrapped,
        /// 9-point font), 1 is centred bold, 2 left bold, 3 centred, 4 left, 5 right, 6 right with
        /// a number format, and 7 is a bold copy of 6. All eight are reassigned by setReport before
        /// each report is built.
        /// </summary>
        [ThreadStatic]
        private static Style style0 = null;
        [ThreadStatic]
        private static Style style1 = null;
        [ThreadStatic]
        private static Style style2 = null;
        [ThreadStatic]
        private static Style style3 = null;
        [ThreadStatic]
        private static Style style4 = null;
        [ThreadStatic]
        private static Style style5 = null;
        [ThreadStatic]
        private static Style style6 = null;
        [ThreadStatic]
        private static Style style7 = null;
        /// <summary>
        /// Scratch row height used to add padding after AutoFitRow. The 21D initialiser runs only
        /// on the thread that runs the static initialiser, and other threads start at 0, but every
        /// use first overwrites the field with GetRowHeight.
        /// </summary>
        [ThreadStatic]
        private static double height = 21D;

        #region 事件处理
        protected void Page_Load(object sender, EventArgs e)
        {
            // The check runs only on the first GET; postbacks skip it, and the web methods below
            // do their own check through ToolKit.Allowed.
            if (!Page.IsPostBack)
            {
                if (Session["IDGROUP"] == null)
                {
                    Response.Redirect("logoff.aspx");
                    return;
                }
            }
        }
        /// <summary>
        /// Clears eight audit tables and returns the code and message from SqlAccess.OpDb, joined
        /// by '|'.
        /// </summary>
        [WebMethod]
        public static string Empty()
        {
            // When ToolKit.Allowed rejects the call, the method returns before any statement is
            // built.
            if (!ToolKit.Allowed(null))
            {
                return "-1|未登录";
            }
            string _str = "";
            int _re = 0;
            try
            {
                ArrayList _tabs = new ArrayList();
                // None of these statements has a WHERE clause, so each removes every row of its
                // table, whatever report serial it belongs to.
                _tabs.Add("delete from Aaudit");
                _tabs.Add("delete from Baudit");
                _tabs.Add("delete from Caudit");
                _tabs.Add("delete from T_ABaudit");
                _tabs.Add("delete from ABaudit");
                _tabs.Add("delete from T_ABCaudit");
                _tabs.Add("delete from ProType");
                _tabs.Add("delete from AuditType");
                // All eight statements go to OpDb as one list, and OpDb supplies both the result
                // code and the message text.
                SqlAccess _dvc = new SqlAccess();
                _re = _dvc.OpDb(_tabs, out _str);
            }
            catch (Exception _e)
            {
                // Any exception is turned into a -1 code with the exception message, so callers
                // always get a "code|message" string.
                _str = _e.Message;
                _re = -1;
            }
            return _re.ToString() + "|" + _str;
        }
        /// <summary>
        /// Removes the rows of one report serial from the same eight tables that Empty clears.
        /// </summary>
        [WebMethod]
        public static string Delete(string strRepSerial)
        {
            if (!ToolKit.Allowed(null))
            {
                return "-1|未登录";
            }
            string _str = "";
            int _re = 0;
            try
            {
                // SqlText doubles single quotes so the serial stays inside the quoted literal of
                // each statement; a null serial becomes "" and matches only rows with an empty
                // serial.
                string _serial = SqlText(strRepSerial);
                ArrayList _tabs = new ArrayList();
                _tabs.Add("delete from Aaudit where RepSerial='" + _serial + "'");
                _tabs.Add("delete from Baudit where RepSerial='" + _serial + "'");
                _tabs.Add("delete from T_ABaudit where RepSerial='" + _serial + "'");
                _tabs.Add("delete from ABaudit where RepSerial='" + _serial + "'");
                _tabs.Add("delete from ProType where RepSerial='" + _serial + "'");
                _tabs.Add("delete from AuditType where RepSerial='" + _serial + "'");
                _tabs.Add("delete from Caudit where RepSerial='" + _serial + "'");
                _tabs.Add("delete from T_ABCaudit where RepSerial='" + _serial + "'");
                SqlAccess _dvc = new SqlAccess();
                _re = _dvc.OpDb(_tabs, out _str);
            }
            catch (Exception _e)
            {
                _str = _e.Message;
                _re = -1;
            }
            return _re.ToString() + "|" + _str;
        }
        /// <summary>
        /// Builds one report file and returns "1|fileName" on success or "-1|message" on failure.
        /// strData holds three '$'-separated parts: report type, report serial and project name,
        /// e.g. "预算$R01$ProjA".
        /// </summary>
        [WebMethod]
        public static string setReport(string strData)
        {
            if (!ToolKit.Allowed(null))
            {
                return "-1|未登录";
            }
            string _str = "";
            int _re = 0;
            // The split and indexing run before the try block, so a null strData or one with fewer
            // than three parts throws out of the method instead of producing a -1 string.
            string[] _strDatas = strData.Split('$');
            string _reprotType = _strDatas[0];
            string _strRepSerial = _strDatas[1];
            string _strProjName = _strDatas[2];
            // Outcome text written to the operation record in the finally block; the catch block
            // replaces it with a failure text.
            string _reOp = "成功";
            try
            {
                // Timestamp to the second, 14 digits, that goes into the new file name together
                // with the user id.
                string _strDate = string.Format("{0:yyyyMMddHHmmss}", System.DateTime.Now);
                string _tplDir = ToolKit.getBaseDir() + "Template\\";
                // The template is picked by the report type, so the type value decides which
                // template file gets copied.
                string filePath = _tplDir + _reprotType + "对比分析表.xls";
                // Rejects a type value that resolves outside the Template directory, such as one
                // containing "..\".
                CheckPathInDir(_tplDir, filePath);
                string newReportFileName = _reprotType + "对比分析表_" + _strProjName + "_" + HttpContext.Current.Session["USERID"] + "_" + _strDate + ".xlsx";
                string _docDir = ToolKit.getBaseDir() + "Document\\";
                string newFilePath = _docDir + newReportFileName;
                // The project name and user id come from the request and the session, so the
                // target path gets the same containment check against the Document directory.
                CheckPathInDir(_docDir, newFilePath);
                // File.Copy without an overwrite flag throws if the name already exists, for
                // example on a second request by the same user for the same type and project
                // within one second. That throw lands in the catch block.
                File.Copy(filePath, newFilePath);

                Workbook wbook = new Workbook(newFilePath);

                // The styles are created on this workbook and stored in the thread-static fields.
                // They must be assigned before the builder call below, which reads them.
                style0 = wbook.CreateStyle();
                style0.VerticalAlignment = TextAlignmentType.Center;
                style0.IsTextWrapped = true;
                style0.Font.Name = "宋体";
                style0.Font.Size = 9;

                style1 = wbook.CreateStyle();
                // Copy takes over the base settings of style0, and each derived style then changes
                // only its alignment, boldness or number format.
                style1.Copy(style0);
                style1.HorizontalAlignment = TextAlignmentType.Center;
                style1.Font.IsBold = true;

                style2 = wbook.CreateStyle();
                style2.Copy(style0);
                style2.HorizontalAlignment = TextAlignmentType.Left;
                style2.Font.IsBold = true;

                style3 = wbook.CreateStyle();
                style3.Copy(style0);
                style3.HorizontalAlignment = TextAlignmentType.Center;

                style4 = wbook.CreateStyle();
                style4.Copy(style0);
                style4.HorizontalAlignment = TextAlignmentType.Left;

                style5 = wbook.CreateStyle();
                style5.Copy(style0);
                style5.HorizontalAlignment = TextAlignmentType.Right;

                style6 = wbook.CreateStyle();
                style6.Copy(style0);
                style6.HorizontalAlignment = TextAlignmentType.Right;
                // Built-in number format 2, the two-decimal "0.00" format, used for prices and
                // amounts.
                style6.Number = 2;

                style7 = wbook.CreateStyle();
                style7.Copy(style6);
                style7.Font.IsBold = true;

                // Only the exact type "预算" selects the two-side layout of requestRpt1; every other
                // type value goes to the three-side layout of requestRpt2.
                if (_reprotType == "预算")
                {
                    _re = requestRpt1(wbook.Worksheets[0], _strRepSerial, _strProjName, out _str);
                }
                else
                {
                    _re = requestRpt2(wbook.Worksheets[0], _strRepSerial, _strProjName, out _str);
                }
                // The builders return a value below 1 on a failed query or an exception and put
                // the message in _str. Throwing it here sends that case through the same catch
                // block as other errors.
                if (_re < 1)
                {
                    throw new Exception(_str);
                }

                // Evaluates the difference and sum formulas written by the builder before saving,
                // so the saved file holds their computed values.
                wbook.CalculateFormula();
                wbook.Save(newFilePath);

                // On success the message part is only the file name, not its full path.
                _str = newReportFileName;
                _re = 1;
            }
            catch (Exception _e)
            {
                // "<br>" in the message becomes a full stop in the operation record only; _str
                // keeps the raw message for the caller.
                _reOp = "失败（" + _e.Message.Replace("<br>", "。") + "）";
                _str = _e.Message;
                _re = -1;
            }
            finally
            {
                // The finally block runs on success and failure alike. A missing AUTHLEVEL
                // converts to 0, so that session is logged too; levels 4 and up are not logged.
                if (Convert.ToInt16(HttpContext.Current.Session["AUTHLEVEL"]) < 4)
                {
                    string _error;
                    // The record content is the project name and the outcome text joined by '$'.
                    // Any error reported through _error is ignored.
                    ToolKit.OpRec("O", Convert.ToInt32(ToolKit.getNewId("OpRec", " where Type='O'")), (string)HttpContext.Current.Session["USERID"], "对比报表", _strProjName + "$" + _reOp, out _error);
                }
            }
            return _re.ToString() + "|" + _str;
        }
        #endregion
        #region 自定义方法区
        /// <summary>
        /// Makes a value fit inside a single-quoted SQL literal: null gives "", and "O'Neil"
        /// becomes "O''Neil".
        /// </summary>
        private static string SqlText(string strValue)
        {
            return strValue == null ? "" : strValue.Replace("'", "''");
        }
        /// <summary>
        /// Throws unless strPath, once made absolute, lies inside strDir. For example,
        /// "C:\App\Template\" plus "..\web.config" resolves to "C:\App\web.config" and is rejected.
        /// </summary>
        private static void CheckPathInDir(string strDir, string strPath)
        {
            string _dir = Path.GetFullPath(strDir);
            // Adding the trailing separator stops a sibling such as "TemplateOld" from passing the
            // prefix test for "Template".
            if (!_dir.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                _dir += Path.DirectorySeparatorChar;
            }
            // The comparison ignores case, matching how Windows file paths compare.
            if (!Path.GetFullPath(strPath).StartsWith(_dir, StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception("文件路径无效");
            }
        }
        /// <summary>
        /// 标底清单对比分析报表
        /// </summary>
        private static int requestRpt1(Worksheet sheetX, string strRepSerial, string strProjName, out string strResult)
        {
            // Writes the two-side report: one sheet row per T_ABaudit row, starting at row index 4
            // (Excel row 5). Columns 1–6 hold A code, item, unit, workload, price and consumption,
            // columns 7–12 the same for B, column 0 the serial and column 13 the difference B
            // minus A. After the data come a total row, seven summary rows and a note. It returns
            // 1 on success, the Retrieve result when that is below 1, or -1 with the exception
            // message.
            int _re = 0;
            strResult = "";
            string strSql = "select aCode,aItem,aUnit,aWorkLoad,aPrice,aConsume,bCode,bItem,bUnit,bWorkLoad,bPrice,bConsume,SubPart";
            strSql += " from T_ABaudit where RepSerial='" + SqlText(strRepSerial) + "'";
            // The ordering keeps each project, part and sub-part together, so heading rows come
            // before their items and the numbering follows that order.
            strSql += " order by Project,PART,SubPart,aId,bId";

            DataTable _dt;
            SqlAccess _sdvc;
            string _aCode, _aItem, _aUnit, _aWorkLoad, _aPrice, _aConsume;
            string _bCode, _bItem, _bUnit, _bWorkLoad, _bPrice, _bConsume;
            string _subp;
            // _cSerial indexes ToolKit.CSerial for top-level heading labels; _aSerial is the
            // running number of item rows.
            int _cSerial = 0, _aSerial = 1;
            int _startRow = 4;

            try
            {
                _dt = new DataTable();
                _sdvc = new SqlAccess();
                _re = _sdvc.Retrieve(strSql, out _dt, out strResult);
                if (_re < 1)
                {
                    return _re;
                }

                _aCode = ""; _aItem = ""; _aUnit = ""; _aWorkLoad = ""; _aPrice = ""; _aConsume = "";
                _bCode = ""; _bItem = ""; _bUnit = ""; _bWorkLoad = ""; _bPrice = ""; _bConsume = "";
                _subp = "";
                _cSerial = 0; _aSerial = 1; _startRow = 4;

                // Row index 1 of the template carries the project name in column 0.
                sheetX.Cells[1, 0].PutValue("工程名称：" + strProjName);
                for (int _i = 0; _i < _dt.Rows.Count; _i++)
                {
                    _aCode = _dt.Rows[_i][0].ToString().Trim(); _aItem = _dt.Rows[_i][1].ToString().Trim(); _aUnit = _dt.Rows[_i][2].ToString().Trim(); _aWorkLoad = _dt.Rows[_i][3].ToString().Trim(); _aPrice = _dt.Rows[_i][4].ToString().Trim(); _aConsume = _dt.Rows[_i][5].ToString().Trim();
                    _bCode = _dt.Rows[_i][6].ToString().Trim(); _bItem = _dt.Rows[_i][7].ToString().Trim(); _bUnit = _dt.Rows[_i][8].ToString().Trim(); _bWorkLoad = _dt.Rows[_i][9].ToString().Trim(); _bPrice = _dt.Rows[_i][10].ToString().Trim(); _bConsume = _dt.Rows[_i][11].ToString().Trim();
                    _subp = _dt.Rows[_i][12].ToString().Trim();

                    // Column styles are set on every row first; the branch below sets the code and
                    // item columns to bold for headings or plain for items.
                    sheetX.Cells[_i + _startRow, 3].SetStyle(style3);
                    sheetX.Cells[_i + _startRow, 4].SetStyle(style5);
                    sheetX.Cells[_i + _startRow, 5].SetStyle(style6);
                    sheetX.Cells[_i + _startRow, 6].SetStyle(style6);
                    sheetX.Cells[_i + _startRow, 9].SetStyle(style3);
                    sheetX.Cells[_i + _startRow, 10].SetStyle(style5);
                    sheetX.Cells[_i + _startRow, 11].SetStyle(style6);
                    sheetX.Cells[_i + _startRow, 12].SetStyle(style6);
                    sheetX.Cells[_i + _startRow, 13].SetStyle(style6);
                    sheetX.Cells[_i + _startRow, 14].SetStyle(style4);


                    // A row without a unit on either side is a heading. Only headings with an
                    // empty SubPart are top-level and get the next CSerial label and a light-grey
                    // fill over all 15 columns; sub-part headings stay bold and unfilled.
                    if (_aUnit == "" && _bUnit == "")
                    {
                        sheetX.Cells[_i + _startRow, 0].SetStyle(style1);
                        sheetX.Cells[_i + _startRow, 1].SetStyle(style2);
                        sheetX.Cells[_i + _startRow, 2].SetStyle(style2);
                        sheetX.Cells[_i + _startRow, 7].SetStyle(style2);
                        sheetX.Cells[_i + _startRow, 8].SetStyle(style2);
                        if (_subp == "")
                        {
                            sheetX.Cells[_i + _startRow, 0].PutValue(ToolKit.CSerial[_cSerial]);
                            for (int _x = 0; _x < 15; _x++)
                            {
                                // The fill is added to the cell's current style and written back
                                // with SetStyle, so the alignment set above stays in place.
                                Style _sy = sheetX.Cells[_i + _startRow, _x].GetStyle();
                                _sy.ForegroundColor = System.Drawing.Color.LightGray;
                                _sy.Pattern = BackgroundType.Solid;
                                sheetX.Cells[_i + _startRow, _x].SetStyle(_sy);
                            }
                            _cSerial += 1;
                        }
                    }
                    else
                    {
                        sheetX.Cells[_i + _startRow, 0].SetStyle(style3);
                        sheetX.Cells[_i + _startRow, 1].SetStyle(style4);
                        sheetX.Cells[_i + _startRow, 2].SetStyle(style4);
                        sheetX.Cells[_i + _startRow, 7].SetStyle(style4);
                        sheetX.Cells[_i + _startRow, 8].SetStyle(style4);
                    }
                    sheetX.Cells[_i + _startRow, 2].PutValue(_aItem);
                    sheetX.Cells[_i + _startRow, 8].PutValue(_bItem);
                    // An item row gets its running number and a difference formula between the B
                    // and A consumption columns. For _i = 0 the row index is 4, so the formula is
                    // "=M5-G5" in 1-based Excel row numbers.
                    if (_aUnit != "" || _bUnit != "")
                    {
                        // The true flag lets Aspose convert the text to a number, so the serial is
                        // stored as numeric.
                        sheetX.Cells[_i + _startRow, 0].PutValue(_aSerial.ToString(), true);
                        sheetX.Cells[_i + _startRow, 13].Formula = "=M" + (_i + _startRow + 1) + "-G" + (_i + _startRow + 1);
                        _aSerial += 1;
                    }
                    if (_aCode != "")
                    {
                        sheetX.Cells[_i + _startRow, 1].PutValue(_aCode);
                    }
                    if (_aUnit != "")
                    {
                        sheetX.Cells[_i + _startRow, 3].PutValue(_aUnit);
                    }
                    if (_aWorkLoad != "")
                    {
                        // Workload goes in as text without conversion, while prices and
                        // consumption are converted to numbers.
                        sheetX.Cells[_i + _startRow, 4].PutValue(_aWorkLoad);
                    }
                    if (_aPrice != "")
                    {
                        sheetX.Cells[_i + _startRow, 5].PutValue(_aPrice, true);
                    }
                    // A consumption value is written only when workload and price are also present
                    // on the same side.
                    if (_aConsume != "" && _aWorkLoad!="" && _aPrice!="")
                    {
                        sheetX.Cells[_i + _startRow, 6].PutValue(_aConsume, true);
                    }
                    if (_bCode != "")
                    {
                        sheetX.Cells[_i + _startRow, 7].PutValue(_bCode);
                    }
                    if (_bUnit != "")
                    {
                        sheetX.Cells[_i + _startRow, 9].PutValue(_bUnit);
                    }
                    if (_bWorkLoad != "")
                    {
                        sheetX.Cells[_i + _startRow, 10].PutValue(_bWorkLoad);
                    }
                    if (_bPrice != "")
                    {
                        sheetX.Cells[_i + _startRow, 11].PutValue(_bPrice, true);
                    }
                    if (_bConsume != "" && _bWorkLoad != "" && _bPrice != "")
                    {
                        sheetX.Cells[_i + _startRow, 12].PutValue(_bConsume, true);
                    }
                    // AutoFitRow sizes the row to its wrapped text, and 6 points are then added as
                    // padding; the same pattern follows every row written below.
                    sheetX.AutoFitRow(_i + _startRow);
                    height = sheetX.Cells.GetRowHeight(_i + _startRow);
                    sheetX.Cells.SetRowHeight(_i + _startRow, height + 6D);
                    // A row with no A item is highlighted yellow across the A columns 1–6, and a
                    // row with no B item across columns 7–12, marking items present on one side
                    // only.
                    if (_aItem == "")
                    {
                        for (int _x = 1; _x <= 6; _x++)
                        {
                            Style _sy = sheetX.Cells[_i + _startRow, _x].GetStyle();
                            _sy.ForegroundColor = System.Drawing.Color.Yellow;
                            _sy.Pattern = BackgroundType.Solid;
                            sheetX.Cells[_i + _startRow, _x].SetStyle(_sy);
                        }
                    }
                    if (_bItem == "")
                    {
                        for (int _x = 7; _x <= 12; _x++)
                        {
                            Style _sy = sheetX.Cells[_i + _startRow, _x].GetStyle();
                            _sy.ForegroundColor = System.Drawing.Color.Yellow;
                            _sy.Pattern = BackgroundType.Solid;
                            sheetX.Cells[_i + _startRow, _x].SetStyle(_sy);
                        }
                    }
                }

                // The total row sits right after the data, at index Count + 4; with 10 data rows
                // that is index 14, Excel row 15. It takes the next CSerial label after the last
                // top-level heading.
                sheetX.Cells[_dt.Rows.Count + _startRow, 0].SetStyle(style1);
                sheetX.Cells[_dt.Rows.Count + _startRow, 2].SetStyle(style2);
                for (int _x = 0; _x < 15; _x++)
                {
                    Style _sy = sheetX.Cells[_dt.Rows.Count + _startRow, _x].GetStyle();
                    _sy.ForegroundColor = System.Drawing.Color.LightGray;
                    _sy.Pattern = BackgroundType.Solid;
                    sheetX.Cells[_dt.Rows.Count + _startRow, _x].SetStyle(_sy);
                }
                sheetX.Cells[_dt.Rows.Count + _startRow, 0].PutValue(ToolKit.CSerial[_cSerial]);
                sheetX.Cells[_dt.Rows.Count + _startRow, 2].PutValue("单位工程合计");
                sheetX.AutoFitRow(_dt.Rows.Count + _startRow);
                height = sheetX.Cells.GetRowHeight(_dt.Rows.Count + _startRow);
                sheetX.Cells.SetRowHeight(_dt.Rows.Count + _startRow, height + 6D);
                // Seven summary rows follow the total row, numbered 1–7 and labelled from
                // ToolKit.ASerial and ToolKit.strUnitProjectSum, so both arrays need at least
                // seven entries.
                for (int _x = 1; _x <= 7; _x++)
                {
                    sheetX.Cells[_dt.Rows.Count + _startRow + _x, 0].PutValue(_x.ToString(), true);
                    sheetX.Cells[_dt.Rows.Count + _startRow + _x, 0].SetStyle(style1);
                    sheetX.Cells[_dt.Rows.Count + _startRow + _x, 1].PutValue(ToolKit.ASerial[_x - 1]);
                    sheetX.Cells[_dt.Rows.Count + _startRow + _x, 1].SetStyle(style1);
                    sheetX.Cells[_dt.Rows.Count + _startRow + _x, 2].PutValue(ToolKit.strUnitProjectSum[_x - 1]);
                    sheetX.Cells[_dt.Rows.Count + _startRow + _x, 2].SetStyle(style2);
                    sheetX.AutoFitRow(_dt.Rows.Count + _startRow + _x);
                    height = sheetX.Cells.GetRowHeight(_dt.Rows.Count + _startRow + _x);
                    sheetX.Cells.SetRowHeight(_dt.Rows.Count + _startRow + _x, height + 6D);
                }

                // The first summary row sums the data rows only. With 10 data rows the range is
                // Excel rows 5 to 14, giving "=SUM(G5:G14)"; the same range is used for columns M
                // and N.
                sheetX.Cells[_dt.Rows.Count + _startRow + 1, 6].Formula = "=SUM(G" + (_startRow + 1) + ":G" + (_dt.Rows.Count + _startRow) + ")";
                sheetX.Cells[_dt.Rows.Count + _startRow + 1, 6].SetStyle(style7);

                sheetX.Cells[_dt.Rows.Count + _startRow + 1, 12].Formula = "=SUM(M" + (_startRow + 1) + ":M" + (_dt.Rows.Count + _startRow) + ")";
                sheetX.Cells[_dt.Rows.Count + _startRow + 1, 12].SetStyle(style7);

                sheetX.Cells[_dt.Rows.Count + _startRow + 1, 13].Formula = "=SUM(N" + (_startRow + 1) + ":N" + (_dt.Rows.Count + _startRow) + ")";
                sheetX.Cells[_dt.Rows.Count + _startRow + 1, 13].SetStyle(style7);

                // The note is merged across all 15 columns on the row directly after the seven
                // summary rows, at index Count + 12.
                sheetX.Cells.Merge(_dt.Rows.Count + _startRow + 8, 0, 1, 15);
                sheetX.Cells[_dt.Rows.Count + _startRow + 8, 0].SetStyle(style2);
                sheetX.Cells[_dt.Rows.Count + _startRow + 8, 0].PutValue("备注：以上工程量为暂定，按实际完成工程量结算。");

                sheetX.AutoFitRow(_dt.Rows.Count + _startRow + 8);
                sheetX.AutoFitRow(_dt.Rows.Count + _startRow + 8);
                height = sheetX.Cells.GetRowHeight(_dt.Rows.Count + _startRow + 8);
                sheetX.Cells.SetRowHeight(_dt.Rows.Count + _startRow + 8, height + 6D);

                _re = 1;
            }
            catch (Exception _e)
            {
                // Any error from the sheet calls is reported as -1, and setReport turns that into
                // an exception.
                _re = -1;
                strResult = _e.Message;
            }
            return _re;
        }
        /// <summary>
        /// 施工概预算对比分析报表
        /// </summary>
        private static int requestRpt2(Worksheet sheetX, string strRepSerial, string strProjName, out string strResult)
        {
            // Writes the three-side report from T_ABCaudit. Code, item and unit come from the AB
            // side, or from C when the AB value is null. Columns 4–6, 7–9 and 10–12 hold workload,
            // price and consumption for A, B and C. Columns 13–15 hold C minus A and columns 16–18
            // C minus B. Rows are grouped under a "合同内" section header and, when present, a "合同外"
            // one. The return codes are the same as for requestRpt1.
            int _re = 0;
            strResult = "";
            string strSql = "select ";
            // The CASE expressions turn nulls into '' so the empty-string checks below treat a
            // missing value and an empty one alike.
            strSql += "(case when abItem is null then cItem else abItem end) as Item,";
            strSql += "(case when abCode is null then cCode else abCode end) as Code,";
            strSql += "(case when abUnit is null then cUnit else abUnit end) as Unit,";
            strSql += "(case when aWorkLoad is null then '' else aWorkLoad end) as aWorkLoad,";
            strSql += "(case when aPrice is null then '' else aPrice end) as aPrice,";
            strSql += "(case when aConsume is null then '' else aConsume end) as aConsume,";
            strSql += "(case when bWorkLoad is null then '' else bWorkLoad end) as bWorkLoad,";
            strSql += "(case when bPrice is null then '' else bPrice end) as bPrice,";
            strSql += "(case when bConsume is null then '' else bConsume end) as bConsume,";
            strSql += "(case when cWorkLoad is null then '' else cWorkLoad end) as cWorkLoad,";
            strSql += "(case when cPrice is null then '' else cPrice end) as cPrice,";
            strSql += "(case when cConsume is null then '' else cConsume end) as cConsume,";
            strSql += "SubPart";
            strSql += " from T_ABCaudit where RepSerial='" + SqlText(strRepSerial) + "' order by project,part,subpart,abid,cid";
            try
            {
                DataTable _dt = new DataTable();
                SqlAccess _sdvc = new SqlAccess();
                _re = _sdvc.Retrieve(strSql, out _dt, out strResult);
                if (_re < 1)
                {
                    return _re;
                }

                string _code = "", _item = "", _unit = "";
                string _abwl = "", _abprice = "", _abconsume = "";
                string _bwl = "", _bprice = "", _bconsume = "";
                string _cwl = "", _cprice = "", _cconsume = "";
                string _subp = "";
                int _csn = 0, _sn = 1;
                // _cr is the number of report columns (22) that fills span. _srow starts as the
                // row index of the first section header and is then used as the offset from data
                // index _i to sheet row.
                int _cr = 22, _srow = 4;

                bool _hasOutside = false;
                sheetX.Cells.SetRowHeight(_srow, 21D);
                sheetX.Cells[_srow, 0].SetStyle(style1);
                sheetX.Cells[_srow, 2].SetStyle(style2);
                for (int _x = 0; _x < _cr; _x++)
                {
                    Style _sy = sheetX.Cells[_srow, _x].GetStyle();
                    _sy.ForegroundColor = System.Drawing.Color.YellowGreen;
                    _sy.Pattern = BackgroundType.Solid;
                    sheetX.Cells[_srow, _x].SetStyle(_sy);
                }
                // The in-contract header always takes row index 4. After the increment, data row
                // _i goes to index _i + 5.
                sheetX.Cells[_srow, 0].PutValue("一");
                sheetX.Cells[_srow, 2].PutValue("合同内");
                _srow++;
                // _frow is taken before the loop, so a later out-of-contract header, which raises
                // _srow, does not move the start of the sum ranges.
                int _frow = _srow + 1; //合计从第一条数据行起（合同外标题行会使_srow再加1）
                sheetX.Cells[1, 0].PutValue("工程名称：" + strProjName);
                for (int _i = 0; _i < _dt.Rows.Count; _i++)
                {
                    _item = _dt.Rows[_i][0].ToString().Trim(); _code = _dt.Rows[_i][1].ToString().Trim(); _unit = _dt.Rows[_i][2].ToString().Trim();
                    _abwl = _dt.Rows[_i][3].ToString().Trim(); _abprice = _dt.Rows[_i][4].ToString().Trim(); _abconsume = _dt.Rows[_i][5].ToString().Trim();
                    _bwl = _dt.Rows[_i][6].ToString().Trim(); _bprice = _dt.Rows[_i][7].ToString().Trim(); _bconsume = _dt.Rows[_i][8].ToString().Trim();
                    _cwl = _dt.Rows[_i][9].ToString().Trim(); _cprice = _dt.Rows[_i][10].ToString().Trim(); _cconsume = _dt.Rows[_i][11].ToString().Trim();
                    _subp = _dt.Rows[_i][12].ToString().Trim();
                    // Every item containing "合同外" gets its own header row inserted above it. The
                    // increment shifts this row and all later ones down by one: for _i = 3 the
                    // header lands at index 8 and the item at index 9.
                    if (_item.Contains("合同外"))
                    {
                        _hasOutside = true;
                        sheetX.Cells.SetRowHeight(_i + _srow, 21D);
                        sheetX.Cells[_i + _srow, 0].SetStyle(style1);
                        sheetX.Cells[_i + _srow, 2].SetStyle(style2);
                        for (int _x = 0; _x < _cr; _x++)
                        {
                            Style _sy = sheetX.Cells[_i + _srow, _x].GetStyle();
                            _sy.ForegroundColor = System.Drawing.Color.YellowGreen;
                            _sy.Pattern = BackgroundType.Solid;
                            sheetX.Cells[_i + _srow, _x].SetStyle(_sy);
                        }
                        sheetX.Cells[_i + _srow, 0].PutValue("二");
                        sheetX.Cells[_i + _srow, 2].PutValue("合同外");
                        _srow++;
                    }
                    sheetX.Cells[_i + _srow, 3].SetStyle(style3);
                    sheetX.Cells[_i + _srow, 4].SetStyle(style5);
                    sheetX.Cells[_i + _srow, 5].SetStyle(style6);
                    sheetX.Cells[_i + _srow, 6].SetStyle(style6);
                    sheetX.Cells[_i + _srow, 7].SetStyle(style5);
                    sheetX.Cells[_i + _srow, 8].SetStyle(style6);
                    sheetX.Cells[_i + _srow, 9].SetStyle(style6);
                    sheetX.Cells[_i + _srow, 10].SetStyle(style5);
                    sheetX.Cells[_i + _srow, 11].SetStyle(style6); 
                    sheetX.Cells[_i + _srow, 12].SetStyle(style6);
                    sheetX.Cells[_i + _srow, 13].SetStyle(style6);
                    sheetX.Cells[_i + _srow, 14].SetStyle(style6);
                    sheetX.Cells[_i + _srow, 15].SetStyle(style6);
                    sheetX.Cells[_i + _srow, 16].SetStyle(style6);
                    sheetX.Cells[_i + _srow, 17].SetStyle(style6);
                    sheetX.Cells[_i + _srow, 18].SetStyle(style6);
                    sheetX.Cells[_i + _srow, 19].SetStyle(style4);
                    sheetX.Cells[_i + _srow, 20].SetStyle(style4);
                    sheetX.Cells[_i + _srow, 21].SetStyle(style4);
                    // A row without a unit is a heading. Its item is bold, its code is bold when
                    // present, and only a heading with an empty SubPart gets a CSerial label and
                    // grey fill.
                    if (_unit == "")
                    {
                        sheetX.Cells[_i + _srow, 2].SetStyle(style2);
                        if (_code != "")
                        {
                            sheetX.Cells[_i + _srow, 1].SetStyle(style2);
                        }
                        if (_subp == "")
                        {
                            sheetX.Cells[_i + _srow, 0].PutValue(ToolKit.CSerial[_csn]);
                            for (int _x = 0; _x < _cr; _x++)
                            {
                                Style _sy = sheetX.Cells[_i + _srow, _x].GetStyle();
                                _sy.ForegroundColor = System.Drawing.Color.LightGray;
                                _sy.Pattern = BackgroundType.Solid;
                                sheetX.Cells[_i + _srow, _x].SetStyle(_sy);
                            }
                            _csn += 1;
                        }
                    }
                    else
                    {
                        sheetX.Cells[_i + _srow, 0].SetStyle(style3);
                        sheetX.Cells[_i + _srow, 1].SetStyle(style4);
                        sheetX.Cells[_i + _srow, 2].SetStyle(style4);
                    }
                    sheetX.Cells[_i + _srow, 2].PutValue(_item);
                    if (_code != "") 
                    {
                        sheetX.Cells[_i + _srow, 1].PutValue(_code);
                    }

                    // Only item rows get a serial, a unit and the six difference formulas. For
                    // example, at sheet index 5 column 13 holds "=K6-E6", the C workload minus the
                    // A workload.
                    if (_unit != "")
                    {
                        sheetX.Cells[_i + _srow, 0].PutValue(_sn.ToString(), true);
                        sheetX.Cells[_i + _srow, 13].Formula = "=K" + (_i + _srow + 1) + "-E" + (_i + _srow + 1);
                        sheetX.Cells[_i + _srow, 14].Formula = "=L" + (_i + _srow + 1) + "-F" + (_i + _srow + 1);
                        sheetX.Cells[_i + _srow, 15].Formula = "=M" + (_i + _srow + 1) + "-G" + (_i + _srow + 1);
                        sheetX.Cells[_i + _srow, 16].Formula = "=K" + (_i + _srow + 1) + "-H" + (_i + _srow + 1);
                        sheetX.Cells[_i + _srow, 17].Formula = "=L" + (_i + _srow + 1) + "-I" + (_i + _srow + 1);
                        sheetX.Cells[_i + _srow, 18].Formula = "=M" + (_i + _srow + 1) + "-J" + (_i + _srow + 1);
                        _sn += 1;

                        sheetX.Cells[_i + _srow, 3].PutValue(_unit);
                    }
                    if (_abwl != "")
                    {
                        sheetX.Cells[_i + _srow, 4].PutValue(_abwl);
                    }
                    if (_abprice != "")
                    {
                        sheetX.Cells[_i + _srow, 5].PutValue(_abprice, true);
                    }
                    // Consumption is written only on item rows, so values the query returns for
                    // heading rows are left out.
                    if (_abconsume != "" && _unit != "")
                    {
                        sheetX.Cells[_i + _srow, 6].PutValue(_abconsume, true);
                    }
                    if (_bwl != "")
                    {
                        sheetX.Cells[_i + _srow, 7].PutValue(_bwl);
                    }
                    if (_bprice != "")
                    {
                        sheetX.Cells[_i + _srow, 8].PutValue(_bprice, true);
                    }
                    if (_bconsume != "" && _unit != "")
                    {
                        sheetX.Cells[_i + _srow, 9].PutValue(_bconsume, true);
                    }
                    if (_cwl != "")
                    {
                        sheetX.Cells[_i + _srow, 10].PutValue(_cwl);
                    }
                    if (_cprice != "")
                    {
                        sheetX.Cells[_i + _srow, 11].PutValue(_cprice, true);
                    }
                    if (_cconsume != "" && _unit != "")
                    {
                        sheetX.Cells[_i + _srow, 12].PutValue(_cconsume, true);
                    }
                    sheetX.AutoFitRow(_i + _srow);
                    height = sheetX.Cells.GetRowHeight(_i + _srow);
                    sheetX.Cells.SetRowHeight(_i + _srow, height + 6D);
                }
                // The total row follows the last data row. It is labelled "二", or "三" when an
                // out-of-contract section was written, since that section took "二".
                sheetX.Cells[_dt.Rows.Count + _srow, 0].SetStyle(style1);
                sheetX.Cells[_dt.Rows.Count + _srow, 2].SetStyle(style2);
                for (int _x = 0; _x < _cr; _x++)
                {
                    Style _sy = sheetX.Cells[_dt.Rows.Count + _srow, _x].GetStyle();
                    _sy.ForegroundColor = System.Drawing.Color.YellowGreen;
                    _sy.Pattern = BackgroundType.Solid;
                    sheetX.Cells[_dt.Rows.Count + _srow, _x].SetStyle(_sy);
                }
                sheetX.Cells[_dt.Rows.Count + _srow, 0].PutValue("二");
                if (_hasOutside)
                {
                    sheetX.Cells[_dt.Rows.Count + _srow, 0].PutValue("三");
                }
                sheetX.Cells[_dt.Rows.Count + _srow, 2].PutValue("单位工程合计");
                sheetX.AutoFitRow(_dt.Rows.Count + _srow);
                height = sheetX.Cells.GetRowHeight(_dt.Rows.Count + _srow);
                sheetX.Cells.SetRowHeight(_dt.Rows.Count + _srow, height + 6D);
                // Seven summary rows follow the total row, labelled from ToolKit.ASerial and
                // ToolKit.strUnitProjectSum, which need at least seven entries.
                for (int _x = 1; _x <= 7; _x++)
                {
                    sheetX.Cells[_dt.Rows.Count + _srow + _x, 0].SetStyle(style1);
                    sheetX.Cells[_dt.Rows.Count + _srow + _x, 0].PutValue(_x.ToString(), true);
                    sheetX.Cells[_dt.Rows.Count + _srow + _x, 1].SetStyle(style1);
                    sheetX.Cells[_dt.Rows.Count + _srow + _x, 1].PutValue(ToolKit.ASerial[_x - 1]);
                    sheetX.Cells[_dt.Rows.Count + _srow + _x, 2].SetStyle(style2);
                    sheetX.Cells[_dt.Rows.Count + _srow + _x, 2].PutValue(ToolKit.strUnitProjectSum[_x - 1]);
                    // The five sum formulas always go into the first summary row, so every pass
                    // rewrites the same cells with the same ranges. With 10 data rows and no
                    // out-of-contract header the range runs from Excel row 6 to 15, e.g.
                    // "=SUM(G6:G15)". Any "合同外" header rows inside the range have no values in
                    // these columns.
                    sheetX.Cells[_dt.Rows.Count + _srow + 1, 6].Formula = "=SUM(G" + _frow + ":G" + (_dt.Rows.Count + _srow) + ")";
                    sheetX.Cells[_dt.Rows.Count + _srow + 1, 6].SetStyle(style7);
                    sheetX.Cells[_dt.Rows.Count + _srow + 1, 9].Formula = "=SUM(J" + _frow + ":J" + (_dt.Rows.Count + _srow) + ")";
                    sheetX.Cells[_dt.Rows.Count + _srow + 1, 9].SetStyle(style7);
                    sheetX.Cells[_dt.Rows.Count + _srow + 1, 12].Formula = "=SUM(M" + _frow + ":M" + (_dt.Rows.Count + _srow) + ")";
                    sheetX.Cells[_dt.Rows.Count + _srow + 1, 12].SetStyle(style7);
                    sheetX.Cells[_dt.Rows.Count + _srow + 1, 15].Formula = "=SUM(P" + _frow + ":P" + (_dt.Rows.Count + _srow) + ")";
                    sheetX.Cells[_dt.Rows.Count + _srow + 1, 15].SetStyle(style7);
                    sheetX.Cells[_dt.Rows.Count + _srow + 1, 18].Formula = "=SUM(S" + _frow + ":S" + (_dt.Rows.Count + _srow) + ")";
                    sheetX.Cells[_dt.Rows.Count + _srow + 1, 18].SetStyle(style7);
                    sheetX.AutoFitRow(_dt.Rows.Count + _srow + _x);
                    height = sheetX.Cells.GetRowHeight(_dt.Rows.Count + _srow + _x);
                    sheetX.Cells.SetRowHeight(_dt.Rows.Count + _srow + _x, height + 6D);
                }

                _re = 1;
            }
            catch (Exception _e)
            {
                // Any error from the sheet calls is reported as -1, and setReport turns that into
                // an exception.
                _re = -1;
                strResult = _e.Message;
            }
            return _re;
        }
        #endregion
    }
}
