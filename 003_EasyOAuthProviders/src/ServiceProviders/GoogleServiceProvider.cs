using System;
using System.Collections.Generic;

namespace EasyOAuth.Providers.ServiceProviders
{
    /// <summary>
    /// This class provides Google service detail information and endpoint URL for OAuth communication.
    /// </summary>
    public class GoogleServiceProvider : Core.OAuthV1ServiceProviderDescription
    {
        /// <summary>
        /// Initialize new instance of GoogleServiceProvider class with the requested scope.
        /// </summary>
        /// <param name="Scope">List of scope that will be request</param>
        public GoogleServiceProvider(string Scope) : base(typeof(GoogleServiceProvider), Core.OAuthSignatureMethods.HMACSHA1,
            string.Format("https://www.google.com/accounts/OAuthGetRequestToken?scope={0}", Core.OAuthUtility.UrlEncode(Scope).Replace("%20", "+")),
            "https://www.google.com/accounts/OAuthAuthorizeToken",
            "https://www.google.com/accounts/OAuthGetAccessToken",
            "http://www-opensocial.googleusercontent.com/api/people/@me/@self")
        {

        }

        /// <summary>
        /// Initialize new instance of GoogleServiceProvider class.
        /// </summary>
        /// <param name="SignatureMethod">Signature Methods</param>
        /// <param name="RequestTokenUrl">The URL that request token to connect Google</param>
        /// <param name="VerifierUrl">The URL that verify the authority</param>
        /// <param name="AccessTokenUrl">The URL that access the Google</param>
        /// <param name="ObtainProfileUrl">The URL that obtain profile</param>
        public GoogleServiceProvider(Core.OAuthSignatureMethods SignatureMethod, string RequestTokenUrl, string VerifierUrl, string AccessTokenUrl,
            string ObtainProfileUrl) : base(typeof(GoogleServiceProvider), SignatureMethod, RequestTokenUrl, VerifierUrl, AccessTokenUrl, ObtainProfileUrl)
        {

        }

    }
}
