namespace EasyOAuth.Providers.ServiceProviders
{
    /// <summary>
    /// This class provides Twitter service detail information and endpoint URL for OAuth communication.
    /// </summary>
    public class TwitterServiceProvider : Core.OAuthV1ServiceProviderDescription
    {
        /// <summary>
        /// Initialize new instance of TwitterServiceProvider class.
        /// </summary>
        /// <remarks>
        /// The default Property value and URL link for OAuth communication are following :
        /// SignatureMethod (OAuthSignatureMethods.HMACSHA1),
        /// RequestTokenUrl ("https://api.twitter.com/oauth/request_token"),
        /// VerifierUrl ("http://api.twitter.com/oauth/authorize"),
        /// AccessTokenUrl ("https://api.twitter.com/oauth/access_token"),
        /// ObtainProfileUrl ("https://api.twitter.com/users/lookup.xml?user_id={0}")
        /// </remarks>
        public TwitterServiceProvider() : base(typeof(TwitterServiceProvider), Core.OAuthSignatureMethods.HMACSHA1, 
            "https://api.twitter.com/oauth/request_token",
            "http://api.twitter.com/oauth/authorize", 
            "https://api.twitter.com/oauth/access_token", 
            "https://api.twitter.com/users/lookup.xml?user_id={0}")
        { 

        }

        /// <summary>
        /// Initialize new instance of TwitterServiceProvider class.
        /// </summary>
        /// <param name="SignatureMethod">Signature Methods</param>
        /// <param name="RequestTokenUrl">The URL that request token to connect Twitter</param>
        /// <param name="VerifierUrl">The URL that verify the authority</param>
        /// <param name="AccessTokenUrl">The URL that access the twitter</param>
        /// <param name="ObtainProfileUrl">The URL that obtain profile</param>
        public TwitterServiceProvider(Core.OAuthSignatureMethods SignatureMethod, string RequestTokenUrl, string VerifierUrl, string AccessTokenUrl,
            string ObtainProfileUrl) : base(typeof(TwitterServiceProvider), SignatureMethod, RequestTokenUrl, VerifierUrl, AccessTokenUrl, ObtainProfileUrl)
        { 

        }
         
    }
}
