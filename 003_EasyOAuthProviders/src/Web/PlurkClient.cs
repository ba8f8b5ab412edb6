/*
 * Implements a web OAuth 1.0 client for Plurk. LoadProfile reads id and display_name from the
 * "user_info" object of the own-profile response. Email is always an empty string, so callers
 * cannot tell "no email" from "not requested".
 */
namespace EasyOAuth.Providers.Web
{
    using System.Collections.Specialized;
    using System.Text;
    using EasyOAuth.Core;
    using EasyOAuth.Providers.ServiceProviders;
    using Newtonsoft.Json.Linq;

    public class PlurkClient : OAuthWebClientV1
    {
        /// <summary>
        /// Has no scope parameter. The factory's four-string overload, used when a configured scope
        /// is non-empty, finds no matching constructor for this class.
        /// </summary>
        public PlurkClient(string CallbackUrl, string ConsumerKey, string ConsumerSecret)
            : base(new PlurkServiceProvider(), CallbackUrl, ConsumerKey, ConsumerSecret)
        {
        }

        /// <summary>
        /// Forwards the scope to the base, unlike the three-argument constructor.
        /// </summary>
        public PlurkClient(OAuthV1ServiceProviderDescription ServiceDescription, string CallbackUrl, string ConsumerKey, string ConsumerSecret, string Scope)
            : base(ServiceDescription, CallbackUrl, ConsumerKey, ConsumerSecret, Scope)
        {
        }

        protected override void HandlingOAuthCompleted(NameValueCollection OAuthCompletedParameters)
        {            
        }

        public override NameValueCollection LoadProfile()
        {
            var response = this.Invoke(base.ServiceProvider.ObtainProfileUrl, "GET", new NameValueCollection());
            JObject profileJson = JObject.Parse(Encoding.UTF8.GetString(response));
            // A missing "user_info", "id" or "display_name" throws NullReferenceException. Email
            // is "" rather than null.
            return new NameValueCollection(){ { "id", (profileJson.SelectToken("user_info").SelectToken("id") as JValue).Value.ToString() }, 
                                              {"name", (profileJson.SelectToken("user_info").SelectToken("display_name") as JValue).Value.ToString()}, 
                                              {"email", ""} };
        }
    }
}
