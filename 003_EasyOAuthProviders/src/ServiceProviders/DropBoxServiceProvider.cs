namespace EasyOAuth.Providers.ServiceProviders
{
    /// <summary>
    /// This class provides DropBox service detail information and endpoint URL for OAuth communication.
    /// </summary>
    public class DropBoxServiceProvider : Core.OAuthV1ServiceProviderDescription
    {
        /// <summary>
        /// Initialize new instance of DropBoxServiceProvider class.
        /// </summary>
        /// <remarks>
        /// The default Property value and URL link for OAuth communication are following :
        /// SignatureMethod (OAuthSignatureMethods.HMACSHA1),
        /// RequestTokenUrl ("https://api.dropbox.com/0/oauth/request_token"),
        /// VerifierUrl ("https://www.dropbox.com/0/oauth/authorize"),
        /// AccessTokenUrl ("https://api.dropbox.com/0/oauth/access_token"),
        /// ObtainProfileUrl ("https://api.dropbox.com/0/account/info")
        /// </remarks>
        public DropBoxServiceProvider() : base(typeof(DropBoxServiceProvider), Core.OAuthSignatureMethods.HMACSHA1, 
            "https://api.dropbox.com/0/oauth/request_token",
            "https://www.dropbox.com/0/oauth/authorize", 
            "https://api.dropbox.com/0/oauth/access_token",
            "https://api.dropbox.com/0/account/info",false)
        { 

        }

        /// <summary>
        /// Initialize new instance of DropBoxServiceProvider class.
        /// </summary>
        /// <param name="SignatureMethod">Signature Methods</param>
        /// <param name="RequestTokenUrl">The URL that request token to connect DropBox</param>
        /// <param name="VerifierUrl">The URL that verify the authority</param>
        /// <param name="AccessTokenUrl">The URL that access the DropBox</param>
        /// <param name="ObtainProfileUrl">The URL that obtain profile</param>
        public DropBoxServiceProvider(Core.OAuthSignatureMethods SignatureMethod, string RequestTokenUrl, string VerifierUrl, string AccessTokenUrl,
            string ObtainProfileUrl) : base(typeof(DropBoxServiceProvider), SignatureMethod, RequestTokenUrl, VerifierUrl, AccessTokenUrl, ObtainProfileUrl,false)
        { 

        }
         
    }
}
