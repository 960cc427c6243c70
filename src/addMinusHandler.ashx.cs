/*
 * Turns an uploaded Excel sheet that compares submitted (送审) and audited (审核) figures into a
 * Chinese text report of each increase (核增) and decrease (核减). The report is saved as a UTF-8 .txt
 * file, and the HTTP response is an HTML fragment with a download link. ProcessRequest saves the
 * upload and opens its first worksheet. The four-argument ProcessRpt works out the business type
 * (工程/货物) and check type (预算/结算) from the header, then calls the six-argument overload. That
 * overload uses HeadCheck to map eleven column indexes, walks the data rows and cleans the reason
 * text with trimR; txtWrite then writes the result. Every helper returns 1 for success or -1 for
 * failure and puts the message in an out string, which the caller turns into an exception.
 */
using System;
using System.Web;
using System.Web.SessionState;
using Aspose.Words;
using DBAccess;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using Aspose.Words.Drawing;
using Aspose.Cells;

namespace ProjectSum
{
    /// <summary>
    /// addMinusHandler 的摘要说明
    /// </summary>
    public class addMinusHandler : IHttpHandler, IRequiresSessionState
    {

        /// <summary>
        /// Handles one upload request: reads the form field strThreshold and the first posted file,
        /// runs the pipeline and writes a success or failure fragment. Whatever the outcome, the
        /// finally block writes an operation log entry for users whose AUTHLEVEL is below 4, then
        /// ends the response.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            // Clears anything already buffered, so the response holds only the message fragment
            // written below.
            context.Response.ClearContent();
            context.Response.ContentType = "text/html";
            context.Response.Charset = "UTF-8";//UTF-8

            String strList = "";
	        String strFile = "";
            string strBizType = "";
            string strCheckType = "";
            string strResult1 = "";
            string strMessage = "";
	        string strPathFile="";
	        // Starts as success and is replaced in the catch block; the finally block uses it as
	        // the outcome part of the log record.
	        string strResult="成功";
            int iRet = 0;
            try
            {
                string strThreshold = context.Request.Form["strThreshold"];
                // Files[0] throws when no file was posted; the catch then reports a failure with
                // an empty file name.
                HttpPostedFile theFile = context.Request.Files[0];

	            // Lowercasing makes the extension test case-insensitive, for example "Report.XLSX"
	            // becomes "report.xlsx".
	            strFile = Path.GetFileName(theFile.FileName).ToLower();
	            if (Path.GetExtension(strFile)!=".xls" && Path.GetExtension(strFile)!=".xlsx"){
	        	    throw new Exception("文件格式错误，只能上传.xls或.xlsx文件");
	            }
	            // The extension check has passed, so ".xls" is always found, and for ".xlsx" the
	            // last ".xls" is where the extension starts. Example: "a#b.xlsx" gives strList
	            // "a#b" and strEx ".xlsx".
	            strList = strFile.Substring(0,strFile.LastIndexOf(".xls"));
	            string strEx=strFile.Substring(strFile.LastIndexOf(".xls"));
                // A timestamp to the second, shared by the archived upload and the result text
                // file so the two can be paired.
                string strTimeStamp = string.Format("{0:yyyyMMddHHmmss}", DateTime.Now);
	            // The upload is kept under History with the timestamp added, so repeated uploads
	            // of the same name don't overwrite each other unless they fall in the same second.
	            strPathFile = ToolKit.getBaseDir() + "History\\" + strList + "_" + strTimeStamp + strEx;

	            theFile.SaveAs(strPathFile);
                // The result name drops every '#' from the base name and adds the session USERID
                // and the same timestamp, for example "a#b" gives
                // "ab_核增减详情_<USERID>_<timestamp>.txt".
                string strTextFile = strList.Replace("#", "") + "_核增减详情_" + HttpContext.Current.Session["USERID"] + "_" + strTimeStamp + ".txt";
	            string strTextPathFile = ToolKit.getBaseDir() + "Document\\" + strTextFile;

	            // Only the first worksheet is read; any other sheets are ignored.
	            Workbook workbook = new Workbook(strPathFile);
                Worksheet sheet = workbook.Worksheets[0];
	            // On success strResult1 holds the full report text; on failure it holds the error
	            // message.
	            iRet=ProcessRpt(sheet,strThreshold,out strBizType,out strCheckType,out strResult1);
	            if (iRet<0){
	        	    throw new Exception(strResult1);
	            }
	
	            // strResult1 is both the content passed in and the out message; on success it
	            // comes back as an empty string.
	            iRet=txtWrite(strTextPathFile,strResult1,out strResult1);
	            if (iRet<0){
	        	    throw new Exception(strResult1);
	            }
				
	            // The encoded name is used for the href, the download attribute and the link text;
	            // the href is relative to the handler's folder ("document/").
	            string strTextFileHtml = HttpUtility.HtmlEncode(strTextFile);
	            strMessage = "文件“" + HttpUtility.HtmlEncode(strFile) + "”（<span style='color:red'>" + strBizType + strCheckType + "</span>）处理成功。<br>点击以下链接下载结果文件：<br><a href='document/" + strTextFileHtml + "' download='" + strTextFileHtml + "'>" + strTextFileHtml + "</a>";

	            context.Response.Write(strMessage);	
            }
            catch (Exception e)
            {
	            // Inner messages can carry a "<br>" before the row number, which is turned into
	            // "。" so the logged outcome stays plain text.
	            strResult = "失败（"+e.Message.Replace("<br>","。")+"）";
                // The message is HTML-encoded first, and then only the encoded "<br>" is turned
                // back into a real tag, so the row-number suffix shows on its own line.
                context.Response.Write("文件“" + HttpUtility.HtmlEncode(strFile) + "”（<span style='color:red'>"+strBizType+strCheckType+"</span>）处理失败。<br>原因：" + HttpUtility.HtmlEncode(e.Message).Replace("&lt;br&gt;", "<br>"));
            }
            finally
            {
                // Convert.ToInt16 of a null session value gives 0, so a session without AUTHLEVEL
                // counts as below 4 and is logged.
                if (Convert.ToInt16(HttpContext.Current.Session["AUTHLEVEL"]) < 4)
                {
		            ToolKit.OpRec("O", Convert.ToInt32(ToolKit.getNewId("OpRec", " where Type='O'")), (string)HttpContext.Current.Session["USERID"], "核增减详情", strFile + "$" + strResult, out strResult1);
                }
                // Runs in finally so the response is ended on both the success and the failure
                // path.
                context.Response.End();
            }
        }

        /// <summary>
        /// Classifies the sheet and then delegates. A2 must contain 工程名称 or 项目名称, where 项目名称 means
        /// 货物 and otherwise the default 工程 stays. Row 3 must hold cells that are exactly 送审 and 审核.
        /// A cell exactly 合同 switches the check type from 预算 to 结算, and then some row-3 cell must
        /// contain 审核-送审. On success strResult receives the report text; on failure it receives the
        /// message and -1 is returned.
        /// </summary>
        public int ProcessRpt(Worksheet sheet,string strThreshold,out string strBizType,out string strCheckType,out string strResult)
        {
            //成功：1
            //失败：-1
            int iResult = 0;        //0:初始值 1成功 -1失败
            strBizType = "工程";
            strCheckType = "预算";
            strResult = "";

            // Receives the report text from the overload, which is kept separate from strResult,
            // which holds the status message.
            string strResult1="";

            string strBizTitle="";
            try
            {
                string strText = "";    //单元格内容
                //判断是工程还是货物
                if (sheet.Cells[1,0].Value!=null)
                {
                    // Cells[1,0] is A2 because Aspose.Cells indexes rows and columns from zero.
                    strBizTitle = sheet.Cells[1,0].Value.ToString().Trim();
                }
                if (strBizTitle.Contains("工程名称")==false && strBizTitle.Contains("项目名称")==false)
                {
                    throw new Exception("文件格式错误，表头A2找不到工程名称或项目名称");
                }
                // When A2 mentions both words, 项目名称 decides and the type is 货物.
                if (strBizTitle.Contains("项目名称"))
                {
                    strBizType="货物";
                }

                //判断是预算还是结算
                string[] arrText={"送审","审核"};

	            // bFound ends up true only if every label was found; arrayIndex records the first
	            // missing label for the message.
	            bool bFound=false;
	            int arrayIndex=-1;
                for (int i = 0; i < arrText.Length; i++)
                {
                    bFound = false; 
                    for (int j = 0; j < sheet.Cells.Columns.Count; j++)
                    {
                        if (sheet.Cells[2, j].Value != null)
                        {
                            // Trims and removes CR, LF and spaces, so a header typed as "送 审" or
                            // wrapped as "送\n审" still matches exactly.
                            strText = sheet.Cells[2, j].Value.ToString().Trim().Replace("\r","").Replace("\n","").Replace(" ","");
                            if (arrText[i] == strText)
                            {
                                bFound = true;break;
                            }
                        }
                    }
            	    if (bFound==false)
			        {
					    arrayIndex=i;
					    break;
        			}			
                }
                // If the loop broke early, bFound is false and arrayIndex points at the label that
                // is missing.
                if (bFound == false)
                {
                    throw new Exception("文件格式错误，第3行找不到列名“"+arrText[arrayIndex]+"”");
                }

                bFound = false;
                for (int j = 0; j < sheet.Cells.Columns.Count; j++)
                {
                    if (sheet.Cells[2, j].Value != null)
                    {
                        strText = sheet.Cells[2, j].Value.ToString().Trim().Replace("\r", "").Replace("\n", "").Replace(" ", "");

                        // Only an exact 合同 header marks a 结算 sheet; the first match wins and the
                        // scan stops.
                        if (strText == "合同")
                        {
                            strCheckType = "结算";
                            break;
                        }
                    }
                }
                if (strCheckType == "结算")
                {
                    bFound = false;
                    for (int j = 0; j < sheet.Cells.Columns.Count; j++)
                    {
                        if (sheet.Cells[2, j].Value != null)
                        {
                            strText = sheet.Cells[2, j].Value.ToString().Trim().Replace("\r", "").Replace("\n", "").Replace(" ", "");
                            // Contains rather than equality, so a header such as "审核-送审(元)" also
                            // passes.
                            if (strText.Contains("审核-送审"))
                            {
                                bFound = true; break;
                            }
                        }
                    }
                    if (bFound == false)
                    {
                        throw new Exception("文件格式错误，第3行找不到列名“审核-送审”，请参照模板更改相应列名");
                    }
                }
	
	            //开始处理
                iResult=ProcessRpt(sheet,strBizType,strCheckType,strThreshold,out strResult1,out strResult);

                // On success the status text "处理成功！" is replaced with the report content the
                // caller needs. On -1 the error message from the overload or from HeadCheck stays
                // in place.
                if (iResult == 1)
                {
                    strResult = strResult1;
                }
            }
            catch (Exception e)
            {
                // Any exception here, including a format error thrown above, becomes a -1 return
                // with its message.
                strResult = e.Message;
                iResult = -1;
            }

            return iResult;
        }
        /// <summary>
        /// Writes strContent to path as UTF-8, creating the file or truncating an existing one, and
        /// returns 1 on success or -1 with the exception message. The writer is flushed and closed
        /// in finally, so content written before a failure still reaches the file.
        /// </summary>
        public int txtWrite(string path, string strContent, out string strResult)
        {
            //成功：1
            //失败：-1
            int iResult = 0;        //0:初始值 1成功 -1失败
            strResult = "";
            FileStream fs = null;
            StreamWriter sw = null;
            try
            {
                // FileMode.Create replaces any existing file of the same name instead of failing.
                fs = new FileStream(path, System.IO.FileMode.Create);
                // Encoding.UTF8 writes a byte-order mark, which helps text editors detect the
                // encoding of the Chinese text.
                sw = new StreamWriter(fs, Encoding.UTF8);
                sw.Write(strContent);//支持中文    
                iResult = 1;
            }
            catch (Exception e)
            {
                iResult = -1;
                strResult = e.Message;
            }
            finally
            {
                if (sw != null)
                {
                    sw.Flush();
                    sw.Close();
                }
                if (fs != null)
                {
                    fs.Close();
                }
            }
            return iResult;
        }
        /// <summary>
        /// Removes every occurrence of separator s (called with "\r" and then "\n") and turns the
        /// line breaks into sentences. A leading separator is dropped. An inner one is removed if
        /// the character before it is "；" or "。", and replaced by "。" otherwise. A separator at the
        /// original last position is removed and the result gets a closing "。". Example: "a\nb"
        /// becomes "a。b" and then "a。b。". An empty input returns "".
        /// </summary>
        public string trimR(string strStr,string s)
        {
            // iLength keeps the original length and is not updated as strStr shrinks or grows. The
            // end-of-text branch and the single-character test therefore compare against the
            // input's original size.
            int iLength=strStr.Length;
            if (iLength==0)
            {
                return "";
            }
            string strReturn = "";
            while (true)
            {
                // Each pass handles the first remaining occurrence only; the loop ends when
                // IndexOf finds none or a terminal branch breaks.
                int i=strStr.IndexOf(s);
                if (i < 0)
                {
                    strReturn = strStr; break;
                }else if (i == 0)
                {
                	// The whole original input was one separator character, so nothing is left.
                	if (iLength==1)
                	{
                		strReturn = ""; break;
                	}else
                	{
                		strStr=strStr.Substring(1);
                	}
                }else if (i == iLength - 1)
                {
                	// Replace removes every remaining occurrence at once, not only the trailing
                	// one, before the closing "。" is added.
                	strReturn = strStr.Replace(s,""); 
                    if (strStr.EndsWith("。"))
                    {
                        break;
                    }
                    strReturn = strReturn + "。"; break;
                }else
                {
                    // Looks at the character just before the separator to decide whether a
                    // sentence break already exists. For example "x；\ny" becomes "x；y", while
                    // "x\ny" becomes "x。y".
                    string strChar = strStr.Substring(i - 1, 1);
                	if ("；。".Contains(strChar))
                    {
                        strStr = strStr.Substring(0, i) + strStr.Substring(i + 1);
                    }else 
                    {
                        strStr = strStr.Substring(0, i) + "。" + strStr.Substring(i + 1);
                    }
                }
            }
            // Makes sure every non-empty result ends with "。", even when the separator never
            // occurred.
            if (strReturn.Length>0)
            {
            	if (strReturn.EndsWith("。")==false)
                {
            		strReturn = strReturn + "。"; 
                }
            }
            return  strReturn;
        }
        //判断表头
        public int HeadCheck(Worksheet sheet, string strBizType, string strCheckType, out int[] colIndex, out string strResult)
        {
            //成功：1
            //失败：-1
            int iResult = 0;        //0:初始值 1成功 -1失败

            strResult = "";
            
            // Search start column, moved past each match, so titles must appear in row 3 in the
            // order of arrTitle.
            int iTempIndex = 0;     
            colIndex=null;
            try
            {
                #region 查询索引号

                string strText="";  //单元格内容 
		        bool bFound = false;
		        ////送审、审核	        
                string[] arrType={"送审","审核"};
                int arrayType = -1;

                // Holds the columns of the exact 送审 and 審核 headers; they are used only to read the
                // width of each merged group.
                int[] arrTypeIndex = { -1, -1 };  //列号暂存
                for (int i = 0; i < arrType.Length; i++)
                {
                    bFound = false;
                    for (int j = 0; j < sheet.Cells.Columns.Count; j++)
                    {
                        if (sheet.Cells[2, j].Value != null)
                        {
                            strText = sheet.Cells[2, j].Value.ToString().Trim().Replace("\r", "").Replace("\n", "").Replace(" ", "");
                            if (arrType[i] == strText)
                            {
                                arrTypeIndex[i] = j; bFound = true; break;
                            }
                        }
                    }
                    if (bFound == false)
                    {
                        arrayType = i;
                        break;
                    }
                }
                if (bFound == false)
                {
                    throw new Exception("文件格式错误，第3行找不到“" + arrType[arrayType] + "”列");
                }

                ////判断送审包含列数、审核包含列数
                int[] arrYS = new int[]{0,0};
                for (int i = 0; i < arrType.Length; i++)
                {
                    // A group that is not merged keeps width 0 and is rejected below, so each
                    // group must be a merged range.
                    if (sheet.Cells[2, arrTypeIndex[i]].IsMerged==true)
                    {
                        arrYS[i]=sheet.Cells[2, arrTypeIndex[i]].GetMergedRange().ColumnCount;
                    }
                }
		        if (arrYS[0] == 0)
                {
                    throw new Exception("文件格式错误，送审包含列数错误。");
                }
		        if (arrYS[1] == 0)
                {
                    throw new Exception("文件格式错误，审核包含列数错误。");
                }
                if (arrYS[0] != arrYS[1])
                {
                    throw new Exception("文件格式错误，送审包含列数不等于审核包含列数。");
                }
                // The shared group width chooses the layout below. For example, width 3 means
                // quantity and unit price sit under each group while name and unit sit in row 3.
                int iCount = arrYS[0];
		
		        // In each alternatives string, the part before '|' is the 货物 wording and the part
		        // after it is the 工程 wording. Both the '|' and the ',' separators split it into
		        // alternatives for matching.
		        string strMC1="产品名称,货物名称,设备名称|项目名称,项目名称及项目特征描述";
		        string strHZJ1="核增/减|核增/核减,核增/核减（+）/（-）,核增/核减（+-）,核增/核减(+)/(-),核增/核减(+-),核增/减（+-）,合价(元),合价（元）";
		        // For 预算 the change-amount column is found directly in row 3 by one of the 核增/核减
		        // titles. For 结算 row 3 holds a 审核-送审 group, and the column under it is resolved
		        // further below.
		        string strRP1=strCheckType=="预算"?strHZJ1:"审核-送审";
				
		        string strBZ1="备注|核增/减原因,核增/核减原因,核增/减原因（审核-送审）,核增/核减原因（审核-送审）,增减原因（审核-送审）,核增/减原因(审核-送审),核增/核减原因(审核-送审),增减原因(审核-送审),增减原因（审核-送审）";
		        string strDW1="单位|计量单位";
		        string strSL1="数量|工程量";		
		        string strDJ1="综合单价,综合|单价|单价(元)|单价（元）";
		
                string[] arrTitle =null;
                string[] arrField = null;

                // Widths 2, 3, 4 and 6 are the only accepted layouts. arrTitle lists the row-3
                // titles, and arrField lists the fields that repeat under both 送审 and 审核.
                switch (iCount)
                {
                    case 2:
                        arrTitle = new string[] { "序号", strMC1,strDW1,strSL1,"送审","审核",strRP1,strBZ1};
				        arrField = new string[] { strDJ1 };
                        break;
                    case 3:
                        arrTitle = new string[] { "序号", strMC1,strDW1,"送审","审核",strRP1,strBZ1};
				        arrField = new string[] { strSL1,strDJ1 };
				        break;
                    case 4:
                        arrTitle = new string[] { "序号", strMC1,"送审","审核",strRP1,strBZ1};
                        arrField = new string[] { strDW1,strSL1,strDJ1 };
				        break;
                    case 6:
                        arrTitle = new string[] { "序号","送审","审核",strRP1,strBZ1};
                        arrField = new string[] { strMC1,strDW1,strSL1,strDJ1 };
				        break;
                    default:
                        throw new Exception("文件格式错误，送审列数、审核列数错误。");
                }
                // Layout of the result: [0] serial, [1..4] submitted name, unit, quantity and unit
                // price, [5..8] the same four for the audited side, [9] change amount, [10]
                // reason. A field that sits in row 3 gets the same column in both its submitted
                // and audited slots.
                colIndex = new int[11];
				
                
                //定义索引       

                string strTempTitle = null;
                int[] iColTitle = new int[arrTitle.Length];
		        String[] arrText1 = null;
		        int arrayIndex=-1;
                for (int i = 0; i < arrTitle.Length; i++)
                {
                    bFound = false;
                    for (int j = iTempIndex; j < sheet.Cells.Columns.Count; j++)
                    {
                        if (sheet.Cells[2, j].Value != null)
                        {
                            strText = sheet.Cells[2, j].Value.ToString().Trim().Replace("\r", "").Replace("\n", "").Replace(" ", "");
                            // Alternatives are matched with Contains, so any header cell that
                            // includes one of them counts, for example "项目名称及特征" matches 项目名称.
                            arrText1 = arrTitle[i].Split(new char[] { '|',','});
                            for (int k = 0; k < arrText1.Length; k++)
                            {
                                if (strText.Contains (arrText1[k]))
                                {
                                    iColTitle[i] = j;
                                    iTempIndex = j + 1;
                                    bFound = true; break;
                                }
                            }
                        }
                        if (bFound == true)
                        {
                            break;
                        }
                    }
                    if (bFound == false)
                    {
                        arrayIndex = i;
                        break;
                    }
                }
                if (bFound == false)
                {
				    strTempTitle=arrTitle[arrayIndex];
				    // For the error message, the first alternative of the wording for the current
				    // business type is reported: before '|' for 货物, after it for 工程.
				    if (arrTitle[arrayIndex].IndexOf('|')>0)
			        {
					    if (strBizType=="货物")
					    {
						    strTempTitle=arrTitle[arrayIndex].Split('|')[0].Split(',')[0];
					    }else
					    {
						    strTempTitle=arrTitle[arrayIndex].Split('|')[1].Split(',')[0];
					    }
				    }
				    throw new Exception("文件格式错误，找不到" + strTempTitle + "相关列名，请参照模板更改相应列名。");
                }	

		        bFound = false;
		        int iTile1=-1;
                int arrayTitle = -1;
                // iColTitle1[group, field] is the field's offset inside the group, for example 1
                // when 单价 sits in the second column under 送审.
                int[,] iColTitle1=new int[arrType.Length,arrField.Length];
                for (int i = 0; i < arrType.Length; i++)
                {
                    iTempIndex = 0;
                    for (int j = 0; j < arrField.Length; j++)
                    {
                        bFound = false;
                        // Only the iCount columns of the group are searched, starting after the
                        // previous field, so fields must follow the order of arrField.
                        for (int k = iTempIndex; k < iCount; k++)
                        {
                            // Array.IndexOf finds the plain "送审" or "审核" entry in arrTitle, and
                            // its matched column is where the group starts.
                            if (sheet.Cells[3, k + iColTitle[System.Array.IndexOf(arrTitle, arrType[i])]].Value != null)
                            {
                                strText = sheet.Cells[3, k + iColTitle[System.Array.IndexOf(arrTitle, arrType[i])]].Value.ToString().Trim().Replace("\r", "").Replace("\n", "").Replace(" ", "");
                                foreach (var field in arrField[j].Split(new char[]{'|',','}))
                                {
                                    if (field == strText)
                                    {
                                        iColTitle1[i, j] = k; bFound = true; break;
                                    }
                                }
                            }
                            if (bFound == true)
                            {
                                iTempIndex = k + 1;
                                break;
                            }
                        }
                        if (bFound == false)
                        {
                            iTile1 = j;
                            break;
                        }
                    }
                    if (bFound == false)
                    {
                        arrayTitle = i;
                        break;
                    }
                }
                {
                	if (bFound == false)
                    {
                		strTempTitle= arrField[iTile1];
					    if (arrField[iTile1].IndexOf('|')>0)
				        {
						    if (strBizType=="货物")
						    {
							    strTempTitle=arrField[iTile1].Split('|')[0].Split(',')[0];
						    }else
						    {
							    strTempTitle=arrField[iTile1].Split('|')[1].Split(',')[0];
						    }
					    }

                        throw new Exception("文件格式错误，找不到"+arrType[arrayTitle]+"第" + (arrayTitle+1) + "列"+strTempTitle+"相关列名，请参照模板更改相应列名。");
                    }
                
		            bFound = false;
                    #region
                    {
                		////结算：判断审核-送审列
		                if (strCheckType=="结算")
		                { 
			                int iCount1=1;
                            // iColTitle[Length - 2] is the 审核-送审 column found in row 3. Its merged
                            // width tells how many row-4 cells to search, and an unmerged cell
                            // means only that single column is checked.
                            if (sheet.Cells[2, iColTitle[iColTitle.Length - 2]].IsMerged == true)
                            {
                                iCount1 = sheet.Cells[2, iColTitle[iColTitle.Length - 2]].GetMergedRange().ColumnCount;
                            }
			                for (int j = 0; j < iCount1; j++)
                            {
                            	if (sheet.Cells[3, j+iColTitle[iColTitle.Length-2]].Value!=null)
                            	{
					                strText = sheet.Cells[3, j + iColTitle[iColTitle.Length - 2]].Value.ToString().Trim().Replace("\r", "").Replace("\n", "").Replace(" ", "");
                                    foreach (var s in strHZJ1.Split(new char[] { '|', ',' }))
                                    {
                                        if (s == strText)
					                    {
                                            bFound = true;
						                    // Shifts the change-amount column to the matching
						                    // sub-column, for example a group starting at column
						                    // 10 with 核增/减 in its second cell gives 11.
						                    iColTitle[iColTitle.Length-2]+=j;
						                    break;
					                    }
                                    }

                            	}
                            }
                		
					        if (bFound==false)
					        {
						        string strResult1="";	
						        // The error message names the first 货物 or 工程 alternative, as for
						        // the row-3 titles.
						        if (strBizType=="货物")
						        {
							        strResult1=strHZJ1.Split('|')[0].Split(',')[0];
						        }else
						        {
							        strResult1=strHZJ1.Split('|')[1].Split(',')[0];
						        }
                                throw new Exception("文件格式错误，审核-送审下找不到" + strResult1 + "相应列名，请参照模板更改相应列名。");
					        }
		                }
                        iTempIndex = 0;
                        {
                            // Copies the row-3 titles that come before 送审 (serial plus any shared
                            // name, unit or quantity) into the leading slots.
                            for (int j = 0; j < System.Array.IndexOf(arrTitle, "送审"); j++)
                            {
                                colIndex[j] = iColTitle[j];
                            }
                            iTempIndex += System.Array.IndexOf(arrTitle, "送审");
                            {
                                for (int j = 0; j < arrField.Length; j++)
                                {
                                    // Submitted-side fields are the group start plus each field's
                                    // offset.
                                    colIndex[j + iTempIndex] = iColTitle[System.Array.IndexOf(arrTitle, "送审")] + iColTitle1[0, j];
                                }
                                iTempIndex += arrField.Length;
                                {
                                    // Shared row-3 fields except the serial are copied again for
                                    // the audited side, so both sides point at the same shared
                                    // columns.
                                    for (int j = 0; j < System.Array.IndexOf(arrTitle, "送审") - 1; j++)
                                    {
                                        colIndex[j + iTempIndex] = iColTitle[j + 1];
                                    }
                                    iTempIndex += System.Array.IndexOf(arrTitle, "送审") - 1;
                                    {
                                        for (int j = 0; j < arrField.Length; j++)
                                        {
                                            // Audited-side fields use the 审核 group start plus its
                                            // own offsets, which may differ from the 送审 offsets.
                                            colIndex[j + iTempIndex] = iColTitle[System.Array.IndexOf(arrTitle, "审核")] + iColTitle1[1, j];
                                        }
                                        // Reason and change amount always fill the last two slots,
                                        // whatever the layout.
                                        colIndex[colIndex.Length-1]=iColTitle[iColTitle.Length - 1];
                                        colIndex[colIndex.Length-2]=iColTitle[iColTitle.Length - 2];                                        

                                        iResult = 1;
                                    }
                                }
                            }
		                }
                    }
                    #endregion
                	}
                #endregion
            }
            catch (Exception e)
            {
                iResult = -1;
                strResult = e.Message;
            }
            return iResult;
        }

        /// <summary>
        /// 生成核增减详情记录
        /// </summary>
        /// <returns></returns>
        public int ProcessRpt(Worksheet sheet, string strBizType, string strCheckType,string strThreshold, out string strContent, out string strResult)
        {
            //成功：1
            //失败：-1
            int iResult = 0;        //0:初始值 1成功 -1失败
            strContent = ""; ;
            strResult = "";


            // Tracks the row being processed so an exception can name it; it stays 0 until the row
            // loop starts.
            int iRow = 0;       //行号
            
            #region 处理
            try
            {
                #region 判断列名
                ////判断列名
                int[] iColIndex;
                // A header failure returns right away with HeadCheck's message and no row number.
                iResult = HeadCheck(sheet,strBizType,strCheckType, out iColIndex, out strResult);
                if (iResult < 1)
                {
                    return iResult;
                }

                //定义整型命名的iColIndex
                int SerialNo = iColIndex[0];
                // Slot names follow the colIndex layout that HeadCheck builds.
                int Name_SS = iColIndex[1];

                int Unit = iColIndex[2];
                int Amount = iColIndex[3];
                int Price_SS = iColIndex[4];
                int Name_SH = iColIndex[5];


                int Unit_SH = iColIndex[6];
                int Amount_SH = iColIndex[7];
                int Price_SH = iColIndex[8];
                int Delta = iColIndex[9];
                int Explanation = iColIndex[10];
                #endregion

                //循环处理
                

                string strText = "";    //单元格内容（序号）

                String strsname="";	//项目名称
                String strsunit_SH="";		//单位（审核）
                String ssprice="";      //单价（审核）
                String sdesc="";	    //核增/减金额
                String strNext="";	//下一行项目名称
                //变量替换
                string strsname1="";	//项目名称（审核）
                string strsname_SS="";		//项目名称（送审）
                string strsunit1="";	//单位（送审）
                string strsamount1="";	//工程量（送审）
                string sprice1="";      //单价（送审）
                string strsamount_SH="";      //工程量（审核）
                string sdesc1="";	    //核增/减原因
                
                // lHz and lHj hold magnitudes (decreases are added as absolute values), so the net
                // change is lHz - lHj.
                double lHz=0;		//核增数
                double lHj=0;		//核减数

                string strList="";	//全部核增信息
                string strList1="";	//全部核减信息

                ////核增减相关参数
                int iHz=0; //全部核增
                int iHj=0;  //全部核减
                int iSumHz=0;          //核增≥threshold条数
                int iSumHz1=0;         //核增＜threshold条数
                int iSumHj=0;          //核减≥threshold条数
                int iSumHj1=0;         //核减＜threshold条数
                double lSumHz=0;          //核增≥threshold
                double lSumHj=0;         //核减≥threshold
                double lSumHz1=0;         //核增＜threshold
                double lSumHj1=0;         //核减＜threshold

                string strHz="";          //核增≥threshold内容
                string strHz1="";          //核增＜threshold内容
                string strHj="";         //核减≥threshold内容
                string strHj1="";         //核减＜threshold内容


                // Index into arrCount for labelling the unit-project summary lines (二) through
                // (十).
                int Count1=0;       //二级序号

		        int iNoChange=0;	//没有增减

                // Number of the detailed paragraphs. It keeps counting across section headings and
                // also decides whether a heading needs a blank line before it.
                int iSerial=0;       //核增减序号

                double dThreshold=0; //核增减阈值
                Regex regInt;
                // Accepts an optional sign followed by an integer or by digits on both sides of a
                // point. "-12.5" and "300" match; ".5", "1,000" and "1E-05" do not, and such cells
                // are kept as text.
                regInt = new Regex("^[+-]{0,1}(\\d+)$|^[+-]{0,1}(\\d+\\.\\d+)$");

                // A null threshold converts to 0. Any exception here happens while iRow is still
                // 0, so no row number is added.
                dThreshold=Convert.ToDouble(strThreshold);

                // Index 4 is sheet row 5, the first row under the two header rows.
                for (int i = 4; i < sheet.Cells.Rows.Count; i++)
                {
                    iRow = i;
                    strText = "";
                    if (sheet.Cells[i, SerialNo].Value != null)
                    {
                        strText = sheet.Cells[i, SerialNo].Value.ToString().Trim().Replace(" ", "");
                    }
                    // Subtotal rows are skipped, and a 合计 row ends the item scan before any of its
                    // cells are read.
                    if (strText == "小计")
                    {
                        continue;
                    }
                    else 
                    {
                        if (strText == "合计")
                        {
                            break;
                        }
                        else
                        {
                            ////读取数据
                            strsname_SS = "";
                            if (sheet.Cells[i, Name_SS].Value != null)
                            {
                                strsname_SS = sheet.Cells[i, Name_SS].Value.ToString().Trim();
                            }
                            strsname1 = "";
                            if (sheet.Cells[i, Name_SH].Value != null)
                            {
                                strsname1 = sheet.Cells[i, Name_SH].Value.ToString().Trim();
                            }

                            strsunit1 ="";
                            if (sheet.Cells[i, Unit].Value != null)
                            {
                                strsunit1 = sheet.Cells[i, Unit].Value.ToString().Trim();
                            }
                            strsamount1 = "";
                            if (sheet.Cells[i, Amount].Value != null)
                            {
                                strsamount1 = sheet.Cells[i, Amount].Value.ToString().Trim();
                            }
                            sprice1 = "";
                            if (sheet.Cells[i, Price_SS].Value != null)
                            {
                                sprice1 = sheet.Cells[i, Price_SS].Value.ToString().Trim();
                                if (regInt.IsMatch(sprice1))
                                {
                                    // Numeric prices are rewritten with two decimals, for example
                                    // "12.5" becomes "12.50" and "-3" becomes "-3.00".
                                    sprice1 = Convert.ToDouble(sprice1).ToString("0.00");
                                }
                            }
                            strsunit_SH = "";
                            if (sheet.Cells[i, Unit_SH].Value != null)
                            {
                                strsunit_SH = sheet.Cells[i, Unit_SH].Value.ToString().Trim();
                            }

                            strsamount_SH = "";
                            if (sheet.Cells[i, Amount_SH].Value != null)
                            {
                                strsamount_SH = sheet.Cells[i, Amount_SH].Value.ToString().Trim();
                            }
                            ssprice="";
                            if (sheet.Cells[i, Price_SH].Value != null)
                            {
                                ssprice = sheet.Cells[i, Price_SH].Value.ToString().Trim();
                                if (regInt.IsMatch(ssprice))
                                {
                                    ssprice = Convert.ToDouble(ssprice).ToString("0.00");
                                }
                            }

                            sdesc = "";
                            if (sheet.Cells[i, Delta].Value != null)
                            {
                                sdesc = sheet.Cells[i, Delta].Value.ToString().Trim();
                                if (regInt.IsMatch(sdesc))
                                {
                                    sdesc = Convert.ToDouble(sdesc).ToString("0.00");
                                }
                            }
                            sdesc1 = "";
                            if (sheet.Cells[i, Explanation].Value != null)
                            {
                                sdesc1 = sheet.Cells[i, Explanation].Value.ToString().Trim();
                            }
                            if (sdesc1 != "")
                            {
                                // Line breaks in the reason become sentence breaks, for example
                                // "a\r\nb" becomes "a。b。".
                                sdesc1 = trimR(trimR(sdesc1, "\r"), "\n");
                            }

                            // The submitted name is preferred, and the audited name is used when
                            // the submitted cell is empty.
                            strsname = strsname_SS == "" ? strsname1 : strsname_SS;

                            //检查下一个单元格是不是单位工程
                            strNext = "";
                            // Looks ahead at the next row's submitted name so that a unit-project
                            // heading can be recognised from the row above it.
                            if (i + 1 < sheet.Cells.Rows.Count && sheet.Cells[i + 1, Name_SS].Value != null)
                            {
                                strNext = sheet.Cells[i + 1, Name_SS].Value.ToString().Trim();
                            }
                        }
                    }
			
		            // A row with no quantity, price or change on either side is a heading or
		            // filler and is skipped. If it marks a unit-project summary (by serial, name
		            // or the next row's name), the text so far gets the "（一）…" heading and the
		            // item scan stops, leaving iRow on this row.
		            if(strsamount1=="" && sprice1=="" && strsamount_SH=="" && ssprice=="" && sdesc=="")
		            {
		                if (!strText.Contains("单位工程") && !strsname.Contains("单位工程") && !strNext.StartsWith("分部分项工程、单价措施项目"))
		                {
		                    continue;
		                }
		                strContent = "（一）分部分项工程、单价措施项目、税前项目" + strContent + "\n";
    			        break;
                    }
                    // A serial that, once ASCII and full-width brackets are removed, is a
                    // substring of "一二三四五六七八九十" starts a section. For example "（二）" or "二"
                    // qualifies; a bare "二" is padded to "二 " before the name is appended.
                    if (strText != "" && "一二三四五六七八九十".Contains(strText.Replace("(", "").Replace(")", "").Replace("（", "").Replace("）", "")))
                    {
                        if (strText.Length == 1)
                        {
                            strText = strText + " ";
                        }
                        strContent = strContent + (iSerial > 0 ? "\n\n" + strText + strsname : strText + strsname);
                        
                    }else
    		        {
                        // Only rows whose change cell is numeric are counted. Text values are
                        // neither listed nor counted as unchanged.
                        if (regInt.IsMatch (sdesc))
    			        {
                            // With threshold 0, every non-zero change gets a numbered paragraph.
                            // Otherwise only changes whose absolute value is at least the
                            // threshold do, and smaller ones appear only in the totals and lists.
                            if (dThreshold ==0)
                            {
                                if(Convert.ToDouble(sdesc)>0)
                                {
					                iHz++; lHz+=Convert.ToDouble(sdesc);
					                // The flat list entry reads "serial.name：amount" and is
					                // printed later under 数据详情.
					                strList+="\n"+strText+"."+strsname+"："+sdesc;
					                iSerial=iSerial+1;
                                    if (iSerial == 1)
                                    {
                                        strContent = strContent + "\n";
                                    }
					                // An empty or zero submitted quantity is worded as an item
					                // missing from the submission (送审漏项). A non-numeric quantity
					                // throws here and the failure names this row.
					                if (strsamount1=="" || Convert.ToDouble(strsamount1)==0)
					                {
						                strContent += "\n" + iSerial +"、"+ strsname + "：送审漏项；审核工程量为"+strsamount_SH+strsunit_SH+"，审核单价"+ssprice+"元/"+strsunit_SH+"。此项核增"+ sdesc +"元。";
					                }
					                else
					                {
						                strContent += "\n" + iSerial +"、"+ strsname +"：送审工程量"+ strsamount1 +strsunit1+"，送审单价"+ sprice1 +"元/" + strsunit1 + "；审核工程量为" + strsamount_SH + strsunit_SH + "，审核单价" + ssprice +"元/"+strsunit_SH+ "。此项核增" + sdesc + "元。";
					                }
					                if (sdesc1 != "")
					                {
						                strContent += "核增原因：" + sdesc1;
                                    }

				                }
				                else if(Convert.ToDouble(sdesc)<0)
				                {
					                iHj++; lHj+=Math.Abs(Convert.ToDouble(sdesc));
					                strList1=strList1+"\n"+strText+"."+strsname+"："+sdesc;
					                iSerial=iSerial+1;
                                    if (iSerial == 1)
                                    {
                                        strContent = strContent + "\n";
                                    }
					                // An empty or zero audited quantity is worded as an audited
					                // quantity of 0, shown with the submitted unit.
					                if (strsamount_SH=="" || Convert.ToDouble(strsamount_SH)==0)
					                {
						                strContent += "\n" + iSerial + "、" + strsname + "：送审工程量" + strsamount1 + strsunit1 + "，送审单价" + sprice1 + "元/" + strsunit1 + "；审核工程量为0" + strsunit1 + "。" + "此项核减" + Math.Abs(Convert.ToDouble(sdesc)).ToString("0.00") + "元。";
					                }
					                else
					                {
						                strContent += "\n" + iSerial + "、" + strsname + "：送审工程量" + strsamount1 + strsunit1 + "，送审单价" + sprice1 + "元/" + strsunit1 + "；审核工程量为" + strsamount_SH + strsunit_SH + "，审核单价" + ssprice + "元/" + strsunit_SH + "。" + "此项核减" + Math.Abs(Convert.ToDouble(sdesc)).ToString("0.00") + "元。";
					                }
					                if (sdesc1 != "")
					                {
						                strContent += "核减原因：" + sdesc1;
                                    }
                                }
                                else
                                {
                                    // A numeric change of exactly 0 counts as an unchanged item.
                                    iNoChange++;
                                }
                            }
                            else
                            {
                                if (Convert.ToDouble(sdesc) > 0)
                                {
                                    iHz++; lHz += Convert.ToDouble(sdesc);
                                    strList += "\n" + strText + "." + strsname + "：" + sdesc;
                                    // A value equal to the threshold counts as at or above it.
                                    // With threshold 1000, 1000.00 gets a paragraph and 999.99
                                    // goes only to the below-threshold totals.
                                    if (Convert.ToDouble(sdesc) >= dThreshold)
                                    {
                                        // strHz collects just the amounts, one per line, for the
                                        // at-or-above section in the details.
                                        iSumHz++; lSumHz += Convert.ToDouble(sdesc); strHz += "\n" + sdesc;
                                        iSerial = iSerial + 1;
                                        #region
                                        if (iSerial == 1)
                                        {
                                            strContent = strContent + "\n";
                                        }
                                        if (strsamount1 == "" || Convert.ToDouble(strsamount1) == 0)
                                        {
                                            strContent += "\n" + iSerial + "、" + strsname + "：送审漏项；审核工程量为" + strsamount_SH + strsunit_SH + "，审核单价" + ssprice + "元/" + strsunit_SH + "。此项核增" + sdesc + "元。";
                                        }
                                        else
                                        {
                                            strContent += "\n" + iSerial + "、" + strsname + "：送审工程量" + strsamount1 + strsunit1 + "，送审单价" + sprice1 + "元/" + strsunit1 + "；审核工程量为" + strsamount_SH + strsunit_SH + "，审核单价" + ssprice + "元/" + strsunit_SH + "。此项核增" + sdesc + "元。";
                                        }
                                        if (sdesc1 != "")
                                        {
                                            strContent += "核增原因：" + sdesc1;
                                        }
                                        #endregion

                                    }
                                    else
                                    {
                                        iSumHz1++; lSumHz1 += Convert.ToDouble(sdesc);
                                        strHz1 = strHz1 + "\n" + sdesc;
                                    }
                                }
                                else if (Convert.ToDouble(sdesc) < 0)
                                {
                                    iHj++; lHj += Math.Abs(Convert.ToDouble(sdesc));
                                    strList1 = strList1 + "\n" + strText + "." + strsname + "：" + sdesc;
                                    // Decreases are compared by absolute value, for example -1500
                                    // with threshold 1000 is detailed and adds 1500 to lSumHj.
                                    if (Math.Abs(Convert.ToDouble(sdesc)) >= dThreshold)
                                    {
                                        iSumHj++; lSumHj += Math.Abs(Convert.ToDouble(sdesc)); strHj = strHj + "\n" + sdesc;
                                        iSerial = iSerial + 1;
                                        #region
                                        if (iSerial == 1)
                                        {
                                            strContent = strContent + "\n";
                                        }
                                        if (strsamount_SH == "" || Convert.ToDouble(strsamount_SH) == 0)
                                        {
                                            strContent += "\n" + iSerial + "、" + strsname + "：送审工程量" + strsamount1 + strsunit1 + "，送审单价" + sprice1 + "元/" + strsunit1 + "；审核工程量为0。" + "此项核减" + Math.Abs(Convert.ToDouble(sdesc)).ToString("0.00") + "元。";
                                        }
                                        else
                                        {
                                            strContent += "\n" + iSerial + "、" + strsname + "：送审工程量" + strsamount1 + strsunit1 + "，送审单价" + sprice1 + "元/" + strsunit1 + "；审核工程量为" + strsamount_SH + strsunit_SH + "，审核单价" + ssprice + "元/" + strsunit_SH + "。" + "此项核减" + Math.Abs(Convert.ToDouble(sdesc)).ToString("0.00") + "元。";
                                        }
                                        if (sdesc1 != "")
                                        {
                                            strContent += "核减原因：" + sdesc1;
                                        }
                                        #endregion
                                    }
                                    else
                                    {
                                        iSumHj1++; lSumHj1 += Math.Abs(Convert.ToDouble(sdesc)); strHj1 = strHj1 + "\n" + sdesc;
                                    }
                                }
                                else
                                {
                                    iNoChange++;
                                }
                            }
    			        }	
		            }
		        }
		        // strsname is the name from the last row read: the summary row when the scan
		        // stopped there, or the row before 合计. The block then scans every row below iRow
		        // to the end of the sheet for unit-project summary lines.
		        if (strsname.Contains ("单位工程"))
		        {
                    // Labels exist for nine summary lines; a tenth line with a numeric non-zero
                    // change would index past this array and fail the whole report.
                    string[] arrCount = new string[] { "（二）", "（三）", "（四）", "（五）", "（六）", "（七）", "（八）", "（九）", "（十）" };
			        Count1=0;
			        for (int j = iRow + 1; j < sheet.Cells.Rows.Count; j++)
                    {
				        if (sheet.Cells[j,Name_SS].Value!=null)
				        {
				            strsname_SS = sheet.Cells[j,Name_SS].Value.ToString().Trim();
				        }else
				        {
				            strsname_SS="";
				        }
				        if (sheet.Cells[j,Name_SH].Value!=null)
				        {
				            strsname1 = sheet.Cells[j,Name_SH].Value.ToString().Trim();
				        }else
				        {
				            strsname1="";
				        }
				
				        strsname=strsname_SS == "" ? strsname1 : strsname_SS;
				        // Lines for 分部分项工程, the exact name 总价 and 净核增 are left out; any name
				        // containing 总价措施项目 is shortened to that phrase.
				        if (strsname.Contains ("分部分项工程")==false && strsname!="总价" && strsname.Contains ("净核增")==false)
				        {
					        if (strsname.Contains ("总价措施项目"))
					        {
							    strsname="总价措施项目";
					        }
					        sdesc="";
				            if (sheet.Cells[j,Delta].Value!=null)
				            {
				                sdesc = sheet.Cells[j,Delta].Value.ToString().Trim();
					            if (regInt.IsMatch (sdesc))
					            {
							        sdesc=Convert.ToDouble(sdesc).ToString("0.00");
					            }
				            }else
				            {
				                sdesc="";
				            }
					        sdesc1="";
				            if (sheet.Cells[j,Explanation].Value!=null)
				            {
				                sdesc1 = sheet.Cells[j,Explanation].Value.ToString().Trim();
				            }else
				            {
				                sdesc1="";
				            }
	                        if( sdesc1!="")
					        {
						        sdesc1=trimR(trimR(sdesc1,"\r"),"\n");
						        // Full stops are removed because the sentence below adds
						        // "，此项核增…元。" straight after the reason.
						        sdesc1=sdesc1.Replace ("。","");
					        }

					        // Only numeric non-zero changes produce a line and use up a label;
					        // zero or text changes are passed over.
					        if (regInt.IsMatch(sdesc))
					        {
					            strText = "\n";
							    if (Convert.ToDouble(sdesc)>0)
							    {
							        strContent = strContent + strText + arrCount[Count1] + strsname + "：" + sdesc1 + "，此项核增" + sdesc + "元。";
								    Count1++;
							    }
							    else if (Convert.ToDouble(sdesc)<0 )
							    {
							        strContent = strContent + strText + arrCount[Count1] + strsname + "：" +  sdesc1 + "，此项核减" +  Math.Abs(Convert.ToDouble(sdesc)).ToString("0.00") + "元。";
								    Count1++;
							    }
					        }
				        }
				
			        }
		        }

                #region

                // A 工程 report that never met the unit-project summary row gets a note that the
                // sheet lacks that row.
                if (strBizType == "工程" && !strContent.StartsWith("（一）分部分项工程、单价措施项目、税前项目"))
                {
                    strContent = strContent + "\n\n注意：对比表没有包含单位工程汇总定义行";
                }
			
            // Threshold 0 gives a plain summary; any other threshold adds at-or-above and below
            // splits. The net total is lHz - lHj, for example increases of 300 and decreases of
            // 120 give 合计 180.00.
            if (dThreshold==0)
            {
		        strContent=strContent+"\n\n==================================================";
		        if (strBizType=="工程")
		        {
			        strContent=strContent+"\n分部分项工程、单价措施项目、税前项目汇总";
		        }

			    strContent=strContent+"\n\n一、核增减";
				strContent+="\n\n核减："+lHj.ToString("0.00")+"元";
				strContent+="\n核增："+lHz.ToString("0.00")+"元";
				strContent+="\n合计："+(lHz-lHj).ToString("0.00")+"元";

    
				strContent+="\n\n二、数据详情";
				strContent += "\n\n（一）核减(共" + iHj + "条记录)\n" + strList1;
				strContent += "\n\n（二）核增(共" + iHz + "条记录)\n" + strList;
			}
			else
			{

		        strContent=strContent+"\n\n==================================================";
		        if (strBizType=="工程")
		        {
			        strContent=strContent+"\n分部分项工程、单价措施项目、税前项目汇总";
		        }

			    strContent=strContent+"\n\n一、核增减";
				strContent+="\n\n（一）全部核减："+lHj.ToString("0.00")+"元";
				// The threshold is printed with default double formatting, for example 1000 shows
				// as "1000" and 0.5 as "0.5".
				strContent+="\n核减≥"+dThreshold+"元："+lSumHj.ToString("0.00")+"元";
                strContent += "\n核减＜" + dThreshold + "元：" + lSumHj1.ToString("0.00") + "元";
				strContent+="\n\n（二）全部核增："+lHz.ToString("0.00")+"元";
				strContent+="\n核增≥"+dThreshold+"元："+lSumHz.ToString("0.00")+"元";
                strContent += "\n核增＜" + dThreshold + "元：" + lSumHz1.ToString("0.00") + "元";
                strContent += "\n合计：" + (lHz - lHj).ToString("0.00") + "元";
    
				strContent+="\n\n二、数据详情";
				strContent += "\n\n（一）全部核减(共" + iHj + "条记录)\n" + strList1;
				strContent += "\n\n核减≥"+dThreshold+"元(共"+iSumHj+"条记录)\n"+strHj;
                strContent += "\n\n核减＜" + dThreshold + "元(共" + iSumHj1 + "条记录)\n" + strHj1;
                strContent += "\n\n（二）全部核增(共" + iHz + "条记录)\n" + strList;
                strContent += "\n\n核增≥" + dThreshold + "元(共" + iSumHz + "条记录)\n" + strHz;
                strContent += "\n\n核增＜" + dThreshold + "元(共" + iSumHz1 + "条记录)\n" + strHz1;
			}

                // Rows with a numeric change of exactly 0, counted in the item scan;
                // summary-section rows are not included.
                strContent = strContent + "\n\n（三）没有增减：共" + iNoChange + "条记录\n";
                // When both totals are zero, a note advises rebuilding the sheet from the correct
                // template, since a layout problem can also produce zeros.
                if (lHj == 0 && lHz == 0)
                {
                    strContent = strContent + "\n\n核增/核减为0，如果与事实不符，可能是因为您上传的对比表格式出现异常，请从[博奥工具-模板下载]下载正确的模板，制作新的对比表后再上传。";
                }
                #endregion   
		
		        // The caller replaces this status text with strContent on success.
		        strResult="处理成功！";
                iResult = 1;
                #endregion
            }
            catch (Exception e)
            {
                iResult = -1;
                strResult = e.Message;
                // Once the row loop has started, the 1-based row is added after a "<br>", for
                // example index 9 becomes 第10行. ProcessRequest then shows it on its own line.
                if (iRow >= 4)
                {
                    strResult = strResult + "<br>错误在第" + (iRow + 1) + "行";
                }
            }

            return iResult;
        }


        /// <summary>
        /// Returning false makes ASP.NET create a new handler instance for each request.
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
