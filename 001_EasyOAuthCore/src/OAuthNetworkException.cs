/*
 * Exception for a failed HTTP exchange that keeps the requested URL, the status code, the response
 * body as text and, optionally, the OAuth header sent. The four-argument constructor chains to the
 * five-argument one with a null header. Its properties have public setters.
 */
using System.Net;

namespace EasyOAuth.Core
{
    /// <summary>
    /// WebException or HttpException
    /// </summary>
    public class OAuthNetworkException : OAuthException
    {
        public string Url { get; set; }
        public HttpStatusCode StatusCode { get; set; }
        public string ResponseDataString { get; set; }
        public string OAuthHeader { get; set; }

        public OAuthNetworkException(string Message, string Url, HttpStatusCode StatusCode, string ResponseDataString)
            : this(Message, Url, StatusCode, ResponseDataString, null)
        {
        }

        public OAuthNetworkException(string Message, string Url, HttpStatusCode StatusCode, string ResponseDataString, string OAuthHeader)
            : base(Message)
        {
            this.Url = Url;
            this.StatusCode = StatusCode;
            this.ResponseDataString = ResponseDataString;
            this.OAuthHeader = OAuthHeader;
        }
    }
}
