/*
 * Runs a three-step token exchange with Twitter. ObtainRequestToken posts a signed request and
 * keeps the returned request token and secret, and ObtainVerifier redirects the browser to the
 * consent page with that token. The three-argument ObtainVerifier stores the verifier from the
 * callback. ObtainAccessToken then posts again and replaces the pair with the access token,
 * secret, user id and screen name, and PerformRequest sends each later GET with a signed header.
 * Every signed call runs MakeNewRequestParams, PrepareRequestSignature and header rendering, in
 * that order, on the one shared repository before sending.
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
	public class TwitterOAuthProvider : IOAuthProvider, IOAuthProviderWeb
	{
		/// <summary>
		/// Carries the token, secret and verifier between calls. The callback supplies only the
		/// verifier, so the request token and secret must still be in this object when
		/// ObtainAccessToken runs.
		/// </summary>
		private TwitterDataRepository _oauthDataRepository = new TwitterDataRepository();
		private string _consentUrl = null;
		private string _requestTokenUrl = null;
		private string _requestAccessTokenUrl = null;

		public OAuthDataRepository GetDataRepository()
		{
			return _oauthDataRepository;
		}

		public void Initialize()
		{
			OAuthConfigurationProviderElement _provider = OAuthConfigurationFactory.GetConfigurationFactory("Twitter");
			
			_oauthDataRepository.ConsumerKey = _provider.Key;
			_oauthDataRepository.ConsumerSecret = _provider.Secret;
			_oauthDataRepository.Version = _provider.Version;
			_oauthDataRepository.SignatureMethod = _provider.SignatureMethod;
			// Stored URL-encoded, once, during setup.
			_oauthDataRepository.Callback = OAuthUtility.UrlEncode(_provider.Callback);
			_consentUrl = _provider.ConsentUrl;
			_requestAccessTokenUrl = _provider.RequestAccessTokenUrl;
			_requestTokenUrl = _provider.RequestTokenUrl;

			_provider = null;
		}

		/// <summary>
		/// Restores a saved access pair so PerformRequest can run without a new sign-in.
		/// </summary>
		public void LoadAccessToken(string AccessToken, string AccessTokenSecret)
		{
			_oauthDataRepository.Token = AccessToken;
			_oauthDataRepository.TokenSecret = AccessTokenSecret;
		}

		public void ObtainRequestToken()
		{
			HttpWebRequest _req = WebRequest.Create(_requestTokenUrl) as HttpWebRequest;
			HttpWebResponse _resp = null;
			string _result = null;

			ServicePointManager.Expect100Continue = false;
			// The request has no body; every OAuth value travels in the Authorization header.
			_req.Method = "POST";
			_oauthDataRepository.MakeNewRequestParams();
			// Given the same URL, method and phase as the request, which the Unauthorized branch
			// below also uses to rebuild the signature base for its report.
			_oauthDataRepository.PrepareRequestSignature(new Uri(_requestTokenUrl), "POST", OAuthTagRenderPhraseEnum.RequestToken);
			_req.Headers.Add("Authorization", _oauthDataRepository.RenderOAuthAuthorizationHeaderForRequestToken());
			
			try
			{
				_resp = _req.GetResponse() as HttpWebResponse;
				StreamReader _reader = new StreamReader(_resp.GetResponseStream());
				_result = _reader.ReadToEnd();
				_reader.Close();

				// The reply is form-encoded, so "oauth_token=a&oauth_token_secret=b" gives Token a
				// and TokenSecret b. A missing key gives null.
				NameValueCollection _respData = HttpUtility.ParseQueryString(_result);

				_oauthDataRepository.Token = _respData["oauth_token"];
				_oauthDataRepository.TokenSecret = _respData["oauth_token_secret"];
			}
			catch (WebException wex) when (wex.Response != null)
			{
				// Only WebExceptions with a reply arrive here. A 401 becomes
				// OAuthUnauthorizedException carrying the sent header, signature base and
				// signature, and other statuses become OAuthNetworkException. Neither is caught
				// again by the generic catch below.
				_resp = wex.Response as HttpWebResponse;
				StreamReader _reader = new StreamReader(_resp.GetResponseStream());
				_result = _reader.ReadToEnd();
				_reader.Close();
				if (_resp.StatusCode == HttpStatusCode.Unauthorized)
					throw new OAuthUnauthorizedException("ERROR_OAUTH_UNAUTHORIZED", _req.Headers["Authorization"], _oauthDataRepository.GetOAuthSiguatureBase(new System.Uri(_requestTokenUrl), "POST", OAuthTagRenderPhraseEnum.RequestToken), _oauthDataRepository.Signature, _result);
				else
					throw new OAuthNetworkException("ERROR_NETWORK_PROBLEM", _req.RequestUri.ToString(), _resp.StatusCode, _result);
			}
			catch (Exception ex)
			{
				// Failures without a reply, and any other error, are wrapped in OAuthException
				// with the original as inner exception.
				throw new OAuthException("ERROR_EXCEPION_OCCURRED", ex);
			}
			finally
			{
				// Closes the reply on success and on both error paths.
				if (_resp != null)
					_resp.Close();
			}

			_resp = null;
			_req = null;
		}

		public void ObtainVerifier()
		{
			// The token is appended with '?', so the configured consent URL must have no query of
			// its own. The one-argument Redirect ends the response.
			HttpContext.Current.Response.Redirect(_consentUrl + "?oauth_token=" + _oauthDataRepository.Token);
		}

		public void ObtainAccessToken()
		{
			HttpWebRequest _req = WebRequest.Create(_requestAccessTokenUrl) as HttpWebRequest;
			HttpWebResponse _resp = null;
			string _result = null;

			ServicePointManager.Expect100Continue = false;
			_req.Method = "POST";
			// Fresh request values and a fresh signature for this call. The callback handler runs
			// this after it has stored the verifier.
			_oauthDataRepository.MakeNewRequestParams();
			_oauthDataRepository.PrepareRequestSignature(new Uri(_requestAccessTokenUrl), "POST", OAuthTagRenderPhraseEnum.AccessToken);
			_req.Headers.Add("Authorization", _oauthDataRepository.RenderOAuthAuthorizationHeaderForAccessToken());

			try
			{
				_resp = _req.GetResponse() as HttpWebResponse;
				StreamReader _reader = new StreamReader(_resp.GetResponseStream());
				_result = _reader.ReadToEnd();
				_reader.Close();

				NameValueCollection _respData = HttpUtility.ParseQueryString(_result);

				// The request token and secret are replaced here by the access pair. user_id and
				// screen_name are kept alongside it.
				_oauthDataRepository.Token = _respData["oauth_token"];
				_oauthDataRepository.TokenSecret = _respData["oauth_token_secret"];
				_oauthDataRepository.UserID = _respData["user_id"];
				_oauthDataRepository.ScreenName = _respData["screen_name"];

			}
			catch (WebException wex) when (wex.Response != null)
			{
				_resp = wex.Response as HttpWebResponse;
				StreamReader _reader = new StreamReader(_resp.GetResponseStream());
				_result = _reader.ReadToEnd();
				_reader.Close();
				if (_resp.StatusCode == HttpStatusCode.Unauthorized)
					throw new OAuthUnauthorizedException("ERROR_OAUTH_UNAUTHORIZED", _req.Headers["Authorization"], _oauthDataRepository.GetOAuthSiguatureBase(new System.Uri(_requestAccessTokenUrl), "POST", OAuthTagRenderPhraseEnum.AccessToken), _oauthDataRepository.Signature, _result);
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
		}

		public string PerformRequest(string RequestUrl)
		{
			// The URL is used as given, so any query in it is part of the URI passed to the
			// signature step.
			string _proto = RequestUrl;
			HttpWebRequest _req = WebRequest.Create(_proto) as HttpWebRequest;
			HttpWebResponse _resp = null;
			string _result = null;

			ServicePointManager.Expect100Continue = false;
			_req.Method = "GET";
			_oauthDataRepository.MakeNewRequestParams();
			// Called with the same GET method and full URL that the request sends.
			_oauthDataRepository.PrepareRequestSignature(new Uri(_proto), "GET", OAuthTagRenderPhraseEnum.PerformRequest);
			_req.Headers.Add("Authorization", _oauthDataRepository.RenderOAuthAuthorizationHeaderForPerformRequest());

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
			// The verifier is stored without encoding. The callback handler passes an empty token
			// and secret, so the request pair from ObtainRequestToken stays in place.
			_oauthDataRepository.Verifier = Verifier;
			if (!string.IsNullOrEmpty(Token))
				_oauthDataRepository.Token = Token;
			if (!string.IsNullOrEmpty(TokenSecret))
				_oauthDataRepository.TokenSecret = TokenSecret;
		}

		public void HandleVerifyError(string Message)
		{
			// Message is not used; the user goes to the denied page from the oauth.configuration
			// section.
			OAuthWebConfigurationSection _section = ConfigurationManager.GetSection("oauth.configuration") as OAuthWebConfigurationSection;
			HttpContext.Current.Response.Redirect(_section.OAuthUserDeniedHandler);

			_section = null;
		}
	}
}
