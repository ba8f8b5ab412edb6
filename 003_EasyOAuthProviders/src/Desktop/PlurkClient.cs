/*
 * Connects a desktop OAuth 1.0 client to Plurk. LoadProfile reads the user's id and display name
 * from the JSON profile. GetPlurks and PostPlurk call fixed timeline endpoints and return the
 * response body decoded as a UTF-8 string. Every request goes through the inherited Invoke.
 */
using System.Text;
using System.Collections.Specialized;

using EasyOAuth.Core;
using EasyOAuth.Providers.ServiceProviders;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EasyOAuth.Providers.Desktop
{
    /// <summary>
    /// This class offers simple method to connect and access Plurk authenticated server.
    /// </summary>
    public class PlurkClient : OAuthDesktopClientV1
    {
        #region Constructor
        
        public PlurkClient(string ConsumerKey, string ConsumerSecret) : base(new PlurkServiceProvider(), ConsumerKey, ConsumerSecret) { }

        /// <summary>
        /// Initial OAuth V1.0 Client
        /// </summary>
        /// <param name="ServiceDescription">Plurk Service provider</param>
        /// <param name="ConsumerKey">>Application ID</param>
        /// <param name="ConsumerSecret">Authentication key</param>
        /// <example>PlurkClient client = new PlurkClient(PlurkServiceProvider,
        /// ConsumerKey,ConsumerSecret,Scope);</example>
        public PlurkClient(OAuthV1ServiceProviderDescription ServiceDescription, string ConsumerKey, string ConsumerSecret, string Scope) : base(ServiceDescription, ConsumerKey, ConsumerSecret, Scope) { }
        #endregion

        /// <summary>
        /// No value from the token exchange response is kept.
        /// </summary>
        protected override void HandlingOAuthCompleted(NameValueCollection OAuthCompletedParameters)
        {

        }

        /// <summary>
        /// Load authenticated user profile.
        /// </summary> 
        /// <returns></returns>
        public override NameValueCollection LoadProfile()
        {
            byte[] data = this.Invoke(this.ServiceProvider.ObtainProfileUrl, "GET", new NameValueCollection());

            JObject jobj = JObject.Parse(Encoding.UTF8.GetString(data));

            NameValueCollection nvcProfile = new NameValueCollection();
            // Both fields sit under the "user_info" object. If that object is absent, the second
            // SelectToken runs on null and throws. A value that is an object or array fails the
            // JValue cast.
            nvcProfile.Add("id", ((JValue)jobj.SelectToken("user_info").SelectToken("id")).Value.ToString());
            nvcProfile.Add("name", ((JValue)jobj.SelectToken("user_info").SelectToken("display_name")).Value.ToString());
            // Email is always empty because nothing in this response is read for it.
            nvcProfile.Add("email", "");

            // Listeners get the whole JSON text, not just the three mapped fields.
            this.OnProfileRequested(new OAuthProfileRequestedEventArgs(Encoding.UTF8.GetString(data)));

            return nvcProfile;
        }

        public string GetPlurks()
        {
            return Encoding.UTF8.GetString(Invoke("http://www.plurk.com/APP/Timeline/getPlurks", "GET", null));
        }

        /// <summary>
        /// Sends content and qualifier as POST parameters and returns the raw reply text, without
        /// parsing or checking it.
        /// </summary>
        public string PostPlurk(string Content, string Qualifier)
        {
            NameValueCollection nvcParam = new NameValueCollection();
            nvcParam.Add("content", Content);
            nvcParam.Add("qualifier", Qualifier);
            return Encoding.UTF8.GetString(Invoke("http://www.plurk.com/APP/Timeline/plurkAdd", "POST", nvcParam));
        }
    }
}
