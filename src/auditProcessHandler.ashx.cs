/*
 * Accepts an uploaded .xls/.xlsx report, saves it under History with a timestamp, and rewrites the
 * requested sheets into a copy of a template workbook under Document, keeping only item and
 * heading rows. ProcessRequest reads the form fields strTable, strType and strSheets, picks
 * ProcessRpt1 for the "qingdan" layout or ProcessRpt2 otherwise, and turns their return code and
 * out string into an HTML download link or an error message. Both processors check fixed header
 * cells, copy the title rows, then walk every source row and write the kept rows into the result
 * sheets, with IsInsideFolder keeping the result path inside Document. The finally block logs the
 * operation for sessions with AUTHLEVEL below 4, deletes the saved upload and ends the response.
 */
using Aspose.Cells;
using System;
using System.IO;
using System.Linq;
using System.Web;
namespace ProjectSum
{
    /// <summary>
    /// auditProcessHandler 的摘要说明
    /// </summary>
    public class auditProcessHandler : IHttpHandler, System.Web.SessionState.IRequiresSessionState
    {

        /// <summary>
        /// Writes a single HTML fragment as the whole response; every path, success or failure,
        /// ends in the finally block.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            // The output is an HTML fragment, so any buffered content is cleared first and the
            // type is set to UTF-8 HTML.
            context.Response.ClearContent();
            context.Response.ContentType = "text/html";
            context.Response.Charset = "UTF-8";

            // Declared outside the try so that catch and finally can read whatever was set before
            // a failure; strActName stays "成功" unless the catch replaces it.
            string strTable = null;
            string strTemplate = null;
            string strSheets = null;
            string strSrcRpt = null;
            string strSrcFile = null;
            string strDestFile = null;
            string strResult = null;
            string strActName = "成功";
            int process=0;

            try
            {
                strTable = context.Request.Form["strTable"];
                strTemplate = context.Request.Form["strType"];
                strSheets = context.Request.Form["strSheets"];
                // An upload without any file fails here and is reported through the catch block
                // like every other failure.
                HttpPostedFile postedFile = context.Request.Files[0];
                // Second-resolution timestamp that makes the saved copy's name distinct from
                // earlier uploads of the same file.
                string strNow = String.Format("{0:yyyyMMddHHmmss}", DateTime.Now);
                // Lowercased so the extension test below is case-insensitive, e.g. "Bill.XLSX"
                // becomes "bill.xlsx".
                strSrcFile = Path.GetFileName(postedFile.FileName).ToLower();
                if (Path.GetExtension(strSrcFile) != ".xls" && Path.GetExtension(strSrcFile) != ".xlsx")
                    throw new Exception("文件格式错误，只能上传.xls或.xlsx文件");
                // ".xls" is also the start of ".xlsx", so one LastIndexOf serves both: "bill.xlsx"
                // gives name "bill" and extension ".xlsx".
                string strSrcFileName = strSrcFile.Substring(0, strSrcFile.LastIndexOf(".xls"));
                string strSrcFileExt = strSrcFile.Substring(strSrcFile.LastIndexOf(".xls"));
                // The saved copy lives only for this request; the finally block deletes it again.
                strSrcRpt = ToolKit.getBaseDir() + "History\\" + strSrcFileName + "_" + strNow + strSrcFileExt;
                postedFile.SaveAs(strSrcRpt);

                // Only the exact value "qingdan" selects ProcessRpt1; any other strType, including
                // a missing one, goes to ProcessRpt2.
                if (strTemplate == "qingdan")
                    process = ProcessRpt1(strSrcRpt, strSheets, strTable, out strDestFile);
                else
                    process = ProcessRpt2(strSrcRpt, strSheets, strTable, out strDestFile);

                // On failure the processors return -1 and put the error text in the out parameter,
                // so it is rethrown here to reach the shared catch block.
                if (process <= 0)
                    throw new Exception(strDestFile);

                // Only the bare result file name is returned; the link points at the relative
                // document/ folder, and the name is HTML-encoded in text and attributes.
                strResult = strResult + "文件\"" + HttpUtility.HtmlEncode(strSrcFile) + "\"处理成功，点击以下链接下载结果文件<br><a href='document/" + HttpUtility.HtmlEncode(strDestFile) + "' download='" + HttpUtility.HtmlEncode(strDestFile) + "'>" + HttpUtility.HtmlEncode(strDestFile) + "</a>";
                context.Response.Write(strResult);
            }
            catch (Exception x)
            {
                //错误操作进行记录
                strActName = "失败（" + x.Message.Replace("<br>", "。") + "）";
                // The message is encoded as a whole, then exactly the <br> and red-span markup
                // that ProcessRpt1 adds for the error location is turned back into live HTML.
                context.Response.Write("文件\"" + HttpUtility.HtmlEncode(strSrcFile) + "\"处理失败。<br>错误原因：" + HttpUtility.HtmlEncode(x.Message).Replace("&lt;br&gt;", "<br>").Replace("&lt;span style=&#39;color:red&#39;&gt;", "<span style='color:red'>").Replace("&lt;/span&gt;", "</span>"));
            }
            finally
            {  //对操作进行记录
                // Convert.ToInt16 of a missing session value gives 0, so sessions without
                // AUTHLEVEL are logged too; the log text has the form file$result（table_template）.
                if (Convert.ToInt16(HttpContext.Current.Session["AUTHLEVEL"]) < 4)
                    ToolKit.OpRec("O", Convert.ToInt32(ToolKit.getNewId("OpRec", " where Type='O'")), (string)HttpContext.Current.Session["USERID"], "博奥除冗(旧)",
                        (strSrcFile + "$" + strActName + "（" + strTable + "_" + strTemplate + "）"), out strDestFile);
                // Removes the saved upload on every path; when saving never happened strSrcRpt is
                // null and File.Exists returns false, so nothing is deleted.
                if (System.IO.File.Exists(strSrcRpt))
                    System.IO.File.Delete(strSrcRpt);
                context.Response.End();
            }
        }

        /// <summary>
        /// Processes the "qingdan" layout: returns 1 with the bare result file name in strResult,
        /// or -1 with an error message that ends in an HTML location note once a sheet is being
        /// read.
        /// </summary>
        public int ProcessRpt1(string strSrcRpt, string strSheets, string strTable, out string strResult)
        {
            int nExit = 0;
            strResult = "";

            // 建立错误定位系统，方便错误定位，用于错误返回参数
            int currentRowIndex = -1;
            // currentRowIndex stays -1 until the sheet loop starts, so errors raised before it
            // carry no location.
            string currentSheetName = "";

            //获取文件列表对象化
            string[] sheetList = strSheets.Split(',');
            // strDestFile holds the full path for writing and cleanup; strDestiFile holds the bare
            // name handed back to the caller.
            string strDestFile = "";
            string strDestiFile = "";
            string strNow = String.Format("{0:yyyyMMddHHmmss}", DateTime.Now);

            //博奥清单除冗
            string strTempleFile = ToolKit.getBaseDir() + "Template\\博奥处理.xlsx";
            try
            {
                string[] rptDoc1 = strSrcRpt.Split('\\');
                // Name is strTable, the uploaded file's base name with "#" removed, "_除冗(旧)_", the
                // user id and a timestamp, e.g. table "T" and "bill#1_<ts>.xlsx" give
                // "T_bill1_<ts>_除冗(旧)_<user>_<now>.xlsx".
                strDestiFile = strTable +
                                "_" + rptDoc1[rptDoc1.Length - 1].Substring(0, rptDoc1[rptDoc1.Length - 1].LastIndexOf('.')).Replace("#", "") +
                                "_除冗(旧)_" + HttpContext.Current.Session["USERID"] + "_" + strNow + ".xlsx";
                string strDestPath = ToolKit.getBaseDir() + "Document\\" + strDestiFile;
                // strTable and the session user id go straight into the name, so the resolved path
                // is checked to still lie under Document before anything is written.
                if (!IsInsideFolder(strDestPath, ToolKit.getBaseDir() + "Document\\"))
                    throw new Exception("结果文件名称错误");
                strDestFile = strDestPath;
                // File.Copy without overwrite fails if a result with the same name already exists.
                System.IO.File.Copy(strTempleFile, strDestFile); //拷贝文件
                //主文件
                Workbook wbSrc = new Workbook(strSrcRpt);  //用于读取原始资料
                // The template copy is opened as the destination and saved back to the same path
                // at the end.
                Workbook wbDest = new Workbook(strDestFile);//结果文件

                //以下替换Sheet名称为待统计表的名称
                wbDest.Worksheets[0].Name = sheetList[0];
                // Sheet 0 takes the first requested name and each further name gets a copy of
                // sheet 0, so destination sheet i pairs with source sheet sheetList[i] in the loop
                // below.
                for (int t = 1; t < sheetList.Length; t++)
                {
                    wbDest.Worksheets.AddCopy(0);
                    wbDest.Worksheets[t].Name = sheetList[t];
                }

                //读取数据项目
                string strNumber = "";
                // These values are reassigned for every kept row before being written, so nothing
                // leaks from one row to the next.
                string strDicdCode = "";
                string strUnit = "";
                string strQuantity = "";
                string strUnitPrice = "";
                string strCompoundPrice = "";

                // Left-aligned wrapped text style; it is created on the source workbook but
                // applied to destination cells.
                Style StyleGBorder = wbSrc.CreateStyle();
                StyleGBorder.Font.Name = "宋体";
                StyleGBorder.Font.Size = 9;
                StyleGBorder.VerticalAlignment = TextAlignmentType.Center;
                StyleGBorder.IsTextWrapped = true;

                // Centered style used for the serial number and unit columns.
                Aspose.Cells.Style StyleCBorder = wbSrc.CreateStyle();
                StyleCBorder.Font.Name = "宋体";
                StyleCBorder.Font.Size = 9;
                StyleCBorder.VerticalAlignment = TextAlignmentType.Center;
                StyleCBorder.HorizontalAlignment = TextAlignmentType.Center;

#pragma warning disable CS0618 // 类型或成员已过时
                // Style.Copy is marked obsolete, so the warning is suppressed around the bold
                // variant, which differs from StyleGBorder only in bold font.
                Style StyleGBorderBold = wbSrc.CreateStyle();
                StyleGBorderBold.Copy(StyleGBorder);
                StyleGBorderBold.Font.IsBold = true;
#pragma warning restore CS0618 // 类型或成员已过时

                // Each requested name must exist as a sheet in the upload.
                for (int i = 0; i < sheetList.Length; i++)
                {
                    // Set to 0 during the header check so header errors report row 1 of the
                    // current sheet.
                    currentRowIndex = 0;
                    currentSheetName = sheetList[i];
                    Worksheet wsSrc = wbSrc.Worksheets[currentSheetName];

                    //表头格式检查
                    if (!wsSrc.Cells[0, 0].IsMerged)
                        throw new Exception("文件格式错误，表格标题行错误");
                    // The title in A1 must be merged across 7 or 8 columns; any other width is
                    // rejected as a different layout.
                    int nMergedFields = wsSrc.Cells[0, 0].GetMergedRange().ColumnCount;
                    if (nMergedFields != 7 && nMergedFields != 8)
                        throw new Exception("文件格式错误，表格标题行错误");
                    // A blank header cell has no Value and ToString throws, which also ends up as
                    // a format error with a location.
                    string strPrjTitle = wsSrc.Cells[1, 0].Value.ToString().Trim();
                    if (!strPrjTitle.Contains("工程名称"))
                        throw new Exception("文件格式错误，A2定位不到工程名称");
                    // Spaces and line breaks are stripped so wrapped header text such as "项目\n编码"
                    // still matches.
                    string strTitle1 = wsSrc.Cells[2, 0].Value.ToString().Trim().Replace("\r", "").Replace("\n", "").Replace(" ", "");
                    if (!strTitle1.Contains("序号"))
                        throw new Exception("文件格式错误，A3定位不到序号");
                    string strTitle2 = wsSrc.Cells[2, 1].Value.ToString().Trim().Replace("\r", "").Replace("\n", "").Replace(" ", "");
                    if (!strTitle2.Contains("项目编码"))
                        throw new Exception("文件格式错误，B3定位不到项目编码");
                    string strTitle3 = wsSrc.Cells[2, 2].Value.ToString().Trim().Replace("\r", "").Replace("\n", "").Replace(" ", "");
                    if (!strTitle3.Contains("项目名称"))
                        throw new Exception("文件格式错误，C3定位不到项目名称");
                    string strTitle4 = wsSrc.Cells[2, 3].Value.ToString().Trim().Replace("\r", "").Replace("\n", "").Replace(" ", "");
                    if (!strTitle4.Contains("计量单位"))
                        throw new Exception("文件格式错误，D3定位不到计量单位");
                    string strTitle5 = wsSrc.Cells[2, 4].Value.ToString().Trim().Replace("\r", "").Replace("\n", "").Replace(" ", "");
                    if (!strTitle5.Contains("工程量"))
                        throw new Exception("文件格式错误，E3定位不到工程量");
                    string strTitle6 = wsSrc.Cells[2, 5].Value.ToString().Trim().Replace("\r", "").Replace("\n", "").Replace(" ", "");
                    if (!strTitle6.Contains("金额"))
                        throw new Exception("文件格式错误，F3定位不到金额");
                    // F4 passes if it mentions either "综合" or "单价".
                    string strTitle7 = wsSrc.Cells[3, 5].Value.ToString().Trim().Replace("\r", "").Replace("\n", "").Replace(" ", "");
                    if (!strTitle7.Contains("综合") && !strTitle7.Contains("单价"))
                        throw new Exception("文件格式错误，F4定位不到单价");
                    string strTitle8 = wsSrc.Cells[3, 6].Value.ToString().Trim().Replace("\r", "").Replace("\n", "").Replace(" ", "");
                    if (!strTitle8.Contains("合价"))
                        throw new Exception("文件格式错误，G4定位不到合价");

                    Worksheet wsDest = wbDest.Worksheets[i];

                    //首存入标题
                    if (wsSrc.Cells[0, 0].Value != null)  //表格标题行
                        wsDest.Cells[0, 0].PutValue(wsSrc.Cells[0, 0].Value.ToString().Trim());

                    if (wsSrc.Cells[1, 0].Value != null)  //工程名称
                        wsDest.Cells[1, 0].PutValue(wsSrc.Cells[1, 0].Value.ToString().Trim());
                    // Destination header labels; column F is labelled with strTable.
                    wsDest.Cells[2, 1].PutValue("项目编码");
                    wsDest.Cells[2, 2].PutValue("项目名称");
                    wsDest.Cells[2, 5].PutValue(strTable);

                    // Incremented before each write, so the first kept row lands at row index 4.
                    int currentDestRowIndex = 3;
                    string qdtitle = "";
                    bool isBold = false;
                    // Scans every source row, header rows included; the tests below decide which
                    // rows are copied.
                    for (int j = 0; j < wsSrc.Cells.Rows.Count; j++)
                    {
                        currentRowIndex = j;
                        isBold = false;

                        // Rows whose name cell in column C is merged are skipped entirely.
                        if (!wsSrc.Cells[j, 2].IsMerged)  // 可能的数据行：正文项目或者标题行
                        {
                            if (wsSrc.Cells[j, 2].Value == null)
                                continue;
                            qdtitle = wsSrc.Cells[j, 2].Value.ToString().Trim();
                            if (qdtitle == "")
                                continue;
                            qdtitle = qdtitle.Replace("'", "`");  //如果有单引号则替换成数学符号，以防EXCEL误读

                            // The serial number from column A, together with a bold name, decides
                            // whether the row is kept: a row with a number or a bold name is
                            // copied, a plain unnumbered row is dropped.
                            if (wsSrc.Cells[j, 0].Value != null) strNumber = wsSrc.Cells[j, 0].Value.ToString().Trim();
                            else strNumber = "";

                            // 序号不空或者名称为粗体，说明这是正文内容数据或标题行，其余忽略
                            if (strNumber != "" || wsSrc.Cells[j, 2].GetDisplayStyle().Font.IsBold)
                            {
                                if (wsSrc.Cells[j, 1].Value != null) strDicdCode = wsSrc.Cells[j, 1].Value.ToString().Trim();
                                else strDicdCode = "";
                                if (wsSrc.Cells[j, 3].Value != null) strUnit = wsSrc.Cells[j, 3].Value.ToString().Trim();
                                else strUnit = "";
                                if (wsSrc.Cells[j, 4].Value != null) strQuantity = wsSrc.Cells[j, 4].Value.ToString().Trim();
                                else strQuantity = "";
                                if (wsSrc.Cells[j, 5].Value != null) strUnitPrice = wsSrc.Cells[j, 5].Value.ToString().Trim();
                                else strUnitPrice = "";
                                if (wsSrc.Cells[j, 6].Value != null) strCompoundPrice = wsSrc.Cells[j, 6].Value.ToString().Trim();
                                else strCompoundPrice = "";

                                //调整标题行粗体
                                if (wsSrc.Cells[j, 2].GetDisplayStyle().Font.IsBold)
                                {
                                    // Bold names mark heading rows; they keep their other values
                                    // but lose the amount in column G.
                                    isBold = true;
                                    strCompoundPrice = "";  // 标题行不显示合价
                                }

                                currentDestRowIndex++;
                                // PutValue with true turns numeric text into a number, so
                                // quantities and prices arrive as numbers while non-numeric text
                                // stays text.
                                wsDest.Cells[currentDestRowIndex, 0].PutValue(strNumber, true);
                                wsDest.Cells[currentDestRowIndex, 0].SetStyle(StyleCBorder);
                                wsDest.Cells[currentDestRowIndex, 1].PutValue(strDicdCode);
                                wsDest.Cells[currentDestRowIndex, 1].SetStyle(StyleGBorder);
                                // Only what ToolKit.get1stLine returns for the name is written.
                                wsDest.Cells[currentDestRowIndex, 2].PutValue(ToolKit.get1stLine(qdtitle));
                                if (isBold)
                                    wsDest.Cells[currentDestRowIndex, 2].SetStyle(StyleGBorderBold);
                                else
                                    wsDest.Cells[currentDestRowIndex, 2].SetStyle(StyleGBorder);
                                wsDest.Cells[currentDestRowIndex, 3].PutValue(strUnit);
                                wsDest.Cells[currentDestRowIndex, 3].SetStyle(StyleCBorder);
                                wsDest.Cells[currentDestRowIndex, 4].PutValue(strQuantity, true);
                                wsDest.Cells[currentDestRowIndex, 4].SetStyle(StyleGBorder);
                                wsDest.Cells[currentDestRowIndex, 5].PutValue(strUnitPrice, true);
                                wsDest.Cells[currentDestRowIndex, 5].SetStyle(StyleGBorder);
                                wsDest.Cells[currentDestRowIndex, 6].PutValue(strCompoundPrice, true);
                                wsDest.Cells[currentDestRowIndex, 6].SetStyle(StyleGBorder);

                                wsDest.AutoFitRow(currentDestRowIndex);  // 自适应行高

                                // Adds 6 to the fitted height as extra spacing on every written
                                // row.
                                double currentHeight = wsDest.Cells.GetRowHeight(currentDestRowIndex);
                                wsDest.Cells.SetRowHeight(currentDestRowIndex, currentHeight + 6);
                            }
                        }
                    }
                }

                wbDest.Save(strDestFile);

                // Only the bare name is returned; ProcessRequest builds the download link from it.
                strResult = strDestiFile;
                nExit = 1;

            }
            catch (Exception e)
            {
                // A partly written result is removed so a failed run leaves no file in Document.
                if (System.IO.File.Exists(strDestFile)) System.IO.File.Delete(strDestFile);

                nExit = -1;

                strResult = e.Message;
                // The row number is 1-based; the <br> and red span here are the markup
                // ProcessRequest turns back into HTML.
                if (currentRowIndex >= 0) strResult = strResult + "<br>" + "错误位置：" + "<span style='color:red'>" + currentSheetName + "</span>" + "第" + "<span style='color:red'>" + (currentRowIndex + 1).ToString() + "</span>" + "行";  //报表错误提示 
            }

            return nExit;
        }

        /// <summary>
        /// Processes the quota layout with the same flow as ProcessRpt1: a 12-column merged title,
        /// headers 定额编号, 定额名称, 单位, 工程量, 单价 and 合价 in A3 to F3, and only rows with a bold name are
        /// kept.
        /// </summary>
        public int ProcessRpt2(string strSrcRpt, string strSheets, string strTable, out string strResult)
        {
            int nExit = 0;
            strResult = "";
            
            // 建立错误定位系统，方便错误定位，用于错误返回参数
            int currentRowIndex = -1;
            // currentRowIndex stays -1 until the row loop, so errors before it carry no location.
            string currentSheetName = "";

            //获取文件列表对象化
            string[] sheetList = strSheets.Split(',');
            string strDestFile = "";
            string strDestiFile = "";
            string strNow = String.Format("{0:yyyyMMddHHmmss}", DateTime.Now);
            string strTempleFile = ToolKit.getBaseDir() + "Template\\博奥处理.xlsx";

            try
            {
                string[] rptDoc1 = strSrcRpt.Split('\\');
                // Same naming scheme as in ProcessRpt1, with the same check against leaving
                // Document.
                strDestiFile = strTable + "_" + rptDoc1[rptDoc1.Length - 1].Substring(0, (rptDoc1[rptDoc1.Length - 1].LastIndexOf('.'))).Replace("#", "")
                                + "_除冗(旧)_" + HttpContext.Current.Session["USERID"] + "_" + strNow
                                + ".xlsx";
                string strDestPath = ToolKit.getBaseDir() + "Document\\" + strDestiFile;
                if (!IsInsideFolder(strDestPath, ToolKit.getBaseDir() + "Document\\"))
                    throw new Exception("结果文件名称错误");
                strDestFile = strDestPath;
                System.IO.File.Copy(strTempleFile, strDestFile); //拷贝文件
                //主文件
                Workbook wbSrc = new Workbook(strSrcRpt);  //用于读取原始资料
                Workbook wbDest = new Workbook(strDestFile);//结果文件

                //以下替换Sheet名称为待统计表的名称
                wbDest.Worksheets[0].Name = sheetList[0];
                // Destination sheet i again pairs with source sheet sheetList[i].
                for (int t = 1; t < sheetList.Length; t++)
                {
                    wbDest.Worksheets.AddCopy(0);
                    wbDest.Worksheets[t].Name = sheetList[t];
                }

                //读取数据项目
                string strDicdCode = "";
                // Reassigned for every kept row before use.
                string strUnit = "";
                string strQuantity = "";
                string strUnitPrice = "";
                string strCompoundPrice = "";

                // Unlike ProcessRpt1 this plain style does not wrap text; the bold style below is
                // built directly rather than copied.
                Aspose.Cells.Style StyleGBorder = wbSrc.CreateStyle();
                StyleGBorder.Font.Name = "宋体";
                StyleGBorder.Font.Size = 9;
                StyleGBorder.VerticalAlignment = TextAlignmentType.Center;

                Aspose.Cells.Style StyleCBorder = wbSrc.CreateStyle();
                StyleCBorder.Font.Name = "宋体";
                StyleCBorder.Font.Size = 9;
                StyleCBorder.VerticalAlignment = TextAlignmentType.Center;
                StyleCBorder.HorizontalAlignment = TextAlignmentType.Center;

                Aspose.Cells.Style StyleGBorderBold = wbSrc.CreateStyle();
                StyleGBorderBold.Font.Name = "宋体";
                StyleGBorderBold.Font.Size = 9;
                StyleGBorderBold.Font.IsBold = true;
                StyleGBorderBold.VerticalAlignment = TextAlignmentType.Center;

                for (int i = 0; i < sheetList.Length; i++)
                {
                    // Reset to -1 for each sheet, so unlike ProcessRpt1 header errors here report
                    // no row.
                    currentRowIndex = -1;
                    currentSheetName = sheetList[i];
                    Worksheet wsSrc = wbSrc.Worksheets[currentSheetName];

                    //表头格式检查
                    if (!wsSrc.Cells[0, 0].IsMerged)
                        throw new Exception("文件格式错误，表格标题行错误");
                    int nMergedFields = wsSrc.Cells[0, 0].GetMergedRange().ColumnCount;
                    // Only a title merged across exactly 12 columns is accepted.
                    if (nMergedFields != 12)
                        throw new Exception("文件格式错误，表格标题行错误");
                    string strPrjTitle = wsSrc.Cells[1, 0].Value.ToString().Trim().Replace("\r", "").Replace("\n", "").Replace(" ", "");
                    if (!strPrjTitle.Contains("工程名称"))
                        throw new Exception("文件格式错误，A2定位不到工程名称");
                    string strTitle1 = wsSrc.Cells[2, 0].Value.ToString().Trim().Replace("\r", "").Replace("\n", "").Replace(" ", "");
                    if (!strTitle1.Contains("定额编号"))
                        throw new Exception("文件格式错误，A3定位不到定额编号");
                    string strTitle2 = wsSrc.Cells[2, 1].Value.ToString().Trim().Replace("\r", "").Replace("\n", "").Replace(" ", "");
                    if (!strTitle2.Contains("定额名称"))
                        throw new Exception("文件格式错误，B3定位不到定额名称");
                    string strTitle3 = wsSrc.Cells[2, 2].Value.ToString().Trim().Replace("\r", "").Replace("\n", "").Replace(" ", "");
                    // A Contains test, so a header such as "计量单位" also passes.
                    if (!strTitle3.Contains("单位"))
                        throw new Exception("文件格式错误，C3定位不到单位");
                    string strTitle4 = wsSrc.Cells[2, 3].Value.ToString().Trim().Replace("\r", "").Replace("\n", "").Replace(" ", "");
                    if (!strTitle4.Contains("工程量"))
                        throw new Exception("文件格式错误，D3定位不到工程量");
                    string strTitle5 = wsSrc.Cells[2, 4].Value.ToString().Trim().Replace("\r", "").Replace("\n", "").Replace(" ", "");
                    if (!strTitle5.Contains("单价"))
                        throw new Exception("文件格式错误，E3定位不到单价");
                    string strTitle6 = wsSrc.Cells[2, 5].Value.ToString().Trim().Replace("\r", "").Replace("\n", "").Replace(" ", "");
                    if (!strTitle6.Contains("合价"))
                        throw new Exception("文件格式错误，F3定位不到合价");

                    // Destination sheet matching the source sheet by position.
                    Worksheet wsDest = wbDest.Worksheets[i];

                    //首存入标题
                    if (wsSrc.Cells[0, 0].Value != null)  //表格标题行
                        wsDest.Cells[0, 0].PutValue(wsSrc.Cells[0, 0].Value.ToString().Trim());

                    if (wsSrc.Cells[1, 0].Value != null)  //工程名称
                        wsDest.Cells[1, 0].PutValue(wsSrc.Cells[1, 0].Value.ToString().Trim());
                    // Destination header labels; column F is labelled with strTable.
                    wsDest.Cells[2, 1].PutValue("定额编号");
                    wsDest.Cells[2, 2].PutValue("定额名称");
                    wsDest.Cells[2, 5].PutValue(strTable);

                    // Incremented before each write, so the first kept row lands at row index 4.
                    int currentDestRowIndex = 3;
                    string qdtitle = "";
                    bool isBold = false;
                    for (int j = 0; j < wsSrc.Cells.Rows.Count; j++)
                    {
                        currentRowIndex = j;
                        isBold = false;

                        // In this layout the name sits in column B; rows where it is merged are
                        // skipped.
                        if (!wsSrc.Cells[j, 1].IsMerged)  // 可能的数据行：正文项目或者标题行
                        {
                            if (wsSrc.Cells[j, 1].Value == null)
                                continue;
                            qdtitle = wsSrc.Cells[j, 1].Value.ToString().Trim();
                            // The column header row also has an unmerged name in column B, so its
                            // text is skipped explicitly.
                            if (qdtitle == "定额名称" || qdtitle == "")
                                continue;
                            qdtitle = qdtitle.Replace("'", "`");  //如果有单引号则替换成数学符号，以防EXCEL误读

                            // 只处理名称为粗体的行
                            if (wsSrc.Cells[j, 1].GetDisplayStyle().Font.IsBold)
                            {

                                // Column A holds the quota code, written to destination column B;
                                // destination column A stays empty.
                                if (wsSrc.Cells[j, 0].Value != null) strDicdCode = wsSrc.Cells[j, 0].Value.ToString().Trim();
                                else strDicdCode = "";
                                if (wsSrc.Cells[j, 2].Value != null) strUnit = wsSrc.Cells[j, 2].Value.ToString().Trim();
                                else strUnit = "";
                                if (wsSrc.Cells[j, 3].Value != null) strQuantity = wsSrc.Cells[j, 3].Value.ToString().Trim();
                                else strQuantity = "";
                                if (wsSrc.Cells[j, 4].Value != null) strUnitPrice = wsSrc.Cells[j, 4].Value.ToString().Trim();
                                else strUnitPrice = "";
                                if (wsSrc.Cells[j, 5].Value != null) strCompoundPrice = wsSrc.Cells[j, 5].Value.ToString().Trim();
                                else strCompoundPrice = "";

                                // A bold row with no code, unit, quantity or prices and without
                                // "工程" is kept only if it looks like a numbered chapter heading.
                                if (strDicdCode == ""
                                    && strUnit == "" && strQuantity == ""
                                    && strUnitPrice == "" && strCompoundPrice == "" && !qdtitle.Contains("工程"))
                                {
                                    // Text before "、" is trimmed of the numerals 一 to 十 at both
                                    // ends: "三、土方" leaves "" and is kept, "土方小计" has no "、", keeps
                                    // its text and is skipped.
                                    if (qdtitle.Split('、')[0].Trim("一二三四五六七八九十".ToCharArray()) != "")
                                        continue;
                                }
                                //调整标题行粗体
                                if (qdtitle.Contains("工程") || qdtitle.Split('、')[0].Trim("一二三四五六七八九十".ToCharArray()) == "")
                                    isBold = true;

                                // Kept rows with "工程" in the name or a numeral prefix are written
                                // as bold headings.
                                currentDestRowIndex++;
                                wsDest.Cells[currentDestRowIndex, 1].PutValue(strDicdCode);
                                wsDest.Cells[currentDestRowIndex, 1].SetStyle(StyleGBorder);
                                wsDest.Cells[currentDestRowIndex, 2].PutValue(ToolKit.get1stLine(qdtitle));
                                if (isBold)
                                {
                                    wsDest.Cells[currentDestRowIndex, 2].SetStyle(StyleGBorderBold);
                                    // Cleared before column G is written below, so heading rows
                                    // show no amount.
                                    strCompoundPrice = ""; // 标题行不显示合价
                                }
                                else
                                    wsDest.Cells[currentDestRowIndex, 2].SetStyle(StyleGBorder);
                                wsDest.Cells[currentDestRowIndex, 3].PutValue(strUnit);
                                wsDest.Cells[currentDestRowIndex, 3].SetStyle(StyleCBorder);
                                wsDest.Cells[currentDestRowIndex, 4].PutValue(strQuantity, true);
                                wsDest.Cells[currentDestRowIndex, 4].SetStyle(StyleGBorder);
                                wsDest.Cells[currentDestRowIndex, 5].PutValue(strUnitPrice, true);
                                wsDest.Cells[currentDestRowIndex, 5].SetStyle(StyleGBorder);
                                wsDest.Cells[currentDestRowIndex, 6].PutValue(strCompoundPrice, true);
                                wsDest.Cells[currentDestRowIndex, 6].SetStyle(StyleGBorder);

                                wsDest.AutoFitRow(currentDestRowIndex);  // 自适应行高

                                // Adds 6 to the fitted height as extra spacing on every written
                                // row.
                                double currentHeight = wsDest.Cells.GetRowHeight(currentDestRowIndex);
                                wsDest.Cells.SetRowHeight(currentDestRowIndex, currentHeight + 6);
                            }
                        }
                    }
                }
                

                // Saves back to the template copy's path.
                wbDest.Save(strDestFile);

                // Only the bare name is returned for the link.
                strResult = strDestiFile;
                nExit = 1;

            }
            catch (Exception e)
            {
                // A partly written result is removed so a failed run leaves no file in Document.
                if (System.IO.File.Exists(strDestFile)) System.IO.File.Delete(strDestFile);

                nExit = -1;

                strResult = e.Message;
                // The location here is plain text without markup, so ProcessRequest shows it
                // encoded as is.
                if (currentRowIndex >= 0) strResult = strResult + ", 错误在" + currentSheetName + "第" + (currentRowIndex + 1).ToString() + "行";

            }

            // 1 on success, -1 on failure; the initial 0 is never returned because both try and
            // catch set nExit.
            return nExit;
        }



        /// <summary>
        /// Returns true only if strPath resolves inside strFolder, compared case-insensitively.
        /// </summary>
        private static bool IsInsideFolder(string strPath, string strFolder)
        {
            // GetFullPath resolves ".." segments, so "Document\\..\\x.xlsx" becomes a path outside
            // Document and fails the test.
            string strFull = Path.GetFullPath(strPath);
            // The base always ends in one separator, so a sibling such as "Document2\\a.xlsx" does
            // not pass as a prefix match of "Document".
            string strBase = Path.GetFullPath(strFolder).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            return strFull.StartsWith(strBase, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// false means ASP.NET does not reuse an instance of this handler across requests.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }




}
