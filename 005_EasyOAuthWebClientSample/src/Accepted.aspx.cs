/*
 * Displays the token from the current OAuth client context in a label, HTML-encoding it so that
 * token text cannot inject markup into the rendered page.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using EasyOAuth.WebUtility;

namespace EasyOAuth.WebClient.Sample
{
    public partial class Accepted : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            labelAccessToken.Text = HttpUtility.HtmlEncode(OAuthClientContext.Current.Token);
            
        }
    }
}
