/*
 * Reads the three handler addresses of the oauth.configuration section from attributes of its
 * element, adding them to the settings it inherits.
 */
using System.Configuration;

namespace OAuth.Web
{
    public class OAuthWebConfigurationSection : OAuthConfigurationSection
    {
        /// <summary>
        /// Only this property declares a default value.
        /// </summary>
        [ConfigurationProperty("verifyHandler", IsRequired = true, DefaultValue = "OAuthVerifyHandler.do")]
        public string OAuthVerifyHandler
        {
            get { return this["verifyHandler"].ToString(); }
        }
        [ConfigurationProperty("userAcceptedHandler", IsRequired = true)]
        public string OAuthUserAcceptedHandler
        {
            get { return this["userAcceptedHandler"].ToString(); }
        }
        [ConfigurationProperty("userDeniedHandler", IsRequired = true)]
        public string OAuthUserDeniedHandler
        {
            get { return this["userDeniedHandler"].ToString(); }
        }
    }
}
