using System;
using EasyOAuth.Core;
using EasyOAuth.Providers;
using EasyOAuth.Providers.Desktop;

namespace EasyOAuth.TestingConsole.SampleCode
{
    /// <summary>
    /// using the Facade Pattern. (OAuthDesktopProviderFactory or OAuthWebProviderFactory)
    /// 
    /// This is the suggested way for most of people.
    /// 
    /// </summary>
    public class BuildProviderByFactory
    {
        /// <summary>
        /// STA is needed because the sign-in step may host a browser or other COM-based UI, which
        /// requires a single-threaded apartment on the main thread.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            //create a G+ oauth instance .
            GoogleClient client = OAuthDesktopProviderFactory.CreateOAuthClient<GoogleClient>("[consumer key]", "[consumer secret]", "[scope]");

            //open web browser . request user authorize app.
            client.VerifyAuthentication();
            
            // Token is read only after VerifyAuthentication returns, once the user has approved
            // access in the browser.
            Console.WriteLine("access token=" + client.Token);

            client = null;
            Console.WriteLine("OK");
            // Waits for Enter so the console window stays open and the token can be read.
            Console.ReadLine();
        }
    }
}
