/*
 * Exercises the web utility library inside in-process web requests built by StandIn.Redirect.
 * StandIn shares one session object and one cookie jar across calls, so a context created in one
 * request can be found in the next. Authorize runs a begin step, opens the authorize URL, and
 * checks that the answer points back to the callback. The test then finishes sign-in in a request
 * made to that callback URL. The tests cover a context kept in the session, one rebuilt from the
 * cookie, one kept in a database in a separate application domain, the verify handler's output and
 * forms authentication.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using EasyOAuth.Core;
using EasyOAuth.WebUtility;
using Xunit;
using Web = EasyOAuth.Providers.Web;

namespace Security.Tests
{
    /// <summary>
    /// 006 in test web requests, with the provider stand-in and the SQL Server stand-in.
    /// </summary>
    public class WebUtilityTests
    {
        /// <summary>
        /// The callback the clients register; the authorize page must redirect back here.
        /// </summary>
        private const string Callback = "http://127.0.0.1:8005/OAuthVerify.ashx";

        public WebUtilityTests()
        {
            // xUnit makes a new instance for each test, so every test starts with the
            // configuration system put back.
            StandIn.KeepAppConfig();
        }

        /// <summary>Begins in one request; returns the authorize page's redirect back to the callback.</summary>
        private static string Authorize(Action Begin, string AtAuthorize = "")
        {
            // The begin step's Response.Redirect target is the provider's authorize URL.
            string authorize = StandIn.Redirect(Begin);
            // The authorize page answers with a redirect whose Location is returned.
            string back = StandIn.Open(authorize + AtAuthorize);
            Assert.StartsWith(Callback + "?", back);
            return back;
        }

        #region Session persistence
        [Fact]
        public void SessionContextSignsInAndRedirectsToTheConfiguredPages()
        {
            // Captured so its state can be checked after the request that made it has ended.
            OAuthClientContext context = null;
            string back = Authorize(() =>
            {
                context = OAuthClientContext.Create(new Web.TwitterClient(Callback, "key", "secret"));
                Assert.Same(context, OAuthClientContext.Current);
                context.BeginAuthentication();
            }, "&name=Ann%20Lee");
            // The second request is the callback URL. It finds the context through the shared
            // session and redirects to the configured success page.
            Assert.Equal("/Accepted.aspx", StandIn.Redirect(() => OAuthClientContext.Current.EndAuthenticationWithRedirect(), back));
            Assert.StartsWith("at", context.Token);
            // This OAuth 1.0 token has no expiry, which is reported as DateTime.MaxValue.
            Assert.Equal(DateTime.MaxValue, context.ExpireDate);
            Assert.Equal("Ann Lee", context.UserProfile["name"]);

            // A callback carrying error parameters redirects to the rejection page, and the
            // parameters are kept on the context.
            Assert.Equal("/Rejected.aspx", StandIn.Redirect(() => context.EndAuthenticationWithRedirect(), Callback + "?error=access_denied&error_reason=user_denied"));
            Assert.Equal("user_denied", context.OAuthFailedParams["error_reason"]);

            OAuthClientContext facebook = null;
            back = Authorize(() => { facebook = OAuthClientContext.Create(OAuthWebFactory.CreateProviderForOAuthV2("facebook")); facebook.BeginAuthentication(); });
            StandIn.Redirect(() => facebook.EndAuthentication(), back);
            Assert.StartsWith("bt", facebook.Token);
            // The expiry is about an hour away, with a margin of one minute either side.
            Assert.InRange(facebook.ExpireDate, DateTime.Now.AddMinutes(59), DateTime.Now.AddMinutes(61));
            Assert.Equal("jane.doe@example.com", facebook.UserProfile["email"]);

            // A context built straight from a saved token fetches the profile without a sign-in.
            StandIn.Redirect(() => Assert.Equal("jane.doe@example.com", OAuthClientContext.CreateWithAccessToken(new Web.FacebookClient(Callback, "key", "secret", "email"), facebook.Token).UserProfile["email"]));
        }

        [Fact]
        public void CurrentIsRebuiltFromTheCookieOnceTheSessionIsLost()
        {
            // Clears whatever context earlier tests left in the shared session.
            StandIn.Session.Remove("EasyOAuthWebContext");
            HttpCookie cookie = null;
            StandIn.Redirect(() =>
            {
                OAuthClientContext.Create(OAuthWebFactory.CreateProviderForOAuthV1("twitter"), "twitter");
                cookie = HttpContext.Current.Response.Cookies["EasyOAuthCookie"];
            });
            Assert.Equal("v1", cookie["version"]);
            Assert.Equal("twitter", cookie["configuration"]);
            // With the session lost, only the cookie can lead back to the context.
            StandIn.Session.Remove("EasyOAuthWebContext");

            StandIn.Redirect(() =>
            {
                HttpContext.Current.Request.Cookies.Add(cookie);
                // Current rebuilds a V1 context from the cookie's version and configuration entry.
                OAuthClientContext rebuilt = OAuthClientContext.Current;
                Assert.Equal(EasyOAuth.WebUtility.OAuthVersion.V1, rebuilt.OAuthProviderVersion);
                Assert.Equal("https://api.twitter.com/oauth/request_token", rebuilt.ServiceProviderDescriptV1.RequestTokenUrl);
                // The context is rebuilt once; a second read returns the same object.
                Assert.Same(rebuilt, OAuthClientContext.Current);
            });
        }
        #endregion

        #region Database persistence
        [Fact]
        public void DatabaseContextKeepsItsStateInSqlServer()
        {
            // Runs in its own application domain with WebUtilityDatabase.config, so the database
            // settings apply only there.
            StandIn.InDomain("WebUtilityDatabase.config", () =>
            {
                string key = null;
                StandIn.Redirect(() =>
                {
                    OAuthClientContext.Create(OAuthWebFactory.CreateProviderForOAuthV1("twitter"), "twitter");
                    // The cookie carries the key of the stored row.
                    key = HttpContext.Current.Response.Cookies["EasyOAuthCookie"]["key"];
                    Assert.Equal("twitter", HttpContext.Current.Response.Cookies["EasyOAuthCookie"]["configuration"]);
                    Assert.Equal(EasyOAuth.WebUtility.OAuthVersion.V1, OAuthClientContext.Current.OAuthProviderVersion);
                    OAuthDbStatusProvider.RemoveOAuthStatusSession(key);
                });

                string back = Authorize(() => OAuthClientContext.Create(OAuthWebFactory.CreateProviderForOAuthV2("facebook"), "facebook").BeginAuthentication());
                // The state lives in the database, not in the session.
                Assert.Null(StandIn.Session["EasyOAuthWebContext"]);
                StandIn.Redirect(() =>
                {
                    OAuthClientContext fromRow = OAuthClientContext.Current;
                    // Before the callback is processed, the row has no token.
                    Assert.Null(fromRow.Token);
                    fromRow.EndAuthentication();
                    Assert.StartsWith("bt", fromRow.Token);
                    // A fresh read of Current sees the token, so EndAuthentication wrote it back
                    // to the row.
                    Assert.Equal(fromRow.Token, OAuthClientContext.Current.Token);
                }, back);

                // Another browser from the same address has no context; once the row is removed, neither has this one.
                Dictionary<string, HttpCookie> browser = new Dictionary<string, HttpCookie>(StandIn.Cookies);
                // Empties the jar so the next request carries no cookies at all.
                StandIn.Cookies.Clear();
                StandIn.Redirect(() => Assert.Null(OAuthClientContext.Current));
                foreach (KeyValuePair<string, HttpCookie> cookie in browser)
                    StandIn.Cookies[cookie.Key] = cookie.Value;
                // The check after this expects the key from the first request to also identify the
                // row of the later sign-in.
                OAuthDbStatusProvider.RemoveOAuthStatusSession(key);
                StandIn.Redirect(() => Assert.Null(OAuthClientContext.Current));
            });
        }
        #endregion

        #region Verify handler and forms authentication
        [Fact]
        public void VerifyHandlerRedirectsOrPrintsTheNetworkFailure()
        {
            string back = Authorize(() => OAuthClientContext.Create(new Web.TwitterClient(Callback, "key", "secret")).BeginAuthentication());
            // Keeps the URL up to and including "oauth_verifier=" (15 characters), drops the rest
            // and puts in a verifier of 000000.
            string wrong = back.Substring(0, back.IndexOf("oauth_verifier=") + 15) + "000000";
            // Instead of redirecting, the handler writes the network failure into the page.
            string printed = StandIn.Redirect(() => new OAuthVerifyHandler().ProcessRequest(HttpContext.Current), wrong);
            Assert.Contains("<p>OAuth Network Exception occurred.</p>", printed);
            Assert.Contains("<p>Base String: GET&amp;https%3A%2F%2Fapi.twitter.com%2Foauth%2Faccess_token&amp;", printed);
            Assert.Contains("<p>Response String: oauth_problem=token_rejected</p>", printed);
            Assert.Contains("<p>OAuth Header: ", printed);

            back = Authorize(() => OAuthClientContext.Create(new Web.TwitterClient(Callback, "key", "secret")).BeginAuthentication());
            Assert.Equal("/Accepted.aspx", StandIn.Redirect(() => new OAuthVerifyHandler().ProcessRequest(HttpContext.Current), back));

            // An OAuth 2.0 code with the state of another sign-in is refused on the page.
            back = Authorize(() => OAuthClientContext.Create(OAuthWebFactory.CreateProviderForOAuthV2("facebook")).BeginAuthentication());
            // A second begin gives the context a new state, so the earlier callback's state no
            // longer matches.
            StandIn.Redirect(() => OAuthClientContext.Current.BeginAuthentication());
            printed = StandIn.Redirect(() => new OAuthVerifyHandler().ProcessRequest(HttpContext.Current), back);
            Assert.Contains("<p>OAuth Exception occurred.</p><p>ERROR_OAUTH_STATE_MISMATCH</p>", printed);
        }

        [Fact]
        public void FormsAuthenticationLogsInWithAConfigurationEntry()
        {
            OAuthFormsAuthentication twitter = null;
            string back = Authorize(() => { twitter = OAuthFormsAuthentication.Create("twitter"); twitter.Login(); });
            // Finishes the sign-in in the callback request, and the token ends up in the session's
            // context.
            StandIn.Redirect(twitter.CompleteOAuthProcess, back);
            Assert.StartsWith("at", ((OAuthClientContext)StandIn.Session["EasyOAuthWebContext"]).Token);

            string authorize = StandIn.Redirect(() => OAuthFormsAuthentication.Create("facebook").Login());
            // The authorize URL carries the client id from the configuration entry.
            Assert.StartsWith("https://graph.facebook.com/oauth/authorize?client_id=sample-facebook-id&redirect_uri=", authorize);
            // A name with no configuration entry yields null.
            Assert.Null(OAuthFormsAuthentication.Create("unknown"));
        }
        #endregion
    }
}
