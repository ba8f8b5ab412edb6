/*
 * Exposes the oauth.statuspersist configuration section, which picks Session or Database
 * persistence for OAuth state and supplies the connection string that the Database mode uses.
 */
using System;
using System.Configuration;

namespace EasyOAuth.WebUtility.Configuration
{
    public class OAuthStatusPersistConfigurationSection : ConfigurationSection
    {
        [ConfigurationProperty("type", IsRequired = true, DefaultValue = "session")]
        public OAuthStatusPersistType Type
        {
            // Enum.Parse ignores case here, so the default "session" maps to Session.
            get { return (OAuthStatusPersistType)Enum.Parse(typeof(OAuthStatusPersistType), this["type"].ToString(), true); }
        }

        [ConfigurationProperty("connectionString", IsRequired = false)]
        public string ConnectionString { get { return this["connectionString"].ToString(); } }
    }
}
