/*
 * Exception for a rejected request that keeps what is needed to diagnose signing: the
 * Authorization header sent, the signature base string, the signature and the response body. Both
 * constructors set the same four read-only properties. The web v2.0 client throws it with all four
 * empty when the state does not match.
 */
using System;

namespace EasyOAuth.Core
{
    /// <summary>
    /// Client not have authorized to call api.   - HTTP Error 401
    /// </summary>
    public class OAuthUnauthorizedException : OAuthException
    {
        public string SignatureBaseString { get; private set; }
        public string Signature { get; private set; }
        public string AuthorizationHeader { get; private set; }
        public string ResponseDataString { get; private set; }

        /// <summary>
        /// The arguments go header, base string, signature, response. All are strings, so swapping
        /// two of them still compiles.
        /// </summary>
        public OAuthUnauthorizedException(string Message, string AuthorizationHeader, string SignatureBaseString, string Signature, string ResponseDataString)
            : base(Message)
        {
            this.AuthorizationHeader = AuthorizationHeader;
            this.Signature = Signature;
            this.SignatureBaseString = SignatureBaseString;
            this.ResponseDataString = ResponseDataString;
        }

        public OAuthUnauthorizedException(string Message, string AuthorizationHeader, string SignatureBaseString, string Signature, string ResponseDataString, Exception InnerException)
            : base(Message, InnerException)
        {
            this.AuthorizationHeader = AuthorizationHeader;
            this.Signature = Signature;
            this.SignatureBaseString = SignatureBaseString;
            this.ResponseDataString = ResponseDataString;
        }
    }
}
