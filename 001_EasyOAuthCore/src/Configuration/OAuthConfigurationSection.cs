/*
 * Maps the application configuration section onto typed properties: an optional "web" element
 * holding redirect URLs, and two required collections of client entries named "v1.0" and "v2.0".
 * The desktop factory reads this section under the name "oauth.configuration" and searches these
 * collections by entry name.
 */
using System.Configuration;

namespace EasyOAuth.Core.Configuration
{
    public class OAuthConfigurationSection : ConfigurationSection
    {
        [ConfigurationProperty("web", IsRequired = false)]
        public OAuthWebConfigurationElement WebConfiguration { get { return base["web"] as OAuthWebConfigurationElement; } }

        [ConfigurationProperty("v1.0", IsKey = false, IsRequired = true)]
        [ConfigurationCollection(typeof(OAuthV1ConfigurationElementCollection), CollectionType = ConfigurationElementCollectionType.AddRemoveClearMap)]
        public OAuthV1ConfigurationElementCollection OAuthV1ClientConfigurations { get { return base["v1.0"] as OAuthV1ConfigurationElementCollection; } }

        [ConfigurationProperty("v2.0", IsKey = false, IsRequired = true)]
        [ConfigurationCollection(typeof(OAuthV2ConfigurationElementCollection), CollectionType = ConfigurationElementCollectionType.AddRemoveClearMap)]
        public OAuthV2ConfigurationElementCollection OAuthV2ClientConfigurations { get { return base["v2.0"] as OAuthV2ConfigurationElementCollection; } }
    }
}
