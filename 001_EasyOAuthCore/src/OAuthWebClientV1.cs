/*
 * Base class for OAuth 1.0 clients that runs the three-legged flow and then signs API calls.
 * BeginAuthentication fetches a request token and redirects the current ASP.NET response to the
 * provider's verifier page. EndAuthentication, called after the callback, trades the verifier for
 * an access token, and Invoke then signs and sends calls with that token. Every phase clears and
 * refills the shared _oauthParameters list, lets subclasses add entries through the Handling*
 * hooks, builds the base string and signature from the list, and sends the same list as the
 * Authorization header. _token and _tokenSecret are overwritten by each token exchange, so phases
 * must run in this order on one set of credentials.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.IO;
using System.Net;
using System.Collections.Specialized;
using System.Globalization;

namespace EasyOAuth.Core
{
    public abstract class OAuthWebClientV1
        :IOAuthProfileLoader
    {
        /// <summary>
        /// Left to each provider subclass; the contract comes from IOAuthProfileLoader.
        /// </summary>
        public abstract NameValueCollection LoadProfile();

        #region Service provider details
        private OAuthV1ServiceProviderDescription _serviceProviderDescription = null;
        private string _consumerKey = null;
        private string _consumerSecret = null;
        private string _callbackUrl = null;
        /// <summary>
        /// Holds the request token after ObtainRequestToken and the access token after
        /// ObtainAccessToken, a token constructor or SetAuthorizedInformation. A non-empty value
        /// makes BeginAuthentication return without any request.
        /// </summary>
        private string _token = null;
        /// <summary>
        /// Key material for signing: CreateOAuthSignature appends it to the consumer secret, so its
        /// value at signing time decides which secret a phase is signed with.
        /// </summary>
        private string _tokenSecret = null;
        /// <summary>
        /// Set only by EndAuthentication and sent as oauth_verifier in the access-token exchange.
        /// </summary>
        private string _verifier = null;
        /// <summary>
        /// Optional. In the request-token phase it is either formatted into the request-token URL
        /// or registered as a scope parameter, depending on whether that URL contains "scope".
        /// </summary>
        private string _scope = null;
        #endregion

        #region OAuth Parameters
        /// <summary>
        /// Parameters of the request being built. Values are stored already URL-encoded. A list is
        /// used rather than a dictionary so that repeated keys survive and can be sorted by key,
        /// then value. Every phase clears and refills this one list.
        /// </summary>
        private List<KeyValuePair<string, string>> _oauthParameters = new List<KeyValuePair<string, string>>();
        #endregion

        #region OAuth Base-String
        /// <summary>
        /// Exposed through LastOAuthBaseString; every CreateOAuthBaseString call overwrites it,
        /// whether or not a request follows.
        /// </summary>
        private string _lastOAuthBaseString = null;
        #endregion

        #region Public Properties
        public string Token
        {
            get { return _token; }
        }

        public string TokenSecret
        {
            get { return _tokenSecret; }
        }

        public string LastOAuthBaseString
        {
            get { return _lastOAuthBaseString; }
        }

        public OAuthV1ServiceProviderDescription ServiceProvider
        {
            get { return _serviceProviderDescription; }
        }

        #endregion

        #region Constructor
        /// <summary>
        /// Form used before authorization: no token is set, so BeginAuthentication runs the full
        /// flow.
        /// </summary>
        public OAuthWebClientV1(OAuthV1ServiceProviderDescription ServiceProviderDescription, string CallbackUrl, string ConsumerKey, string ConsumerSecret)
        {
            _serviceProviderDescription = ServiceProviderDescription;
            _consumerKey = ConsumerKey;
            _consumerSecret = ConsumerSecret;
            _callbackUrl = CallbackUrl;
        }

        /// <summary>
        /// Adds a scope to the four-argument form. This is the argument list OAuthWebFactory passes
        /// to Activator.CreateInstance, so provider subclasses must expose a constructor with this
        /// shape.
        /// </summary>
        public OAuthWebClientV1(OAuthV1ServiceProviderDescription ServiceProviderDescription, string CallbackUrl, string ConsumerKey, string ConsumerSecret, string Scope)
        {
            _serviceProviderDescription = ServiceProviderDescription;
            _consumerKey = ConsumerKey;
            _consumerSecret = ConsumerSecret;
            _callbackUrl = CallbackUrl;
            _scope = Scope;
        }

        /// <summary>
        /// Form used for a user who is already authorized: the access token and secret are stored,
        /// so BeginAuthentication returns at once and Invoke can be called directly.
        /// </summary>
        public OAuthWebClientV1(OAuthV1ServiceProviderDescription ServiceProviderDescription, string CallbackUrl, string ConsumerKey, string ConsumerSecret, string AccessToken, string AccessTokenSecret)
            :this(ServiceProviderDescription, CallbackUrl, ConsumerKey, ConsumerSecret)
        {
            _token = AccessToken;
            _tokenSecret = AccessTokenSecret;
        }

        /// <summary>
        /// Like the previous form, but it chains to the scope constructor so the scope is kept as
        /// well.
        /// </summary>
        public OAuthWebClientV1(OAuthV1ServiceProviderDescription ServiceProviderDescription, string CallbackUrl, string ConsumerKey, string ConsumerSecret, string AccessToken, string AccessTokenSecret, string Scope)
            :this(ServiceProviderDescription, CallbackUrl, ConsumerKey, ConsumerSecret, Scope)
        {
            _token=AccessToken;
            _tokenSecret=AccessTokenSecret;
        }
        #endregion

        #region OAuth Parameters Management
        /// <summary>
        /// Reset all the oauth parameters
        /// </summary>
        public void ResetParameters()
        {
            _oauthParameters.Clear();
        }

        /// <summary>
        /// Register an oauth parameter.
        /// </summary>
        /// <param name="ParameterName">The oauth parameter name, must be prefixed with oauth.</param>
        /// <param name="ParameterValue">The oauth parameter's value.</param>
        public void RegisterOAuthParameter(string ParameterName, string ParameterValue)
        {
            // Appended as given, so a repeated name adds a second entry. Callers must pass values
            // that are already URL-encoded, because the header writes values as they are and the
            // base string encodes them only as part of the whole pair.
            _oauthParameters.Add(new KeyValuePair<string, string>(ParameterName, ParameterValue));
        }

        /// <summary>
        /// Register the built-in oauth parameters.
        /// </summary>
        private void RegisterOAuthParameters()
        {
            // A signature method not listed here adds no oauth_signature_method entry;
            // CreateOAuthSignature throws for it later in the same phase.
            switch (_serviceProviderDescription.SignatureMethod)
            {
                case OAuthSignatureMethods.HMACSHA1:
                    _oauthParameters.Add(new KeyValuePair<string, string>("oauth_signature_method", "HMAC-SHA1"));
                    break;
                case OAuthSignatureMethods.PLAINTEXT:
                    _oauthParameters.Add(new KeyValuePair<string, string>("oauth_signature_method", "PLAINTEXT"));
                    break;
                case OAuthSignatureMethods.RSASHA1:
                    _oauthParameters.Add(new KeyValuePair<string, string>("oauth_signature_method", "RSA-SHA1"));
                    break;
            }
            // A new nonce and timestamp are taken on every call, and each phase calls this right
            // after ResetParameters.
            _oauthParameters.Add(new KeyValuePair<string, string>("oauth_nonce", OAuthUtility.GetOAuthNonce()));
            _oauthParameters.Add(new KeyValuePair<string, string>("oauth_timestamp", OAuthUtility.GetOAuthTimestamp()));
            _oauthParameters.Add(new KeyValuePair<string, string>("oauth_consumer_key", _consumerKey));
            _oauthParameters.Add(new KeyValuePair<string, string>("oauth_version", "1.0"));
        }

        #endregion

        #region OAuth Phrase
        public void BeginAuthentication()
        {
            // A token that is already present, from a constructor or SetAuthorizedInformation,
            // counts as authorized, so nothing is sent.
            if (!string.IsNullOrEmpty(_token))
                return;
            // Order matters: the redirect in ObtainVerifier carries the request token that
            // ObtainRequestToken has just stored.
            ObtainRequestToken();
            ObtainVerifier();
        }

        /// <summary>
        /// A null or empty Token or TokenSecret keeps the value already held. On the same instance,
        /// passing only the verifier is enough. A new instance needs the request token and secret
        /// passed back in, because the secret keys the HMAC signature of the exchange.
        /// </summary>
        public void EndAuthentication(string Verifier, string Token , string TokenSecret)
        {
            _verifier = Verifier;
            if (!string.IsNullOrEmpty(Token))
                _token = Token;
            if (!string.IsNullOrEmpty(TokenSecret))
                _tokenSecret = TokenSecret;
            ObtainAccessToken();
        }

        #endregion

        #region Obtain request token
        protected void ObtainRequestToken()
        {
            #region Initialize parameter
            // Steps run in this order: reset, built-in parameters, callback, subclass hook,
            // signature. The signature covers every entry except oauth_signature itself, which is
            // added last.
            ResetParameters();
            RegisterOAuthParameters();
            RegisterOAuthParameter("oauth_callback", OAuthUtility.UrlEncode(_callbackUrl));  
            #endregion

            #region Request 1.1 control adaption
            string requestUrl = _serviceProviderDescription.RequestTokenUrl;
            if (requestUrl.Contains("scope"))
                requestUrl =string.Format(requestUrl, OAuthUtility.UrlEncode(_scope));
            #endregion

            #region Execute HTTP
            HandlingOAuthParameterRegistrationBeforePhraseExecution(OAuthPhrases.RequestToken);
            // CreateOAuthBaseString reads the URL's query, so a scope placed in the URL above is
            // signed here.
            string signature = CreateOAuthSignature(CreateOAuthBaseString(new Uri(requestUrl), "GET", null));
            RegisterOAuthParameter("oauth_signature", OAuthUtility.UrlEncode(signature));
            Dictionary<string, string> httpHeaders = new Dictionary<string, string>();
            // The header value is "OAuth " followed by the list rendered by HandlingOAuthHeader,
            // which in this phase can remove the scope entry from the list.
            httpHeaders.Add("Authorization", "OAuth " + HandlingOAuthHeader(OAuthPhrases.RequestToken, _oauthParameters));
            byte[] httpResponse = new OAuthNetworkService().MakeHttpRequest("GET", requestUrl, httpHeaders, null);
            #endregion

            #region Parse response from server
            // The body is parsed as a form-encoded string. If the oauth_token or
            // oauth_token_secret key is missing, the field becomes null.
            StreamReader httpClientReader = new StreamReader(new MemoryStream(httpResponse));
            string serverResponse = httpClientReader.ReadToEnd();
            httpClientReader.Close();
            NameValueCollection response = HttpUtility.ParseQueryString(serverResponse);
            _token = response["oauth_token"];
            _tokenSecret = response["oauth_token_secret"];
            #endregion

        }

        private void ObtainVerifier()
        {
            // Redirects the current ASP.NET response to the provider's authorize page with the
            // request token and the encoded callback, so this needs a live HttpContext.
            // Response.Redirect(string) ends the response.
            HttpContext.Current.Response.Redirect(_serviceProviderDescription.VerifierUrl + "?oauth_token=" + _token + "&oauth_callback=" + OAuthUtility.UrlEncode(_callbackUrl));
        }

        private void ObtainAccessToken()
        {
            #region Reset parameter
            ResetParameters();
            RegisterOAuthParameters();
            #endregion

            #region Prepare parameters for exchanging access token
            // The hook runs before oauth_verifier and oauth_token are added; all of them are in
            // the list before signing.
            HandlingOAuthParameterRegistrationBeforePhraseExecution(OAuthPhrases.RequestAccessToken);
            RegisterOAuthParameter("oauth_verifier", OAuthUtility.UrlEncode(_verifier));
            RegisterOAuthParameter("oauth_token", OAuthUtility.UrlEncode(_token));
            #endregion

            #region Execute HTTP
            // Signed with the request-token secret, which is still in _tokenSecret at this point.
            // It is replaced by the access-token secret only after the response below is parsed.
            string signature = CreateOAuthSignature(CreateOAuthBaseString(new Uri(_serviceProviderDescription.AccessTokenUrl), "GET", null));
            RegisterOAuthParameter("oauth_signature", OAuthUtility.UrlEncode(signature));
            Dictionary<string, string> httpHeaders = new Dictionary<string, string>();
            httpHeaders.Add("Authorization", "OAuth " + HandlingOAuthHeader(OAuthPhrases.RequestAccessToken, _oauthParameters)); 
            byte[] httpResponse = new OAuthNetworkService().MakeHttpRequest("GET", _serviceProviderDescription.AccessTokenUrl, httpHeaders, null);
            #endregion

            #region Parse response from server
            StreamReader httpReader = new StreamReader(new MemoryStream(httpResponse));
            NameValueCollection response = HttpUtility.ParseQueryString(httpReader.ReadToEnd());
            httpReader.Close();
            // From here on these hold the access token and secret that Invoke signs with.
            _token = response["oauth_token"];
            _tokenSecret = response["oauth_token_secret"];
            #endregion

            #region Handling HTTP Completed callback
            // Runs only after a successful parse, with the whole parsed response, so subclasses
            // can read any extra fields the provider returns.
            HandlingOAuthCompleted(response);
            #endregion
        }
        #endregion 

        #region Public Interface
        /// <summary>
        /// Signs and sends an API call with the held token and returns the raw response bytes. A
        /// token must already be held, from the flow or from SetAuthorizedInformation. For example,
        /// Parameters {a: "1", b: "2"} become "a=1&amp;b=2". With no parameters, no body is signed
        /// and none is sent.
        /// </summary>
        public byte[] Invoke(string InvokeURL, string InvokeMethod, NameValueCollection Parameters)
        {
            #region Prepare parameters
            StringBuilder additionalParameters = new StringBuilder();
            if (Parameters != null && Parameters.Count > 0)
            {                
                // Keys and values are encoded and joined; the same text is signed and sent as the
                // body.
                foreach (string key in Parameters.Keys)
                {
                    if (additionalParameters.Length > 0)
                        additionalParameters.Append("&");
                    additionalParameters.Append(string.Format("{0}={1}", OAuthUtility.UrlEncode(key), OAuthUtility.UrlEncode(Parameters[key])));
                }
            }
            #endregion

            #region Reset parameters
            // The parameter list is reset only after the body text is built. Body pairs never
            // enter _oauthParameters, only the signed copy made in CreateOAuthBaseString, so they
            // stay out of the header.
            ResetParameters();
            RegisterOAuthParameters();
            #endregion

            #region Execute HTTP Request
            HandlingOAuthParameterRegistrationBeforePhraseExecution(OAuthPhrases.Invoke);
            RegisterOAuthParameter("oauth_token", OAuthUtility.UrlEncode(_token));
            // The method is upper-cased both for signing and for sending, so the two agree. An
            // empty body is passed as null, which skips body parsing in CreateOAuthBaseString.
            string invokeSignature = CreateOAuthSignature(
                    CreateOAuthBaseString(new Uri(InvokeURL), InvokeMethod.ToUpper(), ((additionalParameters.Length == 0) ? null : additionalParameters.ToString())));
            RegisterOAuthParameter("oauth_signature", OAuthUtility.UrlEncode(invokeSignature));
            Dictionary<string, string> httpHeaders = new Dictionary<string, string>();
            httpHeaders.Add("Authorization", "OAuth " + HandlingOAuthHeader(OAuthPhrases.Invoke, _oauthParameters)); 
            if (Parameters == null || Parameters.Count == 0)
                return new OAuthNetworkService().MakeHttpRequest(InvokeMethod.ToUpper(), InvokeURL, httpHeaders, null);
            return new OAuthNetworkService().MakeHttpRequest(InvokeMethod.ToUpper(), InvokeURL, httpHeaders, Encoding.UTF8.GetBytes(additionalParameters.ToString()));
            #endregion
        }
        #endregion

        #region Utilities
        /// <summary>
        /// Sets an access token without running the flow. Both values must be non-empty, otherwise
        /// ArgumentNullException is thrown before either field changes.
        /// </summary>
        public void SetAuthorizedInformation(string AccessToken, string TokenSecret)
        {
            if (string.IsNullOrEmpty(AccessToken))
                throw new ArgumentNullException("AccessToken", "ERROR_AUTHORIZATION_CANNOT_BE_NULL_OR_EMPTY");
            if (string.IsNullOrEmpty(TokenSecret))
                throw new ArgumentNullException("TokenSecret", "ERROR_AUTHORIZATION_CANNOT_BE_NULL_OR_EMPTY");
            _token = AccessToken;
            _tokenSecret = TokenSecret;
        }
        #endregion 

        #region Callbacks of OAuth v1 phrases
        /// <summary>
        /// Handling the callback of OAuth completed 
        /// </summary>
        /// <param name="OAuthCompletedParameters">HTTP parameters responded by highest layer </param>
        protected virtual void HandlingOAuthCompleted(NameValueCollection OAuthCompletedParameters)
        {
        }

        /// <summary>
        /// Handling the OAuth header before executing oauth phrase, subclasses should handle the oauth registration.
        /// </summary>
        /// <param name="Phrase">The oauth phrase that is about to execute</param>
        protected virtual string HandlingOAuthHeader(OAuthPhrases Phrase, List<KeyValuePair<string, string>> OAuthParameters)
        {
            #region 构建 OAuth 请求头
            // Renders the list as comma-joined key="value" pairs, for example
            // oauth_nonce="abc",oauth_version="1.0". Values are written as they are, so they must
            // already be encoded.
            StringBuilder result = new StringBuilder();
            // In the request-token phase with a scope set, the first scope entry is removed from
            // the list passed in, which is the shared _oauthParameters, so the scope is signed but
            // left out of the header. First throws InvalidOperationException if the list holds no
            // scope entry.
            if (Phrase == OAuthPhrases.RequestToken && !string.IsNullOrEmpty(_scope))
            {
                var scope = OAuthParameters.Where(item => item.Key == "scope").First();
                OAuthParameters.Remove(scope);
            }
            foreach (var item in OAuthParameters)
            {
                if (result.Length == 0)
                    result.Append(item.Key + "=\"" + item.Value + "\"");
                else
                    result.Append("," + item.Key + "=\"" + item.Value + "\"");
            }
            string header = result.ToString();
            return header;
            #endregion
        }

        /// <summary>
        /// Handling the oauth parameter registration before phrase executing
        /// </summary>
        /// <param name="Phrase">The oauth phrase that is about to execute</param>
        protected virtual void HandlingOAuthParameterRegistrationBeforePhraseExecution(OAuthPhrases Phrase)
        {
            #region 当处在获取请求令牌阶段的时候自动添加 scope 参数到请求头中
            // A request-token URL that carries the scope already has it signed from its query.
            if (Phrase == OAuthPhrases.RequestToken && !string.IsNullOrEmpty(_scope) && !_serviceProviderDescription.RequestTokenUrl.Contains("scope"))
                RegisterOAuthParameter("scope", OAuthUtility.UrlEncode(_scope));
            #endregion 
        }
        #endregion 

        #region Crypto metheds
        /// <summary>
        /// 创建 OAuthBaseString
        /// </summary>
        public string CreateOAuthBaseString(Uri OAuthRequestUrl, string HttpMethod, string HttpData)
        {
            #region Parse oauth parameters
            // Query parameters are decoded by ParseQueryString, re-encoded, and added to the
            // shared list itself, so they also appear in the Authorization header built after
            // this.
            if (!string.IsNullOrEmpty(OAuthRequestUrl.Query))
            {
                NameValueCollection baseStringQueryString = HttpUtility.ParseQueryString(OAuthRequestUrl.Query);
                for (int i = 0; i < baseStringQueryString.Count; i++)
                    _oauthParameters.Add(new KeyValuePair<string, string>(baseStringQueryString.GetKey(i), OAuthUtility.UrlEncode(baseStringQueryString[baseStringQueryString.GetKey(i)])));
            }
            #endregion

            #region Sortable request parameter
            // Ordinal sort by key, then by value, as OAuth 1.0 requires for the base string.
            // Because the shared list is sorted in place, the header follows the same order, and
            // oauth_signature, registered after this, comes last.
            _oauthParameters.Sort(delegate(KeyValuePair<string, string> d1, KeyValuePair<string, string> d2)
            {
                if (d1.Key != d2.Key)
                    return string.CompareOrdinal(d1.Key, d2.Key);
                else 
                    return string.CompareOrdinal(d1.Value, d2.Value);
            });
            // Form parameters of the body are signed with the others, in the same order, but not
            // sent in the header.
            List<KeyValuePair<string, string>> signedParameters = new List<KeyValuePair<string, string>>(_oauthParameters);
            // Body pairs are decoded and re-encoded like query pairs. The merged copy is sorted
            // again by key then value, ordinally.
            if (HttpData != null && HttpData.Length > 0)
            {
                NameValueCollection httpDataParameters = HttpUtility.ParseQueryString(HttpData);
                for (int i = 0; i < httpDataParameters.Count; i++)
                    signedParameters.Add(new KeyValuePair<string, string>(httpDataParameters.GetKey(i), OAuthUtility.UrlEncode(httpDataParameters[httpDataParameters.GetKey(i)])));
                signedParameters = signedParameters.OrderBy(item => item.Key, StringComparer.Ordinal).ThenBy(item => item.Value, StringComparer.Ordinal).ToList();
            }
            #endregion

            #region Joins the service provider url and oauth parameter list
            StringBuilder baseString = new StringBuilder();

            // String.Join's signature is different on .net 3.5 and 4.0, we have to operater it on string arrary
           List<string> baseStringSegments = new List<string>();
            // Each pair is joined as key=value and that text is encoded as a whole, so a value
            // that was already encoded is encoded a second time.
            foreach (KeyValuePair<string, string> data in signedParameters)
                baseStringSegments.Add(OAuthUtility.UrlEncode(data.Key + "=" + data.Value));

            // Base string = upper-cased METHOD & encoded base URL & encoded parameters. Segments
            // are joined with %26, an encoded &, because the whole parameter string counts as a
            // single encoded value.
            baseString.AppendFormat(CultureInfo.InvariantCulture, "{0}&", HttpMethod.ToUpper(CultureInfo.InvariantCulture));
            // Scheme, host, a port other than the scheme's default, and path are used; the query
            // is left out of this segment.
            baseString.AppendFormat(CultureInfo.InvariantCulture, "{0}&", OAuthUtility.UrlEncode(string.Format("{0}://{1}{2}", OAuthRequestUrl.Scheme, OAuthRequestUrl.Authority, OAuthRequestUrl.AbsolutePath)));
            baseString.AppendFormat(CultureInfo.InvariantCulture, "{0}", string.Join("%26", baseStringSegments.ToArray()));
            #endregion

            #region Save and exit
            // Saved for LastOAuthBaseString before returning; the saved and returned strings are
            // the same.
            _lastOAuthBaseString = baseString.ToString();
            return baseString.ToString();
            #endregion
        }

        /// <summary>
        /// 创建 OAuth 数论签名
        /// </summary>
        public string CreateOAuthSignature(string SignatureBaseString)
        {
            #region Create signature based on the specified signature method
            // The HMAC-SHA1 key is the encoded consumer secret, then &, then the encoded token
            // secret or nothing. For example, consumer secret "cs" with no token secret gives the
            // key "cs&". The request-token call therefore signs with no token secret, the
            // access-token call with the request-token secret, and Invoke with the access-token
            // secret.
            switch (_serviceProviderDescription.SignatureMethod)
            {
                case OAuthSignatureMethods.HMACSHA1:
                    return OAuthUtility.ComputeHMACSHA1Hash(
                            string.Format(CultureInfo.InvariantCulture, "{0}&{1}", OAuthUtility.UrlEncode(_consumerSecret),
                                (string.IsNullOrEmpty(_tokenSecret)) ? String.Empty : OAuthUtility.UrlEncode(_tokenSecret)), SignatureBaseString);
                case OAuthSignatureMethods.PLAINTEXT:
                    // PLAINTEXT returns the encoded secrets themselves, joined by "&".
                    return string.Format(CultureInfo.InvariantCulture, "{0}&{1}", OAuthUtility.UrlEncode(_consumerSecret), OAuthUtility.UrlEncode(_tokenSecret));
                // RSA-SHA1 is rejected with OAuthException, so every phase fails before sending
                // for a provider set to this method.
                case OAuthSignatureMethods.RSASHA1:
                    throw new OAuthException("ERROR_RSASHA1_NOT_SUPPORTED_CURRENTLY");
                default:
                    throw new OAuthException("ERROR_UNKNOWN_SIGNATURE_METHOD");
            }
            #endregion 
        } 
        #endregion 

    }
}
