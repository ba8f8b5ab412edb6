using System.Configuration;

namespace EasyOAuth.Core.Configuration
{
    /// <summary>
    /// One endpoint URL of an entry; Type names the endpoint (an OAuthMissingConfigurationFieldEnum
    /// name such as RequestTokenUrl) and keys the element in its collection.
    /// </summary>
    public class OAuthServiceProviderConfigurationElement : ConfigurationElement
    {
        [ConfigurationProperty("type", IsRequired = true, IsKey = true)]
        public string Type { get { return base["type"].ToString(); } }

        [ConfigurationProperty("url", IsRequired = true)]
        public string Url { get { return base["url"].ToString(); } }
    }
}
