/*
 * Describes Facebook's OAuth 2.0 endpoints. The authorize URL takes client_id {0} and scope {1}
 * with a fixed redirect. The token URL takes client_id, redirect_uri, client_secret and code as
 * {0}–{3}. The profile URL is /me. The second constructor accepts custom URLs.
 */
namespace EasyOAuth.Providers.ServiceProviders
{
    using EasyOAuth.Core;

    public class FacebookServiceProvider : OAuthV2ServiceProviderDescription
    {
        public FacebookServiceProvider()
            : base(typeof(FacebookServiceProvider), "https://graph.facebook.com/oauth/authorize?client_id={0}&redirect_uri=http://www.facebook.com/connect/login_success.html&type=user_agent&display=popup&scope={1}", "https://graph.facebook.com/oauth/access_token?client_id={0}&redirect_uri={1}&client_secret={2}&code={3}", "https://graph.facebook.com/me")
        {
        }
        public FacebookServiceProvider(string VerifierUrl, string RequestAccessTokenUrl, string ObtainProfileUrl)
            : base(typeof(FacebookServiceProvider),VerifierUrl, RequestAccessTokenUrl,ObtainProfileUrl)
        {
        }
    }
}
