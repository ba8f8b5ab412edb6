/*
 * Runs a console OAuth sign-in for one fixed user ID, then makes one signed request and prints the
 * response. If the stored access token for that ID is valid, it is loaded. Otherwise the
 * request-token, verifier and access-token steps run, and the result is stored under that ID.
 * Failures are reported by exception type, and the program waits for Enter before exiting.
 */
using System;
using System.Diagnostics;
using OAuth;
using EasyOAuth.Core;
using System.Security.Cryptography;
namespace OAuthClient
{
    class Program
    {

        [STAThread]
        public static void Main(string[] args)
        {
            OAuthContext ctx= new OAuthContext(); 

            string targetUserID = "1111";
            
            try
            {
                if (!ctx.IsAccessTokenValid(targetUserID))
                {

                    // These follow the OAuth 1.0 order of request token, then user-granted
                    // verifier, then access token, so they must not be reordered.
                    ctx.ObtainRequestToken();
                    ctx.ObtainVerifier();
                    ctx.ObtainAccessToken();
                    ctx.PersistAccessToken(targetUserID);

                }
                else
                {
                    ctx.LoadAccessToken(targetUserID);
                }

                string response = ctx.Provider.PerformRequest("http://gdata.youtube.com/feeds/api/videos/");
                Console.WriteLine(response);
            }
            catch (OAuthUnauthorizedException ex)
            {
                // Printing the signature and its base string lets a 401 be traced to a signing
                // mismatch.
                Console.WriteLine("HTTP 401");
                Console.WriteLine("Signature: " + ex.Signature);
                Console.WriteLine("base_string:" + ex.SignatureBaseString);
                Console.WriteLine("Response: " + ex.ResponseDataString);
            }
            catch (OAuthNetworkException ex)
            {
                Console.WriteLine("Network Problem");
                Console.WriteLine("Response: " + ex.ResponseDataString);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
            }
            finally
            {
                ctx = null;
            }

            // Keeps the console open until Enter is pressed.
            Console.ReadLine();
        }
    }
}
