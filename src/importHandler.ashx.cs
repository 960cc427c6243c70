/*
 * Takes uploaded files, saves each under the History folder with a timestamp suffix, and pulls
 * summary fields from it according to its name. A name containing 审核报告 is read as a Word report
 * through Aspose.Words, a name containing 定案单 as a one-sheet Excel file through Aspose.Cells, and
 * any other name as a task workbook. The three kinds share the slot arrays nTypes, nResults and
 * strDatas at indexes 0, 1 and 2, so a later file of the same kind overwrites an earlier one.
 * After all files are read, the slots are joined into one text reply; any exception instead yields
 * a -1 reply naming the file. The finally block deletes the saved copies and ends the response.
 */
using System;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;  // 正则表达式
using System.Web;
using System.Web.UI;
using System.Data.SqlClient;
using Aspose.Cells;     // 读取Excel文件要用到的类

namespace ProjectSum
{
    public class importHandler : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            context.Response.ClearContent();
            // 使HttpResponse.Write的输出为utf-8格式，从而可以打印汉字
            context.Response.ContentType = "text/plain";
            context.Response.Charset = "UTF-8";
            string strName = null;      // 文件名
            string strCurFile = null;   // 文件位置
            int[] nTypes = { 0, 0, 0 }; // 文件类型，1审核报告，2定案单，3其它
            // nResults holds 1 for each slot whose file gave data and 0 when nothing matched;
            // strDatas holds either the |-joined fields or a message.
            int[] nResults = { 0, 0, 0 };
            string[] strDatas = { "", "", "" };
            // nCount stays 1 on success and is set to -1 in the catch; it leads the reply, before
            // $$$.
            int nCount = 1;
            // strTag holds the last paragraph or cell text examined, and the catch appends it to
            // errors from report files.
            string res = "", strTag = "";        // 返回结果
            ArrayList files = new ArrayList();
            try
            {
                // 逐个文件处理
                for (int f = 0; f < context.Request.Files.Count; ++f)
                {
                    HttpPostedFile hpf = context.Request.Files[f];
                    strName = Path.GetFileName(hpf.FileName);

                    // 保存上传的文件
                    string strFilename = strName.Substring(0, strName.LastIndexOf('.'));
                    // The name is split at its last dot, so "x.v2.docx" gives "x.v2" and ".docx",
                    // and the timestamp goes between the two parts.
                    string strExtname = strName.Substring(strName.LastIndexOf('.')).ToLower();
                    string strDate = string.Format("{0:yyyyMMddHHmmss}", System.DateTime.Now);
                    strCurFile = ToolKit.getBaseDir() + @"History\" + strFilename + "_" + strDate + strExtname;
                    // The path is recorded before SaveAs so that the finally block can delete the
                    // file even if parsing throws later.
                    files.Add(strCurFile);
                    hpf.SaveAs(strCurFile);

                    // 读取审核报告
                    string strXMBH = "", strYWLB = "", strBSDW = "";
                    string strWTRQ = "", strSSJE = "", strSDJE = "", strJKLR = "", strZJGS = "", strGCMC = "";
                    bool bIsFby = false;
                    // The kind is chosen by a substring of the file name, tested in this order:
                    // 审核报告, then 定案单, and otherwise the task kind.
                    if (strName.Contains("审核报告"))
                    {
                        nTypes[0] = 1; // 设置文件类型

                        #region 读取基本信息
                        Aspose.Words.Document doc = new Aspose.Words.Document(strCurFile);
                        for (int s = 0; s < doc.Sections.Count; ++s)
                        {
                            for (int i = 0; i < doc.Sections[s].Body.Paragraphs.Count; ++i)
                            {
                                if (doc.Sections[s].Body.Paragraphs[i].Range.Text.ToString().Trim() != "\r")
                                {
                                    // strTag is the trimmed paragraph text without \r; most
                                    // branches below match a label prefix such as 项目编号： and keep
                                    // what follows it.
                                    strTag = doc.Sections[s].Body.Paragraphs[i].Range.Text.ToString().Trim().Replace("\r", "");

                                    #region 遍历每个段落

                                    // 造价公司
                                    if (strTag == "造价咨询报告")
                                    {
                                        // 这个字段需要跨几行搜索
                                        for (int j = i - 1; j >= 0; --j)
                                        {
                                            strTag = doc.Sections[s].Body.Paragraphs[j].Range.Text.ToString().Trim().Replace("\r", "").Replace(" ", "");
                                            if (strTag != "")
                                                break;
                                        }
                                        // Walking back from the heading finds the nearest
                                        // non-blank paragraph, with spaces removed. If i is 0 the
                                        // loop never runs and the heading itself is kept; if every
                                        // earlier paragraph is blank, strZJGS stays empty for a
                                        // later match.
                                        if (strZJGS == "")
                                            strZJGS = strTag;
                                    }
                                    else if (strTag.StartsWith("项目编号："))
                                    {
                                        // For most fields the first match wins, so a later 项目编号 or
                                        // 报告编号 line is ignored once strXMBH is set.
                                        if (strXMBH == "")
                                            strXMBH = strTag.Replace("项目编号：", "");
                                    }
                                    else if (strTag.StartsWith("报告编号："))
                                    {
                                        if (strXMBH == "")
                                            strXMBH = strTag.Replace("报告编号：", "");
                                    }
                                    else if (strTag.StartsWith("业务类别："))
                                    {
                                        if (strYWLB == "")
                                            strYWLB = strTag.Replace("业务类别：", "");
                                    }
                                    else if (strTag.StartsWith("业务类型："))
                                    {
                                        if (strYWLB == "")
                                            strYWLB = strTag.Replace("业务类型：", "");
                                    }
                                    else if (strTag.Contains("分部分项工程"))  // 如果有“分部分项工程”说明是房建

                                        bIsFby = true;
                                    else if (strTag.StartsWith("项目名称："))  // 项目名称
                                    {
                                        if (strGCMC == "")
                                            strGCMC = strTag.Replace("项目名称：", "");
                                    }
                                    else if (strTag.StartsWith("工程名称："))  // 项目名称
                                    {
                                        if (strGCMC == "")
                                            strGCMC = strTag.Replace("工程名称：", "");
                                    }
                                    else if (strTag.StartsWith("建设单位："))  // 报送单位
                                    {
                                        // Unlike most fields, strBSDW is overwritten by each 建设单位
                                        // or 采购单位 line, so the last such line counts; the listed
                                        // prefixes are stripped from the value.
                                        strBSDW = strTag.Replace("建设单位：", "").Replace("广西壮族自治区", "").Replace("广西华盛集团", "").Replace("广西", "");
                                    }
                                    else if (strTag.StartsWith("采购单位："))  // 报送单位
                                    {
                                        strBSDW = strTag.Replace("采购单位：", "").Replace("广西壮族自治区", "").Replace("广西华盛集团", "").Replace("广西", "");
                                    }
                                    else if (strTag.StartsWith("委托日期："))    // 委托日期
                                    {
                                        strWTRQ = strTag.Replace("委托日期：", "");
                                        // A value shaped like YY年M月D日 becomes YY-M-D before
                                        // padding, and one ending in 月 becomes YY-M.
                                        if (strWTRQ.EndsWith("月"))
                                            strWTRQ = strWTRQ.Replace("年", "-").Replace("月", "");
                                        else if (strWTRQ.EndsWith("日"))
                                            strWTRQ = strWTRQ.Replace("年", "-").Replace("月", "-").Replace("日", "");
                                        string[] nums = strWTRQ.Split('-');
                                        // A two-digit year gets a "20" prefix.
                                        if (nums[0].Length == 2)
                                            nums[0] = "20" + nums[0];
                                        for (int j = 1; j < nums.Length; ++j)
                                            nums[j] = ("00" + nums[j]).Substring(nums[j].Length);
                                        strWTRQ = nums[0];
                                        for (int j = 1; j < nums.Length; ++j)
                                            strWTRQ = strWTRQ + "-" + nums[j];
                                    }
                                    else if (strTag.StartsWith("二") && strTag.Contains("年")
                                        && strTag.Contains("月") && strTag.Contains("日"))    // 送审日期
                                    {
                                        // This handles a date written in Chinese numerals.
                                        // Substring(2) drops the first two characters, and the
                                        // remaining year text is looked up in sy, where index i
                                        // gives the digits i+22 after "20". Month and day map to
                                        // their index in sm plus one, so 十二 gives 12. Text that is
                                        // absent gives IndexOf -1, which yields 21 for the year
                                        // and 0 for month or day.
                                        string[] sy = { "二二", "二三", "二四", "二五", "二六", "二七", "二八", "二九" };
                                        string[] sm = { "一", "二", "三", "四", "五", "六", "七", "八", "九", "十", 
                                                        "十一", "十二", "十三", "十四", "十五", "十六", "十七", "十八", "十九", "二十",
                                                        "二十一", "二十二", "二十三", "二十四", "二十五", "二十六", "二十七", "二十八", "二十九", "三十", "三十一"};
                                        strTag = strTag.Substring(2).Replace("年", "-").Replace("月", "-").Replace("日", "");
                                        string[] stags = strTag.Split('-');
                                        string nums = "20";
                                        nums += System.Array.IndexOf(sy, stags[0]) + 22;
                                        stags[1] = (System.Array.IndexOf(sm, stags[1]) + 1).ToString();
                                        stags[2] = (System.Array.IndexOf(sm, stags[2]) + 1).ToString();
                                        stags[1] = ("00" + stags[1]).Substring(stags[1].Length);
                                        stags[2] = ("00" + stags[2]).Substring(stags[2].Length);
                                        strJKLR = nums + "-" + stags[1] + "-" + stags[2];
                                    }
                                    else if (strTag.Contains("送审") && strTag.Contains("审定") && strTag.Contains("净核"))
                                    {
                                        #region 取送审金额
                                        // The code cuts from 送审 to the first 元 after it and keeps
                                        // only digits, commas and dots, so 送审金额1,234.50元 gives
                                        // 1,234.50. Because strTag now starts at 送审, the 审定 search
                                        // runs on that remainder. A missing 元 throws, and the
                                        // throw ends the whole request through the catch.
                                        int j1 = strTag.IndexOf("送审");
                                        strTag = strTag.Substring(j1);
                                        int j2 = strTag.IndexOf("元");
                                        if (j2 < 0)
                                            throw new Exception("查找送审金额遇到意外错误");
                                        strSSJE = Regex.Replace(strTag.Substring(0, j2 + 1), @"[^0-9,.]+", "");
                                        #endregion 取送审金额

                                        #region 取审定金额
                                        j1 = strTag.IndexOf("审定");
                                        strTag = strTag.Substring(j1);
                                        j2 = strTag.IndexOf("元");
                                        if (j2 < 0)
                                            throw new Exception("查找审定金额遇到意外错误");
                                        strSDJE = Regex.Replace(strTag.Substring(0, j2 + 1), @"[^0-9,.]+", "");
                                        #endregion 取审定金额
                                    }
                                    #endregion 遍历每个段落
                                }
                            }
                            // Once all nine fields are filled, later sections are skipped; within
                            // a section every paragraph is still visited.
                            if (strXMBH != "" && strYWLB != "" && strGCMC != "" && strBSDW != ""
                                && strWTRQ != "" && strSSJE != "" && strSDJE != "" && strJKLR != "" && strZJGS != "")
                                break;
                        }
                        #endregion 读取基本信息

                        #region 遍历完后，对信息进行修正
                        // When no paragraph contains 分部分项工程, a non-empty business type gets the
                        // 货物采购 prefix.
                        if (!bIsFby && strYWLB != "")
                            strYWLB = "货物采购" + strYWLB;
                        #endregion 遍历完后，对信息进行修正

                        // The file is reported as unmatched only when all nine fields are empty;
                        // otherwise the fields are joined with | in a fixed order, blank ones
                        // included.
                        if (strXMBH == "" && strYWLB == "" && strGCMC == "" && strBSDW == ""
                            && strWTRQ == "" && strSSJE == "" && strSDJE == "" && strJKLR == "" && strZJGS == "")
                        {
                            nResults[0] = 0;
                            strDatas[0] = "找不到匹配信息";
                        }
                        else
                        {
                            nResults[0] = 1;
                            strDatas[0] = strXMBH + "|" + strYWLB + "|" + strGCMC + "|"
                            + strBSDW + "|" + strWTRQ + "|" + strSSJE + "|" + strSDJE + "|"
                            + strJKLR + "|" + strZJGS;
                        }
                    }
                    // 读取定案单
                    else if (strName.Contains("定案单"))
                    {
                        nTypes[1] = 1; // 设置文件类型
                        Workbook book = new Workbook(strCurFile);
                        // Any sheet count other than one throws, which turns the whole reply into
                        // an error.
                        if (book.Worksheets.Count != 1)
                            throw new Exception("定案单文件应该只有1页");
                        Worksheet sheet = book.Worksheets[0];
                        int nCol_Ssje = -1, nCol_Sdje = -1, nRow_Hj = -1;
                        int nRow_Gcmc = -1, nCol_Gcmc = -1;

                        #region 遍历Excel表格，找到几个要用到的值
                        // Every cell is scanned until five positions are known: the columns
                        // holding 送审造价 and 审定造价, a row holding 合计, and the first cell whose text
                        // starts with one of the name labels. A later 合计 cell replaces the row
                        // until the loop stops.
                        for (int i = 0; i < sheet.Cells.Rows.Count; ++i)
                        {
                            for (int j = 0; j < sheet.Cells.Columns.Count; ++j)
                            {
                                if (sheet.Cells[i, j].Value == null)
                                    continue;
                                strTag = sheet.Cells[i, j].Value.ToString().Trim().Replace(" ", "");
                                if (strTag.Contains("送审造价"))
                                    nCol_Ssje = j;
                                else if (strTag.Contains("审定造价"))
                                    nCol_Sdje = j;
                                else if (strTag.Contains("合计"))
                                    nRow_Hj = i;
                                else if (strTag.StartsWith("工程名称"))
                                {
                                    if (nRow_Gcmc == -1 && nCol_Gcmc == -1)
                                    {
                                        nCol_Gcmc = j;
                                        nRow_Gcmc = i;
                                    }
                                }
                                else if (strTag.StartsWith("项目名称"))
                                {
                                    if (nRow_Gcmc == -1 && nCol_Gcmc == -1)
                                    {
                                        nCol_Gcmc = j;
                                        nRow_Gcmc = i;
                                    }
                                }

                                #region 综合
                                else if (strTag.StartsWith("工程项目名称"))
                                {
                                    if (nRow_Gcmc == -1 && nCol_Gcmc == -1)
                                    {
                                        nCol_Gcmc = j;
                                        nRow_Gcmc = i;
                                    }
                                }
                                #endregion 综合
                            }
                            if (nCol_Ssje != -1 && nCol_Sdje != -1 && nRow_Hj != -1 && nCol_Gcmc != -1 && nRow_Gcmc != -1)
                                break;
                        }
                        #endregion 遍历Excel表格，找到几个要用到的值

                        #region 读取值
                        if (nCol_Ssje == -1 || nCol_Sdje == -1 || nRow_Hj == -1 || nCol_Gcmc == -1 || nRow_Gcmc == -1)
                        {
                            nResults[1] = 0;
                            strDatas[1] = "找不到匹配信息，请检查定案单";
                        }
                        else
                        {
                            nResults[1] = 1;
                            // The totals are read where the 合计 row meets each amount column and
                            // are formatted with two decimals, so 1234.5 becomes 1234.50.
                            strSSJE = Convert.ToDouble(sheet.Cells[nRow_Hj, nCol_Ssje].Value.ToString().Trim()).ToString("0.00");
                            strSDJE = Convert.ToDouble(sheet.Cells[nRow_Hj, nCol_Sdje].Value.ToString().Trim()).ToString("0.00");
                            strGCMC = sheet.Cells[nRow_Gcmc, nCol_Gcmc].Value.ToString().Trim();
                            // When the name cell carries its own label, with a full-width or ASCII
                            // colon, the label is removed; otherwise the name is read from the
                            // cell directly below.
                            if (strGCMC.StartsWith("项目名称：") || strGCMC.StartsWith("项目名称:"))
                                strGCMC = strGCMC.Replace("项目名称：", "").Replace("项目名称:", "");
                            else if (strGCMC.StartsWith("工程名称：") || strGCMC.StartsWith("工程名称:"))
                                strGCMC = strGCMC.Replace("工程名称：", "").Replace("工程名称:", "");
                            else if (strGCMC.StartsWith("工程项目名称：") || strGCMC.StartsWith("工程项目名称:"))
                                strGCMC = strGCMC.Replace("工程项目名称：", "").Replace("工程项目名称:", "");
                            else
                            {
                                strGCMC = sheet.Cells[nRow_Gcmc + 1, nCol_Gcmc].Value.ToString().Trim();
                            }
                            strDatas[1] = strSSJE + "|" + strSDJE + "|" + strGCMC;
                        }
                        #endregion 读取值
                    }
                    // 读取任务文件，任务名+总金额    
                    else
                    {
                        nTypes[2] = 1; // 设置文件类型
                        Workbook book = new Workbook(strCurFile);
                        nResults[2] = 1;
                        string res1 = "";
                        // The sheet count decides the business type, since fewer than 5 sheets
                        // adds the 货物采购 prefix. 招标控制价 in the file name selects the budget-review
                        // label over the settlement-review label.
                        if (book.Worksheets.Count < 5)
                        {
                            if (strName.Contains("招标控制价"))
                                res1 = "招标控制价|货物采购预算审核";
                            else
                                res1 = "项目结算书|货物采购结算审核";
                        }
                        else
                        {
                            if (strName.Contains("招标控制价"))
                                res1 = "招标控制价|预算审核";
                            else
                                res1 = "项目结算书|结算审核";
                        }
                        // The slot holds the sheet count, the document label and the business
                        // type; for example, a six-sheet settlement file gives 6|项目结算书|结算审核.
                        strDatas[2] = book.Worksheets.Count + "|" + res1;
                    }
                }

                // 返回结果
                res = nTypes[0] + "$$" + nResults[0] + "$$" + strDatas[0];
                // Slots are joined with ##, and each slot's type, result and data are joined with
                // $$. A kind that was not uploaded appears as 0$$0$$ with empty data, and the
                // whole reply is prefixed with 1$$$.
                for (int i = 1; i < nTypes.Length; ++i)
                    res += "##" + nTypes[i] + "$$" + nResults[i] + "$$" + strDatas[i];
                context.Response.Write(nCount + "$$$" + res);
            }
            catch (Exception ex)
            {
                nCount = -1;
                res = "文件“" + strName + "”处理失败。\n原因：" + ex.Message;
                // For report files, the reply also shows the text being parsed when the error
                // occurred.
                if (strName.Contains("审核报告") && strTag != "") res = res + "，内容：" + strTag;
                context.Response.Write(nCount + "$$$" + res);
            }
            finally
            {
                // The saved copies are removed whether parsing succeeded or failed, so they are
                // not left in History.
                for (int i = 0; i < files.Count; ++i)
                {
                    if (File.Exists(files[i].ToString()))
                        File.Delete(files[i].ToString());
                }
                context.Response.End();
            }
        }

        public bool IsReusable
        {
            // A false value makes ASP.NET create a new handler instance for each request.
            get { return false; }
        }
    }
}
