/*
 * Drives the sample web sites over HTTP the way a browser would. Press loads a page, posts back
 * its hidden ASP.NET fields together with one control's values, and follows redirects through the
 * provider's authorize page until a response has no Location. Open makes each single request. All
 * requests of one Press share one cookie container, so the site's session survives every hop. The
 * tests check the final URL and span text in its body, and some first ask StandIn to have a host
 * refused so the error path is shown.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// A user with a browser on the sites that tests/run.sh serves (site.sh) with the stand-ins.
    /// </summary>
    public class SiteTests
    {
        /// <summary>
        /// Opens Page, presses a control (Press is the posted field list, the page's hidden fields
        /// added) and follows the redirects, adding AtAuthorize to the provider's authorize page.
        /// Returns the last URL and its page.
        /// </summary>
        public static Tuple<string, string> Press(string Page, string Press, string AtAuthorize = "")
        {
            // One container for the whole walk, so the session cookie from the first GET goes with
            // the postback and with every redirect.
            CookieContainer cookies = new CookieContainer();
            // Collects each hidden field whose name starts with two underscores from the first GET
            // and URL-encodes its value. A field that Press sets itself is left out so it is not
            // posted twice: with Press "__EVENTTARGET=cmdLoginByYahoo", the page's own
            // __EVENTTARGET is dropped.
            string form = string.Join("&", Regex.Matches(Open(cookies, Page, null).Item2, "name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\"").Cast<Match>()
                .Where(m => !Press.StartsWith(m.Groups[1].Value + "=")).Select(m => m.Groups[1].Value + "=" + HttpUtility.UrlEncode(m.Groups[2].Value)));
            Tuple<string, string> answer = Open(cookies, Page, form + "&" + Press);
            string url = Page;
            // At most ten hops. The loop stops at the first response without a Location, so a
            // redirect cycle ends after ten requests.
            for (int i = 0; i < 10 && answer.Item1 != null; i++)
            {
                bool leaving = url.StartsWith("http://127.0.0.1") && !answer.Item1.StartsWith("http://127.0.0.1") && answer.Item1.StartsWith("http");
                // Resolves a relative Location against the current URL. AtAuthorize (for example
                // "&deny") is appended only on the leaving hop, so it reaches the authorize page
                // and not the callback.
                url = new Uri(new Uri(url), answer.Item1).ToString() + (leaving ? AtAuthorize : "");
                answer = Open(cookies, url, null);
            }
            return Tuple.Create(url, answer.Item2);
        }

        /// <summary>One request without following redirects: (Location, body).</summary>
        private static Tuple<string, string> Open(CookieContainer Cookies, string Url, string Form)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
            // Press follows redirects itself, so it can see each hop and add AtAuthorize on the
            // right one.
            request.AllowAutoRedirect = false;
            request.CookieContainer = Cookies;
            // An empty WebProxy sends local requests directly; other hosts go through the
            // process's configured proxy.
            if (Url.StartsWith("http://127.0.0.1"))
                request.Proxy = new WebProxy();
            if (Form != null)
            {
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                byte[] data = Encoding.UTF8.GetBytes(Form);
                request.GetRequestStream().Write(data, 0, data.Length);
            }
            HttpWebResponse response;
            // Error statuses throw WebException, but its Response still carries the page, so
            // failure pages are read like any other.
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException error)
            {
                response = (HttpWebResponse)error.Response;
            }
            // Location is null for a response that is not a redirect, and that ends Press's loop.
            using (response)
                return Tuple.Create(response.Headers["Location"], new StreamReader(response.GetResponseStream()).ReadToEnd());
        }

        #region 005
        private const string Sample = "http://127.0.0.1:8005/_default.aspx";

        [Theory]
        [InlineData("Facebook")]
        [InlineData("Google")]
        [InlineData("Yahoo")]
        [InlineData("Twitter")]
        [InlineData("LinkedIn")]
        [InlineData("Dropbox")]
        [InlineData("Plurk")]
        [InlineData("LiveID")]
        public void SampleSignInButtonEndsOnAcceptedWithTheToken(string Provider)
        {
            // An image button is pressed by posting its click coordinates as name.x and name.y.
            Tuple<string, string> end = Press(Sample, "cmdLogonWith" + Provider + ".x=5&cmdLogonWith" + Provider + ".y=5");
            Assert.Equal("http://127.0.0.1:8005/Accepted.aspx", end.Item1);
            Assert.Matches("<span id=\"labelAccessToken\">(at|bt)[0-9a-f]+</span>", end.Item2);
        }

        [Fact]
        public void SampleDenialEndsOnRejectedAndARefusalShowsTheErrorLabels()
        {
            // The flow ends on Rejected.aspx when "&deny" is added at the authorize page.
            Assert.Equal("http://127.0.0.1:8005/Rejected.aspx", Press(Sample, "cmdLogonWithYahoo.x=5&cmdLogonWithYahoo.y=5", "&deny").Item1);

            // Asks for the named host to be refused; the site then stays on its own page and fills
            // the error labels.
            StandIn.Open("http://stand-in/refuse?host=api.twitter.com");
            Tuple<string, string> end = Press(Sample, "cmdLogonWithTwitter.x=5&cmdLogonWithTwitter.y=5");
            Assert.Equal(Sample, end.Item1);
            Assert.Contains("<span id=\"labelError\">ERROR_NETWORK_PROBLEM</span>", end.Item2);
            Assert.Contains("<span id=\"labelResponseText\">oauth_problem=consumer_key_refused</span>", end.Item2);
            // The callback is URL-encoded inside an HTML-encoded header, and only the header's
            // start is matched.
            Assert.Contains("<span id=\"labelOAuthHeader\">OAuth oauth_callback=&quot;http%3A%2F%2F127.0.0.1%3A8005%2FOAuthVerify.ashx&quot;", end.Item2);
        }
        #endregion

        #region 009
        private const string Client = "http://127.0.0.1:8009/Default.aspx";

        [Theory]
        [InlineData("Twitter")]
        [InlineData("Google")]
        [InlineData("Yahoo")]
        [InlineData("Facebook")]
        public void ClientLoginEndsOnResultWithTheToken(string Provider)
        {
            // A link button posts back by naming itself in __EVENTTARGET.
            Tuple<string, string> end = Press(Client, "__EVENTTARGET=cmdLoginBy" + Provider);
            Assert.Equal("http://127.0.0.1:8009/Result.aspx", end.Item1);
            Assert.Matches("<span id=\"labelResultData\">User authorized, token: (at|bt)[0-9a-f]+</span>", end.Item2);
        }

        [Fact]
        public void ClientDenialSaysUnauthorizedAndTheCallbackEchoesItsUrl()
        {
            Tuple<string, string> end = Press(Client, "__EVENTTARGET=cmdLoginByYahoo", "&deny");
            Assert.Equal("http://127.0.0.1:8009/Result.aspx", end.Item1);
            Assert.Contains("<span id=\"labelResultData\">Unauthorized.<br/><br/>?error=access_denied</span>", end.Item2);

            // A direct GET to the callback returns its own path and query, HTML-encoded: & becomes
            // &amp; and ' becomes &#39;.
            Assert.Equal("/Callback.ashx?a=1&amp;b=&#39;x&#39;", Open(new CookieContainer(), "http://127.0.0.1:8009/Callback.ashx?a=1&b='x'", null).Item2);
        }

        [Fact]
        public void ClientAppendsAnErrorThatReachesTheApplicationToTheErrorFile()
        {
            // Climbs four folders from the test binaries to the site's source folder, so it
            // depends on the build output layout.
            string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../009_OAuthWebClient/src/OAuthError.txt");
            // Reads the text before the run so that only what this test appends is checked; a
            // missing file counts as empty.
            string before = File.Exists(log) ? File.ReadAllText(log) : "";
            StandIn.Open("http://stand-in/refuse?host=api.twitter.com&status=503");
            Press(Client, "__EVENTTARGET=cmdLoginByTwitter");
            // Takes just the appended part, which assumes the file only grew.
            string added = File.ReadAllText(log).Substring(before.Length);
            Assert.StartsWith("============================", added);
            Assert.Contains("Exception : EasyOAuth.Core.OAuthNetworkException", added);
        }
        #endregion
    }
}
