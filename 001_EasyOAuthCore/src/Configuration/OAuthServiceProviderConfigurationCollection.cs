/*
 * Configuration collection that creates service provider elements and keys each entry by its Type
 * value, so entries with the same Type share one key.
 */
using System;
using System.Configuration;

namespace EasyOAuth.Core.Configuration
{
    public class OAuthServiceProviderConfigurationCollection
        :ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new OAuthServiceProviderConfigurationElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return (element as OAuthServiceProviderConfigurationElement).Type;
        }
    }
}
