/*
 * On the first request, sends browsers that ToolKit.MobileBrowserDetect reports as mobile to the
 * mobile login page, and all others to the desktop login page.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace ProjectSum
{
    public class Start : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                //跳到手机登录页面
                if (ToolKit.MobileBrowserDetect())
                {
                    Response.Redirect("Mobile/Login.aspx");
                    return;
                }
                Response.Redirect("Login.aspx");
            }
        }
    }
}
