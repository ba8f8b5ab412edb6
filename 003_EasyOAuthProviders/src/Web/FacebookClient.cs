using System.Text;
using System.Collections.Specialized;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EasyOAuth.Core;
using EasyOAuth.Providers.ServiceProviders;

namespace EasyOAuth.Providers.Web
{
    /// <summary>
    /// This class offers simple method to connect and access Facebook authenticated server.
    /// </summary>
    public class FacebookClient : OAuthWebClientV2
    {

        #region Constructor
        
        /// <summary>
        /// The base constructor takes the scope before the key and secret, the reverse of this
        /// constructor's own parameter order.
        /// </summary>
        public FacebookClient(string CallbackUrl, string ConsumerKey, string ConsumerSecret, string Scope) : base(new FacebookServiceProvider(), CallbackUrl, Scope, ConsumerKey, ConsumerSecret) { }

        public FacebookClient(OAuthV2ServiceProviderDescription ServiceDescription, string CallbackUrl, string ConsumerKey, string ConsumerSecret, string Scope) :
            base(ServiceDescription, CallbackUrl, Scope, ConsumerKey, ConsumerSecret) { }
        #endregion

        /// <summary>
        /// Handling OAuth completed process.
        /// </summary>
        /// <param name="OAuthCompletedParameters">OAuth request completed response parameters.</param>
        public override void HandlingOAuthCompleted(NameValueCollection OAuthCompletedParameters)
        {
         
        }

        /// <summary>
        /// Load authenticated user profile.
        /// </summary>
        /// <returns></returns>
        public override NameValueCollection LoadProfile()
        {
            // The profile comes from ServiceProvider.ObtainProfileUrl, with an empty, non-null
            // parameter collection.
            byte[] data = this.Invoke(this.ServiceProvider.ObtainProfileUrl, "GET",new NameValueCollection());
            
            JObject jobj = JObject.Parse(Encoding.UTF8.GetString(data));

            
            // Unlike the desktop clients, no profile-requested event is raised. An "email" field
            // that is missing, for instance when that permission was not granted, gives null.
            return new NameValueCollection() { 
                {"id",  ((JValue)jobj.SelectToken("id")).Value.ToString()},
                {"name"                        , ((JValue)jobj.SelectToken("name")).Value.ToString()},
                {"email"                        , (string)jobj.SelectToken("email")}};
            
        }
    }
}
