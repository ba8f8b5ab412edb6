/*
 * Collection of OAuth 1.0 client entries, each keyed by its name attribute; the factory walks it
 * looking for the entry whose name matches the requested one.
 */
using System.Configuration;

namespace EasyOAuth.Core.Configuration
{
    public class OAuthV1ConfigurationElementCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new OAuthV1ConfigurationElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return (element as OAuthV1ConfigurationElement).Name;
        }
    }
}
