/*
 * Runs the Facebook sign-in, which has no request-token step. Initialize copies the key, secret,
 * encoded callback, scope and URL templates from configuration into the repository. ObtainVerifier
 * draws a random state and redirects the browser to the consent page, and the three-argument
 * ObtainVerifier later checks that state against the callback's query and stores the returned
 * code. ObtainAccessToken then trades the code for a token with a plain GET, and PerformRequest
 * adds that token to each request URL. The state is kept only in a field of this instance, so the
 * redirect and the callback must reach the same provider object.
 */
using System;
using System.IO;
using System.Configuration;
using System.Net;
using System.Collections.Specialized;
using System.Web;
using EasyOAuth.Core;
namespace OAuth.Web
{
	public class FacebookOAuthProvider : IOAuthProvider, IOAuthProviderWeb
	{
		/// <summary>
		/// Holds all per-user values, and GetDataRepository hands out this same object, so changes
		/// made through it are seen by every method here.
		/// </summary>
		private FacebookDataRepository _oauthDataRepository = new FacebookDataRepository();
		private string _consentUrl = null;
		private string _requestTokenUrl = null;
		private string _requestAccessTokenUrl = null;
		// The random state of the last consent redirect; the callback must bring it back.
		private string _state = null;

		public OAuthDataRepository GetDataRepository()
		{
			return _oauthDataRepository;
		}

		public void Initialize()
		{
			OAuthConfigurationProviderElement _provider = OAuthConfigurationFactory.GetConfigurationFactory("Facebook");
			
			_oauthDataRepository.ConsumerKey = _provider.Key;
			_oauthDataRepository.ConsumerSecret = _provider.Secret;
			_oauthDataRepository.Version = _provider.Version;
			_oauthDataRepository.SignatureMethod = _provider.SignatureMethod;
			// Encoded once here and then placed verbatim into the consent and token URL templates
			// by string.Format.
			_oauthDataRepository.Callback = OAuthUtility.UrlEncode(_provider.Callback);
			_consentUrl = _provider.ConsentUrl;
			_requestAccessTokenUrl = _provider.RequestAccessTokenUrl;
			_requestTokenUrl = _provider.RequestTokenUrl;
			_oauthDataRepository.Scope = _provider.Scope;

			_provider = null;
		}

		public void LoadAccessToken(string AccessToken, string AccessTokenSecret)
		{
			_oauthDataRepository.Token = AccessToken;
			_oauthDataRepository.TokenSecret = AccessTokenSecret;
		}

		public void ObtainRequestToken()
		{
			// Nothing to do
		}

		public void ObtainVerifier()
		{
			// A new state replaces any earlier one, so only the callback for the latest redirect
			// can pass the check.
			_state = OAuthUtility.GetOAuthState();
			// The consent template takes the key as {0}, the callback as {1} and the scope as {2}.
			// The state is joined with '&', so the configured template must already contain a '?'.
			// The one-argument Redirect ends the response.
			HttpContext.Current.Response.Redirect(string.Format(_consentUrl, _oauthDataRepository.ConsumerKey, _oauthDataRepository.Callback, _oauthDataRepository.Scope) + "&state=" + _state);
		}

		public void ObtainAccessToken()
		{
			string _proto = _requestAccessTokenUrl;
			// The token template takes the key as {0}, the encoded callback as {1}, the secret as
			// {2} and the code as {3}. No signature is prepared for this request.
			HttpWebRequest _req = WebRequest.Create(string.Format(_proto, _oauthDataRepository.ConsumerKey, _oauthDataRepository.Callback, _oauthDataRepository.ConsumerSecret, _oauthDataRepository.Verifier)) as HttpWebRequest;
			HttpWebResponse _resp = null;
			string _result = null;

			// This is a process-wide setting: it turns off the 100-continue handshake for every
			// later request in the application, not only this one.
			ServicePointManager.Expect100Continue = false;
			_req.Method = "GET";

			try
			{
				_resp = _req.GetResponse() as HttpWebResponse;
				StreamReader _reader = new StreamReader(_resp.GetResponseStream());
				_result = _reader.ReadToEnd();
				_reader.Close();

				// The body is parsed as form data, so "access_token=T&expires=5183" gives Token T
				// and Expire 5183. A missing expires converts to 0, and a non-numeric one throws,
				// which the generic catch wraps.
				NameValueCollection _respData = HttpUtility.ParseQueryString(_result);

				_oauthDataRepository.Token = _respData["access_token"];
				_oauthDataRepository.Expire = Convert.ToInt32(_respData["expires"]);
				// Local time of retrieval, from which Expire can be counted.
				_oauthDataRepository.ObtainAccessTokenDate = System.DateTime.Now;
			}
			catch (WebException wex) when (wex.Response != null)
			{
				// Only WebExceptions that carry a reply reach here. The body is read, then a 401
				// becomes OAuthUnauthorizedException and any other status becomes
				// OAuthNetworkException. Exceptions thrown from this block are not caught again by
				// the generic catch below.
				_resp = wex.Response as HttpWebResponse;
				StreamReader _reader = new StreamReader(_resp.GetResponseStream());
				_result = _reader.ReadToEnd();
				_reader.Close();
				if (_resp.StatusCode == HttpStatusCode.Unauthorized)
					throw new OAuthUnauthorizedException("ERROR_OAUTH_UNAUTHORIZED", _req.Headers["Authorization"], _oauthDataRepository.GetOAuthSiguatureBase(new System.Uri(_requestAccessTokenUrl), "GET", OAuthTagRenderPhraseEnum.AccessToken), _oauthDataRepository.Signature, _result);
				else
					throw new OAuthNetworkException("ERROR_NETWORK_PROBLEM", _req.RequestUri.ToString(), _resp.StatusCode, _result);
			}
			catch (Exception ex)
			{
				// Failures without an HTTP reply, such as timeouts, and any parse errors are
				// wrapped in OAuthException with the original as inner exception.
				throw new OAuthException("ERROR_EXCEPION_OCCURRED", ex);
			}
			finally
			{
				// Runs on success and on both error paths, so the reply is closed before any
				// exception leaves.
				if (_resp != null)
					_resp.Close();
			}

			_resp = null;
			_req = null;
		}

		public string PerformRequest(string RequestUrl)
		{
			// Appends the token with '?' or '&' as the URL needs: "…/me" becomes
			// "…/me?access_token=T", and "…/me?fields=id" becomes "…/me?fields=id&access_token=T".
			string _proto = RequestUrl + (RequestUrl.Contains("?") ? "&" : "?") + "access_token=" + _oauthDataRepository.Token;
			HttpWebRequest _req = WebRequest.Create(_proto) as HttpWebRequest;
			HttpWebResponse _resp = null;
			string _result = null;

			ServicePointManager.Expect100Continue = false;
			_req.Method = "GET";

			try
			{
				_resp = _req.GetResponse() as HttpWebResponse;
				StreamReader _reader = new StreamReader(_resp.GetResponseStream());
				_result = _reader.ReadToEnd();
				_reader.Close();
			}
			catch (WebException wex) when (wex.Response != null)
			{
				_resp = wex.Response as HttpWebResponse;
				StreamReader _reader = new StreamReader(_resp.GetResponseStream());
				_result = _reader.ReadToEnd();
				_reader.Close();
				if (_resp.StatusCode == HttpStatusCode.Unauthorized)
					throw new OAuthUnauthorizedException("ERROR_OAUTH_UNAUTHORIZED", _req.Headers["Authorization"], _oauthDataRepository.GetOAuthSiguatureBase(new System.Uri(_proto), "GET", OAuthTagRenderPhraseEnum.PerformRequest), _oauthDataRepository.Signature, _result);
				else
					throw new OAuthNetworkException("ERROR_NETWORK_PROBLEM", _req.RequestUri.ToString(), _resp.StatusCode, _result);
			}
			catch (Exception ex)
			{
				throw new OAuthException("ERROR_EXCEPION_OCCURRED", ex);
			}
			finally
			{
				if (_resp != null)
					_resp.Close();
			}

			_resp = null;
			_req = null;

			return _result;
		}

		public void ObtainVerifier(string Token, string TokenSecret, string Verifier)
		{
			// Fails when this instance issued no redirect or when the callback's state differs.
			// The state is read from the current request, not from the parameters.
			if (_state == null || HttpContext.Current.Request.QueryString["state"] != _state)
				throw new OAuthUnauthorizedException("ERROR_OAUTH_STATE_MISMATCH", string.Empty, string.Empty, string.Empty, string.Empty);
			// The code is URL-encoded because ObtainAccessToken puts it into a URL verbatim. An
			// empty token or secret leaves the stored value unchanged.
			_oauthDataRepository.Verifier = OAuthUtility.UrlEncode(Verifier);
			if (!string.IsNullOrEmpty(Token))
				_oauthDataRepository.Token = OAuthUtility.UrlEncode(Token);
			if (!string.IsNullOrEmpty(TokenSecret))
				_oauthDataRepository.TokenSecret = TokenSecret;
		}

		public void HandleVerifyError(string Message)
		{
			// Message is not used. The user is sent to the denied page named in the
			// oauth.configuration section, and the one-argument Redirect ends the response there.
			OAuthWebConfigurationSection _section = ConfigurationManager.GetSection("oauth.configuration") as OAuthWebConfigurationSection;
			HttpContext.Current.Response.Redirect(_section.OAuthUserDeniedHandler);

			_section = null;
		}
	}
}
