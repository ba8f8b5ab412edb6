/*
 * Handles the provider's return to the site. It takes the context saved in the session, stores the
 * callback's code or verifier through it, exchanges that for an access token and redirects to the
 * accepted page. A callback with neither value, or any failure on the way, is handed to the
 * provider's HandleVerifyError. It requires session state because the context lives there.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Configuration;

namespace OAuth.Web
{
	public class OAuthVerifiyHandler : IHttpHandler, IRequiresSessionState
	{
		public bool IsReusable
		{
			get { return false; }
		}

		public virtual void ProcessRequest(HttpContext context)
		{
			OAuthContext _oauth = OAuthContext.Current;
			OAuthWebConfigurationSection _section = ConfigurationManager.GetSection("oauth.configuration") as OAuthWebConfigurationSection;

			try
			{
				// A code parameter is checked first, so it wins over oauth_token and
				// oauth_verifier when both are present.
				if ((!string.IsNullOrEmpty(context.Request.QueryString["code"])))
				{
					_oauth.ObtainVerifier(string.Empty, string.Empty, context.Request.QueryString["code"]);
					_oauth.ObtainAccessToken();
					// Redirect with false does not end the response, so no abort exception reaches
					// the catch below.
					context.Response.Redirect(_section.OAuthUserAcceptedHandler, false);
				}
				else
				{
					if (!string.IsNullOrEmpty(context.Request.QueryString["oauth_token"]) && !string.IsNullOrEmpty(context.Request.QueryString["oauth_verifier"]))
					{
						// The request token and secret of this session are kept; only the verifier comes from the callback.
						_oauth.ObtainVerifier(string.Empty, string.Empty, context.Request.QueryString["oauth_verifier"]);
						_oauth.ObtainAccessToken();
						context.Response.Redirect(_section.OAuthUserAcceptedHandler, false);
					}
					else
						(_oauth.Provider as IOAuthProviderWeb).HandleVerifyError(context.Request.Url.Query);
				}
			}
			catch (Exception ex)
			{
				// The message and stack trace, joined by ';', are kept for the denied page.
				// Yahoo's HandleVerifyError then replaces them with the query string.
				HttpContext.Current.Session["OAuthUserDeniedMessage"] = ex.Message + ";" + ex.StackTrace;
				(_oauth.Provider as IOAuthProviderWeb).HandleVerifyError(context.Request.Url.Query);
			}
		}
	}
}
