/*
 * Keeps one OAuth web client, either version 1 or version 2, for a browser across the redirect
 * round trip of an OAuth sign-in. Contexts come from Create or the constructors. The overloads
 * that take a configuration name read the persistence type and either put the object in the
 * ASP.NET session or insert a database row keyed by StatusKey, then write a one-hour cookie
 * holding that key, the version and the configuration name. The other overloads only put it in the
 * session. Later requests get the context back through Current, which reads the session, rebuilds
 * the context from the cookie, or loads it from the database. BeginAuthentication starts the
 * provider's sign-in. EndAuthentication and EndAuthenticationWithRedirect read the callback query
 * string and either record its error parameters or pass the verifier or code to the client and
 * store the resulting token through OAuthDbStatusProvider.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;

using System.Net;
using System.Configuration;
using System.Threading;

using EasyOAuth.Core;

using EasyOAuth.WebUtility.Configuration;

namespace EasyOAuth.WebUtility
{
    /// <summary>
    /// Selects which of the two client fields a context drives.
    /// </summary>
    public enum OAuthVersion
    {
        V1,
        V2
    }

    public class OAuthClientContext
    {
        /// <summary>
        /// Session item name under which a context stores itself in Session mode.
        /// </summary>
        private const string SessionKey = "EasyOAuthWebContext";
        /// <summary>
        /// Name of the cookie whose key, version and configuration values let Current and StatusKey
        /// find this browser's state on later requests.
        /// </summary>
        private const string CookieKey = "EasyOAuthCookie";

        #region Fields

        /// <summary>
        /// Chooses the client that BeginAuthentication and the EndAuthentication methods call; each
        /// constructor sets it together with exactly one of the two client fields below, leaving
        /// the other null.
        /// </summary>
        private OAuthVersion _version = OAuthVersion.V1;
        private OAuthWebClientV1 _oauthClientV1 = null;
        private OAuthWebClientV2 _oauthClientV2 = null;

        /// <summary>
        /// Filled from the callback query string when it carries error keys; each failed callback
        /// replaces the whole collection, and OAuthFailedParams returns it.
        /// </summary>
        private NameValueCollection _lastErrors = new System.Collections.Specialized.NameValueCollection();
        private NameValueCollection _completedParams = new System.Collections.Specialized.NameValueCollection();

        #endregion

        #region Constructors


        /// <summary>
        /// Registers the context in the session whatever persistence type is configured, and writes
        /// no cookie; Current's session branch uses this overload to rebuild a context from an
        /// existing cookie.
        /// </summary>
        public OAuthClientContext(OAuthWebClientV1 client)
        {
            _oauthClientV1 = client;
            _version = OAuthVersion.V1;

            //Cookiestate 사용시 Provider를 가질 수 없으므로  
            //CookieState를 사용할수 없음            
            HttpContext.Current.Session.Add(SessionKey, this);
        }

        /// <summary>
        /// Version 2 counterpart of the session-only constructor above.
        /// </summary>
        public OAuthClientContext(OAuthWebClientV2 client)
        {
            _oauthClientV2 = client;
            _version = OAuthVersion.V2;

            //Cookiestate 사용시 Provider를 가질 수 없으므로  
            //CookieState를 사용할수 없음
            HttpContext.Current.Session.Add(SessionKey, this);
        }

        /// <summary>
        /// Reads the persistence type first, so a missing oauth.statuspersist section throws before
        /// any state is kept.
        /// </summary>
        public OAuthClientContext(OAuthWebClientV1 client, string ConfigurationName)
        {
            OAuthStatusPersistType type = GetStatusPersistTypeFromConfiguration();

            _oauthClientV1 = client;
            _version = OAuthVersion.V1;

            // Session mode keeps the live object, while Database mode keeps only the key, the
            // version string and the configuration name; GetContext later rebuilds a client from
            // these.
            if (type == OAuthStatusPersistType.Session)
                HttpContext.Current.Session.Add(SessionKey, this);
            else if (type == OAuthStatusPersistType.Database)
                OAuthDbStatusProvider.CreateOAuthStatusSession(StatusKey, "v1", ConfigurationName);
            else
                throw new InvalidProgramException("ERROR_OAUTH_STATUS_PROVIDER_IS_UNKNOWN");

            // StatusKey still returns the value used for the insert above: with no incoming cookie
            // it is the GUID cached in HttpContext.Items for this request, so the row and the
            // cookie carry the same key. The cookie expires one hour after this request, by server
            // local time.
            HttpCookie oCookie = new HttpCookie(CookieKey);
            oCookie["key"] = StatusKey;
            oCookie["version"] = "v1";
            oCookie["configuration"] = ConfigurationName;
            oCookie.Expires = DateTime.Now.AddHours(1);
            HttpContext.Current.Response.Cookies.Add(oCookie);
        }

        /// <summary>
        /// Same steps as the version 1 overload, with "v2" as the version string stored in the row
        /// and the cookie.
        /// </summary>
        public OAuthClientContext(OAuthWebClientV2 client, string ConfigurationName)
        {
            OAuthStatusPersistType type = GetStatusPersistTypeFromConfiguration();

            _oauthClientV2 = client;
            _version = OAuthVersion.V2;

            if (type == OAuthStatusPersistType.Session)
                HttpContext.Current.Session.Add(SessionKey, this);
            else if (type == OAuthStatusPersistType.Database)
                OAuthDbStatusProvider.CreateOAuthStatusSession(StatusKey, "v2", ConfigurationName);
            else
                throw new InvalidProgramException("ERROR_OAUTH_STATUS_PROVIDER_IS_UNKNOWN");

            HttpCookie oCookie = new HttpCookie(CookieKey);
            oCookie["key"] = StatusKey;
            oCookie["version"] = "v2";
            oCookie["configuration"] = ConfigurationName;
            oCookie.Expires = DateTime.Now.AddHours(1);
            HttpContext.Current.Response.Cookies.Add(oCookie);
        }

        #endregion

        #region Current Key

        /// <summary>
        /// Finds the current browser's context by the configured persistence type. It can return
        /// null: in Session mode when neither the session item nor the cookie exists, and in
        /// Database mode when no row matches StatusKey.
        /// </summary>
        public static OAuthClientContext Current
        {
            get
            {
                OAuthStatusPersistType type = GetStatusPersistTypeFromConfiguration();
                OAuthClientContext oClient = null;

                if (type == OAuthStatusPersistType.Session)
                {

                    // The as-cast yields null when the item is missing or has another type, and
                    // that sends control to the cookie fallback.
                    oClient = HttpContext.Current.Session[SessionKey] as OAuthClientContext;
                    //Session Timeout
                    if (oClient == null)
                    {
                        HttpCookie oCookie = HttpContext.Current.Request.Cookies[CookieKey];

                        if (oCookie != null)
                        {
                            // A cookie without a configuration name throws rather than returning
                            // null.
                            if (!String.IsNullOrEmpty(oCookie["configuration"]))
                            {
                                // The rebuilt context wraps a new client made from the named
                                // configuration. Its session-only constructor adds it back to the
                                // session, so the next request finds it there.
                                if (oCookie["version"] == "v1")
                                    oClient = new OAuthClientContext(OAuthWebFactory.CreateProviderForOAuthV1(oCookie["configuration"]));
                                else if (oCookie["version"] == "v2")
                                    oClient = new OAuthClientContext(OAuthWebFactory.CreateProviderForOAuthV2(oCookie["configuration"]));
                                else
                                    throw new NotSupportedException("ERROR_OAUTH_VERSION_IS_NOT_SUPPORTED");
                            }
                            else
                                throw new InvalidOperationException("ERROR_CANNOT_OBTAIN_OAUTH_CONTEXT");
                        }
                    }
                }
                else if (type == OAuthStatusPersistType.Database)
                {
                    // GetContext looks up the row by the cookie's key. With no cookie the key is a
                    // GUID just generated for this request, so normally no row matches and null is
                    // returned.
                    oClient = OAuthDbStatusProvider.GetContext(StatusKey);
                }
                else
                {
                    throw new InvalidProgramException("ERROR_OAUTH_STATUS_PROVIDER_IS_UNKNOWN");
                }
                return oClient;
            }
        }

        #endregion

        #region Instance creator

        /// <summary>
        /// The Create overloads only forward to the matching constructors, so they have the same
        /// persistence and cookie behaviour.
        /// </summary>
        public static OAuthClientContext Create(OAuthWebClientV1 client)
        {
            return new OAuthClientContext(client);
        }

        public static OAuthClientContext Create(OAuthWebClientV2 client)
        {
            return new OAuthClientContext(client);
        }

        public static OAuthClientContext Create(OAuthWebClientV1 client, string ConfigurationName)
        {
            return new OAuthClientContext(client, ConfigurationName);
        }

        public static OAuthClientContext Create(OAuthWebClientV2 client, string ConfigurationName)
        {
            return new OAuthClientContext(client, ConfigurationName);
        }

        /// <summary>
        /// Sets the token on the client before wrapping it. The wrapping constructor is the
        /// session-only one, so no database row or cookie is written here.
        /// </summary>
        public static OAuthClientContext CreateWithAccessToken(OAuthWebClientV1 client, string AccessToken, string TokenSecret)
        {
            client.SetAuthorizedInformation(AccessToken, TokenSecret);
            return new OAuthClientContext(client);
        }

        public static OAuthClientContext CreateWithAccessToken(OAuthWebClientV2 client, string AccessToken)
        {
            client.SetAuthorizedInformation(AccessToken);
            return new OAuthClientContext(client);
        }

        #endregion
        #region Methods

        /// <summary>
        /// Delegates to the client that _version selects. The constructor has already stored the
        /// context, so the callback request can get it back through Current.
        /// </summary>
        public void BeginAuthentication()
        {
            switch (_version)
            {
                case OAuthVersion.V1:
                    _oauthClientV1.BeginAuthentication();
                    break;
                case OAuthVersion.V2:
                    _oauthClientV2.BeginAuthentication();
                    break;
            }
        }

        /// <summary>
        /// Request 쿼리문자열을 분류하여 EndAuthentication 메서드를 호출합니다.
        /// Request에 error 키워드가 포함된 경우 OAuthFailedParams 속성에 해당 쿼리문자열이 입력됩니다.
        /// </summary>
        public void EndAuthentication()
        {
            string dummy1 = null, dummy2 = null;
            OAuthConfigurationHelper.GetOAuthWebConfiguration(out dummy1, out dummy2);
            
            NameValueCollection errorParams = new NameValueCollection();
            

            HttpRequest currReq = HttpContext.Current.Request;

            string oauthVerifierOrCode = null;
            string oauthToken = null;
            string oauthTokenSecret = null;

            // Any key that contains "error" anywhere, such as error or error_description, marks
            // the callback as failed; all such keys are copied and no token exchange happens.
            IEnumerable<string> er = currReq.QueryString.AllKeys.Where(item => item.Contains("error"));

            if (er.Count() > 0)
            {
                foreach (string key in er)
                    errorParams.Add(key, currReq.QueryString[key]);
                // Replaces the previous error collection instead of merging into it.
                _lastErrors = errorParams;
            }
            else
            {
                switch (_version)
                {
                    case OAuthVersion.V1:

                        // Absent or empty values stay null, so the client receives null rather
                        // than an empty string.
                        if (!String.IsNullOrEmpty(currReq.QueryString["oauth_verifier"])) oauthVerifierOrCode = currReq.QueryString["oauth_verifier"];
                        if (!String.IsNullOrEmpty(currReq.QueryString["oauth_token"])) oauthToken = currReq.QueryString["oauth_token"];
                        if (!String.IsNullOrEmpty(currReq.QueryString["oauth_token_secret"])) oauthTokenSecret = currReq.QueryString["oauth_token_secret"];

                        _oauthClientV1.EndAuthentication(oauthVerifierOrCode, oauthToken, oauthTokenSecret);

                        // Once the client holds its access token, the row whose key equals
                        // StatusKey is updated with it, so a later GetContext can rebuild an
                        // authorised context from the stored token.
                        OAuthDbStatusProvider.UpdateOAuthStatusSession(StatusKey, _oauthClientV1.Token);

                        break;

                    case OAuthVersion.V2:

                        // Version 2 reads only the code parameter; the client is called even when
                        // it is missing, with null.
                        if (!String.IsNullOrEmpty(currReq.QueryString["code"])) oauthVerifierOrCode = currReq.QueryString["code"];

                        _oauthClientV2.EndAuthentication(oauthVerifierOrCode);

                        OAuthDbStatusProvider.UpdateOAuthStatusSession(StatusKey, _oauthClientV2.Token);

                        break;
                }
            }
        }

        /// <summary>
        /// Takes both redirect targets from the web OAuth configuration, then delegates to the
        /// overload below.
        /// </summary>
        public void EndAuthenticationWithRedirect()
        {
            string retUrl, failUrl;
            OAuthConfigurationHelper.GetOAuthWebConfiguration(out retUrl, out failUrl);

            EndAuthenticationWithRedirect(retUrl, failUrl);
        }

        /// <summary>
        /// Classifies the query string the same way EndAuthentication does, but ends with a
        /// redirect: to FailedRedirectUrl when an error key is present, otherwise to
        /// AcceptRedirectUrl after the token has been stored.
        /// </summary>
        public void EndAuthenticationWithRedirect(string AcceptRedirectUrl, string FailedRedirectUrl)
        {
            NameValueCollection errorParams = new NameValueCollection();
            

            HttpRequest currReq = HttpContext.Current.Request;

            string oauthVerifierOrCode = null;
            string oauthToken = null;
            string oauthTokenSecret = null;

            IEnumerable<string> er = currReq.QueryString.AllKeys.Where(item => item.Contains("error"));

            if (er.Count() > 0)
            {
                foreach (string key in er)
                    errorParams.Add(key, currReq.QueryString[key]);
                _lastErrors = errorParams;

                // The errors are saved on this object before leaving, so OAuthFailedParams returns
                // them if the same instance is read again.
                HttpContext.Current.Response.Redirect(FailedRedirectUrl);
            }
            else 
            {
                switch (_version)
                {
                    case OAuthVersion.V1:

                        if (!String.IsNullOrEmpty(currReq.QueryString["oauth_verifier"])) oauthVerifierOrCode = currReq.QueryString["oauth_verifier"];
                        if (!String.IsNullOrEmpty(currReq.QueryString["oauth_token"])) oauthToken = currReq.QueryString["oauth_token"];
                        if (!String.IsNullOrEmpty(currReq.QueryString["oauth_token_secret"])) oauthTokenSecret = currReq.QueryString["oauth_token_secret"];

                        _oauthClientV1.EndAuthentication(oauthVerifierOrCode, oauthToken, oauthTokenSecret);

                        OAuthDbStatusProvider.UpdateOAuthStatusSession(StatusKey, _oauthClientV1.Token);

                        break;

                    case OAuthVersion.V2:

                        if (!String.IsNullOrEmpty(currReq.QueryString["code"])) oauthVerifierOrCode = currReq.QueryString["code"];

                        _oauthClientV2.EndAuthentication(oauthVerifierOrCode);

                        OAuthDbStatusProvider.UpdateOAuthStatusSession(StatusKey, _oauthClientV2.Token);

                        break;        
                }
                // Response.Redirect with one argument ends the response by aborting the thread, so
                // nothing after this line runs.
                HttpContext.Current.Response.Redirect(AcceptRedirectUrl);                
            }            
        }

        #endregion

        #region Properties

        public NameValueCollection OAuthCompletedParams
        {
            get { return _completedParams; }
        }
        public NameValueCollection OAuthFailedParams
        {
            get { return _lastErrors; }
        }

        /// <summary>
        /// Checks version 1 first. Each read calls LoadProfile again instead of caching the result.
        /// </summary>
        public NameValueCollection UserProfile
        {
            get 
            {
                if (_oauthClientV1 != null) { return _oauthClientV1.LoadProfile(); }
                else if (_oauthClientV2 != null) { return _oauthClientV2.LoadProfile(); }
                else throw new OAuthException("ERROR_UNKNOWN_OAUTH_CLIENT");
            }
        }

        public OAuthVersion OAuthProviderVersion
        {
            get
            {
                // Decided by which client field is non-null rather than by _version; the two agree
                // for every constructor here.
                if (_oauthClientV1 != null) return OAuthVersion.V1;
                else if (_oauthClientV2 != null) return OAuthVersion.V2;
                else throw new OAuthException("ERROR_UNKNOWN_OAUTH_CLIENT");
            }
        }
   
        /// <summary>
        /// OAuthProvider가 Windows Live 인지 검사
        /// </summary>
        public bool IsWindowsLiveOAuthProvider
        {
            get
            {
                // Version 1 contexts always report false; a version 2 provider counts as Windows
                // Live when its verifier URL contains oauth.live.com.
                if (_oauthClientV2 == null) return false;
                return _oauthClientV2.ServiceProvider.VerifierUrl.Contains("oauth.live.com");
            }
        }

        #endregion

        #region Support Properties

        public string LastOAuthBaseString
        {
            get
            {
                // Only the version 1 client exposes a base string; version 2 contexts return null.
                if (_oauthClientV1 != null) return _oauthClientV1.LastOAuthBaseString;
                else return null;
            }
        }

        public string Token
        {
            get
            {
                if (_oauthClientV1 != null) return _oauthClientV1.Token;
                else if (_oauthClientV2 != null) return _oauthClientV2.Token;
                else return null;
            }
        }

        public string TokenSecret
        {
            get
            {
                // Only the version 1 client has a token secret; version 2 contexts return null.
                if (_oauthClientV1 != null) return _oauthClientV1.TokenSecret;
                else return null;
            }
        }

        public DateTime ExpireDate
        {
            get
            {
                // Version 1 tokens are reported as never expiring (MaxValue). MinValue stands for
                // a context with no client, which none of the constructors here produce.
                if (_oauthClientV1 != null) return DateTime.MaxValue;
                else if (_oauthClientV2 != null) return _oauthClientV2.TokenExpireDate;
                else return DateTime.MinValue;
            }
        }


        public OAuthV1ServiceProviderDescription ServiceProviderDescriptV1
        {
            get
            {
                // Throws NullReferenceException on a version 2 context, because _oauthClientV1 is
                // null there; check OAuthProviderVersion first.
                return this._oauthClientV1.ServiceProvider;
            }
        }

        public OAuthV2ServiceProviderDescription ServiceProviderDescriptV2
        {
            get
            {
                // Throws NullReferenceException on a version 1 context, because _oauthClientV2 is
                // null there.
                return this._oauthClientV2.ServiceProvider;
            }
        }
        #endregion

        #region OAuthStatusPersist for web application

        /// <summary>
        /// The key of this browser's row in the Database persistence: a random value that the
        /// context's cookie keeps, so browsers that share an IP address keep their own rows.
        /// </summary>
        private static string StatusKey
        {
            get
            {
                HttpCookie oCookie = HttpContext.Current.Request.Cookies[CookieKey];
                if (oCookie != null && !String.IsNullOrEmpty(oCookie["key"]))
                    return oCookie["key"];
                // With no cookie, one GUID is cached in HttpContext.Items, so every StatusKey read
                // in the same request gets the same value; a later request that still lacks the
                // cookie gets a new GUID.
                if (HttpContext.Current.Items[CookieKey] == null)
                    HttpContext.Current.Items[CookieKey] = Guid.NewGuid().ToString("N");
                return (string)HttpContext.Current.Items[CookieKey];
            }
        }

        /// <summary>
        /// Reads the section on each call. A missing section makes the as-cast null, and reading
        /// Type then throws NullReferenceException.
        /// </summary>
        private static OAuthStatusPersistType GetStatusPersistTypeFromConfiguration()
        {
            OAuthStatusPersistConfigurationSection oOauthPConfiguration;
            oOauthPConfiguration = ConfigurationManager.GetSection(@"oauth.statuspersist") as OAuthStatusPersistConfigurationSection;

            return oOauthPConfiguration.Type;
        }
        #endregion

    }
}
