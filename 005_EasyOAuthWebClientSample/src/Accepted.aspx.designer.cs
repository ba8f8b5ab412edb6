namespace EasyOAuth.WebClient.Sample
{
    public partial class Accepted
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.Label labelAccessToken;
    }
}
