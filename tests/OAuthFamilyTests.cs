/*
 * Runs the OAuth and OAuth.Web libraries through configuration, token storage, web sign-in,
 * request signing and HTTP calls against StandIn. Tests that need settings run their body inside
 * StandIn.InDomain with OAuth.config, so every context built there reads that file. Web tests use
 * StandIn.Redirect to run a call and capture the URL it redirected to, and StandIn.Open to follow
 * a URL to where it ends. SignIn chains the request token, the consent page and the verify
 * handler, and the tests that use it share StandIn.Session, where the handler leaves the context
 * or a denial message. The signature and network tests build repositories and services directly,
 * outside any domain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using EasyOAuth.Core;
using OAuth;
using OAuth.Web;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The OAuth library (011) and OAuth.Web (008) against the provider stand-in; the tests that
    /// read the configuration run in a domain that reads tests/OAuth.config.
    /// </summary>
    public class OAuthFamilyTests
    {
        #region Configuration and the token store
        [Fact]
        public void ContextsComeFromTheConfiguration()
        {
            StandIn.InDomain("OAuth.config", () =>
            {
                Assert.IsType<TwitterOAuthProvider>(new OAuth.OAuthContext("Twitter").Provider);
                // Without a name the context takes the default provider from configuration, which
                // here resolves to the Google provider; an unknown name throws with the not-found
                // code as its message.
                Assert.IsType<GoogleOAuthProvider>(new OAuth.OAuthContext().Provider);
                Assert.Equal("ERROR_PROVIDER_CONFIGURATION_NOT_FOUND", Assert.Throws<OAuthException>(() => new OAuth.OAuthContext("Flickr")).Message);
            });
        }

        [Fact]
        public void TheXmlStoreKeepsATokenUntilItExpires()
        {
            StandIn.InDomain("OAuth.config", () =>
            {
                OAuth.OAuthContext context = new OAuth.OAuthContext("Yahoo");
                // The delete comes first so that a token file left by an earlier run cannot make
                // the first validity check pass.
                context.DeleteAccessToken("1111");
                Assert.False(context.IsAccessTokenValid("1111"));
                context.Provider.LoadAccessToken("at-stored", "secret");
                context.PersistAccessToken("1111");
                // The token goes to a file in the working directory, so the separate context built
                // next can only see it through that file.
                Assert.True(File.Exists("OAuthAccessTokens.dat"));

                OAuth.OAuthContext later = new OAuth.OAuthContext("Yahoo");
                Assert.True(later.IsAccessTokenValid("1111"));
                later.LoadAccessToken("1111");
                Assert.Equal("at-stored", later.Provider.GetDataRepository().Token);
                later.DeleteAccessToken("1111");
                Assert.False(later.IsAccessTokenValid("1111"));

                // Each user keeps a token of its own for the same provider.
                context.Provider.LoadAccessToken("at-of-2222", "secret");
                // Persisting 2222 and then 1111 again shows that writing one user's entry leaves
                // the other user's entry intact.
                context.PersistAccessToken("2222");
                context.Provider.LoadAccessToken("at-stored", "secret");
                context.PersistAccessToken("1111");
                later.LoadAccessToken("2222");
                Assert.Equal("at-of-2222", later.Provider.GetDataRepository().Token);
                later.LoadAccessToken("1111");
                Assert.Equal("at-stored", later.Provider.GetDataRepository().Token);

                // A minute in the past is enough to make the stored entry expired: validity then
                // reports false and loading throws rather than returning a stale token.
                context.Provider.GetDataRepository().ExpireDate = DateTime.Now.AddMinutes(-1);
                context.PersistAccessToken("1111");
                Assert.False(later.IsAccessTokenValid("1111"));
                Assert.Equal("ERROR_PERSISTED_ACCESS_TOKEN_IS_EXPIRED", Assert.Throws<OAuthException>(() => later.LoadAccessToken("1111")).Message);
            });
        }
        #endregion

        #region Web sign-in
        /// <summary>The login button, the authorize page, then the verify handler; returns where it sent the user.</summary>
        private static string SignIn(string Name, string AtAuthorize, out OAuth.Web.OAuthContext Context)
        {
            // The context is captured inside the lambda because Redirect returns only the URL it
            // was sent to.
            OAuth.Web.OAuthContext context = null;
            // After the request token, ObtainVerifier redirects to the provider's consent page,
            // and that address is what Redirect returns.
            string consent = StandIn.Redirect(() => { context = new OAuth.Web.OAuthContext(Name); context.ObtainRequestToken(); context.ObtainVerifier(); });
            // AtAuthorize is appended to the consent query to steer the answer, for example a
            // display name or "&deny"; Open follows consent back to the callback.
            string back = StandIn.Open(consent + AtAuthorize);
            Assert.StartsWith("http://127.0.0.1:8009/OAuthVerifyHandler.do?", back);
            Context = context;
            // The handler reads HttpContext.Current, so it runs with the callback as the current
            // request, and its redirect to the result or denied page is returned.
            return StandIn.Redirect(() => new OAuthVerifiyHandler().ProcessRequest(HttpContext.Current), back);
        }

        [Fact]
        public void EachProviderSignsInOnTheWebThenPerformsARequest()
        {
            StandIn.InDomain("OAuth.config", () =>
            {
                // Each entry pairs a configured provider name with the API URL its signed request
                // goes to after sign-in.
                Dictionary<string, string> calls = new Dictionary<string, string> {
                    { "GoogleAccount", "http://gdata.youtube.com/feeds/api/videos/" },
                    { "Twitter", "https://api.twitter.com/users/lookup.xml?user_id=1" },
                    { "Yahoo", "https://query.yahooapis.com/v1/yql?q=select%20*%20from%20social.profile%20where%20guid%3Dme" },
                    { "Facebook", "https://graph.facebook.com/me" } };
                foreach (KeyValuePair<string, string> call in calls)
                {
                    OAuth.Web.OAuthContext context;
                    Assert.EndsWith("Result.aspx", SignIn(call.Key, "&name=Ann%20Lee", out context));
                    // The handler stores in the session the very instance that started the
                    // sign-in.
                    Assert.Same(context, StandIn.Session["OAuthContext"]);
                    // A request token (rt) still in place would fail here; only the access-token
                    // prefixes followed by hex digits pass.
                    Assert.Matches("^(at|bt)[0-9a-f]+$", context.Provider.GetDataRepository().Token);
                    Assert.Contains("Ann", context.PerformRequest(call.Value));
                }
                OAuth.Web.OAuthContext yahoo;
                // With nothing appended, consent keeps its default profile, which is what the
                // query checks for.
                SignIn("Yahoo", "", out yahoo);
                Assert.Contains("jane.doe@example.com", ((YahooOAuthProvider)yahoo.Provider).RunYahooSQL("select * from social.profile where guid=me"));
            });
        }

        [Fact]
        public void TheVerifyHandlerSendsADenialOrAFailureToTheDeniedHandler()
        {
            StandIn.InDomain("OAuth.config", () =>
            {
                OAuth.Web.OAuthContext context;
                // The key is removed first so that a message left by an earlier test cannot
                // satisfy the checks below.
                StandIn.Session.Remove("OAuthUserDeniedMessage");
                Assert.EndsWith("Denied.aspx", SignIn("Yahoo", "&deny", out context));
                // For a denial the stored message is the callback's query string itself.
                Assert.Equal("?error=access_denied", StandIn.Session["OAuthUserDeniedMessage"]);

                // Only a request token is obtained here, so the verifier in the hand-built
                // callback was never issued and the exchange is refused.
                StandIn.Redirect(() => { context = new OAuth.Web.OAuthContext("Twitter"); context.ObtainRequestToken(); });
                string wrong = "http://127.0.0.1:8009/OAuthVerifyHandler.do?oauth_token=" + context.Provider.GetDataRepository().Token + "&oauth_verifier=1";
                Assert.EndsWith("Denied.aspx", StandIn.Redirect(() => new OAuthVerifiyHandler().ProcessRequest(HttpContext.Current), wrong));
                // A failed exchange stores the error code followed by a semicolon and further
                // detail.
                Assert.StartsWith("ERROR_OAUTH_UNAUTHORIZED;", (string)StandIn.Session["OAuthUserDeniedMessage"]);

                // A callback with the token and verifier of another sign-in does not replace this session's request token.
                OAuth.Web.OAuthContext other = null;
                // A second sign-in completes consent and yields a callback with its own token and
                // verifier; then a new context in the same session takes a fresh request token.
                string otherBack = StandIn.Open(StandIn.Redirect(() => { other = new OAuth.Web.OAuthContext("Twitter"); other.ObtainRequestToken(); other.ObtainVerifier(); }));
                StandIn.Redirect(() => { context = new OAuth.Web.OAuthContext("Twitter"); context.ObtainRequestToken(); });
                Assert.EndsWith("Denied.aspx", StandIn.Redirect(() => new OAuthVerifiyHandler().ProcessRequest(HttpContext.Current), otherBack));
                // The session's context still holds its own request token, not an access token
                // obtained through the other callback.
                Assert.StartsWith("rt", context.Provider.GetDataRepository().Token);

                // An OAuth 2.0 code that comes back with the state of another consent redirect is refused.
                string facebookBack = StandIn.Open(StandIn.Redirect(() => new OAuth.Web.OAuthContext("Facebook").ObtainVerifier()));
                StandIn.Redirect(() => new OAuth.Web.OAuthContext("Facebook").ObtainVerifier());
                Assert.EndsWith("Denied.aspx", StandIn.Redirect(() => new OAuthVerifiyHandler().ProcessRequest(HttpContext.Current), facebookBack));
                Assert.StartsWith("ERROR_OAUTH_STATE_MISMATCH;", (string)StandIn.Session["OAuthUserDeniedMessage"]);
            });
        }

        [Fact]
        public void AConnectionClosedWithoutAnAnswerIsAnOAuthException()
        {
            StandIn.InDomain("OAuth.config", () =>
            {
                // Opening this URL tells StandIn to close the next connection to the named host
                // without sending a status.
                StandIn.Open("http://stand-in/refuse?host=www.google.com&status=0");
                OAuthException error = Assert.Throws<OAuthException>(() => StandIn.Redirect(() => new OAuth.Web.OAuthContext("GoogleAccount").ObtainRequestToken()));
                Assert.Equal("ERROR_EXCEPION_OCCURRED", error.Message);
                // The connection failure surfaces under the library's general error code, with the
                // WebException kept as InnerException.
                Assert.IsType<WebException>(error.InnerException);
            });
        }

        [Fact]
        public void ARefusedRequestCarriesTheBaseStringAndSignature()
        {
            StandIn.InDomain("OAuth.config", () =>
            {
                OAuth.OAuthContext context = new OAuth.OAuthContext("Twitter");
                // The token was never issued, so the provider answers 401 and the exception
                // carries everything that went into signing.
                context.Provider.LoadAccessToken("at-not-issued", "secret");
                OAuthUnauthorizedException refused = Assert.Throws<OAuthUnauthorizedException>(() => context.PerformRequest("https://api.twitter.com/users/lookup.xml?user_id=1"));
                // The base string is the method, the encoded URL without its query, and then the
                // sorted parameters; user_id from the query sorts after oauth_version, so it comes
                // last.
                Assert.StartsWith("GET&https%3A%2F%2Fapi.twitter.com%2Fusers%2Flookup.xml&oauth_consumer_key%3Dsample-twitter-key%26oauth_nonce%3D", refused.SignatureBaseString);
                Assert.EndsWith("%26oauth_token%3Dat-not-issued%26oauth_version%3D1.0%26user_id%3D1", refused.SignatureBaseString);
                // Base64 can contain '+', '/' and '=', so the header carries the signature
                // percent-encoded.
                Assert.Contains("oauth_signature=\"" + OAuthUtility.UrlEncode(refused.Signature) + "\"", refused.AuthorizationHeader);
                Assert.Equal("oauth_problem=token_rejected", refused.ResponseDataString);
            });
        }
        #endregion

        #region Signature rules
        [Fact]
        public void TheBaseStringSortsAndEncodesEachParameterOnce()
        {
            // Callback and Scope are stored already URL-encoded, so the base string adds a second
            // layer to them.
            GoogleDataRepository data = new GoogleDataRepository { ConsumerKey = "key", ConsumerSecret = "secret", Version = "1.0", SignatureMethod = "HMAC-SHA1",
                Callback = OAuthUtility.UrlEncode("http://127.0.0.1/cb?a=1"), Scope = OAuthUtility.UrlEncode("http://gdata.youtube.com") };
            data.MakeNewRequestParams();
            Uri url = new Uri("https://www.google.com/accounts/OAuthGetRequestToken?scope=" + data.Scope);
            // The method goes in lowercase, but the base string begins with GET, so it is
            // upper-cased.
            string baseString = data.GetOAuthSiguatureBase(url, "get", OAuthTagRenderPhraseEnum.RequestToken);
            // Splitting on '&' gives method, URL and parameter block; unescaping the block and
            // splitting again yields the individual name=value pairs.
            string[] parts = Uri.UnescapeDataString(baseString.Split('&')[2]).Split('&');
            // The order must be ordinal, for example oauth_version before scope because 'o' sorts
            // before 's'.
            Assert.Equal(parts.OrderBy(p => p, StringComparer.Ordinal), parts);
            Assert.Equal(new[] { "oauth_callback", "oauth_consumer_key", "oauth_nonce", "oauth_signature_method", "oauth_timestamp", "oauth_version", "scope" }, parts.Select(p => p.Split('=')[0]));
            // After one unescape the callback is still encoded once, which shows the stored value
            // was not encoded a further time before joining.
            Assert.Contains("oauth_callback=http%3A%2F%2F127.0.0.1%2Fcb%3Fa%3D1", parts);
            Assert.StartsWith("GET&https%3A%2F%2Fwww.google.com%2Faccounts%2FOAuthGetRequestToken&", baseString);

            data.PrepareRequestSignature(url, "GET", OAuthTagRenderPhraseEnum.RequestToken);
            // The key is the consumer secret, then '&', then an empty token secret, because no
            // token exists yet at the request-token step.
            using (HMACSHA1 hmac = new HMACSHA1(Encoding.ASCII.GetBytes("secret&")))
                Assert.Equal(Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString))), data.Signature);
            string header = data.RenderOAuthAuthorizationHeaderForRequestToken();
            // Scope is signed but travels in the query, so the header must not repeat it.
            Assert.DoesNotContain("scope", header);
            Assert.Contains("oauth_signature=\"" + OAuthUtility.UrlEncode(data.Signature) + "\"", header);
        }

        /// <summary>
        /// Returns lowercase hex, two digits per byte, so every result is 32 characters.
        /// </summary>
        internal static string Md5(string Text)
        {
            using (MD5 md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(Text)).Select(b => b.ToString("x2")));
        }

        [Fact]
        public void FlickrUrlsCarryTheMd5OfTheirSortedParameters()
        {
            FlickrDataRepository flickr = new FlickrDataRepository { ConsumerKey = "k", ConsumerSecret = "s", Frob = "f", Token = "t" };
            // The signed text is the secret followed by each name and value, in name order with no
            // separators, for example "s" + "api_key" + "k" + "method" + ...; api_sig itself is
            // left out.
            Assert.Equal("http://api.flickr.com/services/rest/?method=flickr.auth.getFrob&api_key=k&api_sig=" + Md5("sapi_keykmethodflickr.auth.getFrob"), flickr.BuildRequestUrlForRequestToken());
            Assert.Equal("http://api.flickr.com/services/rest/?method=flickr.auth.getToken&api_key=k&frob=f&api_sig=" + Md5("sapi_keykfrobfmethodflickr.auth.getToken"), flickr.BuildRequestUrlForRequestAccessToken());
            Assert.Equal("http://api.flickr.com/services/rest/?method=flickr.test.login&api_key=k&auth_token=t&api_sig=" + Md5("sapi_keykauth_tokentmethodflickr.test.login"), flickr.BuildRequestUrlForPerformRequest("flickr.test.login"));
            foreach (var permission in new[] { Tuple.Create(FlickrRequestPermissionEnum.Read, "read"), Tuple.Create(FlickrRequestPermissionEnum.ReadWrite, "write"), Tuple.Create(FlickrRequestPermissionEnum.ReadWriteDelete, "delete") })
            {
                flickr.Permission = permission.Item1;
                // Each permission value maps to one perms word; ReadWriteDelete becomes "delete".
                Assert.Equal("http://www.flickr.com/services/auth/?api_key=k&perms=" + permission.Item2 + "&frob=f&api_sig=" + Md5("sapi_keykfrobfperms" + permission.Item2), flickr.BuildRequestUrlForConsentRequest());
            }
        }
        #endregion

        #region Network service
        [Fact]
        public void TheNetworkServiceAnswersSyncAndAsync()
        {
            OAuth.OAuthNetworkService service = new OAuth.OAuthNetworkService();
            Dictionary<string, string> headers = new Dictionary<string, string> { { "Authorization", "OAuth oauth_consumer_key=\"k\",oauth_signature=\"s\"" } };
            // A successful synchronous call returns the body bytes, while a 401 becomes an
            // OAuthNetworkException that carries the status.
            Assert.StartsWith("oauth_token=rt", Encoding.UTF8.GetString(service.MakeHttpRequest("POST", "https://api.twitter.com/oauth/request_token", headers, null)));
            OAuthNetworkException refused = Assert.Throws<OAuthNetworkException>(() => service.MakeHttpRequest("GET", "https://graph.facebook.com/me?access_token=none", new Dictionary<string, string>(), null));
            Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);

            List<OAuth.OAuthHttpRequestEventArgs> answers = new List<OAuth.OAuthHttpRequestEventArgs>();
            // Completions arrive on other threads, possibly at the same time, hence the lock
            // around the list.
            service.HttpRequestCompleted += (sender, e) => { lock (answers) answers.Add(e); };
            service.MakeHttpRequestAsync("POST", "https://api.twitter.com/oauth/request_token", headers, Encoding.UTF8.GetBytes("x=1"));
            service.MakeHttpRequestAsync("GET", "https://graph.facebook.com/me?access_token=none", new Dictionary<string, string>(), null);
            // Polls for up to 100 × 100 ms = 10 s; arrival order is not fixed, so the checks use
            // Contains rather than an index.
            for (int i = 0; i < 100 && answers.Count < 2; i++) Thread.Sleep(100);
            Assert.Contains(answers, e => e.HttpState == HttpStatusCode.OK && Encoding.UTF8.GetString(e.ResponseData).StartsWith("oauth_token=rt"));
            // For an error status the body arrives as the HttpErrorResponseData string.
            Assert.Contains(answers, e => e.HttpState == HttpStatusCode.Unauthorized && e.HttpErrorResponseData == "oauth_problem=token_rejected");

            // A connection that can't be made: an OAuthException, or an answer of the generic kind.
            Assert.IsType<WebException>(Assert.Throws<OAuthException>(() => service.MakeHttpRequest("GET", "http://127.0.0.1:1/", headers, null)).InnerException);
            answers.Clear();
            service.MakeHttpRequestAsync("POST", "http://127.0.0.1:1/", headers, Encoding.UTF8.GetBytes("x=1"));
            service.MakeHttpRequestAsync("GET", "http://127.0.0.1:1/", headers, null);
            for (int i = 0; i < 100 && answers.Count < 2; i++) Thread.Sleep(100);
            // The asynchronous path does not throw: both the GET and the POST report NotFound with
            // no response data.
            Assert.Equal(2, answers.Count(e => e.HttpState == HttpStatusCode.NotFound && e.ResponseData == null));
        }
        #endregion
    }
}
