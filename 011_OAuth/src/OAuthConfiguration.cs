using System;
using System.Configuration;
using EasyOAuth.Core;

namespace OAuth
{
    #region OAuthConfigurationSection
    /// <summary>
    /// The "oauth.configuration" section: the OAuth providers and the access token persist providers.
    /// </summary>
    public class OAuthConfigurationSection : ConfigurationSection
    {
        [ConfigurationProperty("providers", IsDefaultCollection = false)]
        [ConfigurationCollection(typeof(OAuthConfigurationProviderElementCollection))]
        public OAuthConfigurationProviderElementCollection Providers
        {
            get { return (OAuthConfigurationProviderElementCollection)this["providers"]; }
        }

        [ConfigurationProperty("persistProviders", IsDefaultCollection = false)]
        [ConfigurationCollection(typeof(OAuthAccessTokenPersistProviderElementCollection))]
        public OAuthAccessTokenPersistProviderElementCollection PersistProviders
        {
            get { return (OAuthAccessTokenPersistProviderElementCollection)this["persistProviders"]; }
        }
    }

    /// <summary>
    /// OAuth provider elements, keyed by their provider name.
    /// </summary>
    public class OAuthConfigurationProviderElementCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new OAuthConfigurationProviderElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((OAuthConfigurationProviderElement)element).Provider;
        }

        /// <summary>
        /// The first configured provider, or null when there is none.
        /// </summary>
        public OAuthConfigurationProviderElement GetFirstElement()
        {
            foreach (OAuthConfigurationProviderElement e in this)
                return e;
            return null;
        }

        /// <summary>
        /// The provider of that name, or null when there is none.
        /// </summary>
        public OAuthConfigurationProviderElement FindElementByKey(string Key)
        {
            return BaseGet(Key) as OAuthConfigurationProviderElement;
        }
    }
    #endregion

    #region OAuthConfigurationFactory
    /// <summary>
    /// Reads a provider's settings from the "oauth.configuration" section.
    /// </summary>
    public class OAuthConfigurationFactory
    {
        public static OAuthConfigurationProviderElement GetConfigurationFactory(string OAuthProviderConfigurationName)
        {
            OAuthConfigurationSection OAuthConfiguration = ConfigurationManager.GetSection("oauth.configuration") as OAuthConfigurationSection;
            OAuthConfigurationProviderElement Provider = OAuthConfiguration.Providers.FindElementByKey(OAuthProviderConfigurationName);
            if (Provider == null) throw new OAuthException("ERROR_PROVIDER_CONFIGURATION_NOT_FOUND");
            return Provider;
        }
    }
    #endregion

    #region PersistProviderFactory
    /// <summary>
    /// Creates the access token persist provider that the "oauth.configuration" section names.
    /// </summary>
    public class PersistProviderFactory
    {
        /// <summary>
        /// The first configured persist provider.
        /// </summary>
        public static IPersistProvider CreateProvider()
        {
            OAuthConfigurationSection OAuthConfiguration = ConfigurationManager.GetSection("oauth.configuration") as OAuthConfigurationSection;
            return CreateProvider(OAuthConfiguration.PersistProviders.FirstElement());
        }

        /// <summary>
        /// The persist provider of that name.
        /// </summary>
        public static IPersistProvider CreateProvider(string PersistProviderName)
        {
            OAuthConfigurationSection OAuthConfiguration = ConfigurationManager.GetSection("oauth.configuration") as OAuthConfigurationSection;
            return CreateProvider(OAuthConfiguration.PersistProviders.FindElementByKey(PersistProviderName));
        }

        private static IPersistProvider CreateProvider(OAuthAccessTokenPersistProviderElement PersistProviderConfiguration)
        {
            if (PersistProviderConfiguration == null) throw new OAuthException("ERROR_PERSIST_PROVIDER_CONFIGURATION_NOT_FOUND");
            IPersistProvider Provider = (IPersistProvider)Activator.CreateInstance(Type.GetType(PersistProviderConfiguration.ProviderType, true));
            Provider.SetConnectionString(PersistProviderConfiguration.ConnectionString);
            return Provider;
        }
    }
    #endregion
}
