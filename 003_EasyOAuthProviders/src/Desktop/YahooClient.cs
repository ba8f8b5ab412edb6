using System;
using System.Text;
using System.Collections.Specialized;
using System.Xml;

using EasyOAuth.Core;
using EasyOAuth.Providers.ServiceProviders;

namespace EasyOAuth.Providers.Desktop
{
    /// <summary>
    /// This class offers simple method to connect and access Yahoo authenticated server.
    /// </summary>
    public class YahooClient : OAuthDesktopClientV1
    {
        #region Private field
        /// <summary>
        /// Contain user id.
        /// </summary>
        private string _userid = null;

        /// <summary>
        /// Contain yahoo user id.
        /// </summary>
        private string _yahooUserGuid = null;

        /// <summary>
        /// Contain session handle.
        /// </summary>
        private string _sessionHandle = null;

        #endregion

        #region Public property

        /// <summary>
        /// Get User ID.
        /// </summary>
        public string UserID
        {
            get { return _userid; }
        }

        /// <summary>
        /// Get Yahoo user id.
        /// </summary>
        public string YahooUserGuid
        {
            get { return _yahooUserGuid; }
        }

        /// <summary>
        /// Get Session Handle string.
        /// </summary>
        public string SessionHandle
        {
            get { return _sessionHandle; }
        }

        private DateTime _sessionHandleExpireDate;

        /// <summary>
        /// Get session handle expire time.
        /// </summary>
        public DateTime SessionHandleExpireDate
        {
            get { return _sessionHandleExpireDate; }
        }

        private DateTime _expireDate;

        /// <summary>
        /// Get expire time for access token.
        /// </summary>
        public DateTime ExpireDate
        {
            get { return _expireDate; }
        }

        private DateTime _obtainAccessTokenDate;

        /// <summary>
        /// Get access token has be obtained date
        /// </summary>
        public DateTime ObtainAccessTokenDate
        {
            get { return _obtainAccessTokenDate; }
        }
        #endregion

        #region Constructor

        public YahooClient(string ConsumerKey, string ConsumerSecret) : base(new YahooServiceProvider(), ConsumerKey, ConsumerSecret) { }

        public YahooClient(OAuthV1ServiceProviderDescription ServiceDescription,
            string ConsumerKey, string ConsumerSecret, string Scope) : base(ServiceDescription, ConsumerKey, ConsumerSecret, Scope) { }
        #endregion

        #region Public method

        /// <summary>
        /// Runs after the access token exchange. A missing or empty expiry value converts to 0,
        /// which sets that expiry date to now, and a non-numeric value throws FormatException.
        /// </summary>
        protected override void HandlingOAuthCompleted(NameValueCollection OAuthCompletedParameters)
        {
            _userid = OAuthCompletedParameters["user_id"];
            _yahooUserGuid = OAuthCompletedParameters["xoauth_yahoo_guid"];
            // The session handle lives for "oauth_authorization_expires_in" and the access token
            // for "oauth_expires_in", for example 3600 at 09:00 gives 10:00, in local time.
            _sessionHandleExpireDate = DateTime.Now.AddSeconds(Convert.ToInt32(OAuthCompletedParameters["oauth_authorization_expires_in"]));
            _expireDate = DateTime.Now.AddSeconds(Convert.ToInt32(OAuthCompletedParameters["oauth_expires_in"]));
            _sessionHandle = OAuthCompletedParameters["oauth_session_handle"];
            _yahooUserGuid = OAuthCompletedParameters["xoauth_yahoo_guid"];
            _obtainAccessTokenDate = DateTime.Now;


        }

        /// <summary>
        /// Reads ServiceProvider.ObtainProfileUrl with a null parameter collection, and by default
        /// that URL is the same profile query the web client uses.
        /// </summary>
        public override NameValueCollection LoadProfile()
        {
            string data = Encoding.UTF8.GetString(Invoke(this.ServiceProvider.ObtainProfileUrl, "GET", null));

            NameValueCollection nvcProfile = new NameValueCollection();
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.XmlResolver = null;

            // Load Email
            xmldoc.LoadXml(data);
            // Takes the first e-mail handle. Any missing element leads to a
            // NullReferenceException, and then no event is raised.
            nvcProfile.Add("email",
                                xmldoc.SelectSingleNode("//query/results/profile/emails[position() = 1]/handle").InnerText);

            nvcProfile.Add("id", xmldoc.SelectSingleNode("//query/results/profile/guid").InnerText);

            // The names are concatenated family name first, with no space, for example
            // "Doe"+"Jane" gives "DoeJane".
            nvcProfile.Add("name", xmldoc.SelectSingleNode("//query/results/profile/familyName").InnerText +
                xmldoc.SelectSingleNode("//query/results/profile/givenName").InnerText);

            xmldoc = null;

            // Fire Event so any others liseners get updated
            this.OnProfileRequested(new OAuthProfileRequestedEventArgs(data));

            return nvcProfile;
        }
        #endregion
    }
}
