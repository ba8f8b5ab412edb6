/*
 * Exception for an absent configuration value. It carries an OAuthMissingConfigurationFieldEnum
 * naming the field; both constructors set it, and it is read-only outside the class.
 */
using System;

namespace EasyOAuth.Core
{
    public class OAuthMissingConfigurationException : OAuthException
    {
        public OAuthMissingConfigurationFieldEnum MissingField { get; private set; }

        public OAuthMissingConfigurationException(string Message, OAuthMissingConfigurationFieldEnum MissingField)
            : base(Message)
        {
            this.MissingField = MissingField;
        }

        public OAuthMissingConfigurationException(string Message, OAuthMissingConfigurationFieldEnum MissingField, Exception InnerException)
            : base(Message, InnerException)
        {
            this.MissingField = MissingField;
        }
    }
}
