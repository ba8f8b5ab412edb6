namespace EasyOAuth.WebClient.Sample
{
    public partial class Rejected
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.Label labelFailedReason;
    }
}
