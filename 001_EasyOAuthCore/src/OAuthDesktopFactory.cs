/*
 * Builds desktop OAuth clients, either from a named entry in the "oauth.configuration" section or
 * from explicit values. Every path funnels into the overload that takes a service provider
 * description and creates the client type named there by reflection. The by-name overloads first
 * find the entry, resolve its type name and gather its provider URLs. The v1.0 and v2.0 paths run
 * in parallel, with separate description and client base types.
 */
using EasyOAuth.Core.Configuration;
using System;
using System.Configuration;

namespace EasyOAuth.Core
{
    public class OAuthDesktopFactory
    {
        public static OAuthDesktopClientV1 CreateProviderForOAuthV1(string ConfigurationName)
        {
            // The as-cast yields null when the section is missing or of another type. The foreach
            // below then dereferences null.
            OAuthConfigurationSection OAuthConfiguration = ConfigurationManager.GetSection("oauth.configuration") as OAuthConfigurationSection;

            foreach (var ClientConfig in OAuthConfiguration.OAuthV1ClientConfigurations)
            {
                if (ClientConfig is OAuthV1ConfigurationElement)
                {
                    OAuthV1ConfigurationElement OAuthClientConfig = ClientConfig as OAuthV1ConfigurationElement;
                    string RequestTokenUrl = null, VerifierUrl = null, RequestAccessTokenUrl = null, RequestProfileUrl = null;

                    // The == comparison is ordinal and case-sensitive, and the first matching
                    // entry wins.
                    if (OAuthClientConfig.Name == ConfigurationName)
                    {
                        // The four URLs come from the entry's ServiceProviders collection and are
                        // written into the out locals.
                        OAuthConfigurationHelper.GetServiceProviderUrls(OAuthClientConfig.ServiceProviders, out RequestTokenUrl, out VerifierUrl, out RequestAccessTokenUrl, out RequestProfileUrl);

                        // Type.GetType returns null for a name it cannot resolve. A name without
                        // an assembly is searched only in the calling assembly and mscorlib.
                        OAuthV1ServiceProviderDescription ServiceProviderDescription = new OAuthV1ServiceProviderDescription(
                            Type.GetType(OAuthClientConfig.Type),
                            OAuthClientConfig.SignatureMethod,
                            RequestTokenUrl,
                            VerifierUrl,
                            RequestAccessTokenUrl,
                            RequestProfileUrl,
                            OAuthClientConfig.IsVerifyCodeRequiredInDesktopMode);

                        return OAuthDesktopFactory.CreateProviderForOAuthV1(ServiceProviderDescription, OAuthClientConfig.ConsumerKey, OAuthClientConfig.ConsumerSecret, OAuthClientConfig.Scope);
                    }
                }
            }

            // Reached when no entry has the requested name. Callers get null, not an exception.
            return null;

        }


        /// <summary>
        /// Takes every value directly and skips the configuration file, then builds the same
        /// description the by-name path builds.
        /// </summary>
        public static OAuthDesktopClientV1 CreateProviderForOAuthV1(Type ServiceProviderType, string ConsumerKey, string ConsumerSecret, OAuthSignatureMethods SignatureMethod,
            string RequestTokenUrl, string VerifierUrl, string RequestAccessTokenUrl, string RequestProfileUrl, string Scope, bool IsVerifyCodeRequiredInDesktopMode)
        {
            OAuthV1ServiceProviderDescription ServiceProviderDescription = new OAuthV1ServiceProviderDescription(
                ServiceProviderType, 
                SignatureMethod, 
                RequestTokenUrl, 
                VerifierUrl, 
                RequestAccessTokenUrl, 
                RequestProfileUrl, 
                IsVerifyCodeRequiredInDesktopMode);

            return OAuthDesktopFactory.CreateProviderForOAuthV1(ServiceProviderDescription, ConsumerKey, ConsumerSecret, Scope);
        }

        public static OAuthDesktopClientV1 CreateProviderForOAuthV1(OAuthV1ServiceProviderDescription ServiceProviderDescription,
            string ConsumerKey, string ConsumerSecret, string Scope)
        {
            // Activator looks for a public constructor on the client type taking (description,
            // key, secret, scope). It throws MissingMethodException if none exists, and the cast
            // throws InvalidCastException if the type does not derive from OAuthDesktopClientV1.
            OAuthDesktopClientV1 Provider = (OAuthDesktopClientV1)Activator.CreateInstance(
                ServiceProviderDescription.ServiceProviderType,
                new object[] { ServiceProviderDescription, ConsumerKey, ConsumerSecret, Scope });
            return Provider;
        }

        public static OAuthDesktopClientV2 CreateProviderForOAuthV2(string ConfigurationName)
        {
            OAuthConfigurationSection OAuthConfiguration = ConfigurationManager.GetSection("oauth.configuration") as OAuthConfigurationSection;

            foreach (var ClientConfig in OAuthConfiguration.OAuthV2ClientConfigurations)
            {
                if (ClientConfig is OAuthV2ConfigurationElement)
                {
                    OAuthV2ConfigurationElement OAuthClientConfig = ClientConfig as OAuthV2ConfigurationElement;
                    
                    string RequestTokenUrl = null, VerifierUrl = null, RequestAccessTokenUrl = null, RequestProfileUrl = null;

                    // Same lookup rule as the v1.0 path: an ordinal, case-sensitive name match
                    // where the first entry found wins.
                    if (OAuthClientConfig.Name == ConfigurationName)
                    {
                        OAuthConfigurationHelper.GetServiceProviderUrls(OAuthClientConfig.ServiceProviders, out RequestTokenUrl, out VerifierUrl, out RequestAccessTokenUrl, out RequestProfileUrl);

                        // The v2.0 description takes only the verifier, access-token and profile
                        // URLs, so the request-token URL from the helper is not used.
                        OAuthV2ServiceProviderDescription ServiceProviderDescription = new OAuthV2ServiceProviderDescription(
                            Type.GetType(OAuthClientConfig.Type),
                            VerifierUrl,
                            RequestAccessTokenUrl,
                            RequestProfileUrl);

                        return OAuthDesktopFactory.CreateProviderForOAuthV2(ServiceProviderDescription, OAuthClientConfig.CallbackUrl, OAuthClientConfig.ConsumerKey, OAuthClientConfig.Scope);
                    }
                }
            }

            // Returns null when no v2.0 entry has the requested name.
            return null;
        }

        public static OAuthDesktopClientV2 CreateProviderForOAuthV2(Type ServiceProviderType,
            string ConsumerKey, string Scope, string CallbackUrl, string VerifierUrl, string RequestAccessTokenUrl, string RequestProfileUrl)
        {
            OAuthV2ServiceProviderDescription ServiceProviderDescription = new OAuthV2ServiceProviderDescription(
                ServiceProviderType,
                VerifierUrl,
                RequestAccessTokenUrl,
                RequestProfileUrl);

            return OAuthDesktopFactory.CreateProviderForOAuthV2(ServiceProviderDescription, CallbackUrl, ConsumerKey, Scope);
        }

        /// <summary>
        /// Constructor arguments are passed as (description, consumer key, consumer secret, scope), the
        /// order of the desktop v2.0 clients; no secret is known here, so it is passed as null.
        /// </summary>
        public static OAuthDesktopClientV2 CreateProviderForOAuthV2(OAuthV2ServiceProviderDescription ServiceProviderDescription,
            string CallbackUrl, string ConsumerKey, string Scope)
        {
            // The type comes from the description, so a null type from a failed Type.GetType makes
            // Activator throw ArgumentNullException.
            OAuthDesktopClientV2 Provider = (OAuthDesktopClientV2)Activator.CreateInstance(
                ServiceProviderDescription.ServiceProviderType, 
                    new object[] { ServiceProviderDescription, ConsumerKey, null, Scope });
            return Provider;
        }
    }
}
