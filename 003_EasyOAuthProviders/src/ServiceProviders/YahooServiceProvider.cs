using System.Linq;

namespace EasyOAuth.Providers.ServiceProviders
{
    /// <summary>
    /// This class provides Yahoo service detail information and endpoint URL for OAuth communication.
    /// </summary>
    public class YahooServiceProvider : Core.OAuthV1ServiceProviderDescription
    {
        /// <summary>
        /// Initialize new instance of YahooServiceProvider class.
        /// </summary>
        /// <remarks>
        /// The default Property value and URL link for OAuth communication are following :
        /// SignatureMethod (OAuthSignatureMethods.HMACSHA1),
        /// RequestTokenUrl ("https://api.login.yahoo.com/oauth/v2/get_request_token"),
        /// VerifierUrl ("https://api.login.yahoo.com/oauth/v2/request_auth"),
        /// AccessTokenUrl ("https://api.login.yahoo.com/oauth/v2/get_token"),
        /// ObtainProfileUrl ("http://query.yahooapis.com/v1/yql?q=select * from social.profile where guid=me")
        /// </remarks>
        public YahooServiceProvider() : base(typeof(YahooServiceProvider), Core.OAuthSignatureMethods.HMACSHA1,
            "https://api.login.yahoo.com/oauth/v2/get_request_token",
            "https://api.login.yahoo.com/oauth/v2/request_auth",
            "https://api.login.yahoo.com/oauth/v2/get_token",
            "http://query.yahooapis.com/v1/yql?q=select * from social.profile where guid=me")
        {

        }

        /// <summary>
        /// Initialize new instance of YahooServiceProvider class.
        /// </summary>
        /// <param name="SignatureMethod">Signature Methods</param>
        /// <param name="RequestTokenUrl">The URL that request token to connect Yahoo</param>
        /// <param name="VerifierUrl">The URL that verify the authority</param>
        /// <param name="AccessTokenUrl">The URL that access the Yahoo</param>
        /// <param name="ObtainProfileUrl">The URL that obtain profile</param>
        public YahooServiceProvider(Core.OAuthSignatureMethods SignatureMethod, string RequestTokenUrl, string VerifierUrl, string AccessTokenUrl,
            string ObtainProfileUrl) : base(typeof(YahooServiceProvider), SignatureMethod, RequestTokenUrl, VerifierUrl, AccessTokenUrl, ObtainProfileUrl)
        {

        }

    }
}
