/*
 * Static factory that builds OAuth clients either from the "oauth.configuration" section of the
 * application configuration or from explicit arguments. The name-based overloads scan the V1 or V2
 * client list for an element with a matching Name, read its provider URLs through
 * OAuthConfigurationHelper, build a service provider description, and pass it to the
 * description-based overload. That overload creates the client type named in the description by
 * reflection, passing description, callback URL, consumer key, consumer secret and scope, so that
 * type needs a matching constructor. A name with no match returns null.
 */
using System;
using System.Configuration;
using EasyOAuth.Core.Configuration;

namespace EasyOAuth.Core
{
    /// <summary>
    /// 用于创建 OAuthV1 服务提供者
    /// </summary>
    public class OAuthWebFactory
    {
        /// <summary>
        /// Matching uses string ==, so it is exact and case-sensitive, and the first matching
        /// element wins. If the section is absent, the as-cast gives null and the foreach throws
        /// NullReferenceException.
        /// </summary>
        public static OAuthWebClientV1 CreateProviderForOAuthV1(string ConfigurationName)
        {
            OAuthConfigurationSection oauthConfig = ConfigurationManager.GetSection("oauth.configuration") as OAuthConfigurationSection;
            foreach (object obj in oauthConfig.OAuthV1ClientConfigurations)
            {
                // Entries of any other element type are skipped.
                if (obj is OAuthV1ConfigurationElement)
                {
                    OAuthV1ConfigurationElement elem = (obj as OAuthV1ConfigurationElement);
                    string requestTokenUrl = null;
                    string verifierUrl= null;
                    string exchangeAccessTokenUrl = null;
                    string profileUrl = null;

                    #region 如果命中指定配置
                    if (elem.Name == ConfigurationName)
                    {
                        OAuthConfigurationHelper.GetServiceProviderUrls(elem.ServiceProviders, out requestTokenUrl, out verifierUrl,
                            out exchangeAccessTokenUrl, out profileUrl);
                        // Type.GetType returns null for a name it cannot resolve, and
                        // CreateInstance then throws. This path uses the six-argument description
                        // constructor, so the desktop verify flag is true.
                        OAuthV1ServiceProviderDescription spd = new OAuthV1ServiceProviderDescription(Type.GetType(elem.Type),
                                    elem.SignatureMethod, requestTokenUrl, verifierUrl, exchangeAccessTokenUrl, profileUrl);
                        return CreateProviderForOAuthV1(spd, elem.CallbackUrl, elem.ConsumerKey, elem.ConsumerSecret, elem.Scope);
                    }
                    #endregion 
                }
            }
            return null; 
        }

        /// <summary>
        /// Argument order differs from the description constructor: consumer key and secret come
        /// before the signature method and callback. The desktop verify flag is passed through here
        /// rather than defaulted.
        /// </summary>
        public static OAuthWebClientV1 CreateProviderForOAuthV1(Type ServiceProviderType,
                            string ConsumerKey, string ConsumerSecret, OAuthSignatureMethods SignatureMethod, string CallbackUrl,
                            string RequestTokenUrl, string VerifierUrl, string RequestAccessTokenUrl, string RequestProfileUrl, string Scope
            , bool IsVerifyCodeRequiredInDesktopMode)
        {
            OAuthV1ServiceProviderDescription spd
                = new OAuthV1ServiceProviderDescription(ServiceProviderType, SignatureMethod, RequestTokenUrl, VerifierUrl,
                                                            RequestAccessTokenUrl, RequestProfileUrl, IsVerifyCodeRequiredInDesktopMode);
            return CreateProviderForOAuthV1(spd, CallbackUrl, ConsumerKey, ConsumerSecret, Scope);
        }

        public static OAuthWebClientV1 CreateProviderForOAuthV1(OAuthV1ServiceProviderDescription ServiceProviderDescription,
                    string CallbackUrl, string ConsumerKey, string ConsumerSecret, string Scope)
        {
            // OAuthWebClientV1 is abstract, so the type must be a concrete subclass; any other
            // type fails at the cast with InvalidCastException.
            OAuthWebClientV1 oauthClient = (OAuthWebClientV1)Activator.CreateInstance(ServiceProviderDescription.ServiceProviderType, new object[] { ServiceProviderDescription, CallbackUrl, ConsumerKey, ConsumerSecret, Scope });
            return oauthClient;
        }

        /// <summary>
        /// Same scan as the V1 name-based overload, run over the V2 client list; a name with no
        /// match returns null.
        /// </summary>
        public static OAuthWebClientV2 CreateProviderForOAuthV2(string ConfigurationName)
        {
            OAuthConfigurationSection oauthConfig = ConfigurationManager.GetSection("oauth.configuration") as OAuthConfigurationSection;
            foreach (object obj in oauthConfig.OAuthV2ClientConfigurations)
            {
                if (obj is OAuthV2ConfigurationElement)
                {
                    OAuthV2ConfigurationElement elem = (obj as OAuthV2ConfigurationElement);
                    string requestTokenUrl = null;
                    string verifierUrl = null;
                    string exchangeAccessTokenUrl = null;
                    string profileUrl = null;

                    #region Whether the configuration is hit
                    if (elem.Name == ConfigurationName)
                    {
                        OAuthConfigurationHelper.GetServiceProviderUrls(elem.ServiceProviders, out requestTokenUrl, out verifierUrl,
                            out exchangeAccessTokenUrl, out profileUrl);
                        // A V2 description takes three URLs: verifier, access token and profile.
                        OAuthV2ServiceProviderDescription spd = new OAuthV2ServiceProviderDescription(Type.GetType(elem.Type),
                                    verifierUrl, exchangeAccessTokenUrl, profileUrl);
                        return CreateProviderForOAuthV2(spd, elem.CallbackUrl, elem.ConsumerKey, elem.ConsumerSecret, elem.Scope);
                    }
                    #endregion 
                }
            }
            return null;
        }

        /// <summary>
        /// Here Scope comes before CallbackUrl, unlike in the explicit V1 overload.
        /// </summary>
        public static OAuthWebClientV2 CreateProviderForOAuthV2(Type ServiceProviderType,
                            string ConsumerKey, string ConsumerSecret, string Scope, string CallbackUrl,
                            string VerifierUrl, string RequestAccessTokenUrl, string RequestProfileUrl)
        {
            OAuthV2ServiceProviderDescription spd
                = new OAuthV2ServiceProviderDescription(ServiceProviderType, VerifierUrl, RequestAccessTokenUrl, RequestProfileUrl);
            return CreateProviderForOAuthV2(spd, CallbackUrl, ConsumerKey, ConsumerSecret, Scope);
        }

        public static OAuthWebClientV2 CreateProviderForOAuthV2(OAuthV2ServiceProviderDescription ServiceProviderDescription,
                    string CallbackUrl, string ConsumerKey, string ConsumerSecret, string Scope) {
            // The argument order is description, callback, key, secret, scope, that of the web V2
            // clients.
            OAuthWebClientV2 oauthClient = (OAuthWebClientV2)Activator.CreateInstance(ServiceProviderDescription.ServiceProviderType, new object[] {ServiceProviderDescription, CallbackUrl, ConsumerKey, ConsumerSecret, Scope });
            // The cast throws InvalidCastException if the created object is not an
            // OAuthWebClientV2.
            return oauthClient;
        }
    }
}
