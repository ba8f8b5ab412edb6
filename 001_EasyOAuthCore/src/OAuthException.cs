/*
 * Base exception for the library, with message-only and message-plus-inner constructors. The
 * derived not-found type adds a fixed message and no extra data.
 */
using System;

namespace EasyOAuth.Core
{
    public class OAuthException : Exception
    {
        public OAuthException(string Message)
            : base(Message)
        { }

        public OAuthException(string Message, Exception InnerException)
            : base(Message, InnerException)
        { }
    }

    public class OAuthProviderConfigurationNotFoundException : OAuthException
    {
        public OAuthProviderConfigurationNotFoundException()
            : base("Provider's Configuration is not found in configuration.")
        { }
    }
}
