using System.Text;
using System.Collections.Specialized;

using EasyOAuth.Core;
using EasyOAuth.Providers.ServiceProviders;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EasyOAuth.Providers.Desktop
{
    /// <summary>
    /// This class offers simple method to connect and access DropBox authenticated server.
    /// </summary>
    public class DropBoxClient : OAuthDesktopClientV1
    {
        #region Constructor
        /// <summary>
        /// Initial OAuth V1.0 Client
        /// </summary>
        /// <param name="ConsumerKey">Application ID</param>
        /// <param name="ConsumerSecret">Authentication key</param>
        public DropBoxClient(string ConsumerKey, string ConsumerSecret) : 
            base(new DropBoxServiceProvider(), ConsumerKey, ConsumerSecret) { }

        /// <summary>
        /// Initial OAuth V1.0 Client
        /// </summary>
        /// <param name="ServiceDescription">DropBox Service Provider</param>
        /// <param name="ConsumerKey">Application ID</param>
        /// <param name="ConsumerSecret">Authentication key</param>
        /// <example>DropBoxClient client = new DropBoxClient(DropBoxServiceProvider,
        /// ConsumerKey,ConsumerSecret,Scope);</example>
        public DropBoxClient(OAuthV1ServiceProviderDescription ServiceDescription, string ConsumerKey, string ConsumerSecret,
            string Scope) : base(ServiceDescription, ConsumerKey, ConsumerSecret, Scope) { }
        #endregion

        /// <summary>
        /// Load authenticated user profile.
        /// </summary> 
        /// <returns></returns>
        public override NameValueCollection LoadProfile()
        {
            // Uses the configured account-info URL, which by default is the DropBox one.
            byte[] data = this.Invoke(this.ServiceProvider.ObtainProfileUrl, "GET",new NameValueCollection());
            
            JObject jobj = JObject.Parse(Encoding.UTF8.GetString(data));
            
            NameValueCollection nvcProfile = new NameValueCollection();
            // The id is read from "uid" and the name from "display_name". A numeric uid is turned
            // into text through ToString on its boxed value.
            nvcProfile.Add("id", ((JValue)jobj.SelectToken("uid")).Value.ToString());
            nvcProfile.Add("name", ((JValue)jobj.SelectToken("display_name")).Value.ToString());  
            // A missing or null field throws NullReferenceException before any event is raised.
            nvcProfile.Add("email", ((JValue)jobj.SelectToken("email")).Value.ToString());

            //Fire the event so others get updated with the profile information
            this.OnProfileRequested(new OAuthProfileRequestedEventArgs(Encoding.UTF8.GetString(data)));

            // Listeners have already received the raw JSON by the time the parsed values are
            // returned.
            return nvcProfile;
        }
    }
}
