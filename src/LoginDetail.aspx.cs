/*
 * Shows the login history for one account, chosen by the Id query-string value, in a paged grid
 * with the newest entries first. Only users with an auth level of at least 4 can see it. On the
 * first request, Page_Load checks the level and stores the Id in ViewState. BindGrid then queries
 * and binds the grid, and every page change calls it again with that stored Id.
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
    public class LoginDetail : System.Web.UI.Page
    {
        protected HtmlForm form1;
        protected GridView GridView1;
        protected Label lblCount;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                // A missing AUTHLEVEL converts to 0, so a session without one is also sent to
                // logoff.
                if (Convert.ToInt16(Session["AUTHLEVEL"]) < 4)
                {
                    Response.Redirect("logoff.aspx");
                }
                this.ViewState["ID"] = Request.QueryString["Id"];
                BindGrid((string)this.ViewState["ID"]);
            }
        }

        public void BindGrid(string strId)
        {
            // Quotes are doubled so the Id stays inside its string literal, and a null Id is
            // queried as ''. Style 120 formats OpTs as yyyy-mm-dd hh:mi:ss.
            String strSql = "select Id,ip,convert(varchar,OpTs,120) as opts from LoginRec where id='" +
                (strId ?? "").Replace("'", "''") + "' ";
            strSql += "order by OpTs desc";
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

            // A footer border is drawn only when all rows fit on one page. For example, 8 rows
            // with a PageSize of 10 get a border, while 0 or 25 rows get none.
            if (iResult <= GridView1.PageSize && iResult > 0)
            {
                GridView1.FooterStyle.BorderWidth = 1;
            }
            else
            {
                GridView1.FooterStyle.BorderWidth = 0;
            }
        }

        protected void GridView_RowDataBound(Object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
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
            BindGrid((string)this.ViewState["ID"]);
        }
    }
}
