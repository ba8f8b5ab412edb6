/*
 * Implements a web OAuth 2.0 client for Windows Live. The constructors forward the callback,
 * scope, key and secret to the base in that order. LoadProfile reads top-level id and name, plus
 * the preferred address under "emails". It raises no profile event.
 */
namespace EasyOAuth.Providers.Web
{
    using System.Collections.Specialized;
    using System.Text;
    using EasyOAuth.Core;
    using EasyOAuth.Providers.ServiceProviders;
    using Newtonsoft.Json.Linq;

    public class WindowsLiveClient : OAuthWebClientV2
    {
        /// <summary>
        /// Takes (callback, key, secret, scope), the order the factory's V2 path supplies. It then
        /// passes scope ahead of the key and secret to the base.
        /// </summary>
        public WindowsLiveClient(string CallbackUrl, string ConsumerKey, string ConsumerSecret, string Scope)
            : base(new WindowsLiveServiceProvider(), CallbackUrl, Scope, ConsumerKey, ConsumerSecret)
        {
        }

        public WindowsLiveClient(OAuthV2ServiceProviderDescription ServiceDescription, string CallbackUrl, string ConsumerKey, string ConsumerSecret, string Scope)
            : base(ServiceDescription, CallbackUrl, Scope, ConsumerKey, ConsumerSecret)
        {
        }

        public override void HandlingOAuthCompleted(NameValueCollection OAuthCompletedParameters)
        {            
        }

        public override NameValueCollection LoadProfile()
        {
            var response = base.Invoke(base.ServiceProvider.ObtainProfileUrl, "GET", new NameValueCollection()); 
            JObject profileJson = JObject.Parse(Encoding.UTF8.GetString(response));
            // Email comes from emails.preferred. A missing "emails" object, or a null preferred
            // address, throws NullReferenceException, and the id and name are lost as well.
            return new NameValueCollection(){ { "id", (profileJson.SelectToken("id") as JValue).Value.ToString() }, 
                                              {"name", (profileJson.SelectToken("name") as JValue).Value.ToString()}, 
                                              {"email", (profileJson.SelectToken("emails").SelectToken("preferred") as JValue).Value.ToString()}
                                            };
        }
    }
}
