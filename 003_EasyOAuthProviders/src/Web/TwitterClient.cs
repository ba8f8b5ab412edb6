using System.Text;
using System.Collections.Specialized;
using System.Xml; 

using EasyOAuth.Core;
using EasyOAuth.Providers.ServiceProviders;

namespace EasyOAuth.Providers.Web
{
    /// <summary>
    /// This class offers simple method to connect and access Twitter authenticated server.
    /// </summary>
    public class TwitterClient : OAuthWebClientV1
    {

        #region Private field
        
        /// <summary>
        /// Contain Twitter user id.
        /// </summary>
        private string _userid = null;

        /// <summary>
        /// Contain screen name.
        /// </summary>
        private string _screenName = null;
        #endregion

        #region Public property

        /// <summary>
        /// Get user id.
        /// </summary>
        public string UserID
        {
            get { return _userid; }
        }

        /// <summary>
        /// Get screen name.
        /// </summary>
        public string ScreenName
        {
            get { return _screenName; }
        }
        #endregion

        #region Constructor

        
        public TwitterClient(string CallbackUrl, string ConsumerKey, string ConsumerSecret) :
            base(new TwitterServiceProvider(), CallbackUrl, ConsumerKey, ConsumerSecret) { }

        
        public TwitterClient(OAuthV1ServiceProviderDescription ServiceDescription, string CallbackUrl, string ConsumerKey,
            string ConsumerSecret, string Scope) : base(ServiceDescription, CallbackUrl, ConsumerKey, ConsumerSecret, Scope) { }
        #endregion

        /// <summary>
        /// Keeps the user_id from the token response; LoadProfile needs it.
        /// </summary>
        protected override void HandlingOAuthCompleted(NameValueCollection OAuthCompletedParameters)
        {
            _userid = OAuthCompletedParameters["user_id"];
            _screenName = OAuthCompletedParameters["screen_name"];
        }

        /// <summary>
        /// Load the auhenticated Twitter user profile.
        /// This function invoke the https://api.twitter.com/users/lookup.xml?user_id={user_id}
        /// and return user_id, name and email.
        /// </summary>
        /// <returns>user_id, name and email.</returns>
        public override NameValueCollection LoadProfile()
        {
            // The "{0}" in the profile URL is filled with the stored user id. If
            // HandlingOAuthCompleted has not run, the id is null and string.Format inserts an
            // empty string.
            string data = System.Text.Encoding.UTF8.GetString(
                Invoke(string.Format(base.ServiceProvider.ObtainProfileUrl, _userid), "GET", null));

            NameValueCollection nvcProfile = new NameValueCollection();
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.XmlResolver = null;

            // Load Email
            xmldoc.LoadXml(data);
            // The e-mail is always empty because this response is not read for one. Only the first
            // user element is used, and a missing id or name throws NullReferenceException.
            nvcProfile.Add("email", "");
            nvcProfile.Add("id", xmldoc.SelectSingleNode("//users/user[position() = 1]/id").InnerText);
            nvcProfile.Add("name", xmldoc.SelectSingleNode("//users/user[position() = 1]/name").InnerText);
            xmldoc = null;

            return nvcProfile;
        }
    }
}
