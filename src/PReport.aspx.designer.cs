namespace ProjectSum
{
    public partial class PReport
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm Form1;
    }
}
