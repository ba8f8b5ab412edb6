/*
 * Holds the two required URL attributes of the "web" element, acceptedRedirectUrl and
 * failedRedirectUrl, and returns them as strings.
 */
using System.Configuration;

namespace EasyOAuth.Core.Configuration
{
    public class OAuthWebConfigurationElement : ConfigurationElement
    {
        [ConfigurationProperty("acceptedRedirectUrl", IsRequired = true)]
        public string AcceptedRedirectUrl { get { return base["acceptedRedirectUrl"].ToString(); } }

        [ConfigurationProperty("failedRedirectUrl", IsRequired = true)]
        public string FailedRedirectUrl { get { return base["failedRedirectUrl"].ToString(); } }
    }
}
