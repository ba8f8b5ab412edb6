/*
 * Handles the OAuth callback request: it fetches the current context, lets it finish
 * authentication and redirect, and writes HTML-encoded diagnostics when the OAuth client throws.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Net;

using EasyOAuth.Core;

namespace EasyOAuth.WebUtility
{
    /// <summary>
    /// IReadOnlySessionState gives the handler read access to the session, which Current needs to
    /// find a context stored there.
    /// </summary>
    public class OAuthVerifyHandler : IHttpHandler, IReadOnlySessionState
    {
        #region IHttpHandler Members

        public bool IsReusable
        {
            get { return false; }
        }

        public void ProcessRequest(HttpContext context)
        {
            var oContext = OAuthClientContext.Current;

            try
            {
                oContext.EndAuthenticationWithRedirect();
            }
            catch (OAuthNetworkException netEx)
            {
                // Every value is HTML-encoded before it is written; the response string is
                // URL-decoded first.
                context.Response.Write("<p>OAuth Network Exception occurred.</p>");
                context.Response.Write("<p>Base String: " + HttpUtility.HtmlEncode(oContext.LastOAuthBaseString) + "</p>");
                context.Response.Write("<p>Response String: " + HttpUtility.HtmlEncode(HttpUtility.UrlDecode(netEx.ResponseDataString)) + "</p>");
                context.Response.Write("<p>OAuth Header: " + HttpUtility.HtmlEncode(netEx.OAuthHeader) + "</p>");
            }
            catch (OAuthException oaEx)
            {
                context.Response.Write("<p>OAuth Exception occurred.</p>");
                // A refusal such as ERROR_OAUTH_STATE_MISMATCH has no inner exception.
                context.Response.Write("<p>" + HttpUtility.HtmlEncode((oaEx.InnerException ?? oaEx).Message) + "</p>");
                context.Response.Write("<p>" + HttpUtility.HtmlEncode((oaEx.InnerException ?? oaEx).StackTrace) + "</p>");
            }

        }

        #endregion
    }
}
