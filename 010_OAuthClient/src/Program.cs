/*
 * Runs one request through an OAuth context. It either loads a stored access token or runs the
 * request-token, verifier and access-token steps and then persists the result. It then prints the
 * response the context's provider returns for a feed URL. Unauthorized, network and other
 * exceptions are each caught and printed to the console. The program then waits for Enter before
 * exiting.
 */
using System;
using OAuth;
using EasyOAuth.Core;
using OAuth.Desktop;

namespace OAuthClient
{
    class Program
    {

        [STAThread]
        public static void Main(string[] args)
        {
            OAuthContext context = new OAuthContext("GoogleAccount");

            try
            {

                // The same key string is passed to the validity check, persist and load calls, so
                // all three must be changed together.
                if (!context.IsAccessTokenValid("1111"))
                {
                    // These calls run in this fixed order before the token is persisted.
                    context.ObtainRequestToken();
                    context.ObtainVerifier();
                    context.ObtainAccessToken();
                    context.PersistAccessToken("1111");                                   
                }
                else
                {
                    context.LoadAccessToken("1111");
                }

                System.Console.WriteLine(context.Provider.PerformRequest("http://gdata.youtube.com/feeds/api/videos/"));
            }
            catch (OAuthUnauthorizedException exception)
            {
                System.Console.WriteLine("HTTP 401");
                System.Console.WriteLine("Signature: " + exception.Signature);
                System.Console.WriteLine("base_string:" + exception.SignatureBaseString);
                System.Console.WriteLine("Response: " + exception.ResponseDataString);
               
                
            }
            catch (OAuthNetworkException exception)
            {
                System.Console.WriteLine("Network Problem");
                System.Console.WriteLine("Response: " + exception.ResponseDataString);
                
            }
            catch (Exception exception)
            {
                System.Console.WriteLine(exception.Message);
                System.Console.WriteLine(exception.StackTrace);
                
            }
            finally
            {
                context = null;

            }
            System.Console.ReadLine();
        }
    }
}
