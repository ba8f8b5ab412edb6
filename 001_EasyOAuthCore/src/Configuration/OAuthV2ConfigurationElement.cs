using System.Configuration;

namespace EasyOAuth.Core.Configuration
{
    /// <summary>
    /// One v2.0 provider entry, keyed by "name" within its collection.
    /// </summary>
    public class OAuthV2ConfigurationElement : ConfigurationElement
    {
        /// <summary>
        /// The key of the entry within its collection. Being required, an entry without it is
        /// refused when the configuration is loaded, not when Name is read.
        /// </summary>
        [ConfigurationProperty("name", IsRequired = true)]
        public string Name { get { return base["name"].ToString(); } }

        [ConfigurationProperty("type", IsRequired = true)]
        public string Type { get { return base["type"].ToString(); } }

        [ConfigurationProperty("consumerkey", IsRequired = true)]
        public string ConsumerKey { get { return base["consumerkey"].ToString(); } }

        [ConfigurationProperty("consumersecret", IsRequired = true)]
        public string ConsumerSecret { get { return base["consumersecret"].ToString(); } }

        [ConfigurationProperty("callbackUrl", IsRequired = false)]
        public string CallbackUrl { get { return base["callbackUrl"].ToString(); } }

        [ConfigurationProperty("scope", IsRequired = false)]
        public string Scope { get { return base["scope"].ToString(); } }

        /// <summary>
        /// Optional. The helper's GetServiceProviderUrls accepts a null collection and then leaves
        /// every endpoint null.
        /// </summary>
        [ConfigurationProperty("ServiceProviders", IsKey = false, IsRequired = false)]
        [ConfigurationCollection(typeof(OAuthServiceProviderConfigurationCollection), CollectionType = ConfigurationElementCollectionType.AddRemoveClearMap)]
        public OAuthServiceProviderConfigurationCollection ServiceProviders { get { return base["ServiceProviders"] as OAuthServiceProviderConfigurationCollection; } }
    }
}
