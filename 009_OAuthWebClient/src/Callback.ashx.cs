/*
 * An HTTP handler that answers each request by writing back its raw URL, HTML-encoded, as the
 * response body.
 */
using System.Web;
using System.Web.SessionState;

namespace OAuth.WebClient
{
    public class OAuthVerifier : IHttpHandler, IRequiresSessionState
    {
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        public void ProcessRequest(HttpContext context)
        {
            context.Response.Write(HttpUtility.HtmlEncode(context.Request.RawUrl));
        }
    }
}
