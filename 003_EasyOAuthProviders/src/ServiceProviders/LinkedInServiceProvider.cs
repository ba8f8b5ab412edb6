namespace EasyOAuth.Providers.ServiceProviders
{
    /// <summary>
    /// This class provides LinkedIn service detail information and endpoint URL for OAuth communication.
    /// </summary>
    public class LinkedInServiceProvider : Core.OAuthV1ServiceProviderDescription
    {
        /// <summary>
        /// Initialize new instance of LinkedInServiceProvider class.
        /// </summary>
        /// <remarks>
        /// The default Property value and URL link for OAuth communication are following :
        /// SignatureMethod (OAuthSignatureMethods.HMACSHA1),
        /// RequestTokenUrl ("https://api.linkedin.com/uas/oauth/requestToken"),
        /// VerifierUrl ("https://api.linkedin.com/uas/oauth/authenticate"),
        /// AccessTokenUrl ("https://api.linkedin.com/uas/oauth/accessToken"),
        /// ObtainProfileUrl ("https://api.linkedin.com/v1/people/~:(id,first-name,last-name)"), whose field selector
        /// asks for the id that the clients read
        /// </remarks>
        public LinkedInServiceProvider() : base(typeof(LinkedInServiceProvider), Core.OAuthSignatureMethods.HMACSHA1,
            "https://api.linkedin.com/uas/oauth/requestToken",
            "https://api.linkedin.com/uas/oauth/authenticate", 
            "https://api.linkedin.com/uas/oauth/accessToken",
            "https://api.linkedin.com/v1/people/~:(id,first-name,last-name)")
        { 

        }

        /// <summary>
        /// Initialize new instance of LinkedInServiceProvider class.
        /// </summary>
        /// <param name="SignatureMethod">Signature Methods</param>
        /// <param name="RequestTokenUrl">The URL that request token to connect LinkedIn</param>
        /// <param name="VerifierUrl">The URL that verify the authority</param>
        /// <param name="AccessTokenUrl">The URL that access the LinkedIn</param>
        /// <param name="ObtainProfileUrl">The URL that obtain profile</param>
        public LinkedInServiceProvider(Core.OAuthSignatureMethods SignatureMethod, string RequestTokenUrl, string VerifierUrl, string AccessTokenUrl,
            string ObtainProfileUrl) : base(typeof(LinkedInServiceProvider), SignatureMethod, RequestTokenUrl, VerifierUrl, AccessTokenUrl, ObtainProfileUrl)
        { 

        }
         
    }
}
