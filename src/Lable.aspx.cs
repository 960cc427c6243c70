/*
 * Lets an Admin user see recent shipping records in a grid and export shipping labels to Excel.
 * Page_Load checks the session group and binds the grid. The client calls the static setReport
 * page method with a comma-separated list of serials. setReport copies a label template, builds
 * two cell styles and hands the first worksheet to requestRpt. requestRpt writes one address block
 * per distinct owner. setReport saves the workbook only when requestRpt reports success.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data;
using DBAccess;
using System.IO;
using Aspose.Cells;
using System.Web.Services;

namespace ProjectSum
{
    public partial class Lable : System.Web.UI.Page
    {
        /// <summary>
        /// setReport creates these styles from the current workbook before it calls requestRpt,
        /// which reads them. Both calls must stay on the same thread, because another thread sees
        /// its own unset copies.
        /// </summary>
        [ThreadStatic] private static Aspose.Cells.Style style1;     //每个请求在自己的线程中设置并使用
        [ThreadStatic] private static Aspose.Cells.Style style2;
        /// <summary>
        /// Response.Redirect(url) ends the response by default, so BindGrid is reached only by the
        /// Admin group on the first load; postbacks skip both steps.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                if ((string)Session["IDGROUP"] != "Admin")
                {
                    Response.Redirect("logoff.aspx");
                }
                BindGrid();
            }
        }

        public void BindGrid()
        {
            // Shows the 14 highest Serial values, newest first.
            string strSql = "select top 14 Serial,ProjectName,Owner,ReportSerial,Id,Address,Name,Phone from V_Logistics order by Serial desc";
            DataTable dt = new DataTable();
            string strResult;
            SqlAccess sqlHelper = new SqlAccess();
            sqlHelper.Retrieve(strSql, out dt, out strResult);

            GridView1.DataSource = dt.DefaultView;
            GridView1.DataBind();


        }

        /// <summary>
        /// Only data rows get the hover script; header and footer rows stay plain. The browser
        /// keeps the previous colour in a global variable c and restores it on mouseout.
        /// </summary>
        protected void GridView1_RowDataBound(Object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                e.Row.Attributes.Add("onmouseover", "c=this.style.backgroundColor;this.style.backgroundColor='#04FFF9'");
                e.Row.Attributes.Add("onmouseout", "this.style.backgroundColor=c");
            }
        }

        /// <summary>
        /// Returns "code|text": "-1|message" on any failure, or a positive code with the generated
        /// file name, which the client uses to fetch the file from the Document folder.
        /// </summary>
        [WebMethod]
        public static string setReport(string strSerial)
        {
            if (!ToolKit.Allowed("Admin"))
            {
                return "-1|无权限";
            }
            string strResult = "没有数据";
            int iRet = 0;
            // A millisecond timestamp keeps file names apart, since File.Copy without an overwrite
            // flag throws when the target already exists.
            string dateTime =  string.Format("{0:yyyyMMddHHmmssfff}", DateTime.Now);

            string filePath = ToolKit.getBaseDir() + @"Template\快递标签.xlsx";
            string newallFilename = "快递标签_" + dateTime + ".xlsx";
            string path = ToolKit.getBaseDir() + "Document\\"  + newallFilename;
            try
            {
                // Users below level 4 must get an operation record written first; a result below 1
                // aborts before any file is created.
                if (Convert.ToInt16(HttpContext.Current.Session["AUTHLEVEL"]) < 4
                    && ToolKit.OpRec("R", Convert.ToInt32(ToolKit.getNewId("OpRec", " where Type='R'")),
                    (string)HttpContext.Current.Session["USERID"], "快递标签",
                    newallFilename, out strResult) < 1)
                    throw new Exception(strResult);

                System.IO.File.Copy(filePath, path);

                Workbook workbook = new Workbook(path);
          
               
                // style1 is bold 11pt for the address value; style2 copies it and adds a thin top
                // border for each block's closing count row.
                style1 = workbook.CreateStyle();
                style1.Font.Name = "宋体";               
                style1.Font.Size = 11;
                style1.Font.IsBold = true;

                style2 = workbook.CreateStyle();
                style2.Copy(style1);
                style2.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;

                iRet = requestRpt(workbook.Worksheets[0], strSerial, out strResult);

                // When requestRpt returns 0 or less, its message is returned and the copied
                // template is left unsaved.
                if (iRet > 0)
                {
                    workbook.Save(path);
                    strResult = newallFilename;
                }


            }
            catch (Exception ex)
            {
                strResult = ex.Message;
                iRet = -1;
            }

            return iRet + "|" + strResult;
        }

        /// <summary>
        /// For each owner linked to the given serials, writes a block with labels in column 0 and
        /// values in column 2: address, receiver, phone, then one row per project, then a bordered
        /// row with the project count. Returns 1, or passes on the first Retrieve result below 1.
        /// </summary>
        private static int requestRpt(Worksheet sheetX,string strSerial,out string strResult)
        {
            DataTable dtOwner = new DataTable();

            SqlAccess sqlHelper = new SqlAccess();           
            string strSql = "select distinct Id,Address,Name,Phone from Logistics where ID in (";
            strSql += "select distinct b.Id from TaiZhang a join owner b on a.owner=b.name ";
            // Quotes are doubled and each comma becomes a closing and opening quote, so "S1,S2"
            // becomes in ('S1','S2').
            strSql = strSql + "where a.Serial in ('" + strSerial.Replace("'", "''").Replace(",", "','") + "'))";
            int iRet = sqlHelper.Retrieve(strSql, out dtOwner, out strResult);
            if (iRet < 1)
                return iRet;

            // Rows already used by earlier blocks. The block for owner i starts at row i+iAdd. For
            // example, with 2 projects, owner 0 fills rows 0–5 and iAdd becomes 6, so owner 1
            // starts at row 7 and leaves row 6 blank.
            int iAdd = 0;
            double rowHight = 16.5;
            for (int i = 0; i < dtOwner.Rows.Count; i++)
            {
                DataTable projects = new DataTable();
                strSql = "select '(' + SUBSTRING(ReportSerial,18,3) + ')' + ProjectName from TaiZhang a join Owner b on a.owner=b.name where b.Id ='" +
                        dtOwner.Rows[i][0].ToString().Trim().Replace("'", "''") + "' and " + "a.Serial in ('" + strSerial.Replace("'", "''").Replace(",", "','") + "') order by ReportSerial";
                iRet = sqlHelper.Retrieve(strSql, out projects, out strResult);
                if (iRet < 1)
                    return iRet;

                string strAddress = dtOwner.Rows[i][1].ToString().Trim();
                string strReceiver = dtOwner.Rows[i][2].ToString().Trim();
                string strPhone = dtOwner.Rows[i][3].ToString().Trim();

                sheetX.Cells[i+iAdd, 0].PutValue("收件地址");
                sheetX.Cells[i+iAdd, 2].PutValue(strAddress);
                sheetX.Cells[i + iAdd, 2].SetStyle(style1);
                sheetX.Cells.SetRowHeight(i + iAdd, rowHight);

                sheetX.Cells[i + 1+iAdd, 0].PutValue("收件人");
                sheetX.Cells[i + 1 + iAdd, 2].PutValue(strReceiver);
                sheetX.Cells.SetRowHeight(i + 1 + iAdd, rowHight);

                sheetX.Cells[i + 2+iAdd, 0].PutValue("联系电话");
                sheetX.Cells[i + 2 + iAdd, 2].PutValue(strPhone,true);
                sheetX.Cells.SetRowHeight(i + 2 + iAdd, rowHight);

                sheetX.Cells[i + 3+iAdd, 0].PutValue("项目名称");
                for (int j = 0; j < projects.Rows.Count; j++)
                {
                    // Numbered prefixes "1 ", "2 "… are added only when an owner has three or more
                    // projects.
                    if (projects.Rows.Count > 2)
                        sheetX.Cells[i + 3+iAdd + j, 2].PutValue((j + 1) + " " +projects.Rows[j][0].ToString().Trim());
                    else
                        sheetX.Cells[i + 3 + iAdd + j, 2].PutValue(projects.Rows[j][0].ToString().Trim());
                    sheetX.Cells.SetRowHeight(i + 3 + iAdd + j, rowHight);
                }

                sheetX.Cells[i + 3 + iAdd + projects.Rows.Count, 2].PutValue(projects.Rows.Count+"个资料袋");
                sheetX.Cells[i + 3 + iAdd + projects.Rows.Count, 0].SetStyle(style2);
                sheetX.Cells[i + 3 + iAdd + projects.Rows.Count, 1].SetStyle(style2);
                sheetX.Cells[i + 3 + iAdd + projects.Rows.Count, 2].SetStyle(style2);
                sheetX.Cells.SetRowHeight(i + 3 + iAdd + projects.Rows.Count, rowHight);

                iAdd += projects.Rows.Count + 4;
            }

            // Widens the value column after all blocks are written.
            sheetX.AutoFitColumn(2);
            return 1;
        }
    }
}
