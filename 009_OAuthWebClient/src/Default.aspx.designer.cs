namespace OAuth.WebClient
{
    public partial class _Default
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.LinkButton cmdLoginByTwitter;

        protected global::System.Web.UI.WebControls.LinkButton cmdLoginByGoogle;

        protected global::System.Web.UI.WebControls.LinkButton cmdLoginByYahoo;

        protected global::System.Web.UI.WebControls.LinkButton cmdLoginByFacebook;
    }
}
