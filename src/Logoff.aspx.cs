/*
 * Clears every session value on load, so pages that test Session["IDGROUP"] send the user back
 * here afterwards.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace ProjectSum
{
	/// <summary>
	/// Logoff 的摘要说明。
	/// </summary>
	public class logoff : System.Web.UI.Page
	{
		protected void Page_Load(object sender, System.EventArgs e)
		{
			Session.RemoveAll();
		}
	}
}
