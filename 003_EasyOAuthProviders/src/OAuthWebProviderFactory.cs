/*
 * Builds OAuth web clients through reflection, either from explicit strings or from a named entry
 * in the "oauth.configuration" section. The named overloads scan the V1 or V2 collection, skip
 * entries of other types, and use the first entry whose Name matches exactly. They return null if
 * none matches. Construction calls Activator.CreateInstance with positional string arguments, so T
 * must have a public constructor that takes the strings in the order given: callback, key, secret,
 * then an optional scope. Otherwise a MissingMethodException is thrown.
 */
namespace EasyOAuth.Providers
{
    using System;
    using System.Configuration;
    using EasyOAuth.Core;
    using EasyOAuth.Core.Configuration;
    using EasyOAuth.Providers.ServiceProviders;

    public class OAuthWebProviderFactory
    {
        //Create OAuth1WebClient
        public static T CreateOAuthClient<T>(string ConfigurationName) where T : OAuthWebClientV1
        {
            // If the section is absent or of another type, "as" yields null and the foreach throws
            // NullReferenceException.
            OAuthConfigurationSection oauthSection = ConfigurationManager.GetSection("oauth.configuration") as OAuthConfigurationSection;
            foreach (Object v1ClientConfig in oauthSection.OAuthV1ClientConfigurations)
            {
                if (v1ClientConfig is OAuthV1ConfigurationElement)
                {
                    OAuthV1ConfigurationElement v1Client = v1ClientConfig as OAuthV1ConfigurationElement;
                    if (v1Client.Name == ConfigurationName)
                    {
                        // A null or empty scope selects the three-string constructor. For example,
                        // PlurkClient fits that constructor, but Web.GoogleClient has none, so a
                        // Google entry needs a non-empty scope.
                        if (String.IsNullOrEmpty(v1Client.Scope))
                            return CreateOAuthClient<T>(v1Client.CallbackUrl, v1Client.ConsumerKey, v1Client.ConsumerSecret);
                        else
                            return CreateOAuthClient<T>(v1Client.CallbackUrl, v1Client.ConsumerKey, v1Client.ConsumerSecret, v1Client.Scope);
                    }
                }
            }
            // Returned when no V1 entry has this name. It is also returned when the collection is
            // empty.
            return null;
        }
        public static T CreateOAuthClient<T>(string Callback, string ConsumeKey, string ConsumerSecret) where T : OAuthWebClientV1
        {
            return (T)Activator.CreateInstance(typeof(T), new object[] { Callback, ConsumeKey, ConsumerSecret });
        }
        public static T CreateOAuthClient<T>(string Callback, string ConsumeKey, string ConsumerSecret, string Scope) where T : OAuthWebClientV1
        {
            return (T)Activator.CreateInstance(typeof(T), new object[] { Callback, ConsumeKey, ConsumerSecret, Scope });
        }

        //Create OAuth2WebClient
        public static T CreateOAuthV2Client<T>(string ConfigurationName) where T : OAuthWebClientV2
        {
            OAuthConfigurationSection oauthSection = ConfigurationManager.GetSection("oauth.configuration") as OAuthConfigurationSection;
            foreach (Object v2ClientConfig in oauthSection.OAuthV2ClientConfigurations)
            {
                if (v2ClientConfig is OAuthV2ConfigurationElement)
                {
                    OAuthV2ConfigurationElement v2Client = v2ClientConfig as OAuthV2ConfigurationElement;
                    if (v2Client.Name == ConfigurationName)
                    {
                        // The V2 path always passes Scope, even when it is empty, so T needs the
                        // four-string constructor.
                        return CreateOAuthV2Client<T>(v2Client.CallbackUrl, v2Client.ConsumerKey, v2Client.ConsumerSecret, v2Client.Scope);
                    }
                }
            }
            return null;
        }
        public static T CreateOAuthV2Client<T>(string CallbackUrl, string ConsumeKey, string ConsumerSecret, string Scope) where T : OAuthWebClientV2
        {
            // The argument order is callback, key, secret, scope. WindowsLiveClient accepts that
            // order and reorders the values for its base.
            return (T)Activator.CreateInstance(typeof(T), new object[] { CallbackUrl, ConsumeKey, ConsumerSecret, Scope });
        }
    }
}
