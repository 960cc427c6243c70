/*
 * Supplies the upload page with its report serials and a serial's project type through web
 * methods. The serials come back as an HTML table whose cells carry the serial as id and the class
 * RepSerial, for client script to select from. Both methods return "count|text".
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Services;
using DBAccess;
using System.Data;

namespace ProjectSum
{
    public partial class auditUpload : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!this.Page.IsPostBack)
            {
                if (Session["IDGROUP"] == null)
                {
                    Response.Redirect("logoff.aspx");
                }
            }
        }
        [WebMethod]
        public static string bindRepSerial()
        {
            string strHTML = "";
            string strResult = null;
            // The list is sorted ascending here, unlike the descending list on the report page.
            string strSql = "select RepSerial from ProType order by RepSerial";
            SqlAccess ma = new SqlAccess();
            DataTable dt;
            int ir = ma.Retrieve(strSql, out dt, out strResult);
            if (ir < 1)
            {
                strHTML = strResult;
            }
            else
            {
                strHTML = "<table cellspacing='0' cellpadding='0' border='0' width='84px'>";
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Each serial serves as both the cell id and the cell text.
                    strHTML += "<tr><td class='RepSerial' id='" + dt.Rows[i][0].ToString() + "' align='left'>" + dt.Rows[i][0].ToString() + "</td></tr>";
                }
                strHTML += "</table>";
            }
            return ir + "|" + strHTML;
        }
        [WebMethod]
        public static string bindProType(string strRepSerial)
        {
            string strResult = null;
            string strSql = "select ProType from ProType where RepSerial='" + (strRepSerial ?? "").Replace("'", "''") + "'";
            SqlAccess ma = new SqlAccess();
            // getValue returns one value, the ProType of the given serial.
            int ir = ma.getValue(strSql, out strResult);
            return ir + "|" + strResult;
        }
    }
}
