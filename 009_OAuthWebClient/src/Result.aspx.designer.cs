namespace OAuth.WebClient
{
    public partial class Result
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.Label labelResultData;
    }
}
