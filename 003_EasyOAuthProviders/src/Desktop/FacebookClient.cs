namespace EasyOAuth.Providers.Desktop
{
    using System.Collections.Specialized;
    using System.Text;
    using EasyOAuth.Core;
    using EasyOAuth.Providers.ServiceProviders;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Desktop Facebook sign-in over OAuth 2.0. The consumer secret is accepted but never passed to
    /// the base.
    /// </summary>
    public class FacebookClient : OAuthDesktopClientV2
    {
        public FacebookClient(string ConsumerKey, string ConsumerSecret, string Scope)
            : base(new FacebookServiceProvider(), Scope, ConsumerKey)
        {
        }

        public FacebookClient(OAuthV2ServiceProviderDescription ServiceDescription, string ConsumerKey, string ConsumerSecret, string Scope)
            : base(ServiceDescription, Scope, ConsumerKey)
        {
        }

        public override void HandlingOAuthCompleted(NameValueCollection OAuthCompletedParameters)
        {            
        }

        /// <summary>
        /// Reads id, name and email from the top level of the profile JSON. An absent email (not
        /// granted) is null; an absent id or name throws NullReferenceException before the
        /// ProfileRequested event fires.
        /// </summary>
        public override NameValueCollection LoadProfile()
        {
            var response = this.Invoke(base.ServiceProvider.ObtainProfileUrl, "GET", new NameValueCollection());
            JObject profileJson = JObject.Parse(Encoding.UTF8.GetString(response));
            NameValueCollection profile = new NameValueCollection();
            profile.Add("id", (profileJson.SelectToken("id") as JValue).Value.ToString());
            profile.Add("name", (profileJson.SelectToken("name") as JValue).Value.ToString());
            profile.Add("email", (string)profileJson.SelectToken("email"));

            // Subscribers get the raw JSON text, so they can read fields this collection leaves
            // out.
            base.OnProfileRequested(new OAuthProfileRequestedEventArgs(Encoding.UTF8.GetString(response)));
            return profile;
        }
    }
}
