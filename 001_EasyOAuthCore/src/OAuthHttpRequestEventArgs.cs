/*
 * Event arguments that carry the outcome of an OAuth HTTP request: the raw response bytes, the
 * HTTP status code, an error message and the error response body as text. Each is a plain
 * read-write property over a private field, and each starts at its type's default value until
 * someone sets it.
 */
using System;
using System.Net;

namespace EasyOAuth.Core
{
    /// <summary>
    /// OAuth HTTP 请求事件
    /// </summary>
    public class OAuthHttpRequestEventArgs
        : EventArgs
    {
        private byte[] _responseData;

        private HttpStatusCode _httpState;

        private string _httpErrorMessage;

        private string _httpErrorResponseData;

        public byte[] ResponseData
        {
            get { return _responseData; }
            set { _responseData = value; }
        }

        public HttpStatusCode HttpState
        {
            get { return _httpState; }
            set { _httpState = value; }
        }

        public string HttpErrorMessage
        {
            get { return _httpErrorMessage; }
            set { _httpErrorMessage = value; }
        }

        public string HttpErrorResponseData
        {
            get { return _httpErrorResponseData; }
            set { _httpErrorResponseData = value; }
        }
    }  
}
