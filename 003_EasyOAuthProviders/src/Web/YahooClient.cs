using System;
using System.Linq;
using System.Text;
using System.Collections.Specialized;
using System.Xml;

using EasyOAuth.Core;
using EasyOAuth.Providers.ServiceProviders;

namespace EasyOAuth.Providers.Web
{
    /// <summary>
    /// This class offers simple method to connect and access Yahoo authenticated server.
    /// </summary>
    public class YahooClient : OAuthWebClientV1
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
        /// <summary>
        /// Initialize OAuth client
        /// </summary>
        /// <param name="CallbackUrl">Callback URL</param>
        /// <param name="ConsumerKey">Consumer key for OAuth v1.0</param>
        /// <param name="ConsumerSecret">Consumer secret for OAuth v1.0</param>
        public YahooClient(string CallbackUrl, string ConsumerKey, string ConsumerSecret) :
            base(new YahooServiceProvider(), CallbackUrl, ConsumerKey, ConsumerSecret) { }

        /// <summary>
        /// Initialize OAuth client
        /// </summary>
        /// <param name="ServiceDescription">Server description implementation</param>
        /// <param name="CallbackUrl">Callback URL</param>
        /// <param name="ConsumerKey">Consumer key for OAuth v1.0</param>
        /// <param name="ConsumerSecret">Consumer secret for OAuth 1.0</param>
        /// <param name="Scope">Lish of scope that will be request</param>
        public YahooClient(OAuthV1ServiceProviderDescription ServiceDescription, string CallbackUrl, string ConsumerKey,
            string ConsumerSecret, string Scope) : base(ServiceDescription, CallbackUrl, ConsumerKey, ConsumerSecret, Scope) { }
        #endregion

        #region Public method

        /// <summary>
        /// Runs once the access token arrives and stores the identifiers the service sent with it.
        /// A missing or empty expiry value converts to 0, so that expiry time then equals the
        /// current local time; a non-numeric value throws FormatException.
        /// </summary>
        protected override void HandlingOAuthCompleted(NameValueCollection OAuthCompletedParameters)
        {
            _userid = OAuthCompletedParameters["user_id"];
            _yahooUserGuid = OAuthCompletedParameters["xoauth_yahoo_guid"];
            // The session handle expiry comes from "oauth_authorization_expires_in" and the access
            // token expiry from "oauth_expires_in". For example, 3600 read at 10:00:00 gives
            // 11:00:00.
            _sessionHandleExpireDate = DateTime.Now.AddSeconds(Convert.ToInt32(OAuthCompletedParameters["oauth_authorization_expires_in"]));
            _expireDate = DateTime.Now.AddSeconds(Convert.ToInt32(OAuthCompletedParameters["oauth_expires_in"]));
            _sessionHandle = OAuthCompletedParameters["oauth_session_handle"];
            _yahooUserGuid = OAuthCompletedParameters["xoauth_yahoo_guid"];
            // Local time, not UTC, is stored, in line with the two expiry dates above.
            _obtainAccessTokenDate = DateTime.Now;


        }

        /// <summary>
        /// Queries the profile URL written here rather than ServiceProvider.ObtainProfileUrl, so a
        /// custom service description does not change where the profile is read from. Unlike the
        /// desktop client, this raises no profile-requested event.
        /// </summary>
        public override NameValueCollection LoadProfile()
        {
            string data = Encoding.UTF8.GetString(Invoke("http://query.yahooapis.com/v1/yql?q=select * from social.profile where guid=me",
                "GET", null));

            NameValueCollection nvcProfile = new NameValueCollection();
            XmlDocument xmldoc = new XmlDocument();
            // With no resolver, LoadXml never fetches external DTDs or entities named in the
            // response.
            xmldoc.XmlResolver = null;

            // Load Email
            xmldoc.LoadXml(data);
            // Only the first emails entry is read. SelectSingleNode returns null when the path is
            // absent, so a profile without an e-mail, guid or name part throws
            // NullReferenceException here rather than leaving the key out.
            nvcProfile.Add("email",
                                xmldoc.SelectSingleNode("//query/results/profile/emails[position() = 1]/handle").InnerText);

            nvcProfile.Add("id", xmldoc.SelectSingleNode("//query/results/profile/guid").InnerText);

            // Family and given names are joined with no separator, for example "Doe" + "Jane"
            // gives "DoeJane".
            nvcProfile.Add("name", xmldoc.SelectSingleNode("//query/results/profile/familyName").InnerText +
                xmldoc.SelectSingleNode("//query/results/profile/givenName").InnerText);

            xmldoc = null;

            return nvcProfile;
        }
        #endregion
    }
}
