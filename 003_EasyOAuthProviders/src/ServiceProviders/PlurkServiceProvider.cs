/*
 * Describes Plurk's OAuth 1.0 endpoints, signed with HMAC-SHA1: request token, authorize, access
 * token and own-profile URLs, passed to the base in that order. The second constructor lets the
 * caller supply the signature method and all four URLs.
 */
namespace EasyOAuth.Providers.ServiceProviders
{
    using EasyOAuth.Core;

    public class PlurkServiceProvider : OAuthV1ServiceProviderDescription
    {
        public PlurkServiceProvider()
            : base(typeof(PlurkServiceProvider), OAuthSignatureMethods.HMACSHA1, "https://www.plurk.com/OAuth/request_token", "https://www.plurk.com/OAuth/authorize", "https://www.plurk.com/OAuth/access_token", "https://www.plurk.com/APP/Profile/getOwnProfile")
        {
        }

        public PlurkServiceProvider(OAuthSignatureMethods SignatureMethod, string RequestTokenUrl, string VerifierUrl, string AccessTokenUrl, string ObtainProfileUrl)
            : base(typeof(PlurkServiceProvider), SignatureMethod, RequestTokenUrl, VerifierUrl, AccessTokenUrl, ObtainProfileUrl)
        {
        }
    }
}
