/*
 * Reads three required attributes of a configuration element (name, type and parameter) and
 * returns each as a string through the base indexer. All three are marked as key attributes.
 */
using System;
using System.Configuration;

namespace EasyOAuth.Core.Configuration
{
    public class OAuthAccessTokenPersistConfigurationElement
        :ConfigurationElement
    {
        [ConfigurationProperty("name",IsRequired=true,IsKey=true)]
        public string Name
        {
            get { return base["name"].ToString(); }
        }

        [ConfigurationProperty("type", IsRequired = true, IsKey = true)]
        public string Type
        {
            get { return base["type"].ToString();}
        }

        [ConfigurationProperty("parameter", IsRequired = true, IsKey = true)]
        public string Parameter
        {
            get { return base["parameter"].ToString(); }
        }
    }
}
