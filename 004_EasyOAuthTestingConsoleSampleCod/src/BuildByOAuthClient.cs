using System;
using EasyOAuth.Core;

namespace EasyOAuth.TestingConsole.SampleCode
{
    /// <summary>
    /// using the OAuthDesktopFactory.
    /// 
    /// </summary>
    internal class BuildByOAuthClient
    {
        /// <summary>
        /// STA is required for the browser-based sign-in, which needs a single-threaded apartment.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            //create a  Facebook oauth instance .
            OAuthDesktopClientV2 client = OAuthDesktopFactory.CreateProviderForOAuthV2("facebook");
                      
            //open web browser . request user authorize app.
            client.VerifyAuthentication();
            
            // Printed only after VerifyAuthentication returns from the user's approval.
            Console.WriteLine("access token=" + client.Token);

            client = null;
            Console.WriteLine("OK");
            // Keeps the window open until Enter is pressed.
            Console.ReadLine();

        }
    }
}
