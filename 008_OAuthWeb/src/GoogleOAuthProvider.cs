/*
 * Runs a three-legged OAuth sign-in against Google over HttpWebRequest, keeping keys, tokens and
 * the verifier in one GoogleDataRepository. Initialize loads the "GoogleAccount" settings first.
 * ObtainRequestToken then fetches a request token, ObtainVerifier sends the browser to the consent
 * page, the overload with three arguments restores token and verifier from the callback, and
 * ObtainAccessToken swaps them for an access token. LoadAccessToken can instead set a stored token
 * pair directly before PerformRequest. Each HTTP call signs a GET, sends the signature in an
 * Authorization header and turns error responses into OAuth exceptions.
 */
using System;
using System.Security.Cryptography;
using System.Net;
using System.IO;
using System.Configuration;
using System.Web;
using EasyOAuth.Core;
using System.Collections.Specialized;

namespace OAuth.Web
{
    public class GoogleOAuthProvider : IOAuthProvider, IOAuthProviderWeb
    {
        /// <summary>
        /// Shared by every call on this instance; each step reads the tokens written by the one
        /// before, so one instance follows a single sign-in.
        /// </summary>
        private GoogleDataRepository _oauthDataRepository = new GoogleDataRepository();
        private string _consentUrl = null;
        private string _requestTokenUrl = null;
        private string _requestAccessTokenUrl = null;
        

        public OAuthDataRepository GetDataRepository()
        {
            return _oauthDataRepository;
        }

        public void Initialize()
        {
            OAuthConfigurationProviderElement config = OAuthConfigurationFactory.GetConfigurationFactory("GoogleAccount");

            _oauthDataRepository.ConsumerKey = config.Key;
            _oauthDataRepository.ConsumerSecret = config.Secret;
            _oauthDataRepository.Version = config.Version;
            _oauthDataRepository.SignatureMethod = config.SignatureMethod;
            // Callback and Scope are stored already URL-encoded, so the scope can be appended to
            // the request token URL as it is.
            _oauthDataRepository.Callback = OAuthUtility.UrlEncode(config.Callback);
            _oauthDataRepository.Scope = OAuthUtility.UrlEncode(config.Scope);
            _consentUrl = config.ConsentUrl;
            _requestAccessTokenUrl = config.RequestAccessTokenUrl;
            _requestTokenUrl = config.RequestTokenUrl;
            config = null;

            
        }
        /// <summary>
        /// Sets a saved access token pair so PerformRequest can run without the consent steps; the
        /// values are stored as given, not URL-encoded.
        /// </summary>
        public void LoadAccessToken(string AccessToken, string AccessTokenSecret)
        {
            _oauthDataRepository.Token = AccessToken;
            _oauthDataRepository.TokenSecret = AccessTokenSecret;
        }

        public void ObtainRequestToken()
        {
            // The scope travels in the query string, and this full URI, query included, is what is
            // passed in for signing, so it must match the request actually sent.
            var host = _requestTokenUrl + "?scope=" + _oauthDataRepository.Scope;
            HttpWebRequest request = WebRequest.Create(host) as HttpWebRequest;

            HttpWebResponse response = null;
            String responseText = null;

            // This static setting applies to the whole process, not just to this request.
            System.Net.ServicePointManager.Expect100Continue = false;

            request.Method = "GET";

            // The order matters: fresh request params, then the signature for this URI, method and
            // phase, then the header rendered from them.
            _oauthDataRepository.MakeNewRequestParams();
            _oauthDataRepository.PrepareRequestSignature(new Uri(host), "GET", OAuthTagRenderPhraseEnum.RequestToken);
            request.Headers.Add("Authorization", _oauthDataRepository.RenderOAuthAuthorizationHeaderForRequestToken());

            try
            {
                StreamReader reader;
                try
                {
                    response = request.GetResponse() as HttpWebResponse;
                    reader = new StreamReader(response.GetResponseStream());
                    responseText = reader.ReadToEnd();
                    reader.Close();
                    // ParseQueryString URL-decodes the values and gives null for a missing key, so
                    // Token and TokenSecret become null if the reply lacks them.
                    NameValueCollection qscoll = HttpUtility.ParseQueryString(responseText);
                    _oauthDataRepository.Token = qscoll["oauth_token"];
                    _oauthDataRepository.TokenSecret = qscoll["oauth_token_secret"];
                    
                }
                catch (WebException webEx) when (webEx.Response != null)
                {
                    // A WebException with no response, such as a DNS failure, is wrapped by the
                    // generic catch below.
                    response = webEx.Response as HttpWebResponse;
                    reader = new StreamReader(response.GetResponseStream());
                    responseText = reader.ReadToEnd();
                    reader.Close();
                    // Exceptions thrown inside this catch block skip the sibling catch below and
                    // reach the caller unwrapped. A 400 or 401 carries the header, signature base
                    // and signature to help trace a signing mismatch; other statuses carry the URL
                    // and the body.
                    if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.BadRequest)
                        throw new OAuthUnauthorizedException("ERROR_OAUTH_UNAUTHORIZED", request.Headers["Authorization"], _oauthDataRepository.GetOAuthSiguatureBase(new Uri(host), "GET", OAuthTagRenderPhraseEnum.RequestToken), _oauthDataRepository.Signature, responseText);
                    else
                        throw new OAuthNetworkException("ERROR_NETWORK_PROBLEM", request.RequestUri.ToString(), response.StatusCode, responseText);
                }
                catch (Exception ex)
                {
                    // Any other failure, such as a read error, becomes the inner exception of an
                    // OAuthException.
                    throw new OAuthException("ERROR_EXCEPION_OCCURRED", ex);
                }

            }
            finally
            {
                // If no response was ever received, response is still null.
                if (response != null)
                    response.Close();
            }
            response = null;
            request = null;
        }

        public void ObtainVerifier()
        {
            // The request token from ObtainRequestToken goes on the consent URL; the one-argument
            // Redirect ends the current response.
            HttpContext.Current.Response.Redirect(_consentUrl + "?oauth_token=" + _oauthDataRepository.Token);
        }

        /// <summary>
        /// Runs once the repository holds the request token and verifier, which the three-argument
        /// ObtainVerifier writes from the callback. On success, Token and TokenSecret are replaced
        /// by the access token pair.
        /// </summary>
        public void ObtainAccessToken()
        {
            HttpWebRequest request = WebRequest.Create(_requestAccessTokenUrl) as HttpWebRequest;
            HttpWebResponse response = null;
            String responseText = null;

            System.Net.ServicePointManager.Expect100Continue = false;

            request.Method = "GET";

            _oauthDataRepository.MakeNewRequestParams();
            _oauthDataRepository.PrepareRequestSignature(new Uri(_requestAccessTokenUrl), "GET", OAuthTagRenderPhraseEnum.AccessToken);
            request.Headers.Add("Authorization", _oauthDataRepository.RenderOAuthAuthorizationHeaderForAccessToken());

            try
            {
                StreamReader reader;
                try
                {
                    response = request.GetResponse() as HttpWebResponse;
                    reader = new StreamReader(response.GetResponseStream());
                    responseText = reader.ReadToEnd();
                    reader.Close();
                    NameValueCollection qscoll = HttpUtility.ParseQueryString(responseText);
                    // Unlike the request token, the access token is stored URL-encoded, the same
                    // form the three-argument ObtainVerifier writes.
                    _oauthDataRepository.Token = OAuthUtility.UrlEncode(qscoll["oauth_token"]);
                    _oauthDataRepository.TokenSecret = qscoll["oauth_token_secret"];
                }
                catch (WebException webEx) when (webEx.Response != null)
                {
                    response = webEx.Response as HttpWebResponse;
                    reader = new StreamReader(response.GetResponseStream());
                    responseText = reader.ReadToEnd();
                    reader.Close();
                    if (response.StatusCode == HttpStatusCode.BadRequest || response.StatusCode == HttpStatusCode.Unauthorized)
                        throw new OAuthUnauthorizedException("ERROR_OAUTH_UNAUTHORIZED", request.Headers["Authorization"], _oauthDataRepository.GetOAuthSiguatureBase(new Uri(_requestAccessTokenUrl), "GET", OAuthTagRenderPhraseEnum.AccessToken), _oauthDataRepository.Signature, responseText);
                    else
                        throw new OAuthNetworkException("ERROR_NETWORK_PROBLEM", request.RequestUri.ToString(), response.StatusCode, responseText);
                }
                catch (Exception ex)
                {
                    throw new OAuthException("ERROR_EXCEPION_OCCURRED", ex);
                }
            }
            finally
            {
                // A response taken from the error path is closed here too, because it was assigned
                // before the throw.
                if (response != null)
                    response.Close();
            }
            response = null;
            request = null;
        }

        /// <summary>
        /// Signs the whole RequestUrl, query included, with the stored access token and returns the
        /// body as text. An error status throws instead of returning its body.
        /// </summary>
        public string PerformRequest(string RequestUrl)
        {
            HttpWebRequest request = WebRequest.Create(RequestUrl) as HttpWebRequest;
            HttpWebResponse response = null;
            String responseText = null;

            System.Net.ServicePointManager.Expect100Continue = false;

            request.Method = "GET";

            _oauthDataRepository.MakeNewRequestParams();
            _oauthDataRepository.PrepareRequestSignature(new Uri(RequestUrl), "GET", OAuthTagRenderPhraseEnum.PerformRequest);
            request.Headers.Add("Authorization", _oauthDataRepository.RenderOAuthAuthorizationHeaderForPerformRequest());

            try
            {
                StreamReader reader;
                try
                {
                    response = request.GetResponse() as HttpWebResponse;
                    reader = new StreamReader(response.GetResponseStream());
                    responseText = reader.ReadToEnd();
                    reader.Close();
                }
                catch (WebException webEx) when (webEx.Response != null)
                {
                    response = webEx.Response as HttpWebResponse;
                    reader = new StreamReader(response.GetResponseStream());
                    responseText = reader.ReadToEnd();
                    reader.Close();
                    if (response.StatusCode == HttpStatusCode.BadRequest || response.StatusCode == HttpStatusCode.Unauthorized)
                        throw new OAuthUnauthorizedException("ERROR_OAUTH_UNAUTHORIZED", request.Headers["Authorization"], _oauthDataRepository.GetOAuthSiguatureBase(new Uri(RequestUrl), "GET", OAuthTagRenderPhraseEnum.PerformRequest), _oauthDataRepository.Signature, responseText);
                    else
                        throw new OAuthNetworkException("ERROR_NETWORK_PROBLEM", request.RequestUri.ToString(), response.StatusCode, responseText);
                }
                catch (Exception ex)
                {
                    throw new OAuthException("ERROR_EXCEPION_OCCURRED",ex);
                }
            }
            finally
            {
                if (response != null)
                    response.Close();
            }
            response = null;
            request = null;
            return responseText;
        }
        /// <summary>
        /// A null or empty Token or TokenSecret leaves the stored value in place, so a callback
        /// without them keeps the pair from ObtainRequestToken. The verifier is always overwritten.
        /// </summary>
        public void ObtainVerifier(string Token, string TokenSecret, string Verifier)
        {
            _oauthDataRepository.Verifier = OAuthUtility.UrlEncode(Verifier);
            if(!String.IsNullOrEmpty(Token))
                _oauthDataRepository.Token = OAuthUtility.UrlEncode(Token);
            if(!String.IsNullOrEmpty(TokenSecret))
                _oauthDataRepository.TokenSecret = TokenSecret;
        }
        public void HandleVerifyError(string Message)
        {
            // If the section is missing or of another type, the as-cast yields null and the next
            // line throws a NullReferenceException.
            OAuthWebConfigurationSection section = ConfigurationManager.GetSection("oauth.configuration") as OAuthWebConfigurationSection;
            HttpContext.Current.Response.Redirect(section.OAuthUserDeniedHandler);
            section = null;
        }
        
    }
}
