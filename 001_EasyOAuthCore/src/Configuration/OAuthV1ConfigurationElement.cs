/*
 * Typed view of one OAuth 1.0 client entry: its name, a client type name that the factory resolves
 * with Type.GetType, consumer credentials, signature method, scope, desktop verify-code flag and a
 * nested list of service provider URL entries. Each getter reads the raw attribute and converts it
 * again on every access.
 */
using System.Configuration;
using System;

namespace EasyOAuth.Core.Configuration
{
    public class OAuthV1ConfigurationElement : ConfigurationElement
    {
        [ConfigurationProperty("name", IsRequired = true)]
        public string Name { get { return base["name"].ToString(); } }

        [ConfigurationProperty("type", IsRequired = true)]
        public string Type { get { return base["type"].ToString(); } }

        [ConfigurationProperty("signaturemethod", IsRequired = false, DefaultValue = "HMACSHA1")]
        public OAuthSignatureMethods SignatureMethod { get { return (OAuthSignatureMethods)Enum.Parse(typeof(OAuthSignatureMethods), base["signaturemethod"].ToString()); } }

        [ConfigurationProperty("consumerkey", IsRequired = true)]
        public string ConsumerKey { get { return base["consumerkey"].ToString(); } }

        [ConfigurationProperty("consumersecret", IsRequired = true)]
        public string ConsumerSecret { get { return base["consumersecret"].ToString(); } }

        [ConfigurationProperty("callbackUrl", IsRequired = false)]
        public string CallbackUrl { get { return base["callbackUrl"].ToString(); } }

        [ConfigurationProperty("scope", IsRequired = false)]
        public string Scope { get { return base["scope"].ToString(); } }

        [ConfigurationProperty("isVerifyCodeRequiredInDesktopMode", IsRequired = false, DefaultValue = "true")]
        public bool IsVerifyCodeRequiredInDesktopMode { get { return Convert.ToBoolean(base["isVerifyCodeRequiredInDesktopMode"].ToString().ToLower()); } }

        /// <summary>
        /// The factory passes this collection to OAuthConfigurationHelper.GetServiceProviderUrls to
        /// get the token, verifier, access-token and profile URLs.
        /// </summary>
        [ConfigurationProperty("ServiceProviders", IsKey = false, IsRequired = false)]
        [ConfigurationCollection(typeof(OAuthServiceProviderConfigurationCollection), CollectionType = ConfigurationElementCollectionType.AddRemoveClearMap)]
        public OAuthServiceProviderConfigurationCollection ServiceProviders { get { return base["ServiceProviders"] as OAuthServiceProviderConfigurationCollection; } }
    }
}
