namespace ProjectSum
{
    public partial class auditUpload
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
