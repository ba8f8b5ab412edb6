using System;
using System.IO;
using System.Reflection;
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
            public string Run(string Program, string Input, string VerifierUrl)
            {
                StringWriter output = new StringWriter();
                Console.SetOut(output);
                Console.SetIn(new StringReader(Input));
                MethodInfo main = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Program)).EntryPoint;
                StandIn.WithConsent(() => main.Invoke(null, new object[] { new string[0] }), form =>
                {
                    // The dialog's browser can't show the page: the user opens it elsewhere.
                    string answer = StandIn.Open(VerifierUrl.Replace("{token}", StandIn.LastRequestToken()));
                    string pin = Regex.Match(answer, "id=\"pin\">(\\d+)<").Groups[1].Value;
                    return () => { form.FinalBrowserUrl = answer; StandIn.TypeAndAuthorize(form, pin); };
                });
                return output.ToString();
            }
        }

        public static string Run(string Program, string Input, string VerifierUrl)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            AppDomain domain = AppDomain.CreateDomain(Program, null, new AppDomainSetup { ApplicationBase = folder, ConfigurationFile = Path.Combine(folder, Program + ".config") });
            try
            {
                ProgramRun run = (ProgramRun)domain.CreateInstanceAndUnwrap(typeof(ProgramRun).Assembly.FullName, typeof(ProgramRun).FullName);
                return run.Run(Program, Input, VerifierUrl);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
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
    }
}
