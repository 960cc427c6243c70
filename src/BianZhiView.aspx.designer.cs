namespace ProjectSum
{
    public partial class BianZhiView
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl Container;
        protected global::System.Web.UI.WebControls.DropDownList drpOwner;
        protected global::System.Web.UI.WebControls.DropDownList drpArchive;
        protected global::System.Web.UI.WebControls.DropDownList drpRequest;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl lbOp;
        protected global::System.Web.UI.WebControls.DropDownList drpOp;
        protected global::System.Web.UI.WebControls.DropDownList drpProType;
        protected global::System.Web.UI.WebControls.DropDownList drpProStatus;
        protected global::System.Web.UI.WebControls.DropDownList drpOrder;
        protected global::System.Web.UI.WebControls.GridView GridView1;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl NoContent;
        protected global::System.Web.UI.WebControls.Label lblCount;
    }
}
