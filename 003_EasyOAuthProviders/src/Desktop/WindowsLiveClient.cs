using System.Collections.Generic;
using System.Text;
using System.Collections.Specialized;

using EasyOAuth.Core;
using EasyOAuth.Providers.ServiceProviders;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EasyOAuth.Providers.Desktop
{
    /// <summary>
    /// This class offers simple method to connect and access Window Live authenticated server.
    /// </summary>
    public class WindowsLiveClient : OAuthDesktopClientV2
    {
        #region Constructor
        
        /// <summary>
        /// Initial OAuth v2.0 Client
        /// </summary>
        /// <param name="ConsumerKey">Application ID</param>
        /// <param name="ConsumerSecret">Authentication key</param>
        /// <param name="Scope">List of scope</param>
        /// <example>WindowsLiveClient client = new WindowsLiveClient(ConsumerKey,ConsumerSecret,Scope);</example>
        public WindowsLiveClient(string ConsumerKey, string ConsumerSecret, string Scope) :
            base(new WindowsLiveServiceProvider(), Scope, ConsumerKey) { }

        /// <summary>
        /// Initial OAuth v2.0 Client
        /// </summary>
        /// <param name="ServiceDescription">Windows LiveService Provider</param>
        /// <param name="ConsumerKey">Application ID</param>
        /// <param name="ConsumerSecret">Authentication key</param>
        /// <param name="Scope">List of scope</param>
        /// <example>WindowsLiveClient client = new WindowsLiveClient(WindowsLiveServiceProvider,
        /// ConsumerKey,ConsumerSecret,Scope);</example>
        public WindowsLiveClient(OAuthV2ServiceProviderDescription ServiceDescription, string ConsumerKey, string ConsumerSecret, string Scope) :
            base(ServiceDescription, Scope, ConsumerKey) { }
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
            // Calls the configured profile URL with an empty, non-null parameter collection.
            byte[] data = this.Invoke(this.ServiceProvider.ObtainProfileUrl, "GET", new NameValueCollection());

            JObject jobj = JObject.Parse(Encoding.UTF8.GetString(data));

            NameValueCollection nvcProfile = new NameValueCollection();
            // Each cast expects a plain JSON value at the path. A missing key makes SelectToken
            // return null and the cast then gives null, a null JSON value has a null Value, and
            // either throws NullReferenceException on ToString.
            nvcProfile.Add("id", ((JValue)jobj.SelectToken("id")).Value.ToString()); 
            nvcProfile.Add("name", ((JValue)jobj.SelectToken("name")).Value.ToString());  
            // The e-mail comes from the "preferred" entry inside the "emails" object; if "emails"
            // is absent the nested SelectToken call itself throws.
            nvcProfile.Add("email", ((JValue)jobj.SelectToken("emails").SelectToken("preferred")).Value.ToString());

            // The raw response is sent to listeners only after all three fields have been read, so
            // a failed parse raises no event.
            this.OnProfileRequested(new OAuthProfileRequestedEventArgs(Encoding.UTF8.GetString(data)));
            return nvcProfile;
        }
    }
}
