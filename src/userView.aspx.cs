/*
 * Lists user accounts in a paged grid for sessions in the Admin group. Only accounts whose auth
 * level does not exceed the viewer's own are shown. Page_Load checks the group and binds the grid,
 * and each page change rebinds through BindGrid because the grid is filled directly from a
 * DataTable.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using DBAccess;

namespace ProjectSum
{
    public class UserView : System.Web.UI.Page
    {
        protected HtmlForm form1;
        protected GridView GridView1;
        protected Label lblCount;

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
            // The level is converted to a number before it is joined into the SQL, so only a
            // number reaches the query; a missing level becomes 0.
            String strSql = "select Id,Name,Track,Mail from signon where AuthLevel<=" +
                    Convert.ToInt16(Session["AUTHLEVEL"]) + " order by Name";
            DataTable dt = new DataTable();
            String strResult = null;
            SqlAccess sh = new SqlAccess();
            int iResult = sh.Retrieve(strSql, out dt, out strResult);
            GridView1.DataSource = dt.DefaultView;
            GridView1.DataBind();

            if (iResult > 0)
            {
                lblCount.Text = "共" + iResult + "条记录";
            }

            // A footer border is drawn only when all rows fit on one page.
            if (iResult <= GridView1.PageSize && iResult > 0)
            {
                GridView1.FooterStyle.BorderWidth = 1;
            }
            else
            {
                GridView1.FooterStyle.BorderWidth = 0;
            }
            // Viewers at level 3 or below, including a missing level read as 0, still see the list
            // but without the third and fourth columns.
            if (Convert.ToInt16(Session["AUTHLEVEL"]) <= 3)
            {
                GridView1.Columns[2].Visible = false;
                GridView1.Columns[3].Visible = false;
            }
        }

        protected void GridView_RowDataBound(Object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                // For the hover highlight, the row's own colour is saved in the page-global c and
                // restored on mouse out.
                e.Row.Attributes.Add("onmouseover", "c=this.style.backgroundColor;this.style.backgroundColor='#04FFF9'");
                e.Row.Attributes.Add("onmouseout", "this.style.backgroundColor=c");
            }
        }

        protected void GridView_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            this.GridView1.PageIndex = e.NewPageIndex;
            GridView_PageIndexChanged(sender, e);  //Mono未用DataSourceID时不触发PageIndexChanged
        }

        public void GridView_PageIndexChanged(object sender, EventArgs e)
        {
            BindGrid();
        }
    }
}
