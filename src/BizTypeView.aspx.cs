/*
 * Shows the BizType table (Id and Name) to administrators in a paged grid with a row count and a
 * hover highlight. Paging sets the new index and then rebinds the whole table by calling BindGrid
 * again.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using DBAccess;

namespace ProjectSum
{
    public partial class BizTypeView : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!this.Page.IsPostBack == true)
            {
                // The cast gives null when no group is stored, which also fails this test and
                // redirects.
                if ((string)Session["IDGROUP"] != "Admin")
                {
                    Response.Redirect("logoff.aspx");
                }
                BindGrid();
            }
        }
        public void BindGrid()
        {
            string strSql = "select Id,Name from BizType order by Id";
            DataTable dt = new DataTable();
            string strResult;
            SqlAccess ma = new SqlAccess();
            int ir = ma.Retrieve(strSql, out dt, out strResult);
            GridView1.DataSource = dt.DefaultView;
            GridView1.DataBind();
            // lblCount is set only when rows came back.
            if (ir > 0)
            {
                lblCount.Text = "共" + ir + "条记录";
            }
            // The footer border is drawn only when every row fits on one page.
            if (ir <= GridView1.PageSize && ir > 0)
            {
                GridView1.FooterStyle.BorderWidth = 1;
            }
            else
            {
                GridView1.FooterStyle.BorderWidth = 0;
            }
        }
        protected void GridView_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                e.Row.Attributes.Add("onmouseover", "c=this.style.backgroundColor;this.style.backgroundColor='#04FFF9'");
                e.Row.Attributes.Add("onmouseout", "this.style.backgroundColor=c");
            }
        }
        protected void GridView_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            GridView1.PageIndex = e.NewPageIndex;
            GridView_PageIndexChanged(sender, e);  //Mono未用DataSourceID时不触发PageIndexChanged
        }
        public void GridView_PageIndexChanged(object sender, EventArgs e)
        {
            BindGrid();
        }
    }
}
