/*
 * Takes EasyOAuth's desktop and web clients, their factories and the network service through whole
 * sign-ins and API calls against StandIn. Desktop sign-ins run inside StandIn.WithConsent, which
 * takes the call that opens the consent dialog and a function that, given the form, prepares a PIN
 * or final browser URL and returns the action to perform on the form. Web sign-ins capture
 * BeginAuthentication's redirect, follow it through consent, and feed the callback's query values
 * to EndAuthentication. Helpers for each flow are shared by several tests, so a change to them
 * affects every provider listed in the theories.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using EasyOAuth.Core;
using EasyOAuth.DesktopConsent;
using EasyOAuth.Providers;
using Xunit;
using Desktop = EasyOAuth.Providers.Desktop;
using Web = EasyOAuth.Providers.Web;

namespace Security.Tests
{
    /// <summary>
    /// The sign-in, profile and API jobs of 001-003 against the provider stand-in.
    /// </summary>
    public class SignInJobTests
    {
        public SignInJobTests()
        {
            // xUnit builds a new instance for each test, so this runs before every test in the
            // class.
            StandIn.KeepAppConfig();
        }

        #region Desktop OAuth 1.0
        private static void SignInWithPin(OAuthDesktopClientV1 Client, Action SignIn = null)
        {
            // SignIn defaults to the client's own VerifyAuthentication; a desktop context's
            // Authenticate can be passed to go through OAuthDesktopContext instead.
            StandIn.WithConsent(SignIn ?? Client.VerifyAuthentication, form =>
            {
                // The PIN is looked up from the verifier URL and the client's current request
                // token while the dialog is still open, before the action is returned.
                string pin = StandIn.Pin(Client.ServiceProvider.VerifierUrl, Client.Token);
                // The returned action types the PIN into the form and presses authorize, which
                // finishes the exchange.
                return () => StandIn.TypeAndAuthorize(form, pin);
            });
        }

        [Theory]
        [InlineData(typeof(Desktop.TwitterClient))]
        [InlineData(typeof(Desktop.YahooClient))]
        [InlineData(typeof(Desktop.LinkedInClient))]
        [InlineData(typeof(Desktop.DropBoxClient))]
        [InlineData(typeof(Desktop.PlurkClient))]
        [InlineData(typeof(Desktop.GoogleClient))]
        public void DesktopV1SignInWithThePinThenLoadsTheProfile(Type ClientType)
        {
            // The Google client needs a scope, so it is built through the factory with a third
            // argument; the others take key and secret by reflection.
            OAuthDesktopClientV1 client = ClientType == typeof(Desktop.GoogleClient)
                ? OAuthDesktopProviderFactory.CreateOAuthClient<Desktop.GoogleClient>("key", "secret", "https://www.googleapis.com/auth/userinfo.email")
                : (OAuthDesktopClientV1)Activator.CreateInstance(ClientType, "key", "secret");
            SignInWithPin(client);
            Assert.StartsWith("at", client.Token);
            Assert.False(string.IsNullOrEmpty(client.TokenSecret));

            string raw = null;
            // The raw answer from ProfileRequested is kept to show that the parsed id really came
            // from it.
            client.ProfileRequested += (sender, e) => raw = e.ProfileData;
            NameValueCollection profile = client.LoadProfile();
            Assert.False(string.IsNullOrEmpty(profile["id"]));
            Assert.Contains("Jane", profile["name"]);
            Assert.Contains(profile["id"], raw);
        }

        [Fact]
        public void DesktopV1KeepsWhatTheAccessTokenAnswerCarries()
        {
            Desktop.TwitterClient twitter = new Desktop.TwitterClient("key", "secret");
            SignInWithPin(twitter);
            // Twitter's access-token answer carries the user id and screen name, and the client
            // keeps both.
            Assert.False(string.IsNullOrEmpty(twitter.UserID));
            Assert.Equal("Jane", twitter.ScreenName);

            Desktop.YahooClient yahoo = new Desktop.YahooClient("key", "secret");
            SignInWithPin(yahoo);
            Assert.StartsWith("sh", yahoo.SessionHandle);
            Assert.False(string.IsNullOrEmpty(yahoo.YahooUserGuid));
            // The ranges allow a minute or an hour either side: the access token lasts about an
            // hour and the session handle about a day.
            Assert.InRange(yahoo.ExpireDate, DateTime.Now.AddMinutes(59), DateTime.Now.AddMinutes(61));
            Assert.InRange(yahoo.SessionHandleExpireDate, DateTime.Now.AddHours(23), DateTime.Now.AddHours(25));
            // The date is stamped at the exchange, so it falls within the last minute.
            Assert.InRange(yahoo.ObtainAccessTokenDate, DateTime.Now.AddMinutes(-1), DateTime.Now);
        }

        [Fact]
        public void DesktopV1CancelIsUnauthorizedAndAnEmptyPinKeepsTheDialogOpen()
        {
            Desktop.TwitterClient client = new Desktop.TwitterClient("key", "secret");
            bool stillOpen = false;
            // This form action arranges a close and a cancel instead of authorizing, so
            // VerifyAuthentication ends as unauthorized.
            Assert.Throws<OAuthUnauthorizedException>(() => StandIn.WithConsent(client.VerifyAuthentication, form => () =>
            {
                // The empty PIN's message box is modal: close it from a timer on this thread.
                System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 300 };
                closer.Tick += (s, e) =>
                {
                    closer.Stop();
                    // Every open form except the consent form is closed, which removes the
                    // empty-PIN message box.
                    foreach (Form other in Application.OpenForms.Cast<Form>().Where(f => f != form).ToList())
                        other.Close();
                    // Visibility is read before Cancel: a consent form still showing proves the
                    // empty PIN did not close it.
                    stillOpen = form.Visible;
                    ((Button)form.Controls.Find("cmdCancel", true)[0]).PerformClick();
                };
                closer.Start();
                StandIn.TypeAndAuthorize(form, "");
            }));
            Assert.True(stillOpen);
            // Cancel stops before any exchange, so the client still holds its request token.
            Assert.StartsWith("rt", client.Token);
        }
        #endregion

        #region Desktop OAuth 2.0
        /// <summary>A form value with the characters that delimit a form, and the stand-in's echo of it.</summary>
        private const string Message = "fish & chips = 1+1";
        /// <summary>
        /// Message contains '&amp;', '=', '+' and spaces, which would split or change the form if
        /// they were not encoded; Posted is the JSON echo the feed endpoint returns.
        /// </summary>
        private const string Posted = "{\"message\": \"" + Message + "\"}";

        private static void SignInWithFinalUrl(OAuthDesktopClientV2 Client, Func<string, string> FinalUrl, Action SignIn = null)
        {
            StandIn.WithConsent(SignIn ?? Client.VerifyAuthentication, form =>
            {
                // VerifierUrl is a format string whose two slots take the client id and the scope;
                // opening it gives the URL the browser would finally land on.
                string redirect = StandIn.Open(string.Format(Client.ServiceProvider.VerifierUrl, "key", "email"));
                // FinalUrl lets a test rewrite that landing URL, for example into an error answer,
                // before the form reads FinalBrowserUrl.
                return () => { form.FinalBrowserUrl = FinalUrl(redirect); StandIn.TypeAndAuthorize(form, ""); };
            });
        }

        [Fact]
        public void DesktopV2SignInTakesTheTokenFromTheFinalUrlThenLoadsProfiles()
        {
            foreach (OAuthDesktopClientV2 client in new OAuthDesktopClientV2[] {
                OAuthDesktopProviderFactory.CreateOAuthV2Client<Desktop.FacebookClient>("key", "secret", "email"),
                new Desktop.WindowsLiveClient("key", "secret", "wl.emails") })
            {
                // The landing URL is passed unchanged, with the token in its fragment.
                SignInWithFinalUrl(client, redirect => redirect);
                Assert.StartsWith("bt", client.Token);
                Assert.InRange(client.TokenExpireDate, DateTime.Now.AddMinutes(59), DateTime.Now.AddMinutes(61));
                Assert.Equal("jane.doe@example.com", client.LoadProfile()["email"]);
                Assert.Equal(Posted, System.Text.Encoding.UTF8.GetString(client.Invoke("https://graph.facebook.com/me/feed?fields=message", "POST", new NameValueCollection { { "message", Message } })));
            }

            Desktop.FacebookClient refused = new Desktop.FacebookClient("key", "secret", "email");
            // Cutting the fragment and appending error=access_denied leaves no token, so sign-in
            // throws unauthorized.
            Assert.Throws<OAuthUnauthorizedException>(() => SignInWithFinalUrl(refused, redirect => redirect.Split('#')[0] + "?error=access_denied"));
            // The refused client holds no token, so LoadProfile throws before it sends anything.
            Assert.Equal("ERROR_VALID_ACCESS_TOKEN_IS_REQUIRED", Assert.Throws<OAuthException>(() => refused.LoadProfile()).Message);
        }

        [Fact]
        public void DesktopContextAuthenticatesAVersion1AndAVersion2Client()
        {
            Desktop.DropBoxClient v1 = new Desktop.DropBoxClient("key", "secret");
            OAuthDesktopContext context1 = OAuthDesktopContext.Create(v1);
            SignInWithPin(v1, context1.Authenticate);
            Assert.StartsWith("at", context1.Token);
            // The version 1 context reports MaxValue because no expiry is known for this token.
            Assert.Equal(DateTime.MaxValue, context1.ExpireDate);

            Desktop.WindowsLiveClient v2 = new Desktop.WindowsLiveClient("key", "secret", "wl.basic");
            OAuthDesktopContext context2 = OAuthDesktopContext.Create(v2);
            SignInWithFinalUrl(v2, redirect => redirect, context2.Authenticate);
            Assert.StartsWith("bt", context2.Token);
            Assert.True(context2.IsWindowsLiveOAuthProvider);
        }
        #endregion

        #region Web
        private static void SignInOnTheWeb(OAuthWebClientV1 Client)
        {
            // The redirect goes to the authorize page with the request token as its first query
            // value.
            string authorize = StandIn.Redirect(Client.BeginAuthentication);
            Assert.StartsWith(Client.ServiceProvider.VerifierUrl + "?oauth_token=", authorize);
            // Opening the authorize URL follows consent back to the callback, whose query carries
            // the token and the verifier.
            NameValueCollection back = HttpUtility.ParseQueryString(new Uri(StandIn.Open(authorize)).Query);
            Client.EndAuthentication(back["oauth_verifier"], back["oauth_token"], null);
        }

        [Theory]
        [InlineData(typeof(Web.TwitterClient))]
        [InlineData(typeof(Web.YahooClient))]
        [InlineData(typeof(Web.LinkedInClient))]
        [InlineData(typeof(Web.DropBoxClient))]
        [InlineData(typeof(Web.PlurkClient))]
        [InlineData(typeof(Web.GoogleClient))]
        public void WebV1SignInThenLoadsTheProfile(Type ClientType)
        {
            // As on the desktop, the Google client alone needs a scope.
            OAuthWebClientV1 client = ClientType == typeof(Web.GoogleClient)
                ? new Web.GoogleClient("http://127.0.0.1:8005/OAuthVerify.ashx", "key", "secret", "https://www.googleapis.com/auth/userinfo.email")
                : (OAuthWebClientV1)Activator.CreateInstance(ClientType, "http://127.0.0.1:8005/OAuthVerify.ashx", "key", "secret");
            SignInOnTheWeb(client);
            Assert.StartsWith("at", client.Token);
            if (client is Web.YahooClient)
                Assert.InRange(((Web.YahooClient)client).ExpireDate, DateTime.Now.AddMinutes(59), DateTime.Now.AddMinutes(61));
            NameValueCollection profile = client.LoadProfile();
            Assert.False(string.IsNullOrEmpty(profile["id"]));
            Assert.Contains("Jane", profile["name"]);
        }

        [Theory]
        [InlineData("facebook")]
        [InlineData("windowslive")]
        public void WebV2SignInTakesTheTokenFromAQueryOrAJsonAnswer(string ConfigurationName)
        {
            // The configuration name picks both the client type and its settings.
            OAuthWebClientV2 client = OAuthWebFactory.CreateProviderForOAuthV2(ConfigurationName);
            string back = StandIn.Open(StandIn.Redirect(client.BeginAuthentication));
            Assert.StartsWith("http://127.0.0.1:8005/OAuthVerify.ashx?code=", back);
            // EndAuthentication runs with the callback as the current request; the cookie check at
            // the end of this test shows that request's cookies take part in the state comparison.
            StandIn.Redirect(() => client.EndAuthentication(HttpUtility.ParseQueryString(new Uri(back).Query)["code"]), back);
            Assert.StartsWith("bt", client.Token);
            Assert.Equal("jane.doe@example.com", client.LoadProfile()["email"]);
            Assert.Equal(Posted, System.Text.Encoding.UTF8.GetString(client.Invoke("https://graph.facebook.com/me/feed?fields=message", "POST", new NameValueCollection { { "message", Message } })));

            // A callback that another browser opens (without this browser's state) is refused.
            back = StandIn.Open(StandIn.Redirect(client.BeginAuthentication));
            // Clearing the cookies removes what BeginAuthentication left in this browser, as if a
            // different browser had opened the callback.
            StandIn.Cookies.Clear();
            OAuthUnauthorizedException refused = Assert.Throws<OAuthUnauthorizedException>(() => StandIn.Redirect(() => client.EndAuthentication(HttpUtility.ParseQueryString(new Uri(back).Query)["code"]), back));
            Assert.Equal("ERROR_OAUTH_STATE_MISMATCH", refused.Message);
        }

        [Fact]
        public void FacebookProfileWithoutTheEmailScopeHasIdAndName()
        {
            // Built from the configured provider description but asking only for user_about_me, so
            // the profile has no email.
            Web.FacebookClient client = new Web.FacebookClient(OAuthWebFactory.CreateProviderForOAuthV2("facebook").ServiceProvider, "http://127.0.0.1:8005/OAuthVerify.ashx", "key", "secret", "user_about_me");
            string back = StandIn.Open(StandIn.Redirect(client.BeginAuthentication));
            StandIn.Redirect(() => client.EndAuthentication(HttpUtility.ParseQueryString(new Uri(back).Query)["code"]), back);
            NameValueCollection profile = client.LoadProfile();
            Assert.Equal("Jane Doe", profile["name"]);
            Assert.Null(profile["email"]);
        }

        [Fact]
        public void RequestTokenSignsATemplateScopeOnceAndTheCallbackComesBackWhole()
        {
            // The callback has a query of its own with '&', so it must come back whole rather than
            // cut at the first '&'.
            string callback = "http://127.0.0.1:8005/OAuthVerify.ashx?site=a&lang=en";
            // The request-token URL holds a {0} slot that the scope fills.
            Web.YahooClient client = new Web.YahooClient(new OAuthV1ServiceProviderDescription(typeof(Web.YahooClient), OAuthSignatureMethods.HMACSHA1,
                "https://www.google.com/accounts/OAuthGetRequestToken?scope={0}", "https://www.google.com/accounts/OAuthAuthorizeToken",
                "https://www.google.com/accounts/OAuthGetAccessToken", null), callback, "key", "secret", "http://gdata.youtube.com");
            string authorize = StandIn.Redirect(client.BeginAuthentication);
            // The scope must appear exactly once: filled into the URL, not added again as a
            // separate parameter.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(client.LastOAuthBaseString, "scope%3D"));
            // The scope is encoded twice in the base string, once in the URL and once in the
            // parameter block, so ':' becomes %3A and then %253A.
            Assert.Contains("%26scope%3Dhttp%253A%252F%252Fgdata.youtube.com", client.LastOAuthBaseString);
            // Consent returns to the whole callback, both of its own parameters included, with
            // oauth_token appended after them.
            Assert.StartsWith(callback + "&oauth_token=", StandIn.Open(authorize));
        }

        [Fact]
        public void GoogleClientsBuiltFromADescriptionSignTheirScope()
        {
            const string scope = "https://www.googleapis.com/auth/userinfo.email";
            // Built from a GoogleServiceProvider description instead of through the factory.
            Desktop.GoogleClient desktop = new Desktop.GoogleClient(new EasyOAuth.Providers.ServiceProviders.GoogleServiceProvider(scope), "key", "secret", scope);
            SignInWithPin(desktop);
            Web.GoogleClient web = new Web.GoogleClient(new EasyOAuth.Providers.ServiceProviders.GoogleServiceProvider(scope), "http://127.0.0.1:8005/OAuthVerify.ashx", "key", "secret", scope);
            SignInOnTheWeb(web);
            foreach (OAuthWebClientV1 client in new OAuthWebClientV1[] { desktop, web })
            {
                Assert.StartsWith("at", client.Token);
                // Encoding the scope twice reproduces the two layers the base string applies.
                Assert.Contains("%26scope%3D" + OAuthUtility.UrlEncode(OAuthUtility.UrlEncode(scope)), client.LastOAuthBaseString);
            }
        }

        [Fact]
        public void PlurkInvokesSignedGetAndPost()
        {
            Web.PlurkClient client = new Web.PlurkClient("http://127.0.0.1:8005/OAuthVerify.ashx", "key", "secret");
            SignInOnTheWeb(client);
            Desktop.PlurkClient desktop = new Desktop.PlurkClient("key", "secret");
            SignInWithPin(desktop);
            // GetPlurks is a signed GET; PostPlurk below is a signed POST with content and
            // qualifier as form fields.
            Assert.Contains("\"plurks\"", desktop.GetPlurks());
            Assert.Contains("\"content\": \"" + Message + "\"", desktop.PostPlurk(Message, "says"));
            // The form's parameters are signed, encoded once, in their place among the others.
            Assert.Contains("&content%3Dfish%2520%2526%2520chips%2520%253D%25201%252B1%26oauth_consumer_key%3D", desktop.LastOAuthBaseString);
            // qualifier sorts after every oauth_ name, so it closes the base string.
            Assert.EndsWith("%26qualifier%3Dsays", desktop.LastOAuthBaseString);
        }
        #endregion

        #region Factories
        [Fact]
        public void FactoriesBuildClientsFromConfigurationByName()
        {
            OAuthWebClientV1 web1 = OAuthWebFactory.CreateProviderForOAuthV1("twitter");
            Assert.IsType<Web.TwitterClient>(web1);
            // The request-token URL comes from the configuration entry named twitter.
            Assert.Equal("https://api.twitter.com/oauth/request_token", web1.ServiceProvider.RequestTokenUrl);
            Assert.IsType<Web.FacebookClient>(OAuthWebFactory.CreateProviderForOAuthV2("facebook"));

            OAuthDesktopClientV1 desktop1 = OAuthDesktopFactory.CreateProviderForOAuthV1("twitterdesktop");
            // The profile URL keeps a {0} slot for the user id.
            Assert.Equal("https://api.twitter.com/users/lookup.xml?user_id={0}", desktop1.ServiceProvider.ObtainProfileUrl);
            OAuthDesktopClientV2 desktop2 = OAuthDesktopFactory.CreateProviderForOAuthV2("facebookdesktop");
            Assert.IsType<Desktop.FacebookClient>(desktop2);
            Assert.StartsWith("https://graph.facebook.com/oauth/authorize", desktop2.ServiceProvider.VerifierUrl);

            Assert.IsType<Web.TwitterClient>(OAuthWebProviderFactory.CreateOAuthClient<Web.TwitterClient>("twitter"));
            Assert.IsType<Web.FacebookClient>(OAuthWebProviderFactory.CreateOAuthV2Client<Web.FacebookClient>("facebook"));
            Assert.IsType<Desktop.TwitterClient>(OAuthDesktopProviderFactory.CreateOAuthClient<Desktop.TwitterClient>("twitterdesktop"));
            Assert.IsType<Desktop.FacebookClient>(OAuthDesktopProviderFactory.CreateOAuthV2Client<Desktop.FacebookClient>("facebookdesktop"));

            // An unknown name gives null from each factory instead of throwing.
            Assert.Null(OAuthWebFactory.CreateProviderForOAuthV1("nobody"));
            Assert.Null(OAuthDesktopFactory.CreateProviderForOAuthV2("nobody"));
            Assert.Null(OAuthWebProviderFactory.CreateOAuthV2Client<Web.FacebookClient>("nobody"));
            Assert.Null(OAuthDesktopProviderFactory.CreateOAuthClient<Desktop.TwitterClient>("nobody"));
        }
        #endregion

        #region Network service
        [Fact]
        public void NetworkServiceSendsGetDataInTheQueryAndTurnsErrorsIntoExceptions()
        {
            OAuthNetworkException error = Assert.Throws<OAuthNetworkException>(() => new OAuthNetworkService().MakeHttpRequest(
                "GET", "http://api.twitter.com/oauth/authorize", null, System.Text.Encoding.UTF8.GetBytes("oauth_token=unknown")));
            Assert.Equal(System.Net.HttpStatusCode.Unauthorized, error.StatusCode);
            // For GET the body bytes are moved into the query string, as the exception's Url
            // shows.
            Assert.Equal("http://api.twitter.com/oauth/authorize?oauth_token=unknown", error.Url);
            Assert.Equal("oauth_problem=token_rejected", error.ResponseDataString);

            OAuthHttpRequestEventArgs completed = null;
            // The event is Reset before each reuse so that an earlier Set cannot satisfy the next
            // ten-second wait.
            ManualResetEvent done = new ManualResetEvent(false);
            OAuthNetworkService service = new OAuthNetworkService();
            service.HttpRequestCompleted += (sender, e) => { completed = e; done.Set(); };
            service.MakeHttpRequestAsync("GET", "http://api.twitter.com/oauth/authorize?oauth_token=unknown", new System.Collections.Generic.Dictionary<string, string>(), null);
            Assert.True(done.WaitOne(10000));
            Assert.Equal(System.Net.HttpStatusCode.Unauthorized, completed.HttpState);
            Assert.Equal("oauth_problem=token_rejected", completed.HttpErrorResponseData);

            // GET data goes into the query; a connection that can't be made is reported, for GET and POST.
            done.Reset();
            service.MakeHttpRequestAsync("GET", "http://api.flickr.com/services/rest/", new System.Collections.Generic.Dictionary<string, string>(), System.Text.Encoding.UTF8.GetBytes("method=flickr.auth.getFrob&api_key=k&api_sig=s"));
            Assert.True(done.WaitOne(10000));
            // The getFrob data sent as GET reached the endpoint as a query, so the answer is the
            // ok response carrying a frob.
            Assert.StartsWith("<rsp stat=\"ok\"><frob>", System.Text.Encoding.UTF8.GetString(completed.ResponseData));
            foreach (string method in new[] { "GET", "POST" })
            {
                done.Reset();
                service.MakeHttpRequestAsync(method, "http://127.0.0.1:1/", new System.Collections.Generic.Dictionary<string, string>(), System.Text.Encoding.UTF8.GetBytes("x=1"));
                Assert.True(done.WaitOne(10000));
                // An unreachable port is reported as NotFound for both GET and POST, each sent
                // with a body.
                Assert.Equal(System.Net.HttpStatusCode.NotFound, completed.HttpState);
            }
        }
        #endregion
    }
}
