/*
 * Generates two Word documents for one owner's records: an invoice application (KaiPiao) and a
 * payment request letter (QingKuan). Each is filled from a copy of a template, using Aspose.Words
 * bookmarks. The client first calls bindOwner to fill an owner drop-down list. It then calls
 * setReport with a '$'-joined parameter string. setReport may write an operation record and then
 * calls getReport. getReport creates one timestamp, runs KaiPiao and then QingKuan with it, and
 * joins the two file names with '#'. Every page method replies "code|text", where a code below 1
 * means the text is an error message.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.Services;
using System.IO;
using System.Drawing;
using DBAccess;
using System.Text;
using System.Text.RegularExpressions;
using System.Data;
using System.Resources;
using Aspose.Words;


namespace ProjectSum
{
    /// <summary>
    /// Work is done in static page methods; Page_Load only guards access.
    /// </summary>
    public class MoneySubmit : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // The group check runs only on the first request; postbacks are not checked here.
            if (!Page.IsPostBack && (string)Session["IDGROUP"] != "Admin")
            {
                Response.Redirect("logoff.aspx");
            }
        }

        /// <summary>
        /// 加载建设单位
        /// </summary>
        /// <param name="strYear"></param>
        [WebMethod]
        public static string bindOwner(string strYear)
        {
            // The year filter compares four characters taken from position 13 of reportserial,
            // read as an integer, with iYear. If strYear does not parse, iYear stays 0 and only
            // rows whose value is at most 0 are listed.
            if (!ToolKit.Allowed("Admin"))
            {
                return "-1|无权限";
            }
            StringBuilder strResult = new StringBuilder();
            string strMessage = null;
            int iYear;
            int.TryParse(strYear, out iYear);
            string strSql = "select distinct Owner,b.Id,b.Serial from TaiZhang a join Owner b on a.owner=b.name "
                +" where request='待开票' and  CAST(SUBSTRING(reportserial,13,4) as int)<=" + iYear;
            strSql += " order by b.Id,b.Serial";
            SqlAccess sqlHelper = new SqlAccess();
            DataTable dt;
            int iRet = sqlHelper.Retrieve(strSql, out dt, out strMessage);
            if (iRet < 1)
                strResult.Append(strMessage);
            else
            {
                // Each result row becomes one <option>. The distinct covers Owner, Id and Serial,
                // so one owner name can appear more than once if several Owner rows share it. On
                // failure the database message is returned after the code.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    strResult.Append("<option>" + dt.Rows[i][0].ToString() + "</option>");
                }
            }
            return iRet + "|" + strResult.ToString();
        }

        /// <summary>
        /// 报告请款
        /// </summary>
        /// <param name="strData"></param>
        /// <returns>1：成功 否则错误信息</returns>
        [WebMethod]
        public static string setReport(string strData)
        {
            // ret starts at 1, so users at level 4 or above go straight to getReport. Lower levels
            // must first get a positive result from OpRec. The logged text has '$' swapped for
            // '_'.
            if (!ToolKit.Allowed("Admin"))
            {
                return "-1|无权限";
            }
            string s = "";
            int ret = 1;
            if (Convert.ToInt16(HttpContext.Current.Session["AUTHLEVEL"]) < 4)
            {
                ret = ToolKit.OpRec("R", Convert.ToInt32(ToolKit.getNewId("OpRec", " where Type='R'")),
                      (string)HttpContext.Current.Session["USERID"],
                      "开票请款", strData.Replace("$", "_"), out s);
            }
            if (ret > 0)
                ret = getReport(strData, out s);

            return ret + "|" + s;
        }
        /// <summary>
        /// Returns the full path of strFileName inside strDir and rejects any name that would leave
        /// that folder. For base C:\App\Document\, "a.docx" passes. "..\a.docx" resolves outside
        /// the base and throws. "sub\a.docx" passes the prefix test but has a separator after the
        /// base, so it throws too. The effect is that only files directly in strDir are allowed,
        /// compared without regard to case.
        /// </summary>
        private static string getDocumentPath(string strDir, string strFileName)
        {
            string strBase = Path.GetFullPath(strDir);
            if (!strBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
                strBase += Path.DirectorySeparatorChar;
            string strFull = Path.GetFullPath(Path.Combine(strBase, strFileName));
            if (!strFull.StartsWith(strBase, StringComparison.OrdinalIgnoreCase)
                || strFull.IndexOf(Path.DirectorySeparatorChar, strBase.Length) >= 0)
                throw new Exception("文件名无效：" + strFileName);
            return strFull;
        }
        /// <summary>
        /// strData needs at least five '$'-separated parts: owner, request status, attorney type,
        /// year and sort order. Both documents share strDateTime, so their names carry the same
        /// stamp. QingKuan also reads the first eight characters as year, month and day, so the
        /// format must keep that prefix.
        /// </summary>
        public static int getReport(string strData, out string strResult)
        {
            strResult = "";
            int iRet = 0;
            string[] strValue = strData.Split('$');
            string strOwner = strValue[0], strRequest = strValue[1], strAttorneyType = strValue[2];
            string strYear = strValue[3];
            string strOrder = strValue[4];

            string strDateTime = string.Format("{0:yyyyMMddHHmmssfff}", DateTime.Now);
            iRet = KaiPiao(strOwner, strRequest, strAttorneyType, strYear, strOrder, strDateTime, out strResult);
            if(iRet<1)
                return iRet;
            string strKP = strResult;
            // If KaiPiao succeeded but QingKuan fails, the invoice file stays on disk and only
            // QingKuan's error is returned.
            iRet = QingKuan(strOwner, strRequest, strAttorneyType, strYear, strOrder, strDateTime, out strResult);
            if (iRet < 1)
                return iRet;
            string strQK = strResult;
            strResult = strKP + "#" + strQK;
            return iRet;
        }
        #region 报告开票申请
        /// <summary>
        /// Builds the invoice application. It writes the project summary, the invoice type, the
        /// total fee in figures and capital letters, and the owner's tax and bank details. It then
        /// adds a four-column table at the "item" bookmark. Returns 1 with the new file name, or a
        /// value below 1 with a message; exceptions are turned into -1.
        /// </summary>
        public static int KaiPiao(string strOwner, string strRequest, string strAttorneyType, string strYear, string strOrder, string strDateTime, out string strResult)
        {
            strResult = "";
            int iRet = 0;
            try
            {
               
                DataTable datasource = new DataTable();
                SqlAccess sqlHelper = new SqlAccess();
                int iYear;
                int.TryParse(strYear, out iYear);
                // BizCode maps the four listed business types to 0–3 and all others to 4, giving a
                // sort key when strOrder is not "0". The selected columns are BizCode,
                // ProjectName, BizType and Cost, in the order the table loop and the Cost sum at
                // index 3 rely on.
                string strSql = "select ";
                strSql += "case BizType ";
                strSql += "when '预算审核' then 0 ";
                strSql += "when '货物采购预算审核' then 1 ";
                strSql += "when '结算审核' then 2 ";
                strSql += "when '货物采购结算审核' then 3 ";
                strSql += "else 4 end as BizCode,";
                strSql += "ProjectName,BizType,Cost from TaiZhang where Request='" + strRequest.Replace("'", "''") + "' and" +
                    " CAST(SUBSTRING(reportserial,13,4) as int)<=" + iYear + " and Owner='" + strOwner.Replace("'", "''") + "' ";

                // "全部" means all types: no AttorneyType filter and no suffix in the file name.
                if (strAttorneyType != "全部")
                    strSql += " and AttorneyType='" + strAttorneyType.Replace("'", "''") + "' ";
                if (strOrder == "0")
                    strSql += "order by ReportSerial";
                else
                    strSql += "order by BizCode,ReportSerial";
                iRet = sqlHelper.Retrieve(strSql, out datasource, out strResult);
                if (iRet < 1)
                    return iRet;

                string filename = strOwner;
                if (strAttorneyType != "全部")
                    filename += "_" + strAttorneyType;

                string filePath = ToolKit.getBaseDir() + @"Template\开票申请.docx";
                string newfilename = "开票申请（" + filename + "）" + strDateTime + ".docx";
                // The owner name goes into the file name, so getDocumentPath throws for names that
                // would resolve outside the Document folder.
                string path = getDocumentPath(ToolKit.getBaseDir() + "\\Document\\", newfilename);
                System.IO.File.Copy(filePath, path);

                Document doc = new Document(path);
                DocumentBuilder docx = new DocumentBuilder(doc);
                docx.MoveToBookmark("projectName");
                // The owner name is written before the project text unless the first project name
                // already contains it. With several rows only the first name is used, for example
                // "X等3个项目" for three rows.
                string strProjectName = datasource.Rows[0][1].ToString().Trim();
                if (!strProjectName.Contains(strOwner))
                    docx.Write(strOwner);
                if (datasource.Rows.Count > 1)
                {
                    strProjectName = strProjectName + "等" + datasource.Rows.Count + "个项目";
                    docx.Write(strProjectName);
                }
                else
                {
                    // A single project is underlined with spaces around it, and "项目" is added
                    // without underline unless the name already ends in 项目 or 工程.
                    docx.Font.Underline = Underline.Single;
                    docx.Write(" " + strProjectName + " ");
                    if (!strProjectName.EndsWith("项目") && !strProjectName.EndsWith("工程"))
                    {
                        docx.Font.Underline = Underline.None;
                        docx.Write("项目");
                    }
                }
                string strInvoiceType = "专票";
                // Invoice type defaults to 专票 and becomes 普票 when the owner name contains 监狱.
                if (strOwner.Contains("监狱"))
                {
                    strInvoiceType = "普票";
                }
                docx.MoveToBookmark("Type");
                docx.Font.Size = 15;
                docx.Font.Bold = true;
                docx.Font.Color = Color.Red;
                docx.Write(strInvoiceType);

                //是否是数字    

                Regex isnumber = new Regex(@"^[+]{0,1}(\d+)$|^[+]{0,1}(\d+\.\d+)$");
                // Only plain unsigned or '+'-prefixed integers or decimals are added: "1200.5"
                // counts, while "1,200", "-5" or an empty value are skipped. The same two-decimal
                // string feeds both the figures and ConvertToRMB, so the two amounts agree.
                double dSum = 0;
                for (int i = 0; i < datasource.Rows.Count; i++)
                {
                    if (isnumber.IsMatch(datasource.Rows[i][3].ToString().Trim()))
                        dSum = dSum + Convert.ToDouble(datasource.Rows[i][3].ToString().Trim());
                }
                string strMoney = "￥" + dSum.ToString("0.00") + "元（大写：人民币"
                    + ToolKit.ConvertToRMB(dSum.ToString("0.00")) + "）";
                docx.MoveToBookmark("Money");
                docx.Write(strMoney);

                // The five Owner fields come back as one '|'-joined string and are split in this
                // order: tax number, address, phone, bank account, bank name. A missing row or an
                // empty tax number throws, which the catch turns into -1.
                strSql = "select TaxNum+'|'+Address+'|'+Phone+'|'+BankAccount+'|'+BankName from Owner where Name='" + strOwner.Replace("'", "''") + "'";
                iRet = sqlHelper.getValue(strSql, out strResult);
                if (iRet < 1)
                    throw new Exception("系统发生错误，原因：" + strResult);
                string[] info = strResult.Split('|');
                if (info[0].Trim() == "")
                    throw new Exception("找不到" + strOwner + "纳税识别号，请完善相关信息");

                docx.MoveToBookmark("Owner");
                // Owner names containing 公司 get one fixed prefix; all others get the region
                // prefix.
                if (strOwner.Contains("公司"))
                    docx.Write("示例集团" + strOwner);
                else
                    docx.Write("广西壮族自治区" + strOwner);
                docx.MoveToBookmark("TaxNum");
                docx.Write(info[0]);
                docx.MoveToBookmark("Address");
                docx.Write(info[1]);
                docx.MoveToBookmark("Phone");
                docx.Write(info[2]);
                docx.MoveToBookmark("BankAccount");
                docx.Write(info[3]);
                docx.MoveToBookmark("BankName");
                docx.Write(info[4]);

                docx.MoveToBookmark("Date");
                // "D" is the long date pattern of the current culture, unlike QingKuan, which
                // builds its date from strDateTime.
                docx.Write(DateTime.Now.ToString("D"));

                double[] wordWidth = { 34.2, 265, 98, 67.2 };
                string[] wordHead = { "序号", "项目名称", "业务类型", "咨询费（元）" };
                // Sum of every width except the last, here 34.2+265+98 = 397.2. The total row uses
                // it so that "合计" spans the first three columns and the sum sits under the fee
                // column.
                double worldAllwdith = 0;

                docx.MoveToBookmark("item");
                for (int i = 0; i < wordWidth.Length; i++)
                {
                    docx.InsertCell();
                    docx.CellFormat.Width = wordWidth[i];
                    docx.Font.Bold = true;
                    docx.Write(wordHead[i]);
                    docx.CellFormat.Borders.LineStyle = LineStyle.Single;
                    docx.CellFormat.Borders.Color = Color.Black;
                    docx.CellFormat.VerticalAlignment = Aspose.Words.Tables.CellVerticalAlignment.Center;
                    docx.ParagraphFormat.Alignment = ParagraphAlignment.Center;
                    if (i < wordWidth.Length - 1)
                        worldAllwdith += wordWidth[i];
                }
                docx.EndRow();
                // Loops over the query's four columns, so wordWidth must have at least as many
                // entries as the SELECT list. Column 0 (BizCode) is replaced by a running row
                // number, and the fee column is right-aligned.
                for (int iRow = 0; iRow < datasource.Rows.Count; iRow++)
                {
                    for (int iCol = 0; iCol < datasource.Columns.Count; iCol++)
                    {
                        docx.InsertCell();
                        docx.Font.Bold = false;
                        docx.CellFormat.Borders.LineStyle = LineStyle.Single;
                        docx.CellFormat.Borders.Color = Color.Black;
                        docx.CellFormat.Width = wordWidth[iCol];
                        docx.CellFormat.VerticalMerge = Aspose.Words.Tables.CellMerge.None;
                        docx.CellFormat.VerticalAlignment = Aspose.Words.Tables.CellVerticalAlignment.Center;
                        if (iCol == 0)
                            docx.ParagraphFormat.Alignment = ParagraphAlignment.Center;
                        else if (iCol == 3)
                            docx.ParagraphFormat.Alignment = ParagraphAlignment.Right;
                        else
                            docx.ParagraphFormat.Alignment = ParagraphAlignment.Left;
                        if (iCol == 0)
                            docx.Write((iRow + 1).ToString());
                        else
                            docx.Write(datasource.Rows[iRow][iCol].ToString());
                    }
                    docx.EndRow();
                }


                docx.InsertCell();
                docx.Font.Bold = true;
                docx.CellFormat.Borders.LineStyle = LineStyle.Single;
                docx.CellFormat.Borders.Color = Color.Black;
                docx.CellFormat.Width = worldAllwdith;
                docx.CellFormat.VerticalMerge = Aspose.Words.Tables.CellMerge.None;
                docx.ParagraphFormat.Alignment = ParagraphAlignment.Center;
                docx.CellFormat.VerticalAlignment = Aspose.Words.Tables.CellVerticalAlignment.Center;
                docx.Write("合计");

                docx.InsertCell();
                docx.CellFormat.Borders.LineStyle = LineStyle.Single;
                docx.CellFormat.Borders.Color = Color.Black;
                // Columns.Count - 1 picks the fee column width, 67.2, matching the header.
                docx.CellFormat.Width = wordWidth[datasource.Columns.Count - 1];
                docx.CellFormat.VerticalMerge = Aspose.Words.Tables.CellMerge.None;
                docx.ParagraphFormat.Alignment = ParagraphAlignment.Right;
                docx.CellFormat.VerticalAlignment = Aspose.Words.Tables.CellVerticalAlignment.Center;
                docx.Write(dSum.ToString("0.00"));
                docx.EndRow();

                // Clears the bookmark's own text so that only the table built at it remains.
                doc.Range.Bookmarks["item"].Text = "";
                doc.Save(path);
                strResult = newfilename;
                return 1;
            }
            catch (Exception ex)
            {
                strResult = ex.Message;
                return -1;
            }
        }
        #endregion
        #region 报告请款函
        /// <summary>
        /// Builds the payment request letter: addressee, project summary, contracting unit, fee
        /// total and date. It then adds a seven-column table whose last row holds contract fee
        /// terms chosen by owner. Return values follow KaiPiao: 1 with the file name, or below 1
        /// with a message.
        /// </summary>
        public static int QingKuan(string strOwner, string strRequest, string strAttorneyType, string strYear, string strOrder,string strDateTime, out string strResult)
        {
            strResult = "";
            int iRet = 0;
            try
            {               
                DataTable datasource = new DataTable();
                SqlAccess sqlHelper = new SqlAccess(); 
                int iYear;
                int.TryParse(strYear, out iYear);
                string strSql = "select ";
                strSql += "case BizType ";
                strSql += "when '预算审核' then 0 ";
                strSql += "when '货物采购预算审核' then 1 ";
                strSql += "when '结算审核' then 2 ";
                strSql += "when '货物采购结算审核' then 3 ";
                strSql += "else 4 end as BizCode,";
                // Selects seven columns; the Cost sum reads index 6 and the table loop uses all
                // seven with the seven widths below.
                strSql += "ProjectName,BizType,ReportSerial,Submit,Approve,Cost from TaiZhang where Request='" + strRequest.Replace("'", "''") + "' and" +
                    " CAST(SUBSTRING(reportserial,13,4) as int)<=" + iYear + " and Owner='" + strOwner.Replace("'", "''") + "' ";

                if (strAttorneyType != "全部")
                    strSql += " and AttorneyType='" + strAttorneyType.Replace("'", "''") + "' ";
                if (strOrder == "0")
                    strSql += "order by ReportSerial";
                else
                    strSql += "order by BizCode,ReportSerial";
                iRet = sqlHelper.Retrieve(strSql, out datasource, out strResult);
                if (iRet < 1)
                    return iRet;

                string filename = strOwner;
                if (strAttorneyType != "全部")
                    filename += "_" + strAttorneyType;

                string filePath = ToolKit.getBaseDir() + @"Template\请款函.docx";
                string newfilename = "请款函（" + filename + "）" + strDateTime + ".docx";
                // Unlike KaiPiao, the folder string here has no leading backslash; both pass
                // through getDocumentPath.
                string path = getDocumentPath(ToolKit.getBaseDir() + "Document\\", newfilename);
                System.IO.File.Copy(filePath, path);

               
                Document doc = new Document(path);
                DocumentBuilder docx = new DocumentBuilder(doc);
                docx.MoveToBookmark("Owner");
                if (strOwner.Contains("公司"))
                    docx.Write("示例集团" + strOwner + "：");
                else
                    docx.Write("广西壮族自治区" + strOwner + "：");
                

                // Same project summary rules as KaiPiao, but the owner name is never written in
                // front here.
                string strProjectName = datasource.Rows[0][1].ToString().Trim();
                docx.MoveToBookmark("projectName");
                if (datasource.Rows.Count > 1)
                {
                    strProjectName = strProjectName + "等" + datasource.Rows.Count + "个项目";
                    docx.Write(strProjectName);
                }
                else
                {
                    docx.Font.Underline = Underline.Single;
                    docx.Write(" " + strProjectName + " ");
                    if (!strProjectName.EndsWith("项目") && !strProjectName.EndsWith("工程"))
                    {
                        docx.Font.Underline = Underline.None;
                        docx.Write("项目");
                    }
                }
                
                // Two pairs of exact owner names map to the two named units; every other owner
                // keeps the default.
                string strTabel = "示例管理局";
                if(strOwner=="贵港监狱" || strOwner=="金港服饰有限责任公司")
                    strTabel = "示例第一单位";
                 else if(strOwner=="鹿州监狱" || strOwner=="石榴河农工商有限责任公司")
                    strTabel = "示例第二单位";
                else 
                    strTabel = "示例管理局";
               
                docx.MoveToBookmark("Contract");
                docx.Write(strTabel);

                //是否是数字    
                Regex isnumber = new Regex(@"^[+]{0,1}(\d+)$|^[+]{0,1}(\d+\.\d+)$");
                double dSum = 0;
                for (int i = 0; i < datasource.Rows.Count; i++)
                {
                    if (isnumber.IsMatch(datasource.Rows[i][6].ToString().Trim()))
                        dSum = dSum + Convert.ToDouble(datasource.Rows[i][6].ToString().Trim());
                }
                string strMoney = "￥" + dSum.ToString("0.00") + "元（大写：人民币"
                    +ToolKit.ConvertToRMB(dSum.ToString("0.00"))+"）";
                docx.MoveToBookmark("Money");
                docx.Write(strMoney);
                docx.MoveToBookmark("Date");
                // Takes characters 0–3, 4–5 and 6–7 of the yyyyMMdd… stamp and joins them with 年,
                // 月 and 日.
                docx.Write(strDateTime.Substring(0,4)+"年"+strDateTime.Substring(4,2)+"月"+strDateTime.Substring(6,2)+"日");
                docx.MoveToBookmark("Owner2");
                docx.Write(strOwner);

                double[] wordWidth = { 38.7, 93.95, 63.55, 63.55,63.55,63.55,63.55};
                string[] wordHead = { "序号", "项目名称", "业务类型", "报告编号", "送审金额", "审定金额", "咨询费" };
                // 38.7+93.95+4×63.55 = 386.85 for the "合计" cell. Adding the last width, 63.55,
                // gives 450.4 for the full-width contract row at the end.
                double worldAllwdith = 0;

                docx.MoveToBookmark("item");
                for (int i = 0; i < wordWidth.Length; i++)
                {
                    docx.InsertCell();
                    docx.CellFormat.Width = wordWidth[i];
                    docx.Font.Bold = true;
                    docx.Write(wordHead[i]);
                    docx.CellFormat.Borders.LineStyle = LineStyle.Single;
                    docx.CellFormat.Borders.Color = Color.Black;
                    docx.CellFormat.VerticalAlignment = Aspose.Words.Tables.CellVerticalAlignment.Center;
                    docx.ParagraphFormat.Alignment = ParagraphAlignment.Center;
                    if (i < wordWidth.Length - 1)
                        worldAllwdith += wordWidth[i];
                }
                docx.EndRow();
                for (int iRow = 0; iRow < datasource.Rows.Count; iRow++)
                {
                    for (int iCol = 0; iCol < datasource.Columns.Count; iCol++)
                    {
                        docx.InsertCell();
                        docx.CellFormat.Borders.LineStyle = LineStyle.Single;
                        docx.CellFormat.Borders.Color = Color.Black;
                        docx.CellFormat.Width = wordWidth[iCol];
                        docx.CellFormat.VerticalMerge = Aspose.Words.Tables.CellMerge.None;
                        docx.CellFormat.VerticalAlignment = Aspose.Words.Tables.CellVerticalAlignment.Center;
                        docx.CellFormat.WrapText = true;
                        docx.Font.Bold = false;
                        // Row number centred, the three text columns left-aligned, the three
                        // amount columns right-aligned.
                        if (iCol == 0)
                            docx.ParagraphFormat.Alignment = ParagraphAlignment.Center;
                        else if (iCol >= 1 && iCol <= 3)
                            docx.ParagraphFormat.Alignment = ParagraphAlignment.Left;
                        else
                            docx.ParagraphFormat.Alignment = ParagraphAlignment.Right;

                        if (iCol == 0)
                            docx.Write((iRow + 1).ToString());
                        else if (iCol == 3)
                            docx.Write(datasource.Rows[iRow][iCol].ToString().Replace("013-","013- "));
                        else
                            docx.Write(datasource.Rows[iRow][iCol].ToString());
                    }
                    docx.EndRow();
                }


                docx.InsertCell();
                docx.CellFormat.Borders.LineStyle = LineStyle.Single;
                docx.CellFormat.Borders.Color = Color.Black;
                docx.CellFormat.Width = worldAllwdith;
                docx.CellFormat.VerticalMerge = Aspose.Words.Tables.CellMerge.None;
                docx.ParagraphFormat.Alignment = ParagraphAlignment.Center;
                docx.CellFormat.VerticalAlignment = Aspose.Words.Tables.CellVerticalAlignment.Center;
                docx.Font.Bold = true;
                docx.Write("合计");

                docx.InsertCell();
                docx.CellFormat.Borders.LineStyle = LineStyle.Single;
                docx.CellFormat.Borders.Color = Color.Black;
                docx.CellFormat.Width = wordWidth[datasource.Columns.Count - 1];
                docx.CellFormat.VerticalMerge = Aspose.Words.Tables.CellMerge.None;
                docx.ParagraphFormat.Alignment = ParagraphAlignment.Right;
                docx.CellFormat.VerticalAlignment = Aspose.Words.Tables.CellVerticalAlignment.Center;
                docx.Write(dSum.ToString("0.00"));
                docx.EndRow();                

                docx.InsertCell();
                docx.CellFormat.Borders.LineStyle = LineStyle.Single;
                docx.CellFormat.Borders.Color = Color.Black;
                docx.CellFormat.Width = worldAllwdith + wordWidth[wordWidth.Length - 1];
                docx.CellFormat.VerticalMerge = Aspose.Words.Tables.CellMerge.None;
                docx.ParagraphFormat.Alignment = ParagraphAlignment.Left;
                docx.CellFormat.VerticalAlignment = Aspose.Words.Tables.CellVerticalAlignment.Center;
                docx.Font.Bold = false;
                string strContract = "";
                // The fee terms are chosen by substring match, unlike the exact names used for
                // strTabel, so an owner can match a branch here without matching there. Owners
                // matching neither substring pair get the general clause 4 text.
                if (strOwner.Contains("贵港") || strOwner.Contains("金港"))
                {
                    strContract += "造价咨询费：\n";
                    strContract += "1、（0-20万）： 预算每单500元，结算每单500元。\n";
                    strContract += "2、（20-100万）： 预算按送审造价的3‰计费，"+
                        "结算按审定造价的3‰加核减造价的4%计费，审核服务费不足1000元的，按照1000元计 。货物采购造价服务费 预算审核按2.5‰计，结算审核按审定价1.5‰加核减额4%计。\n";
                    strContract += "3、100万元以上项目，按示例管理局与示例咨询单位签订的《建设项目造价咨询合同》第4条约定计算造价服务费。";                    
                }
                else if (strOwner.Contains("鹿州") || strOwner.Contains("石榴河"))
                {
                    strContract += "造价咨询合同条款：\n";
                    strContract += "一、20万元以下项目，造价服务费500元/个；20万元以上（含20万元），100万元以下项目，按示例第二单位与示例咨询单位签订的《建设项目造价咨询合同》第4条约定计算造价服务费。\n";
                    strContract += "二、100万元以上项目，按示例管理局与示例咨询单位签订的《建设项目造价咨询合同》第4条约定计算造价服务费。";
                }
                else
                {
                    strContract += "造价咨询合同条款：\n";
                    strContract += "4.1甲方将项目委托乙方审核时，按以下费率结算审核服务费用。\n";
                    strContract += "4.1.1招标工程量清单及控制价审核按送审造价的3‰计算服务费。\n";
                    strContract += "4.1.2竣工结算审核服务费包括基本费加效益费两部分组成。审定造价在1000万元以下（含1000万元）的基本费用，按审定造价的3‰计算，效益费按核减造价的4%计算；审定造价在1000万元以上的竣工结算服务费，其中1000万元的基本费用，按审定造价的3‰计算，超出1000万元部分的基本费按审定造价的1‰计算，效益费按核减造价的4%计算。\n";
                    strContract += "4.1.3货物采购造价服务费，预算审核按2.5‰计算，结算审核按审定价1.5‰加核减额的4%计算。\n";
                    // Owners whose name contains 桂中 get a different clause 4.1.4.
                    if (strOwner.Contains("桂中"))
                        strContract += "4.1.4计量审计造价服务费按送审金额3‰下浮70%计算。\n";
                    else
                        strContract += "4.1.4全过程跟踪造价服务费参照桂价费〔2013〕88号文和桂价协字〔2019〕15号文标准下浮30%以上计算，具体费率由甲方及下属各单位根据所需要的服务内容与造价咨询公司商定。\n";
                    strContract += "4.2 按上述基本费计算的审核服务费不足1000元，按1000元付费。";
                }
                
                    
                docx.Write(strContract);
                docx.EndRow();

                // As in KaiPiao, the bookmark's placeholder text is cleared after the table is
                // built, then the copy is saved in place.
                doc.Range.Bookmarks["item"].Text = "";
                doc.Save(path);
                strResult = newfilename;
                return 1;
            }
            catch (Exception ex)
            {
                strResult = ex.Message;
                return -1;
            }
        }
        #endregion
    }
}
