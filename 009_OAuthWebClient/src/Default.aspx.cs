/*
 * A start page with four login buttons, one for each of Twitter, Google, Yahoo and Facebook, each
 * starting an OAuth login with that provider. Every handler builds an OAuthContext for its
 * provider name. If that context already reports a valid access token for the fixed user id, the
 * handler does nothing more. Otherwise it obtains a request token and then a verifier. Only
 * OAuthUnauthorizedException is caught here, and its signing details are written into the page.
 * Any other exception leaves the handler and reaches Global.Application_Error.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using OAuth.Web;

namespace OAuth.WebClient
{
    using OAuth.Web;
    using EasyOAuth.Core;
    public partial class _Default : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            
        }

        protected void cmdLoginByTwitter_Click(object sender, EventArgs e)
        {
            // The provider name passed here is the only thing that differs between the four click
            // handlers.
            OAuthContext context = new OAuthContext("Twitter");
            try
            {
                // When the context reports a valid token, neither request below is made.
                if (!context.IsAccessTokenValid("1111")) //1111 - test user id
                {
                    // OAuth needs this order: the verifier belongs to a request token, so the
                    // request token has to come first.
                    context.ObtainRequestToken();
                    context.ObtainVerifier();
                }
            }
            catch (OAuthUnauthorizedException ex)
            {
                // Writes the signature, signature base string, Authorization header and response
                // body. This lets a rejected request be checked against what was signed and sent.
                Response.Write(string.Format("Exception: {0}<br />Message: {1}<br />Signature: {2}<br />Base String: {3}<br />Header: {4}<br />Responsen Data: {5}",
                    "OAuthUnauthorizedException",
                    ex.Message,
                    ex.Signature,
                    ex.SignatureBaseString,
                    ex.AuthorizationHeader,
                    ex.ResponseDataString));
            }
        }

        protected void cmdLoginByGoogle_Click(object sender, EventArgs e)
        {
            // Same flow as the Twitter handler; only the provider name changes.
            OAuthContext context = new OAuthContext("GoogleAccount");
            try
            {
                if (!context.IsAccessTokenValid("1111")) //1111 - test user id
                {
                    context.ObtainRequestToken();
                    context.ObtainVerifier();
                }
            }
            catch (OAuthUnauthorizedException ex)
            {
                Response.Write(string.Format("Exception: {0}<br />Message: {1}<br />Signature: {2}<br />Base String: {3}<br />Header: {4}<br />Responsen Data: {5}",
                    "OAuthUnauthorizedException",
                    ex.Message,
                    ex.Signature,
                    ex.SignatureBaseString,
                    ex.AuthorizationHeader,
                    ex.ResponseDataString));
            }
        }

        protected void cmdLoginByYahoo_Click(object sender, EventArgs e)
        {
            // Same flow as the Twitter handler; only the provider name changes.
            OAuthContext context = new OAuthContext("Yahoo");
            try
            {
                if (!context.IsAccessTokenValid("1111")) //1111 - test user id
                {
                    context.ObtainRequestToken();
                    context.ObtainVerifier();
                }
            }
            catch (OAuthUnauthorizedException ex)
            {
                Response.Write(string.Format("Exception: {0}<br />Message: {1}<br />Signature: {2}<br />Base String: {3}<br />Header: {4}<br />Responsen Data: {5}",
                    "OAuthUnauthorizedException",
                    ex.Message,
                    ex.Signature,
                    ex.SignatureBaseString,
                    ex.AuthorizationHeader,
                    ex.ResponseDataString));
            }
        }

        protected void cmdLoginByFacebook_Click(object sender, EventArgs e)
        {
            // Same flow as the Twitter handler; only the provider name changes.
            OAuthContext context = new OAuthContext("Facebook");
            try
            {
                if (!context.IsAccessTokenValid("1111")) //1111 - test user id
                {
                    context.ObtainRequestToken();
                    context.ObtainVerifier();
                }
            }
            catch (OAuthUnauthorizedException ex)
            {
                Response.Write(string.Format("Exception: {0}<br />Message: {1}<br />Signature: {2}<br />Base String: {3}<br />Header: {4}<br />Responsen Data: {5}",
                    "OAuthUnauthorizedException",
                    ex.Message,
                    ex.Signature,
                    ex.SignatureBaseString,
                    ex.AuthorizationHeader,
                    ex.ResponseDataString));
            }
        }
    }
}
