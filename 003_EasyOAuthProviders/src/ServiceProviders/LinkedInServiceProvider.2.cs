namespace EasyOAuth.Providers.ServiceProviders
{
    using EasyOAuth.Core;

    /// <summary>
    /// Describes the LinkedIn endpoints for OAuth 1.0a with HMAC-SHA1 signing. The profile URL uses
    /// a field selector, so it asks only for id, first name and last name.
    /// </summary>
    public class LinkedInServiceProvider : OAuthV1ServiceProviderDescription
    {
        public LinkedInServiceProvider()
            : base(typeof(LinkedInServiceProvider), OAuthSignatureMethods.HmacSha1, "https://api.linkedin.com/uas/oauth/requestToken", "https://www.linkedin.com/uas/oauth/authenticate", "https://api.linkedin.com/uas/oauth/accessToken", "https://api.linkedin.com/v1/people/~:(id,first-name,last-name)")
        {
        }

        /// <summary>
        /// Lets configuration swap every endpoint and the signature method while keeping this type
        /// as the provider identity.
        /// </summary>
        public LinkedInServiceProvider(OAuthSignatureMethods SignatureMethod, string RequestTokenUrl, string VerifierUrl, string AccessTokenUrl, string ObtainProfileUrl)
            : base(typeof(LinkedInServiceProvider), SignatureMethod, RequestTokenUrl, VerifierUrl, AccessTokenUrl, ObtainProfileUrl)
        {
        }
    }
}
