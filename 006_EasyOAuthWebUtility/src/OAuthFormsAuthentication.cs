/*
 * Wraps an OAuthClientContext behind sign-in calls. Create picks a version 1 or version 2 client
 * from the named configuration, Login starts the provider's sign-in, and CompleteOAuthProcess
 * handles the callback request through EndAuthentication.
 */
using System;
using System.Web;

using System.Net;

using EasyOAuth.Core;
using EasyOAuth.Core.Configuration;

namespace EasyOAuth.WebUtility
{
    public class OAuthFormsAuthentication
    {
        private OAuthClientContext _context = null;

        private OAuthFormsAuthentication()
        { }

        public OAuthFormsAuthentication(OAuthWebClientV1 Client)
            : this()
        { _context = new OAuthClientContext(Client); }

        public OAuthFormsAuthentication(OAuthWebClientV2 Client)
            : this()
        { _context = new OAuthClientContext(Client); }

        /// <summary>
        /// Returns null when the configured type is neither client class. The contexts built here
        /// come from the session-only constructors, so no cookie is written.
        /// </summary>
        public static OAuthFormsAuthentication Create(string ConfigurationName)
        {
            Type t = OAuthConfigurationHelper.GetConfigurationOAuthTypeForWebApplication(ConfigurationName);
            if (t == typeof(OAuthWebClientV1))
                return new OAuthFormsAuthentication(OAuthWebFactory.CreateProviderForOAuthV1(ConfigurationName));
            else if (t == typeof(OAuthWebClientV2))
                return new OAuthFormsAuthentication(OAuthWebFactory.CreateProviderForOAuthV2(ConfigurationName));
            else
                return null;
        }

        public void CompleteOAuthProcess()
        {
            _context.EndAuthentication();
        }

        public void Login()
        {
            _context.BeginAuthentication();
        }

        public void Logout()
        {
        }
    }
}
