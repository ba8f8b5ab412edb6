using EasyOAuth.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EasyOAuth.Core
{
    /// <summary>
    /// Base class for OAuth 2.0 web sign-in. Derived classes supply LoadProfile for their provider.
    /// </summary>
    public abstract class OAuthWebClientV2 : IOAuthProfileLoader
    {
        #region Private Field
        private OAuthV2ServiceProviderDescription _serviceProviderDescription = null;
        private string _consumerKey = null;
        private string _consumerSecret = null;
        private string _token = null;
        private string _scope = null;
        private string _callbackUrl = null;
        /// <summary>
        /// Stands for "no known expiry" until a token response includes an "expires" value.
        /// </summary>
        private DateTime _expireDate = new DateTime(9999, 12, 31, 23, 59, 59);

        private List<KeyValuePair<string, string>> _oauthParameters = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// The cookie that keeps the browser's state value between the redirect and the callback.
        /// </summary>
        private const string StateCookieKey = "EasyOAuthState";
        #endregion

        public OAuthWebClientV2(OAuthV2ServiceProviderDescription ServiceProviderDescription, string CallbackUrl, string Scope, string ConsumerKey, string ConsumerSecret)
        {
            _serviceProviderDescription = ServiceProviderDescription;
            _consumerKey = ConsumerKey;
            _consumerSecret = ConsumerSecret;
            _callbackUrl = CallbackUrl;
            _scope = Scope;
        }

        /// <summary>
        /// Use this overload to resume with a stored token and skip the redirect flow.
        /// </summary>
        public OAuthWebClientV2(OAuthV2ServiceProviderDescription ServiceProviderDescription, string CallbackUrl, string Scope,string ConsumerKey, string ConsumerSecret, string AccessToken)
        {
            _serviceProviderDescription = ServiceProviderDescription;
            _consumerKey = ConsumerKey;
            _consumerSecret = ConsumerSecret;
            _callbackUrl = CallbackUrl;
            _scope = Scope;
            _token = AccessToken;
        }

        public string Token { get { return _token; } }
        public DateTime TokenExpireDate { get { return _expireDate; } }
        public OAuthV2ServiceProviderDescription ServiceProvider { get { return _serviceProviderDescription; } }

        /// <summary>
        /// VerifierUrl is a format string: {0} is the consumer key, {1} the callback URL and {2}
        /// the scope. A random state goes with it and into a cookie of the browser. This needs a
        /// current HTTP request, since HttpContext.Current is null outside one.
        /// </summary>
        public void BeginAuthentication()
        {
            string state = OAuthUtility.GetOAuthState();
            HttpContext.Current.Response.Cookies.Add(new HttpCookie(StateCookieKey, state) { HttpOnly = true });
            HttpContext.Current.Response.Redirect(string.Format(_serviceProviderDescription.VerifierUrl, _consumerKey, _callbackUrl, _scope) + "&state=" + state);
        }

        /// <summary>
        /// RequestAccessTokenUrl is a format string: {0} is the key, {1} the callback, {2} the
        /// secret and {3} the code. Some providers return JSON and others a query string, so both
        /// formats are handled below. The callback request must carry the state of the browser's
        /// cookie.
        /// </summary>
        public void EndAuthentication(string Code)
        {
            HttpCookie stateCookie = HttpContext.Current.Request.Cookies[StateCookieKey];
            if (stateCookie == null || string.IsNullOrEmpty(stateCookie.Value) || stateCookie.Value != HttpContext.Current.Request.QueryString["state"])
                throw new OAuthUnauthorizedException("ERROR_OAUTH_STATE_MISMATCH", string.Empty, string.Empty, string.Empty, string.Empty);
            // https://www.google.com/accounts/OAuthGetAccessToken
            // https://graph.facebook.com/oauth/access_token
            // https://www.linkedin.com/uas/oauth2/accessToken
            byte[] ResultData = new OAuthNetworkService().MakeHttpRequest("GET", string.Format(_serviceProviderDescription.RequestAccessTokenUrl, _consumerKey, _callbackUrl, _consumerSecret, Code), new Dictionary<string, string>(), null);
            bool jsonParseError = false;

            using (System.IO.MemoryStream ms = new System.IO.MemoryStream(ResultData))
            {
                using (System.IO.StreamReader sr = new System.IO.StreamReader(ms))
                {
                    var receivedString = sr.ReadToEnd();
                    //facebook & linkedinreturns access token/exp
                    //google query string as access_token/expires

                    try
                    {
                        jsonParseError = true;
                        dynamic data = JObject.Parse(receivedString);

                        // First() throws InvalidOperationException if the JSON has no
                        // "access_token" property.
                        var AccessTokenElement = ((JObject)data).Children().Where(token => ((JProperty)token).Name == "access_token").First();
                        _token = ((JProperty)AccessTokenElement).Value.ToString();
                        if (((JObject)data)["expires_in"] != null)
                            _expireDate = DateTime.Now.AddSeconds((int)((JObject)data)["expires_in"]);
                    }
                    catch (JsonReaderException)
                    {
                        jsonParseError = false;
                    }

                    if(!jsonParseError)
                    {
                        var Parameters = System.Web.HttpUtility.ParseQueryString(receivedString);
                        _token = Parameters["access_token"];
                        // Example: expires=3600 sets the expiry one hour from now. If the value is
                        // missing, the expiry stays unknown.
                        if (Parameters["expires"] != null)
                            _expireDate = DateTime.Now.AddSeconds(Convert.ToInt32(Parameters["expires"]));
                    }
                }
            }
        }

        public abstract System.Collections.Specialized.NameValueCollection LoadProfile();

        public byte[] Invoke(string InvokeURL, string InvokeMethod, System.Collections.Specialized.NameValueCollection Parameters)
        {
            // Every call needs a token from EndAuthentication, the token constructor or
            // SetAuthorizedInformation.
            if (string.IsNullOrEmpty(_token))
                throw new OAuthException("ERROR_VALID_ACCESS_TOKEN_IS_REQUIRED");

            System.Text.StringBuilder parameterString = new System.Text.StringBuilder();

            if (Parameters != null && Parameters.Count > 0)
            {
                foreach (string key in Parameters.Keys)
                {
                    if (parameterString.Length > 0) parameterString.Append("&");
                    // Keys and values are URL-encoded and joined, e.g. a=1&b=2.
                    parameterString.Append(string.Format("{0}={1}", OAuthUtility.UrlEncode(key), OAuthUtility.UrlEncode(Parameters[key])));
                }
            }

            // The token always goes in the query string (after "&" where the URL has a query); any
            // parameters go in the request body as UTF-8.
            if (Parameters == null || Parameters.Count == 0)
                return new OAuthNetworkService().MakeHttpRequest(InvokeMethod.ToUpper(), InvokeURL + (InvokeURL.Contains("?") ? "&" : "?") + "access_token=" + _token, null, null);
            else
                return new OAuthNetworkService().MakeHttpRequest(InvokeMethod.ToUpper(), InvokeURL + (InvokeURL.Contains("?") ? "&" : "?") + "access_token=" + _token, null, System.Text.Encoding.UTF8.GetBytes(parameterString.ToString()));
        }

        /// <summary>
        /// Lets a stored token be restored; the expiry date is left as it is.
        /// </summary>
        public void SetAuthorizedInformation(string AccessToken)
        {
            if (string.IsNullOrEmpty(AccessToken))
                throw new ArgumentNullException("AccessToken", "ERROR_AUTHORIZATION_CANNOT_BE_NULL_OR_EMPTY");

            _token = AccessToken;
            
        }

        /// <summary>
        /// Override to react to the parameters the provider returns on completion; the base does
        /// nothing.
        /// </summary>
        public virtual void HandlingOAuthCompleted(System.Collections.Specialized.NameValueCollection OAuthCompletedParameters)
        {
        }
    }
}
