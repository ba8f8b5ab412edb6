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
            FileStream fs = new FileStream(Server.MapPath("/OAuthError.txt"), FileMode.Append, FileAccess.Write);
            StreamWriter wr = new StreamWriter(fs);

            if (Server.GetLastError() is OAuthUnauthorizedException)
            {
                wr.WriteLine("============================");
                wr.WriteLine("Exception : " + Server.GetLastError().GetType().FullName);
                wr.WriteLine("Message: " + (Server.GetLastError() as OAuthUnauthorizedException).Message);
                wr.WriteLine("base string: " + (Server.GetLastError() as OAuthUnauthorizedException).SignatureBaseString);
                wr.WriteLine("signature: " + (Server.GetLastError() as OAuthUnauthorizedException).Signature);
                wr.WriteLine("Authorization Header: " + (Server.GetLastError() as OAuthUnauthorizedException).AuthorizationHeader);
                wr.WriteLine("Response Data : ");
                wr.WriteLine((Server.GetLastError() as OAuthUnauthorizedException).ResponseDataString);
            }
            else if (Server.GetLastError() is OAuthNetworkException)
            {
                wr.WriteLine("============================");
                wr.WriteLine("Exception : " + Server.GetLastError().GetType().FullName);
                wr.WriteLine("Message: " + Server.GetLastError().Message);
                wr.WriteLine("URL: " + (Server.GetLastError() as OAuthNetworkException).Url);
                wr.WriteLine("Response Data : ");
                wr.WriteLine((Server.GetLastError() as OAuthNetworkException).ResponseDataString);
            }
            else
            {
                wr.WriteLine("============================");
                wr.WriteLine("Exception : " + Server.GetLastError().GetType().FullName);
                wr.WriteLine("Message: " + Server.GetLastError().Message);
            }
            wr.Flush();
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
