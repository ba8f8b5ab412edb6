namespace EasyOAuth.WebClient.Sample
{
    public partial class _default
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;

        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.Label labelName;

        protected global::System.Web.UI.WebControls.LinkButton cmdSignout;

        protected global::System.Web.UI.WebControls.ImageButton cmdLogonWithFacebook;

        protected global::System.Web.UI.WebControls.ImageButton cmdLogonWithGoogle;

        protected global::System.Web.UI.WebControls.ImageButton cmdLogonWithYahoo;

        protected global::System.Web.UI.WebControls.ImageButton cmdLogonWithTwitter;

        protected global::System.Web.UI.WebControls.ImageButton cmdLogonWithLinkedIn;

        protected global::System.Web.UI.WebControls.ImageButton cmdLogonWithDropbox;

        protected global::System.Web.UI.WebControls.ImageButton cmdLogonWithPlurk;

        protected global::System.Web.UI.WebControls.ImageButton cmdLogonWithLiveID;

        protected global::System.Web.UI.WebControls.Label labelError;

        protected global::System.Web.UI.WebControls.Label labelResponseText;

        protected global::System.Web.UI.WebControls.Label labelOAuthHeader;
    }
}
