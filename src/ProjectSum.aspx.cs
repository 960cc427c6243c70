/*
 * Serves a page that, on first load, sends a visitor without an IDGROUP session value to
 * Logoff.aspx and lets any signed-in group through.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using DBAccess;

namespace ProjectSum
{
    public class ProjectSum : System.Web.UI.Page
    {
        protected void Page_Load(object sender, System.EventArgs e)
        {
            if (!this.Page.IsPostBack && Session["IDGROUP"] == null)
            {
                Response.Redirect("Logoff.aspx");
            }
        }
    }
}
