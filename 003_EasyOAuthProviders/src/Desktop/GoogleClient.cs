/*
 * Implements a desktop OAuth 1.0 client for Google that sends the scope as an extra parameter when
 * it requests the access token, but keeps that parameter out of the Authorization header. Both
 * constructors keep the scope in _scope. The registration hook adds it during the
 * RequestAccessToken phrase, and the header hook then removes that same entry before the base
 * class builds the header. LoadProfile reads id and display name from the profile URL and the
 * email from a second, fixed endpoint. It then raises the profile event.
 */
namespace EasyOAuth.Providers.Desktop
{
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Text;
    using EasyOAuth.Core;
    using EasyOAuth.Providers.ServiceProviders;
    using Newtonsoft.Json.Linq;

    public class GoogleClient : OAuthDesktopClientV1
    {
        /// <summary>
        /// Holds the scope for the access-token phrase. The first constructor gives it only to
        /// GoogleServiceProvider and not to the base, so this field is the only copy the hooks
        /// below can read.
        /// </summary>
        private string _scope = null;
        public GoogleClient(string ConsumerKey, string ConsumerSecret, string Scope)
            : base(new GoogleServiceProvider(Scope), ConsumerKey, ConsumerSecret)
        {
            _scope = Scope;
        }

        /// <summary>
        /// The scope is kept for the access-token parameter here too.
        /// </summary>
        public GoogleClient(OAuthV1ServiceProviderDescription ServiceDescription, string ConsumerKey, string ConsumerSecret, string Scope)
            : base(ServiceDescription, ConsumerKey, ConsumerSecret, Scope)
        {
            _scope = Scope;
        }

        /// <summary>
        /// Runs for every phrase, but registers "scope" only for RequestAccessToken, with the value
        /// URL-encoded. HandlingOAuthHeader depends on this entry existing.
        /// </summary>
        protected override void HandlingOAuthParameterRegistrationBeforePhraseExecution(OAuthPhrases Phrase)
        {
            if (Phrase == OAuthPhrases.RequestAccessToken)
                base.RegisterOAuthParameter("scope", OAuthUtility.UrlEncode(_scope));
        }

        protected override string HandlingOAuthHeader(OAuthPhrases Phrase, List<KeyValuePair<string, string>> OAuthParameters)
        {
            if (Phrase == OAuthPhrases.RequestAccessToken)
            {
                // First() throws InvalidOperationException if no "scope" entry is present. That
                // happens whenever the registration hook above has not added one for this phrase.
                // Only the first matching pair is removed.
                var scopeItem = OAuthParameters.Where(item => item.Key == "scope").First();
                OAuthParameters.Remove(scopeItem);
            }

            // The base builds the header from the reduced list, so "scope" does not appear in the
            // header for RequestAccessToken.
            return base.HandlingOAuthHeader(Phrase, OAuthParameters);
        }

        protected override void HandlingOAuthCompleted(NameValueCollection OAuthCompletedParameters)
        {            
        }

        public override NameValueCollection LoadProfile()
        {
            var response = this.Invoke(base.ServiceProvider.ObtainProfileUrl, "GET", new NameValueCollection());
            JObject profileJson = JObject.Parse(Encoding.UTF8.GetString(response));
            NameValueCollection profile = new NameValueCollection();
            // Missing "entry", "id" or "displayName" tokens, or JSON nulls, throw
            // NullReferenceException. The profile event is then never raised.
            profile.Add("id", (profileJson.SelectToken("entry").SelectToken("id") as JValue).Value.ToString());
            profile.Add("name", (profileJson.SelectToken("entry").SelectToken("displayName") as JValue).Value.ToString());
            // A second signed GET to a fixed URL, because the profile response above supplies no
            // email. The email is read from data.email.
            var emailResponse = this.Invoke("https://www.googleapis.com/userinfo/email?alt=json", "GET", new NameValueCollection());
            profileJson = JObject.Parse(Encoding.UTF8.GetString(emailResponse));
            profile.Add("email", (profileJson.SelectToken("data").SelectToken("email") as JValue).Value.ToString());

            // The event carries only the first (profile) response text, not the email response. It
            // fires only after all three fields parsed.
            base.OnProfileRequested(new OAuthProfileRequestedEventArgs(Encoding.UTF8.GetString(response)));
            return profile;
        }
    }
}
