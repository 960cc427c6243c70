/*
 * Collects static helpers for the web application: the site directory, serial numbers and
 * operation records through SqlAccess, mail, session and browser checks, amounts in words, update
 * parameters and fee formulas. Most of the file reads cost spreadsheets with Aspose.Cells.
 * SlimBoaoRpt and SlimMelnezoRpt check each named sheet's header and turn its heading and item
 * rows into a table built by newBoaoTable. SlimMelnezoRpt hands sheets in the other layout over to
 * SlimBoaoRpt. SlimResultRpt copies a template and writes such a table back out. Failures are
 * mostly returned as -1 with a message rather than thrown.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Net.Configuration;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using DBAccess;

namespace ProjectSum
{
    /// <summary>
    /// 公用工具
    /// </summary>
    public static class ToolKit
    {
        // 网站根目录，以路径分隔符结尾
        public static string getBaseDir()
        {
            // HttpRuntime.AppDomainAppPath is null outside an ASP.NET host, so the application
            // base directory is used there instead.
            string strDir = HttpRuntime.AppDomainAppPath ?? AppDomain.CurrentDomain.BaseDirectory;
            if (!strDir.EndsWith("/") && !strDir.EndsWith("\\"))
            {
                strDir += System.IO.Path.DirectorySeparatorChar;
            }
            return strDir;
        }

        // 取表中最大的Serial加1；无记录时为1
        public static string getNewId(string strTable, string strWhere)
        {
            string strValue;
            // strTable and strWhere are appended directly to the SQL text, so strWhere must be
            // empty or start with a space, for example " where Type=1".
            int iResult = new SqlAccess().getValue("select max(Serial) from " + strTable + strWhere, out strValue);
            if (iResult < 0)
            {
                // Unlike most helpers here, a database error is thrown rather than returned.
                throw new Exception(strValue);
            }
            // max(Serial) is NULL on an empty table, which getValue reports as 0, so the result is
            // "1". Otherwise the result is the maximum plus one, so "41" gives "42". A Serial that
            // is not an integer makes Convert.ToInt64 throw.
            return iResult == 0 ? "1" : (Convert.ToInt64(strValue) + 1).ToString();
        }

        // 记录一条操作记录，成功返回1
        public static int OpRec(string strType, int iSerial, string strUserId, string strOp, string strRemark, out string strErr)
        {
            DataTable dt;
            // The insert runs through Retrieve, where Fill executes it and yields no rows, so
            // success gives 0 and is mapped to 1 below. OpTs takes the database server's clock
            // through getdate().
            int iResult = new SqlAccess().Retrieve("insert into OpRec(Type,Serial,Id,Op,Remark,OpTs) values(@p0,@p1,@p2,@p3,@p4,getdate())",
                new object[] { strType, iSerial, strUserId, strOp, strRemark }, out dt, out strErr);
            return iResult < 0 ? iResult : 1;
        }

        // 发送邮件（UTF-8，HTML正文），服务器与发件人见Web.config的system.net/mailSettings；成功返回1
        public static int SendMail(string strTo, string strSubject, string strBody, bool bAttach, string strAttachFile, out string strErr)
        {
            strErr = "";
            try
            {
                using (MailMessage msg = new MailMessage())
                {
                    // MailMessage.To.Add accepts a comma-separated list. A malformed address
                    // throws and is reported as -1.
                    msg.To.Add(strTo);
                    msg.Subject = strSubject;
                    msg.Body = strBody;
                    msg.SubjectEncoding = Encoding.UTF8;
                    msg.BodyEncoding = Encoding.UTF8;
                    msg.IsBodyHtml = true;
                    if (bAttach)
                    {
                        // The attachment opens its file when it is created. Disposing msg at the
                        // end of the using block releases it.
                        msg.Attachments.Add(new Attachment(strAttachFile));
                    }
                    // Mono 不读取 mailSettings 中的 deliveryMethod，按配置设置
                    SmtpSection cfg = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
                    // Host, port and sender still come from the mailSettings defaults that
                    // SmtpClient reads itself.
                    SmtpClient client = new SmtpClient();
                    client.DeliveryMethod = cfg.DeliveryMethod;
                    client.PickupDirectoryLocation = cfg.SpecifiedPickupDirectory.PickupDirectoryLocation;
                    client.Send(msg);
                }
                return 1;
            }
            catch (Exception ex)
            {
                strErr = ex.Message;
                return -1;
            }
        }

        // 是否手机浏览器
        public static bool MobileBrowserDetect()
        {
            string strAgent = HttpContext.Current.Request.UserAgent ?? "";
            // A missing user agent becomes an empty string and gives false. Any case-insensitive
            // substring match counts, so an agent containing "Mobile" anywhere is treated as
            // mobile.
            return Regex.IsMatch(strAgent, "iphone|ipod|android|windows phone|mobile|blackberry|symbian|ucweb|midp|opera mini", RegexOptions.IgnoreCase);
        }

        // 金额转人民币大写，如 1234.56 → 壹仟贰佰叁拾肆元伍角陆分，0 → 零元整
        public static string ConvertToRMB(string strAmount)
        {
            string[] digit = { "零", "壹", "贰", "叁", "肆", "伍", "陆", "柒", "捌", "玖" };
            string[] unit = { "", "拾", "佰", "仟" };
            string[] section = { "", "万", "亿", "万亿" };
            // The sign is dropped and the amount is rounded to fen, so "-1234.567" gives lYuan
            // 1234 and iFen 57. Rounding a decimal here is banker's rounding, so 0.125 becomes
            // 0.12. Text that is not a number throws.
            decimal dAmount = Math.Round(Math.Abs(Convert.ToDecimal(strAmount)), 2);
            long lYuan = (long)Math.Floor(dAmount);
            int iFen = (int)((dAmount - lYuan) * 100);
            StringBuilder sb = new StringBuilder();
            bool bZero = false;
            string strYuan = lYuan.ToString();
            // Digits are read from the most significant. pos is the power of ten: pos % 4 picks 拾,
            // 佰 or 仟 within a four-digit group, and pos / 4 picks the group word on the group's
            // last digit. With four group words, integer parts of up to 16 digits are covered.
            for (int i = 0; i < strYuan.Length; i++)
            {
                int pos = strYuan.Length - 1 - i;
                int d = strYuan[i] - '0';
                // A zero is not written immediately. bZero remembers a run of zeros so that a
                // single 零 goes before the next non-zero digit, and trailing zeros write nothing.
                // For example, 1005 gives 壹仟 and then 零伍, which makes 壹仟零伍.
                if (d == 0)
                {
                    bZero = true;
                }
                else
                {
                    if (bZero && sb.Length > 0)
                    {
                        sb.Append("零");
                    }
                    bZero = false;
                    sb.Append(digit[d]).Append(unit[pos % 4]);
                }
                // The group word is added only when the group's digits up to here are not all
                // zero. For example, 10000 gives 壹万, while 100000000 gives 壹亿 with no 万, because
                // the digits 0000 before the final position trim to empty.
                if (pos % 4 == 0 && pos > 0 && strYuan.Substring(Math.Max(0, i - 3), Math.Min(4, i + 1)).Trim('0').Length > 0)
                {
                    sb.Append(section[pos / 4]);
                }
            }
            if (lYuan > 0)
            {
                sb.Append("元");
            }
            // An amount with no fen ends in 整. A zero amount leaves the builder empty and becomes
            // 零元整.
            if (iFen == 0)
            {
                return (sb.Length > 0 ? sb.ToString() : "零元") + "整";
            }
            // When there are yuan but no jiao, 零 takes the jiao place: 1.05 gives 壹元零伍分. Below one
            // yuan no 零 is written: 0.05 gives 伍分.
            if (iFen / 10 > 0)
            {
                sb.Append(digit[iFen / 10]).Append("角");
            }
            else if (lYuan > 0)
            {
                sb.Append("零");
            }
            // A zero fen writes nothing and no 整 is added, so 1.50 gives 壹元伍角.
            if (iFen % 10 > 0)
            {
                sb.Append(digit[iFen % 10]).Append("分");
            }
            return sb.ToString();
        }

        // 多行单元格的第一行
        public static string get1stLine(string strText)
        {
            // Null gives "". Both \n and \r\n line ends work because the trailing \r is trimmed,
            // so "A\r\nB" gives "A".
            return (strText ?? "").Split('\n')[0].TrimEnd('\r');
        }

        // 页面方法、处理程序不经过页面的Page_Load，自行检查登录：strGroup为null时须已登录，否则须属于该组
        public static bool Allowed(string strGroup)
        {
            // Session is null for handlers that take no session state, and that counts as not
            // logged in. The group comparison is exact and case-sensitive.
            object group = HttpContext.Current.Session == null ? null : HttpContext.Current.Session["IDGROUP"];
            return group != null && (strGroup == null || (string)group == strGroup);
        }

        // 页面送来的修改内容（列='值',列='值'，值中的单引号写作''）改为带参数的set子句：列=@p0,列=@p1...
        // 列名须是strCols（逗号分隔）中的一个，值依次加入values；格式不符返回null
        public static string SetClause(string strSet, string strCols, ArrayList values)
        {
            StringBuilder sb = new StringBuilder();
            int iEnd = 0;
            // \G makes each match start where the previous one ended, so the matches must cover
            // strSet from its start with nothing skipped. Each match is a word column, '=', a
            // quoted value in which '' stands for a quote, and then a comma or the end of the
            // text.
            foreach (Match m in Regex.Matches(strSet ?? "", @"\G\s*(\w+)\s*=\s*'((?:[^']|'')*)'\s*(?:,|$)"))
            {
                // Column names must match exactly, so strCols must not have spaces around its
                // commas.
                if (Array.IndexOf(strCols.Split(','), m.Groups[1].Value) < 0)
                {
                    return null;
                }
                // Numbering continues from values.Count, so values may already hold earlier
                // parameters. With one value already present, "Name='O''Hara',Memo=''" gives
                // Name=@p1,Memo=@p2 and adds O'Hara and an empty string.
                sb.Append(sb.Length > 0 ? "," : "").Append(m.Groups[1].Value).Append("=@p").Append(values.Count);
                values.Add(m.Groups[2].Value.Replace("''", "'"));
                iEnd = m.Index + m.Length;
            }
            // Returns null when nothing matched, or when text is left after the last match; a null
            // strSet also gives null. Values added before a rejected column stay in values.
            return sb.Length > 0 && iEnd == strSet.Length ? sb.ToString() : null;
        }

        // 咨询费计算公式（不带=）；result为费用，formulaX为代入数值的公式；不按公式计费时返回""
        public static string getCostFormula(string strOwner, string strBizType, double dSubmit, double dApprove, string strBillPlan, string strColSubmit, string strColApprove, int iRow, out string result, out string formulaX)
        {
            result = "";
            formulaX = "";
            // Only bill plan "1" is charged by formula. Any other plan returns "" and leaves both
            // outputs empty.
            if (strBillPlan != "1")
            {
                return "";
            }
            // 按合同条款（DReport.getSpecLaw/getCommonLaw）：{0}为送审造价，{1}为审定造价
            string strFormat;
            double dCost;
            // && binds tighter than ||, so each pair of owners has its own threshold on the
            // submitted amount: 200,000 for the first pair and 1,000,000 for the second.
            if ((strOwner == "weltarel" || strOwner == "金港服饰有限责任公司") && dSubmit < 200000
                || (strOwner == "鹿州监狱" || strOwner == "石榴河农工商有限责任公司") && dSubmit < 1000000)
            {
                return "";      //20万以下每单500元；鹿州监狱100万以下按其自己的合同
            }
            // The branches are tested in order, so the first one that matches decides the formula;
            // {0} and {1} are filled in at the end.
            if (strBizType == "预算审核")
            {
                strFormat = "{0}*0.003";
                dCost = dSubmit * 0.003;
            }
            else if (strBizType == "货物采购预算审核")
            {
                strFormat = "{0}*0.0025";
                dCost = dSubmit * 0.0025;
            }
            else if (strBizType == "结算审核" && dApprove <= 10000000)
            {
                // Example: submitted 1,000,000 and approved 900,000 give 2700 + 4000 = 6700.
                strFormat = "{1}*0.003+({0}-{1})*0.04";
                dCost = dApprove * 0.003 + (dSubmit - dApprove) * 0.04;
            }
            else if (strBizType == "结算审核")
            {
                // Example: submitted 12,000,000 and approved 11,000,000 give 30000 + 1000 + 40000
                // = 71000.
                strFormat = "10000000*0.003+({1}-10000000)*0.001+({0}-{1})*0.04";
                dCost = 10000000 * 0.003 + (dApprove - 10000000) * 0.001 + (dSubmit - dApprove) * 0.04;
            }
            else if (strBizType == "货物采购结算审核")
            {
                strFormat = "{1}*0.0015+({0}-{1})*0.04";
                dCost = dApprove * 0.0015 + (dSubmit - dApprove) * 0.04;
            }
            else if (strBizType == "计量审计" && strOwner.Contains("mimevo"))
            {
                strFormat = "{0}*0.003*(1-0.7)";
                dCost = dSubmit * 0.003 * (1 - 0.7);
            }
            else
            {
                return "";      //全过程跟踪等由双方商定，不按公式
            }
            // The fee is rounded to two places and formatted with the current culture.
            result = Math.Round(dCost, 2).ToString();
            formulaX = string.Format(strFormat, dSubmit, dApprove);
            // The same template is filled twice. formulaX gets the amounts, so "{0}*0.003" with
            // 500000 gives "500000*0.003". The return value gets cell references built from a
            // column prefix and the row, so prefix "E" with row 12 gives "E12*0.003".
            return string.Format(strFormat, strColSubmit + iRow, strColApprove + iRow);
        }

        // 读取博奥导出表中选中的表格（分部分项工程和单价措施项目清单与计价表）
        // 表头：A1标题合并7或8列，A2工程名称，A3起序号/项目编码/项目名称/计量单位/工程量/金额，F4综合单价，G4合价
        // 序号为空的粗体行为标题，有序号的行为清单项目；小计、合计行不读
        // 标题分两级：后面紧跟标题的标题为单项工程(Part)，其下的标题为分部(SubPart)；只有一级时都为Part
        // Project为“表序号_表名”，Part、SubPart为“序号_名称”，Id为读取顺序；strRptType为表格标题
        public static int SlimBoaoRpt(string strFile, string strSheets, out string strProjName, out string strRptType, out DataTable dt, out string strMsg)
        {
            strProjName = "";
            strRptType = "";
            strMsg = "";
            // The outputs are set before the try, so a failing call still returns an empty table
            // with the full column set. strSheet and iRow live outside the try so the catch can
            // report where reading stopped.
            dt = newBoaoTable();
            string strSheet = "";
            int iRow = -1;
            try
            {
                Aspose.Cells.Workbook wb = new Aspose.Cells.Workbook(strFile);
                // Sheets are named in a comma-separated list and read in that order. Every sheet
                // must pass the same header checks, and one failure aborts the whole call.
                string[] sheets = strSheets.Split(',');
                for (int s = 0; s < sheets.Length; s++)
                {
                    strSheet = sheets[s];
                    // iRow is 0 while the header is checked, so header errors are reported at row
                    // 1. While rows are read it holds the 0-based row, which is reported plus one.
                    iRow = 0;
                    Aspose.Cells.Worksheet ws = wb.Worksheets[strSheet];
                    if (ws == null)
                        throw new Exception("找不到表格" + strSheet);

                    //表头格式检查
                    if (!ws.Cells[0, 0].IsMerged)
                        throw new Exception("文件格式错误，表格标题行错误");
                    // The title in A1 must be a merged range 7 or 8 columns wide; any other width
                    // rejects the sheet.
                    int nMergedFields = ws.Cells[0, 0].GetMergedRange().ColumnCount;
                    if (nMergedFields != 7 && nMergedFields != 8)
                        throw new Exception("文件格式错误，表格标题行错误");
                    if (!BoaoText(ws, 1, 0).Contains("工程名称"))
                        throw new Exception("文件格式错误，A2定位不到工程名称");
                    string[] heads = { "序号", "项目编码", "项目名称", "计量单位", "工程量", "金额" };
                    for (int k = 0; k < heads.Length; k++)
                    {
                        if (!BoaoText(ws, 2, k).Contains(heads[k]))
                            throw new Exception("文件格式错误，" + (char)('A' + k) + "3定位不到" + heads[k]);
                    }
                    if (!BoaoText(ws, 3, 5).Contains("综合") && !BoaoText(ws, 3, 5).Contains("单价"))
                        throw new Exception("文件格式错误，F4定位不到单价");
                    if (!BoaoText(ws, 3, 6).Contains("合价"))
                        throw new Exception("文件格式错误，G4定位不到合价");
                    // The project name and report type come from the first sheet only. The name is
                    // the A2 text after the heading word, with colons and spaces stripped, so
                    // "工程名称：X" gives "X".
                    if (s == 0)
                    {
                        strRptType = BoaoText(ws, 0, 0);
                        strProjName = ws.Cells[1, 0].Value.ToString().Trim();
                        strProjName = strProjName.Substring(strProjName.IndexOf("工程名称") + 4).TrimStart('：', ':', ' ').Trim();
                    }

                    //读取标题行和清单行：{是否标题, 编码, 名称, 单位, 工程量, 综合单价, 合价}
                    ArrayList rows = new ArrayList();
                    // Reading starts at index 4, the fifth row. Item cells that are merged or
                    // empty are skipped.
                    for (int j = 4; j < ws.Cells.Rows.Count; j++)
                    {
                        iRow = j;
                        if (ws.Cells[j, 2].IsMerged || ws.Cells[j, 2].Value == null)
                            continue;
                        string strItem = get1stLine(ws.Cells[j, 2].Value.ToString()).Trim();
                        string strNumber = ws.Cells[j, 0].Value == null ? "" : ws.Cells[j, 0].Value.ToString().Trim();
                        // A row is a heading when column A is empty and the item cell is bold.
                        // Rows without a number that are not bold, rows with an empty item, and
                        // bold subtotal or total headings are dropped.
                        bool bHead = strNumber == "" && ws.Cells[j, 2].GetDisplayStyle().Font.IsBold;
                        if (strItem == "" || (strNumber == "" && !bHead) || (bHead && (strItem.Contains("小计") || strItem.Contains("合计"))))
                            continue;
                        // Each kept row becomes {isHead, code, item, unit, quantity, unit price,
                        // total}. Thousands separators are removed, and headings get no total.
                        rows.Add(new object[] { bHead, BoaoText(ws, j, 1), strItem, BoaoText(ws, j, 3),
                            BoaoText(ws, j, 4).Replace(",", ""), BoaoText(ws, j, 5).Replace(",", ""), bHead ? "" : BoaoText(ws, j, 6).Replace(",", "") });
                    }
                    iRow = -1;

                    // Heading levels are decided in a second pass because each one depends on its
                    // neighbouring kept rows.
                    string strProject = (s + 1) + "_" + strSheet;
                    string strPart = "", strSubPart = "";
                    int nPart = 0, nSubPart = 0;
                    bool bGroup = false; //当前Part下有分部标题
                    for (int k = 0; k < rows.Count; k++)
                    {
                        object[] row = (object[])rows[k];
                        if ((bool)row[0])
                        {
                            bool bPrevHead = k > 0 && (bool)((object[])rows[k - 1])[0];
                            bool bNextHead = k + 1 < rows.Count && (bool)((object[])rows[k + 1])[0];
                            if (bGroup && (bPrevHead || !bNextHead))
                            {
                                strSubPart = (++nSubPart).ToString("000") + "_" + row[2];
                            }
                            else
                            {
                                strPart = (++nPart).ToString("000") + "_" + row[2];
                                strSubPart = "";
                                nSubPart = 0;
                                bGroup = bNextHead;
                            }
                        }
                        // Id continues across sheets as the table's row count plus one. A heading
                        // row carries the Part and SubPart labels it has just set.
                        dt.Rows.Add(dt.Rows.Count + 1, strProject, strPart, strSubPart, row[1], row[2], row[3], row[4], row[5], row[6]);
                    }
                }
                return 1;
            }
            catch (Exception e)
            {
                strMsg = e.Message;
                // The location is appended as HTML for display on a page: the sheet name and
                // 1-based row, both in red.
                if (iRow >= 0)
                    strMsg = strMsg + "<br>" + "错误位置：" + "<span style='color:red'>" + strSheet + "</span>" + "第" + "<span style='color:red'>" + (iRow + 1).ToString() + "</span>" + "行";
                return -1;
            }
        }

        // 博奥表格读取结果的表结构，与Aaudit/Baudit/Caudit相同
        private static DataTable newBoaoTable()
        {
            // Id is an int column. The nine columns added by name are strings, so amounts stay as
            // text until SlimResultRpt writes them out.
            DataTable dt = new DataTable();
            dt.Columns.Add("Id", typeof(int));
            foreach (string strCol in "Project,Part,SubPart,Code,Item,Unit,WorkLoad,Price,Consume".Split(','))
            {
                dt.Columns.Add(strCol);
            }
            return dt;
        }

        // 单元格文字（去掉换行和空格，数值按常规格式）
        private static string BoaoText(Aspose.Cells.Worksheet ws, int iRow, int iCol)
        {
            object value = ws.Cells[iRow, iCol].Value;
            // Numbers use the invariant culture, so decimals always use '.'. Every space and line
            // break is removed, not only those at the ends, so "综合 单价" gives "综合单价". An empty cell
            // gives "".
            return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture).Trim().Replace("\r", "").Replace("\n", "").Replace(" ", "");
        }

        // 读取博奥导出表（除冗）：清单格式（标题合并7或8列）的表格由SlimBoaoRpt读取
        // 定额格式：标题合并12列，A2工程名称，A3起定额编号/定额名称/单位/工程量/单价/合价；只读名称为粗体的行
        // 无单位且名称为“一、…”或含“工程”的行为标题：“一、…”为Part，其下含“工程”的为SubPart；其余为定额子目
        public static int SlimMelnezoRpt(string strFile, string strSheets, out string strProjName, out string strRptType, out DataTable dt, out string strMsg)
        {
            strProjName = "";
            strRptType = "";
            strMsg = "";
            dt = newBoaoTable();
            string strSheet = "";
            int iRow = -1;
            try
            {
                Aspose.Cells.Workbook wb = new Aspose.Cells.Workbook(strFile);
                string[] sheets = strSheets.Split(',');
                for (int s = 0; s < sheets.Length; s++)
                {
                    strSheet = sheets[s];
                    // iRow stays -1 during this layout's header checks, so those errors carry no
                    // location.
                    iRow = -1;
                    string strName, strType, strProject = (s + 1) + "_" + strSheet;
                    Aspose.Cells.Worksheet ws = wb.Worksheets[strSheet];
                    // A sheet that is missing, has an unmerged A1, or has a title spanning other
                    // than 12 columns is read by SlimBoaoRpt. That call reopens the file for this
                    // sheet alone, and a missing sheet ends in its not-found error.
                    if (ws == null || !ws.Cells[0, 0].IsMerged || ws.Cells[0, 0].GetMergedRange().ColumnCount != 12)
                    {
                        DataTable dtSheet;
                        // On failure strMsg already holds SlimBoaoRpt's message and location, and
                        // -1 is returned without going through the catch below.
                        if (SlimBoaoRpt(strFile, strSheet, out strName, out strType, out dtSheet, out strMsg) < 1)
                            return -1;
                        foreach (DataRow dr in dtSheet.Rows)
                        {
                            // Ids and Project are rewritten so the rows continue this table's
                            // sequence and carry this sheet's position. A sheet listed second gets
                            // "2_name" instead of SlimBoaoRpt's "1_name".
                            dr["Id"] = dt.Rows.Count + 1;
                            dr["Project"] = strProject;
                            dt.ImportRow(dr);
                        }
                    }
                    else
                    {
                        if (!BoaoText(ws, 1, 0).Contains("工程名称"))
                            throw new Exception("文件格式错误，A2定位不到工程名称");
                        string[] heads = { "定额编号", "定额名称", "单位", "工程量", "单价", "合价" };
                        for (int k = 0; k < heads.Length; k++)
                        {
                            if (!BoaoText(ws, 2, k).Contains(heads[k]))
                                throw new Exception("文件格式错误，" + (char)('A' + k) + "3定位不到" + heads[k]);
                        }
                        strType = BoaoText(ws, 0, 0);
                        strName = ws.Cells[1, 0].Value.ToString().Trim();
                        strName = strName.Substring(strName.IndexOf("工程名称") + 4).TrimStart('：', ':', ' ').Trim();

                        string strPart = "", strSubPart = "";
                        int nPart = 0, nSubPart = 0;
                        bool bGroup = false; //当前Part为“一、…”标题
                        // Rows are scanned from index 3. Only rows whose column B name is bold and
                        // not merged are considered.
                        for (int j = 3; j < ws.Cells.Rows.Count; j++)
                        {
                            iRow = j;
                            if (ws.Cells[j, 1].IsMerged || ws.Cells[j, 1].Value == null || !ws.Cells[j, 1].GetDisplayStyle().Font.IsBold)
                                continue;
                            string strItem = get1stLine(ws.Cells[j, 1].Value.ToString()).Trim();
                            string[] v = { BoaoText(ws, j, 0), BoaoText(ws, j, 2), BoaoText(ws, j, 3).Replace(",", ""), BoaoText(ws, j, 4).Replace(",", ""), BoaoText(ws, j, 5).Replace(",", "") };
                            // True when the text before the first '、' appears in 一二三四五六七八九十, so
                            // "三、安装" tests "三". A name without '、' is tested whole.
                            bool bNumber = "一二三四五六七八九十".Contains(strItem.Split('、')[0]);
                            // Bold rows with an empty code, unit, quantity, price and total are
                            // dropped unless they look like headings.
                            if (strItem == "" || strItem == "定额名称" || (string.Concat(v) == "" && !strItem.Contains("工程") && !bNumber))
                                continue;
                            // A heading needs an empty unit. A numbered heading always opens a
                            // Part. A "工程" heading opens a Part unless the current Part is
                            // numbered, in which case it becomes a SubPart. For example, "一、土建",
                            // "主体工程", "附属工程", "二、安装" give Part 001 with SubParts 001 and 002, then
                            // Part 002.
                            if (v[1] == "" && (bNumber || strItem.Contains("工程")))
                            {
                                if (bNumber || !bGroup)
                                {
                                    strPart = (++nPart).ToString("000") + "_" + strItem;
                                    strSubPart = "";
                                    nSubPart = 0;
                                    bGroup = bNumber;
                                }
                                else
                                {
                                    strSubPart = (++nSubPart).ToString("000") + "_" + strItem;
                                }
                                v[2] = v[3] = v[4] = "";
                            }
                            // The rows share SlimBoaoRpt's column layout, so SlimResultRpt can
                            // write either kind.
                            dt.Rows.Add(dt.Rows.Count + 1, strProject, strPart, strSubPart, v[0], strItem, v[1], v[2], v[3], v[4]);
                        }
                    }
                    // The name and type come from the first sheet, whichever branch read it.
                    if (s == 0)
                    {
                        strProjName = strName;
                        strRptType = strType;
                    }
                }
                return 1;
            }
            catch (Exception e)
            {
                strMsg = e.Message;
                if (iRow >= 0)
                    strMsg = strMsg + "<br>" + "错误位置：" + "<span style='color:red'>" + strSheet + "</span>" + "第" + "<span style='color:red'>" + (iRow + 1).ToString() + "</span>" + "行";
                return -1;
            }
        }

        // 把整理后的表写到Document目录，strResult为文件名
        // 按博奥处理.xlsx排版：A1标题(strRptType)、A2工程名称、第3行表头(F3为strAuditType)、第5行起为清单行
        // dt按顺序写出；Unit为空的行为标题行（粗体、不编号、不写合价），其余行编号1、2、3…
        public static int SlimResultRpt(DataTable dt, string strTs, string strAuditType, string strProjName, string strRptType, string strUserId, out string strResult)
        {
            string strDest = "";
            try
            {
                // The file name joins audit type, project name, user id and timestamp. Characters
                // that are invalid in file names, including backslash, become '_', and '#' is
                // removed.
                string strName = strAuditType + "_" + strProjName + "_" + strUserId + "_" + strTs + ".xlsx";
                foreach (char c in System.IO.Path.GetInvalidFileNameChars())
                {
                    strName = strName.Replace(c, '_');
                }
                strName = strName.Replace("\\", "_").Replace("#", "");
                // File.Copy without overwrite throws if the target already exists, so a repeated
                // name is reported as -1 instead of replacing the file.
                System.IO.File.Copy(getBaseDir() + "Template\\博奥处理.xlsx", getBaseDir() + "Document\\" + strName);
                // strDest is set only after the copy succeeds, so the catch deletes only a file
                // that this call created.
                strDest = getBaseDir() + "Document\\" + strName;

                Aspose.Cells.Workbook wb = new Aspose.Cells.Workbook(strDest);
                Aspose.Cells.Worksheet ws = wb.Worksheets[0];
                Aspose.Cells.Style[] styles = new Aspose.Cells.Style[3]; // 0 文字，1 居中，2 粗体标题
                for (int i = 0; i < styles.Length; i++)
                {
                    styles[i] = wb.CreateStyle();
                    styles[i].Font.Name = "宋体";
                    styles[i].Font.Size = 9;
                    styles[i].VerticalAlignment = Aspose.Cells.TextAlignmentType.Center;
                    styles[i].IsTextWrapped = true;
                }
                styles[1].HorizontalAlignment = Aspose.Cells.TextAlignmentType.Center;
                styles[2].Font.IsBold = true;

                ws.Cells[0, 0].PutValue(strRptType);
                ws.Cells[1, 0].PutValue("工程名称：" + strProjName);
                ws.Cells[2, 1].PutValue("项目编码");
                ws.Cells[2, 2].PutValue("项目名称");
                ws.Cells[2, 5].PutValue(strAuditType);

                // Item rows are numbered 1, 2, 3 and so on. Heading rows are recognised by an
                // empty Unit; they get no number and no total, and their name is bold.
                int iSerial = 0;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Index 4 is the fifth sheet row, where the template's data area begins.
                    int r = i + 4;
                    bool bHead = dt.Rows[i]["Unit"].ToString().Trim() == "";
                    // Passing true stores text that parses as a number as a number, so quantities,
                    // prices and serials become numeric cells.
                    ws.Cells[r, 0].PutValue(bHead ? "" : (++iSerial).ToString(), true);
                    ws.Cells[r, 1].PutValue(dt.Rows[i]["Code"].ToString().Trim());
                    ws.Cells[r, 2].PutValue(dt.Rows[i]["Item"].ToString().Trim());
                    ws.Cells[r, 3].PutValue(dt.Rows[i]["Unit"].ToString().Trim());
                    ws.Cells[r, 4].PutValue(dt.Rows[i]["WorkLoad"].ToString().Trim(), true);
                    ws.Cells[r, 5].PutValue(dt.Rows[i]["Price"].ToString().Trim(), true);
                    ws.Cells[r, 6].PutValue(bHead ? "" : dt.Rows[i]["Consume"].ToString().Trim(), true);
                    for (int c = 0; c < 7; c++)
                    {
                        // Columns A and D get the centred style, and column C gets the bold style
                        // on heading rows. All other cells get the plain style, so a heading row
                        // gives style 2 in C and style 1 in A.
                        ws.Cells[r, c].SetStyle(styles[c == 2 && bHead ? 2 : (c == 0 || c == 3 ? 1 : 0)]);
                    }
                    // The row height is fitted to the wrapped text, then 6 points are added as
                    // padding.
                    ws.AutoFitRow(r);
                    ws.Cells.SetRowHeight(r, ws.Cells.GetRowHeight(r) + 6);
                }
                wb.Save(strDest);
                strResult = strName;
                return 1;
            }
            catch (Exception ex)
            {
                // The partly written copy is removed, and strResult carries the error message
                // instead of a file name.
                if (strDest != "" && System.IO.File.Exists(strDest))
                {
                    System.IO.File.Delete(strDest);
                }
                strResult = ex.Message;
                return -1;
            }
        }

        // 对比分析表的大项序号
        public static string[] CSerial = { "一", "二", "三", "四", "五", "六", "七", "八", "九", "十",
            "十一", "十二", "十三", "十四", "十五", "十六", "十七", "十八", "十九", "二十",
            "二十一", "二十二", "二十三", "二十四", "二十五", "二十六", "二十七", "二十八", "二十九", "三十",
            "三十一", "三十二", "三十三", "三十四", "三十五", "三十六", "三十七", "三十八", "三十九", "四十" };

        // 单位工程费汇总的序号和名称（第一行为分部分项工程和单价措施项目，即对比表合计的清单项目）
        public static string[] ASerial = { "A", "B", "C", "D", "E", "F", "G" };
        /// <summary>
        /// Parallel to ASerial by index: entry i is labelled ASerial[i], so the last entry's name
        /// sums items A to F.
        /// </summary>
        public static string[] strUnitProjectSum = { "分部分项工程和单价措施项目费", "总价措施项目费", "其他项目费", "税前项目费", "规费", "增值税", "工程总造价（A+B+C+D+E+F）" };
    }
}
