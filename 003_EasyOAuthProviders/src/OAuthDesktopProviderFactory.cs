using System;
using System.Collections.Generic;
using System.Linq;
using System.Configuration;
using EasyOAuth.Core;
using EasyOAuth.Core.Configuration;

namespace EasyOAuth.Providers
{
    /// <summary>
    /// Builds desktop clients through reflection, so a type T must have public constructors
    /// matching the argument lists used here: (key, secret), (key, secret, scope), and for v2 (key,
    /// secret, scope).
    /// </summary>
    public class OAuthDesktopProviderFactory
    {
        /// <summary>
        /// Create OAuth v1.0 client from configuration profile in web.config
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="ConfigurationName">Configuration name in web.config under OAuth Section</param>
        /// <returns></returns>
        public static T CreateOAuthClient<T>(string ConfigurationName) where T : OAuthDesktopClientV1
        {
            // Reads the "oauth.configuration" section. If that section is absent, GetSection
            // returns null and the loop below throws NullReferenceException.
            OAuthConfigurationSection oauthConfigSection = ConfigurationManager.GetSection("oauth.configuration") as OAuthConfigurationSection;
            foreach (var item in oauthConfigSection.OAuthV1ClientConfigurations)
            {
                if (item is OAuthV1ConfigurationElement)
                {
                    OAuthV1ConfigurationElement elem = item as OAuthV1ConfigurationElement;
                    // Names are compared exactly and are case-sensitive, and the first match wins,
                    // so a duplicate name later in the list is ignored.
                    if (elem.Name == ConfigurationName)
                    {
                        // An empty scope picks the two-argument constructor. With a scope, T needs
                        // a three-string constructor; otherwise Activator throws
                        // MissingMethodException.
                        if (string.IsNullOrEmpty(elem.Scope))
                            return CreateOAuthClient<T>(elem.ConsumerKey, elem.ConsumerSecret);
                        else
                            return CreateOAuthClient<T>(elem.ConsumerKey, elem.ConsumerSecret,elem.Scope);
                    }
                }
            }

            // No element with this name was found, so null is returned instead of an exception
            // being thrown.
            return null;
        }

        /// <summary>
        /// Create OAuth v1.0 client from ConsumerKey and ConsumerSecret
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="ConsumeKey">Application ID or Consumer Key</param>
        /// <param name="ConsumerSecret">Authentication  key or Consumer Secret</param>
        /// <returns></returns>
        public static T CreateOAuthClient<T>(string ConsumeKey, string ConsumerSecret) where T : OAuthDesktopClientV1
        {
            // Activator chooses the constructor from the runtime argument types. A null key or
            // secret can leave it unable to resolve which constructor to call.
            return (T)Activator.CreateInstance(typeof(T), ConsumeKey, ConsumerSecret);
        }

        /// <summary>
        /// Create OAuth v1.0 client from ConsumerKey and ConsumerSecret and Scope
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="ConsumeKey">Application ID or Consumer Key</param>
        /// <param name="ConsumerSecret">Authentication  key or Consumer Secret</param>
        /// <param name="Scope">List of scope (EasyOAuth1 API scope format is "name=URL;name2=URL"</param>
        /// <returns></returns>
        public static T CreateOAuthClient<T>(string ConsumeKey, string ConsumerSecret, string Scope) where T : OAuthDesktopClientV1
        {
            // The scope follows the "name=URL;name2=URL" form given in the comment above.
            return (T)Activator.CreateInstance(typeof(T), ConsumeKey, ConsumerSecret, Scope);
        }

        /// <summary>
        /// Create OAuth v2.0 client from configuration profile in web.config
        /// </summary>
        /// <typeparam name="T"></typeparam> 
        /// <param name="ConfigurationName">Configuration name in web.config under OAuth Section</param>
        /// <returns></returns>
        public static T CreateOAuthV2Client<T>(string ConfigurationName) where T : OAuthDesktopClientV2
        {
            OAuthConfigurationSection oauthConfigSection = ConfigurationManager.GetSection("oauth.configuration") as OAuthConfigurationSection;
            foreach (var item in oauthConfigSection.OAuthV2ClientConfigurations)
            {
                if (item is OAuthV2ConfigurationElement)
                {
                    OAuthV2ConfigurationElement elem = item as OAuthV2ConfigurationElement;
                    // The first element with an exactly matching name wins, and a later duplicate
                    // is ignored.
                    if (elem.Name == ConfigurationName)
                    {
                        // Version 2 clients always receive a scope, even an empty one, because
                        // they expose only the three-string constructor.
                        return CreateOAuthV2Client<T>(elem.ConsumerKey, elem.ConsumerSecret, elem.Scope);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Create OAuth v2.0 client from configuration profile from web.config
        /// </summary>
        /// <typeparam name="T">OAuth Client type</typeparam> 
        /// <param name="ConsumeKey">Application ID or Consumer Key</param>
        /// <param name="ConsumerSecret">Authentication key</param>
        /// <param name="Scope"></param>
        /// <returns></returns>
        public static T CreateOAuthV2Client<T>(string ConsumeKey, string ConsumerSecret, string Scope) where T : OAuthDesktopClientV2
        {
            // The order is key, secret, scope. This matches the public constructors of
            // WindowsLiveClient, which pass the scope on to the base before the key.
            return (T)Activator.CreateInstance(typeof(T), ConsumeKey, ConsumerSecret, Scope);
        }
    }
}
