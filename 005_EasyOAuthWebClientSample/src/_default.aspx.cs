/*
 * Offers one image button per provider and starts sign-in for the chosen one: each handler builds
 * a provider client from a factory, wraps it with OAuthClientContext.Create and calls
 * BeginAuthentication on the result. Facebook and windowslive come from the OAuth 2 factory
 * method, google from the generic client factory, and yahoo, twitter, linkedin, dropbox and plurk
 * from the OAuth 1 method. Errors are shown in three shared labels, labelError, labelResponseText
 * and labelOAuthHeader, which every handler but the Facebook one fills.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Net;
using EasyOAuth.Core;
using EasyOAuth.WebUtility;
using EasyOAuth.Providers;
using EasyOAuth.Providers.Web;

namespace EasyOAuth.WebClient.Sample
{
    public partial class _default : System.Web.UI.Page
    {
        /// <summary>
        /// Nothing is prepared on load; each sign-in begins only from one of the button click
        /// handlers below.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
        }

 
  
        /// <summary>
        /// Starts Facebook sign-in with no try/catch, so any exception from building the client or
        /// from BeginAuthentication escapes to ASP.NET's page error handling instead of reaching
        /// the labels.
        /// </summary>
        protected void cmdLogonWithFacebook_Click(object sender, ImageClickEventArgs e)
        {
            // The same OAuth 2 factory method serves windowslive; only the key string differs.
            OAuthClientContext context = OAuthClientContext.Create( OAuthWebFactory.CreateProviderForOAuthV2("facebook") );
            // The context exists only in this local variable; the Accepted page reads its token
            // through OAuthClientContext.Current instead.
            context.BeginAuthentication();
        }


        protected void cmdLogonWithGoogle_Click(object sender, ImageClickEventArgs e)
        {
            // Google is built through the generic client factory instead of OAuthWebFactory.
            OAuthClientContext context = OAuthClientContext.Create(OAuthWebProviderFactory.CreateOAuthClient<Providers.Web.GoogleClient>("google"));
            // Only BeginAuthentication is guarded; an exception from building the client or
            // creating the context is not caught here.
            try
            {
                context.BeginAuthentication();
            }
            catch ( OAuthNetworkException sendExc )
            {
                // Network failures expose the raw response body and the OAuth header that the
                // exception carries, which shows why a provider refused the request; each value is
                // HTML-encoded because Label.Text is written to the page unencoded.
                this.labelError.Text = HttpUtility.HtmlEncode(sendExc.Message) ;
                this.labelResponseText.Text = HttpUtility.HtmlEncode(sendExc.ResponseDataString);
                this.labelOAuthHeader.Text = HttpUtility.HtmlEncode(sendExc.OAuthHeader);
            }
            catch ( OAuthException exc )
            {
                // This clause follows the OAuthNetworkException one; if that type derives from
                // OAuthException the order must stay, since C# rejects a base-type catch placed
                // before a derived one. The outer and inner messages are joined with " - " into
                // the single error label, leaving the other two labels untouched.
                this.labelError.Text = HttpUtility.HtmlEncode(exc.Message + " - " + exc.InnerException.Message);
            }
        }

        /// <summary>
        /// The yahoo, twitter, linkedin, dropbox and plurk handlers differ only in the key passed
        /// to the OAuth 1 factory method; their error handling matches the Google handler.
        /// </summary>
        protected void cmdLogonWithYahoo_Click(object sender, ImageClickEventArgs e)
        {
            OAuthClientContext context = OAuthClientContext.Create(OAuthWebFactory.CreateProviderForOAuthV1("yahoo"));
            try
            {
                context.BeginAuthentication();
            }
            catch (OAuthNetworkException sendExc)
            {
                this.labelError.Text = HttpUtility.HtmlEncode(sendExc.Message);
                this.labelResponseText.Text = HttpUtility.HtmlEncode(sendExc.ResponseDataString);
                this.labelOAuthHeader.Text = HttpUtility.HtmlEncode(sendExc.OAuthHeader);
            }
            catch (OAuthException exc)
            {
                this.labelError.Text = HttpUtility.HtmlEncode(exc.Message + " - " + exc.InnerException.Message);
            }
        }

        /// <summary>
        /// Same pattern as Yahoo, with the twitter key.
        /// </summary>
        protected void cmdLogonWithTwitter_Click(object sender, ImageClickEventArgs e)
        {
            OAuthClientContext context = OAuthClientContext.Create(OAuthWebFactory.CreateProviderForOAuthV1("twitter"));
            try
            {
                context.BeginAuthentication();
            }
            catch (OAuthNetworkException sendExc)
            {
                this.labelError.Text = HttpUtility.HtmlEncode(sendExc.Message);
                this.labelResponseText.Text = HttpUtility.HtmlEncode(sendExc.ResponseDataString);
                this.labelOAuthHeader.Text = HttpUtility.HtmlEncode(sendExc.OAuthHeader);
            }
            catch (OAuthException exc)
            {
                this.labelError.Text = HttpUtility.HtmlEncode(exc.Message + " - " + exc.InnerException.Message);
            }
        }

        protected void cmdLogonWithLinkedIn_Click(object sender, ImageClickEventArgs e)
        {
            OAuthClientContext context = OAuthClientContext.Create(OAuthWebFactory.CreateProviderForOAuthV1("linkedin"));
            try
            {
                context.BeginAuthentication();
            }
            catch (OAuthNetworkException sendExc)
            {
                this.labelError.Text = HttpUtility.HtmlEncode(sendExc.Message);
                this.labelResponseText.Text = HttpUtility.HtmlEncode(sendExc.ResponseDataString);
                this.labelOAuthHeader.Text = HttpUtility.HtmlEncode(sendExc.OAuthHeader);
            }
            catch (OAuthException exc)
            {
                this.labelError.Text = HttpUtility.HtmlEncode(exc.Message + " - " + exc.InnerException.Message);
            }
        }

        protected void cmdLogonWithDropbox_Click(object sender, ImageClickEventArgs e)
        {
            OAuthClientContext context = OAuthClientContext.Create(OAuthWebFactory.CreateProviderForOAuthV1("dropbox"));
            try
            {
                context.BeginAuthentication();
            }
            catch (OAuthNetworkException sendExc)
            {
                this.labelError.Text = HttpUtility.HtmlEncode(sendExc.Message);
                this.labelResponseText.Text = HttpUtility.HtmlEncode(sendExc.ResponseDataString);
                this.labelOAuthHeader.Text = HttpUtility.HtmlEncode(sendExc.OAuthHeader);
            }
            catch (OAuthException exc)
            {
                this.labelError.Text = HttpUtility.HtmlEncode(exc.Message + " - " + exc.InnerException.Message);
            }
        }

        protected void cmdLogonWithPlurk_Click(object sender, ImageClickEventArgs e)
        {
            OAuthClientContext context = OAuthClientContext.Create(OAuthWebFactory.CreateProviderForOAuthV1("plurk"));
            try
            {
                context.BeginAuthentication();
            }
            catch (OAuthNetworkException sendExc)
            {
                this.labelError.Text = HttpUtility.HtmlEncode(sendExc.Message);
                this.labelResponseText.Text = HttpUtility.HtmlEncode(sendExc.ResponseDataString);
                this.labelOAuthHeader.Text = HttpUtility.HtmlEncode(sendExc.OAuthHeader);
            }
            catch (OAuthException exc)
            {
                this.labelError.Text = HttpUtility.HtmlEncode(exc.Message + " - " + exc.InnerException.Message);
            }
        }

        /// <summary>
        /// Windows Live goes through the OAuth 2 factory like Facebook, but unlike Facebook its
        /// BeginAuthentication call is wrapped so that failures land in the labels.
        /// </summary>
        protected void cmdLogonWithLiveID_Click(object sender, ImageClickEventArgs e)
        {
            OAuthClientContext context = OAuthClientContext.Create(OAuthWebFactory.CreateProviderForOAuthV2("windowslive"));
            try
            {
                context.BeginAuthentication();
            }
            catch (OAuthNetworkException sendExc)
            {
                this.labelError.Text = HttpUtility.HtmlEncode(sendExc.Message);
                this.labelResponseText.Text = HttpUtility.HtmlEncode(sendExc.ResponseDataString);
                this.labelOAuthHeader.Text = HttpUtility.HtmlEncode(sendExc.OAuthHeader);
            }
            catch (OAuthException exc)
            {
                this.labelError.Text = HttpUtility.HtmlEncode(exc.Message + " - " + exc.InnerException.Message);
            }
        }
    }
}
