/*
 * Maps a DropBox account-info JSON response to id, name and email for a web OAuth 1.0 client built
 * around a callback URL. LoadProfile returns the collection directly and raises no profile event.
 */
using System.Text;
using System.Collections.Specialized;

using EasyOAuth.Core;
using EasyOAuth.Providers.ServiceProviders;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EasyOAuth.Providers.Web
{
    /// <summary>
    /// This class offers simple method to connect and access DropBox authenticated server.
    /// </summary>
    public class DropBoxClient : OAuthWebClientV1
    {
        #region Constructor

        /// <summary>
        /// CallbackUrl goes to the base ahead of the key and secret, together with the default
        /// DropBoxServiceProvider endpoints.
        /// </summary>
        public DropBoxClient(string CallbackUrl, string ConsumerKey, string ConsumerSecret) :
            base(new DropBoxServiceProvider(), CallbackUrl, ConsumerKey, ConsumerSecret) { }

        public DropBoxClient(OAuthV1ServiceProviderDescription ServiceDescription, string CallbackUrl, string ConsumerKey,
            string ConsumerSecret, string Scope) : base(ServiceDescription, CallbackUrl, ConsumerKey, ConsumerSecret, Scope) { }
        #endregion

        /// <summary>
        /// Load authenticated user profile.
        /// </summary>
        /// <returns></returns>
        public override NameValueCollection LoadProfile()
        {
            byte[] data = this.Invoke(this.ServiceProvider.ObtainProfileUrl, "GET", new NameValueCollection());

            JObject jobj = JObject.Parse(Encoding.UTF8.GetString(data));

            // "uid", "display_name" and "email" are read from the top level of the JSON. A missing
            // key yields null, and the .Value access then throws NullReferenceException.
            return new NameValueCollection() {
                {"id", ((JValue)jobj.SelectToken("uid")).Value.ToString()},
                {"name", ((JValue)jobj.SelectToken("display_name")).Value.ToString()},
                {"email", ((JValue)jobj.SelectToken("email")).Value.ToString()}};
        }
    }
}
