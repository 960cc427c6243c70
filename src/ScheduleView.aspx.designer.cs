namespace ProjectSum
{
    public partial class ScheduleView
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl Container;

        protected global::System.Web.UI.WebControls.DropDownList drpOwner;

        protected global::System.Web.UI.WebControls.DropDownList drpBizType;

        protected global::System.Web.UI.WebControls.DropDownList drpStatus;

        protected global::System.Web.UI.WebControls.DropDownList drpOp;

        protected global::System.Web.UI.WebControls.DropDownList drpOrder;

        protected global::System.Web.UI.WebControls.GridView GridView1;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl NoContent;

        protected global::System.Web.UI.WebControls.Label lblCount;
    }
}
