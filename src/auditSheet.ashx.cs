/*
 * Takes an uploaded Excel file and replies "code|HTML" listing the audit sheets it contains. The
 * file is saved under History with a timestamp and opened with Aspose.Cells. Its sheet names are
 * matched by prefix against the comma-separated auditTable app setting, and matches come back as
 * checked checkboxes. Session state supplies the authority level and user id for the OpRec log,
 * and the saved copy is deleted when sheets were found.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Configuration;
using System.IO;
using DBAccess;
using Aspose.Cells;
using Aspose.Words;

namespace ProjectSum
{
    public class auditSheet : IHttpHandler,IRequiresSessionState
    {
        public void ProcessRequest(HttpContext context)
        {
            context.Response.ClearContent();
            context.Response.ContentType = "text/html";
            context.Response.Charset = "UTF-8";
            string srcfile = null;
            // This message is replied with code 0 when no sheet matches; commas in the setting are
            // shown as "或".
            string res = "找不到" + ConfigurationManager.AppSettings.Get("auditTable").Replace(",", "或");
            string dstfile = null;
            int iResult = 0;
            string strRes = null;
            string strResult = "成功";
            string strApp = null;
            try
            {
                strApp = context.Request.Form["strApp"];
                HttpPostedFile file = context.Request.Files[0];
                string strToday = string.Format("{0:yyyyMMddHHmmss}", DateTime.Now);       // 获取系统时间
                srcfile = System.IO.Path.GetFileName(file.FileName).ToLower();
                if (Path.GetExtension(srcfile) != ".xls" && Path.GetExtension(srcfile) != ".xlsx")
                {
                    throw new Exception("文件格式错误，只能上传.xls或.xlsx文件");
                }
                // The extension check guarantees ".xls" occurs, and LastIndexOf splits there, e.g.
                // "report.xlsx" gives "report" and ".xlsx".
                string fileTitle = srcfile.Substring(0, srcfile.LastIndexOf(".xls"));
                string fileExt = srcfile.Substring(srcfile.LastIndexOf(".xls"));
                dstfile = ToolKit.getBaseDir() + "History\\" + fileTitle + "_" + strToday + fileExt;
                file.SaveAs(dstfile);


                string[] auditTable = ConfigurationManager.AppSettings.Get("auditTable").Split(',');
                string sheetName = "";
                string table = "";
                Workbook newExcel = new Workbook(dstfile);
                // There are two counters, so auditTable may list at most two prefixes. A second
                // sheet with the same prefix throws.
                int[] tableCount = new int[2];
                for (int i = 0; i < newExcel.Worksheets.Count; i++)
                {
                    sheetName = newExcel.Worksheets[i].Name.Trim();
                    for (int j = 0; j < auditTable.Length; j++)
                    {
                        if (sheetName.StartsWith(auditTable[j]))
                        {
                            tableCount[j]++;
                            table = table + "," + sheetName;
                        }
                        if (tableCount[j] > 1)
                        {
                            throw new Exception(auditTable[j]+"最多只能有一个");
                        }
                    }
                }
                if (table.Length > 0)
                {
                    table = table.Substring(1);
                    string[] needSheet = table.Split(',');
                    // A single match must start with "表-08"; otherwise the message asks the user
                    // to rename 表-14 to 表-08.
                    if (needSheet.Length == 1 && !needSheet[0].StartsWith("表-08"))
                        throw new Exception("找不到表-08，请修改表-14名字为表-08，接着尝试");
                    res = "<table border='0' cellpadding='0' cellspacing='0'>";
                    for (int i = 0; i < needSheet.Length; i++)
                    {
                        res += "<tr><td><input type='checkbox' checked='checked' id='" + HttpUtility.HtmlEncode(needSheet[i]) + "' name='sheet' />" + HttpUtility.HtmlEncode(needSheet[i]) + "</td></tr>";
                    }
                    res += "</table>";
                    iResult = 1;
                }
            }
            catch (Exception e)
            {
                strResult = "失败（" + e.Message + "）";
                iResult = -1;
                res = "文件\""+HttpUtility.HtmlEncode(srcfile)+"\"处理失败，原因："+HttpUtility.HtmlEncode(e.Message);
            }
            finally
            {
                // Every attempt, successful or not, is logged for levels below 4 with the file
                // name and outcome joined by '$'. The reply is always written here before the
                // response ends.
                if (Convert.ToInt16(HttpContext.Current.Session["AUTHLEVEL"]) < 4)
                {
                    ToolKit.OpRec("O", Convert.ToInt32(ToolKit.getNewId("OpRec", " where Type='O'")), (string)HttpContext.Current.Session["USERID"], strApp, srcfile + "$" + strResult, out strRes);
                }
                // The saved copy is kept only when processing failed or no sheet matched.
                if (iResult > 0 && File.Exists(dstfile))
                {
                    File.Delete(dstfile);
                }
                context.Response.Write(iResult + "|" + res);
                context.Response.End();
            }
        }
        
        /// <summary>
        /// False tells ASP.NET not to reuse this handler instance for another request.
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
