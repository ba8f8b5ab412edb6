/*
 * Implements a web OAuth 1.0 client for Google with a callback URL. It follows the same scope
 * handling as the desktop Google client. During the RequestAccessToken phrase the scope is
 * registered as a parameter, and the header hook strips it from the Authorization header.
 * LoadProfile makes two signed requests: one for id and display name under "entry", and one to a
 * fixed endpoint for the email. Unlike the desktop variant, it raises no profile event.
 */
namespace EasyOAuth.Providers.Web
{
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Text;
    using EasyOAuth.Core;
    using EasyOAuth.Providers.ServiceProviders;
    using Newtonsoft.Json.Linq;

    public class GoogleClient : OAuthWebClientV1
    {
        /// <summary>
        /// Both constructors fill this field. The first passes the scope only to
        /// GoogleServiceProvider, so the hooks read it from here.
        /// </summary>
        private string _scope = null;
        public GoogleClient(string CallbackUrl, string ConsumerKey, string ConsumerSecret, string Scope)
            : base(new GoogleServiceProvider(Scope), CallbackUrl, ConsumerKey, ConsumerSecret)
        {
            _scope = Scope;
        }

        /// <summary>
        /// The scope is kept for the access-token parameter here too.
        /// </summary>
        public GoogleClient(OAuthV1ServiceProviderDescription ServiceDescription, string CallbackUrl, string ConsumerKey, string ConsumerSecret, string Scope)
            : base(ServiceDescription, CallbackUrl, ConsumerKey, ConsumerSecret, Scope)
        {
            _scope = Scope;
        }

        /// <summary>
        /// Only the RequestAccessToken phrase gets the URL-encoded "scope" entry. The header hook
        /// below removes it again.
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
                // This throws InvalidOperationException unless the registration hook has added
                // "scope" for this phrase. Only the first match is removed.
                var scopeItem = OAuthParameters.Where(item => item.Key == "scope").First();
                OAuthParameters.Remove(scopeItem);
            }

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
            // A missing "entry" object or field, or a JSON null, throws NullReferenceException.
            profile.Add("id", (profileJson.SelectToken("entry").SelectToken("id") as JValue).Value.ToString());
            profile.Add("name", (profileJson.SelectToken("entry").SelectToken("displayName") as JValue).Value.ToString());
            // The profile response is overwritten here, because only the email request's body is
            // needed from this point on.
            response = this.Invoke("https://www.googleapis.com/userinfo/email?alt=json", "GET", new NameValueCollection());
            profileJson = JObject.Parse(Encoding.UTF8.GetString(response));
            profile.Add("email", (profileJson.SelectToken("data").SelectToken("email") as JValue).Value.ToString());
            // No profile event is raised. Callers only get the collection.
            return profile;
        }
    }
}
