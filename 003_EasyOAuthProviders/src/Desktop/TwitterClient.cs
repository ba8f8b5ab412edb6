using System.Text;
using System.Collections.Specialized;
using System.Xml;

using EasyOAuth.Core;
using EasyOAuth.Providers.ServiceProviders;

namespace EasyOAuth.Providers.Desktop
{
    /// <summary>
    /// This class offers simple method to connect and access Twitter authenticated server.
    /// </summary>
    public class TwitterClient : OAuthDesktopClientV1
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

        public TwitterClient(string ConsumerKey, string ConsumerSecret) : base(new TwitterServiceProvider(), ConsumerKey, ConsumerSecret) { }

        public TwitterClient(OAuthV1ServiceProviderDescription ServiceDescription, string ConsumerKey,
            string ConsumerSecret, string Scope) : base(ServiceDescription, ConsumerKey, ConsumerSecret, Scope) { }
        #endregion

        /// <summary>
        /// Stores user_id, which LoadProfile needs to fill in the lookup URL.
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
            // The profile URL's "{0}" takes the user id kept from the token response, which is
            // empty if that step never ran.
            string data = System.Text.Encoding.UTF8.GetString(
                Invoke(string.Format(this.ServiceProvider.ObtainProfileUrl, _userid), "GET",null));

            NameValueCollection nvcProfile = new NameValueCollection();
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.XmlResolver = null;

            // Load Email
            xmldoc.LoadXml(data);
            // The e-mail is always left empty. Only the first user element is used, and a missing
            // id or name throws NullReferenceException.
            nvcProfile.Add("email", "");
            nvcProfile.Add("id", xmldoc.SelectSingleNode("//users/user[position() = 1]/id").InnerText);
            nvcProfile.Add("name", xmldoc.SelectSingleNode("//users/user[position() = 1]/name").InnerText);
            xmldoc = null;

            // Fire the event so others get the profile information
            this.OnProfileRequested(new OAuthProfileRequestedEventArgs(data));

            // The raw XML has already gone to listeners by the time the parsed values are
            // returned.
            return nvcProfile;
        }
    }
}
