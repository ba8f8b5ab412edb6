using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The console programs, each through its Main in an application domain of its own that reads
    /// the program's own configuration file, as when it is started.
    /// </summary>
    public class ConsoleProgramTests
    {
        /// <summary>Runs inside the program's domain: feeds standard input, drives the dialog.</summary>
        public class ProgramRun : MarshalByRefObject
        {
            /// <summary>
            /// Runs in the program's own domain. Console statics are per domain, so redirecting
            /// them leaves the runner's console alone, and only the output string crosses back.
            /// </summary>
            public string Run(string Program, string Input, string VerifierUrl)
            {
                StringWriter output = new StringWriter();
                Console.SetOut(output);
                Console.SetIn(new StringReader(Input));
                // Main is invoked with an empty argument array, from the test folder that is the
                // domain's ApplicationBase.
                MethodInfo main = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Program)).EntryPoint;
                if (VerifierUrl == null)
                    main.Invoke(null, new object[] { new string[0] });
                else StandIn.WithConsent(() => main.Invoke(null, new object[] { new string[0] }), form =>
                {
                    // The dialog's browser can't show the page: the user opens it elsewhere.
                    string answer = StandIn.Open(VerifierUrl.Contains("{token}") ? VerifierUrl.Replace("{token}", StandIn.LastRequestToken()) : VerifierUrl);
                    // The PIN is the digits of the element with id "pin". A page without it gives
                    // an empty PIN.
                    string pin = Regex.Match(answer, "id=\"pin\">(\\d+)<").Groups[1].Value;
                    // The page is set as the dialog's final URL before the PIN is typed and
                    // authorized.
                    return () => { form.FinalBrowserUrl = answer; StandIn.TypeAndAuthorize(form, pin); };
                });
                return output.ToString();
            }
        }

        /// <summary>
        /// Runs Program's Main in the working folder Work(Program); a VerifierUrl means that the
        /// program opens the consent dialog, and the user approves on that page.
        /// </summary>
        public static string Run(string Program, string Input, string VerifierUrl = null)
        {
            // The current directory is process-wide, so it is set before the domain starts and
            // restored in finally.
            string folder = AppDomain.CurrentDomain.BaseDirectory, current = Environment.CurrentDirectory;
            Environment.CurrentDirectory = Work(Program);
            // ConfigurationFile makes ConfigurationManager in the domain read, for example,
            // "BuildProviderByFactory.exe.config" beside the program.
            AppDomain domain = AppDomain.CreateDomain(Program, null, new AppDomainSetup { ApplicationBase = folder, ConfigurationFile = Path.Combine(folder, Program + ".config") });
            try
            {
                // ProgramRun is a MarshalByRefObject, so the call runs in the new domain.
                ProgramRun run = (ProgramRun)domain.CreateInstanceAndUnwrap(typeof(ProgramRun).Assembly.FullName, typeof(ProgramRun).FullName);
                return run.Run(Program, Input, VerifierUrl);
            }
            finally
            {
                // Unloading drops the program assembly and its statics, so each Run starts fresh,
                // even after Main throws.
                AppDomain.Unload(domain);
                Environment.CurrentDirectory = current;
            }
        }

        private static string Work(string Program)
        {
            // CreateDirectory returns an existing folder, so files such as OAuthAccessTokens.dat
            // outlive a run of the same program.
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "security-tests-" + Program)).FullName;
        }

        #region 004
        [Fact]
        public void BuildProviderByFactorySignsInToGoogleWithThePin()
        {
            string output = Run("BuildProviderByFactory.exe", "\n", "https://www.google.com/accounts/OAuthAuthorizeToken?oauth_token={token}");
            Assert.Matches("^access token=at[0-9a-f]+\r?\nOK\r?\n$", output);
        }

        [Fact]
        public void BuildByOAuthClientSignsInToFacebookFromItsConfiguration()
        {
            string output = Run("BuildByOAuthClient.exe", "\n", "https://graph.facebook.com/oauth/authorize?client_id=sample-facebook-id&redirect_uri=http://www.facebook.com/connect/login_success.html&type=user_agent&display=popup&scope=email");
            Assert.Matches("^access token=bt[0-9a-f]+\r?\nOK\r?\n$", output);
        }
        #endregion

        #region 007 and 010
        private const string GoogleConsent = "https://www.google.com/accounts/OAuthAuthorizeToken?oauth_token={token}";

        [Theory]
        [InlineData("OAuthClient007.exe")]
        [InlineData("OAuthClient010.exe")]
        public void ProgramSignsInOnceThenUsesTheStoredToken(string Program)
        {
            // Without the token file the first run has to sign in through the dialog.
            File.Delete(Path.Combine(Work(Program), "OAuthAccessTokens.dat"));
            Assert.StartsWith("<feed ", Run(Program, "\n", GoogleConsent));
            string stored = File.ReadAllText(Path.Combine(Work(Program), "OAuthAccessTokens.dat"));
            Assert.Contains("provider=\"OAuth.Desktop.GoogleOAuthProvider\"", stored);

            string requestToken = StandIn.LastRequestToken();
            // No VerifierUrl: the second run has to use the stored token. An unchanged last
            // request token shows that no new one was asked for.
            Assert.StartsWith("<feed ", Run(Program, "\n"));
            Assert.Equal(requestToken, StandIn.LastRequestToken());
        }

        [Fact]
        public void ProgramPrintsTheRefusalOfATokenThatWasNotIssued()
        {
            // A stored token with a far expiry, so the program sends it instead of signing in. The
            // provider refuses it because it never issued it.
            File.WriteAllText(Path.Combine(Work("OAuthClient010.exe"), "OAuthAccessTokens.dat"),
                "<tokens><token userID=\"1111\" provider=\"OAuth.Desktop.GoogleOAuthProvider\" providerUserID=\"\" tokenValue=\"at-not-issued\" tokenSecret=\"s\" expireDate=\"9999/12/31 23:59:59\" /></tokens>");
            string[] output = Run("OAuthClient010.exe", "\n").Split('\n');
            Assert.Equal("HTTP 401", output[0].Trim());
            // 27 Base64 characters plus one "=" make 28, the encoding of a 20-byte HMAC-SHA1
            // digest (7 groups of 3 bytes, the last one short).
            Assert.Matches("^Signature: [A-Za-z0-9+/]{27}=", output[1]);
            Assert.StartsWith("base_string:GET&http%3A%2F%2Fgdata.youtube.com%2Ffeeds%2Fapi%2Fvideos%2F&oauth_consumer_key%3Dsample-google-key%26", output[2]);
            Assert.Contains("oauth_token%3Dat-not-issued", output[2]);
            Assert.Equal("Response: oauth_problem=token_rejected", output[3].Trim());
        }

        [Fact]
        public void SignatureTestsPrintTheirSignatures()
        {
            string baseString = "POST&https%3A%2F%2Fapi.twitter.com%2Foauth%2Frequest_token&oauth_callback%3Dhttp%253A%252F%252Flocalhost%253A3005%252Fthe_dance%252Fprocess_callback%253Fservice_provider_id%253D11%26oauth_consumer_key%3DYOUR_CONSUMER_KEY%26oauth_nonce%3DQP70eNmVz8jvdPevU3oJD2AfF7R7odC2XJcn4XlZJqk%26oauth_signature_method%3DHMAC-SHA1%26oauth_timestamp%3D1272323042%26oauth_version%3D1.0";
            string signature;
            // The HMAC-SHA1 key is consumer secret, "&", token secret. With no token yet it ends
            // in "&".
            using (HMACSHA1 hmac = new HMACSHA1(Encoding.ASCII.GetBytes("YOUR_CONSUMER_SECRET&")))
                signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString)));
            // Base64 uses only "+", "/" and "=" outside the unreserved set, so only those are
            // percent-encoded. "\r" is dropped so either line ending matches.
            Assert.Equal("signature: " + signature + "\nencoded s: " + signature.Replace("+", "%2B").Replace("/", "%2F").Replace("=", "%3D") + "\n", Run("SignatureTest007.exe", "\n").Replace("\r", ""));

            // The MD5 covers the shared secret, then each name and value in sorted name order:
            // api_key before method.
            string sig = OAuthFamilyTests.Md5("YOUR_SHARED_SECRETapi_keyYOUR_API_KEYmethodflickr.auth.getFrob");
            Assert.Matches("^" + sig + "\r?\n<rsp stat=\"ok\"><frob>fb[0-9a-f]+</frob></rsp>\r?\n$", Run("SignatureTest010.exe", "\n"));
        }
        #endregion
    }
}
