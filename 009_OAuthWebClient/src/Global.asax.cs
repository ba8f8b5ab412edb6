/*
 * An application class whose only working handler is Application_Error. That handler takes the
 * last server error, unwraps a page's HttpUnhandledException, and appends a report to
 * OAuthError.txt. OAuth exceptions have their extra diagnostic fields logged. Other errors log
 * only their type and message. The other lifecycle handlers are empty.
 */
using System;
using System.IO;
using System.Web;
using System.Web.UI;

using OAuth.Web;
using EasyOAuth.Core;

namespace OAuth.WebClient
{
    public class Global : System.Web.HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {
        }

        protected void Session_Start(object sender, EventArgs e)
        {
        }

        protected void Application_BeginRequest(object sender, EventArgs e)
        {
        }

        protected void Application_AuthenticateRequest(object sender, EventArgs e)
        {

        }

        protected void Application_Error(object sender, EventArgs e)
        {
            // A page wraps what it throws in HttpUnhandledException; the OAuth details are inside.
            Exception error = Server.GetLastError();
            if (error is HttpUnhandledException && error.InnerException != null)
                error = error.InnerException;
            // FileMode.Append creates the file if it is missing and writes at its end, so reports
            // build up across errors. The leading slash makes MapPath resolve against the site
            // root, not the application's own folder.
            FileStream fs = new FileStream(Server.MapPath("/OAuthError.txt"), FileMode.Append, FileAccess.Write);
            StreamWriter wr = new StreamWriter(fs);

            // Each branch writes the same separator and type name first. Unauthorized errors then
            // add message, base string, signature and header, and network errors add the URL and
            // response body.
            if (error is OAuthUnauthorizedException)
            {
                wr.WriteLine("============================");
                wr.WriteLine("Exception : " + error.GetType().FullName);
                wr.WriteLine("Message: " + (error as OAuthUnauthorizedException).Message);
                wr.WriteLine("base string: " + (error as OAuthUnauthorizedException).SignatureBaseString);
                wr.WriteLine("signature: " + (error as OAuthUnauthorizedException).Signature);
                wr.WriteLine("Authorization Header: " + (error as OAuthUnauthorizedException).AuthorizationHeader);
                wr.WriteLine("Response Data : ");
                wr.WriteLine((error as OAuthUnauthorizedException).ResponseDataString);
            }
            else if (error is OAuthNetworkException)
            {
                wr.WriteLine("============================");
                wr.WriteLine("Exception : " + error.GetType().FullName);
                wr.WriteLine("Message: " + error.Message);
                wr.WriteLine("URL: " + (error as OAuthNetworkException).Url);
                wr.WriteLine("Response Data : ");
                wr.WriteLine((error as OAuthNetworkException).ResponseDataString);
            }
            else
            {
                wr.WriteLine("============================");
                wr.WriteLine("Exception : " + error.GetType().FullName);
                wr.WriteLine("Message: " + error.Message);
            }
            wr.Flush();
            // Closing the writer also closes fs, which frees the file for the next error report.
            wr.Close();
        }

        protected void Session_End(object sender, EventArgs e)
        {

        }

        protected void Application_End(object sender, EventArgs e)
        {

        }
    }
}
