using System;
using System.IO;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.SessionState;
using System.Windows.Forms;
using EasyOAuth.DesktopConsent;

// The consent dialog, the stand-in's state and the configuration system are shared by the tests.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    /// <summary>
    /// What a user does in a browser and in the consent dialog, against the provider stand-in that
    /// tests/run.sh starts (the test process has http_proxy pointed at it).
    /// </summary>
    internal static class StandIn
    {
        private static readonly FieldInfo ConfigSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic);
        // A configuration system of the domain's own configuration file, made anew: the one in
        // ConfigurationManager may already be System.Web's when this class is first used.
        private static readonly object AppConfig = Activator.CreateInstance(typeof(ConfigurationManager).Assembly.GetType("System.Configuration.ClientConfigurationSystem"), true);

        /// <summary>
        /// Under Mono, System.Web (HttpUtility, a web request) installs its own configuration
        /// system, which finds no web.config outside a host: each test starts with the test's
        /// App.config put back.
        /// </summary>
        public static void KeepAppConfig()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(HttpRuntime).TypeHandle);
            ConfigSystem.SetValue(null, AppConfig);
        }

        /// <summary>Opens a page without following redirects; returns the Location or the body.</summary>
        public static string Open(string Url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
            request.AllowAutoRedirect = false;
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    return response.Headers["Location"] ?? new StreamReader(response.GetResponseStream()).ReadToEnd();
            }
            catch (WebException error)
            {
                return new StreamReader(error.Response.GetResponseStream()).ReadToEnd();
            }
        }

        /// <summary>The request token that the stand-in issued last, from its log.</summary>
        public static string LastRequestToken()
        {
            string log = Path.Combine(Environment.GetEnvironmentVariable("PROVIDERS_STATE") ?? "/tmp/security-providers", "server.log");
            using (StreamReader reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return Regex.Matches(reader.ReadToEnd(), "request token (\\w+)").Cast<Match>().Last().Groups[1].Value;
        }

        /// <summary>The PIN that the authorize page shows for an "oob" request token.</summary>
        public static string Pin(string VerifierUrl, string RequestToken)
        {
            return Regex.Match(Open(VerifierUrl + "?oauth_token=" + RequestToken), "id=\"pin\">(\\d+)<").Groups[1].Value;
        }

        /// <summary>
        /// Runs Begin inside a web request of its own (to Url, with the session and the cookies
        /// of this domain's browser) and returns where its Response.Redirect points, or else what
        /// it wrote; the test's App.config is put back afterwards.
        /// </summary>
        public static string Redirect(Action Begin, string Url = "http://127.0.0.1:8005/Default.aspx")
        {
            // The application paths that an ASP.NET host would give; Response.Redirect reads them.
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            StringWriter output = new StringWriter();
            // A worker request, as a host makes it, gives the client's address (127.0.0.1).
            HttpContext.Current = new HttpContext(new System.Web.Hosting.SimpleWorkerRequest(new Uri(Url).AbsolutePath.TrimStart('/'), new Uri(Url).Query.TrimStart('?'), output));
            SessionStateUtility.AddHttpSessionStateToContext(HttpContext.Current, Session);
            foreach (HttpCookie cookie in Cookies.Values)
                HttpContext.Current.Request.Cookies.Add(cookie);
            try
            {
                Begin();
                foreach (string name in HttpContext.Current.Response.Cookies.AllKeys)
                    Cookies[name] = HttpContext.Current.Response.Cookies[name];
                HttpContext.Current.Response.Flush();
                return HttpContext.Current.Response.RedirectLocation ?? output.ToString();
            }
            finally
            {
                HttpContext.Current = null;
                KeepAppConfig();
                AppDomain.CurrentDomain.SetData(".appVPath", null);
            }
        }

        /// <summary>The cookies that the browser keeps from the responses of Redirect.</summary>
        public static readonly Dictionary<string, HttpCookie> Cookies = new Dictionary<string, HttpCookie>();

        public static readonly IHttpSessionState Session = new HttpSessionStateContainer("test", new SessionStateItemCollection(),
            new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false);

        private static readonly Dictionary<string, DomainRun> Domains = new Dictionary<string, DomainRun>();

        /// <summary>Runs a body inside its domain; a failure comes back as its text.</summary>
        private class DomainRun : MarshalByRefObject
        {
            public void Run(CrossAppDomainDelegate Body)
            {
                try
                {
                    KeepAppConfig();
                    Body();
                }
                catch (Exception error)
                {
                    throw new Exception(error.ToString());
                }
            }
        }

        /// <summary>
        /// Runs Body in an application domain that reads ConfigFile (in the test folder) as its
        /// configuration, in a working folder of its own.
        /// </summary>
        public static void InDomain(string ConfigFile, CrossAppDomainDelegate Body)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory, work = Path.Combine(Path.GetTempPath(), "security-tests-" + ConfigFile);
            DomainRun domain;
            if (!Domains.TryGetValue(ConfigFile, out domain))
                Domains[ConfigFile] = domain = (DomainRun)AppDomain.CreateDomain(ConfigFile, null, new AppDomainSetup { ApplicationBase = folder, ConfigurationFile = Path.Combine(folder, ConfigFile) })
                    .CreateInstanceAndUnwrap(typeof(DomainRun).Assembly.FullName, typeof(DomainRun).FullName);
            string current = Environment.CurrentDirectory;
            Directory.CreateDirectory(work);
            Environment.CurrentDirectory = work;
            try
            {
                domain.Run(Body);
            }
            finally
            {
                Environment.CurrentDirectory = current;
            }
        }

        /// <summary>
        /// Waits on another thread for the consent dialog that SignIn opens, then runs Act on the
        /// dialog's thread; returns once SignIn has returned.
        /// </summary>
        public static void WithConsent(Action SignIn, Func<AuthorizeConsentForm, Action> Prepare)
        {
            Thread driver = new Thread(() =>
            {
                AuthorizeConsentForm form = null;
                for (int i = 0; i < 200 && form == null; i++, Thread.Sleep(50))
                    form = Application.OpenForms.OfType<AuthorizeConsentForm>().FirstOrDefault(f => f.IsHandleCreated);
                try
                {
                    form.BeginInvoke(Prepare(form));
                }
                catch (Exception error)
                {
                    Console.Error.WriteLine(error);
                    form.BeginInvoke((Action)form.Close);
                }
            });
            driver.Start();
            SignIn();
            driver.Join();
        }

        public static void TypeAndAuthorize(AuthorizeConsentForm Form, string Pin)
        {
            Form.Controls.Find("txtPINCode", true)[0].Text = Pin;
            ((Button)Form.Controls.Find("cmdAuthorize", true)[0]).PerformClick();
        }
    }
}
