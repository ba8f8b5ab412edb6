/*
 * Shows the OAuth outcome for OAuthContext.Current. It reports unauthorized when the session holds
 * a denial message or the provider's data repository has no token; otherwise it shows that token.
 */
using System;

using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using OAuth.Web;

namespace OAuth.WebClient
{
    using OAuth.Web;
    public partial class Result : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            OAuthContext context = OAuthContext.Current;
            if (Session["OAuthUserDeniedMessage"] != null || string.IsNullOrEmpty(context.Provider.GetDataRepository().Token))
            {
                labelResultData.Text = "Unauthorized.<br/><br/>" + Session["OAuthUserDeniedMessage"];
                // Removed after display, so a later visit is judged only on the stored token.
                Session.Remove("OAuthUserDeniedMessage");
            }
            else
            {
                labelResultData.Text = string.Format("User authorized, token: {0}", context.Provider.GetDataRepository().Token);
            }
        }
    }
}
