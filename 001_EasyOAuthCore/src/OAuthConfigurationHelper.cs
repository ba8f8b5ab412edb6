using System;
using System.Configuration;
using EasyOAuth.Core.Configuration;

namespace EasyOAuth.Core
{
    /// <summary>
    /// Reads the endpoint URLs and web redirects of the "oauth.configuration" section.
    /// </summary>
    public static class OAuthConfigurationHelper
    {
        /// <summary>
        /// Each ServiceProviders element names its endpoint by type (RequestTokenUrl,
        /// RequestVerifierUrl, RequestAccessTokenUrl, ObtainUserInfoUrl); an endpoint with no
        /// element stays null.
        /// </summary>
        public static void GetServiceProviderUrls(OAuthServiceProviderConfigurationCollection ServiceProviders,
            out string RequestTokenUrl, out string VerifierUrl, out string AccessTokenUrl, out string ProfileUrl)
        {
            // All four are cleared first, so each out value is set on the early return and on
            // endpoints with no element. With duplicate types the last element wins.
            RequestTokenUrl = VerifierUrl = AccessTokenUrl = ProfileUrl = null;
            if (ServiceProviders == null)
                return;
            foreach (OAuthServiceProviderConfigurationElement elem in ServiceProviders)
            {
                // Enum.Parse is case-sensitive and throws ArgumentException when Type names no
                // member. A member other than these four is parsed but ignored.
                switch ((OAuthMissingConfigurationFieldEnum)Enum.Parse(typeof(OAuthMissingConfigurationFieldEnum), elem.Type))
                {
                    case OAuthMissingConfigurationFieldEnum.RequestTokenUrl:
                        RequestTokenUrl = elem.Url;
                        break;
                    case OAuthMissingConfigurationFieldEnum.RequestVerifierUrl:
                        VerifierUrl = elem.Url;
                        break;
                    case OAuthMissingConfigurationFieldEnum.RequestAccessTokenUrl:
                        AccessTokenUrl = elem.Url;
                        break;
                    case OAuthMissingConfigurationFieldEnum.ObtainUserInfoUrl:
                        ProfileUrl = elem.Url;
                        break;
                }
            }
        }

        /// <summary>
        /// The redirects of the "web" element; both null when the element is absent.
        /// </summary>
        public static void GetOAuthWebConfiguration(out string AcceptedRedirectUrl, out string FailedRedirectUrl)
        {
            OAuthWebConfigurationElement web = GetSection().WebConfiguration;
            // When the element is absent, the configuration system still returns a default
            // instance. IsPresent tells that apart from an element written in the file, so
            // defaults are never passed on as redirects.
            bool present = web != null && web.ElementInformation.IsPresent;
            AcceptedRedirectUrl = present ? web.AcceptedRedirectUrl : null;
            FailedRedirectUrl = present ? web.FailedRedirectUrl : null;
        }

        /// <summary>
        /// typeof(OAuthWebClientV1) or typeof(OAuthWebClientV2) for the entry of that name, else
        /// null.
        /// </summary>
        public static Type GetConfigurationOAuthTypeForWebApplication(string ConfigurationName)
        {
            OAuthConfigurationSection section = GetSection();
            // V1 entries are searched first, so a name in both collections yields
            // OAuthWebClientV1. The string comparison is ordinal and case-sensitive.
            foreach (OAuthV1ConfigurationElement elem in section.OAuthV1ClientConfigurations)
                if (elem.Name == ConfigurationName)
                    return typeof(OAuthWebClientV1);
            foreach (OAuthV2ConfigurationElement elem in section.OAuthV2ClientConfigurations)
                if (elem.Name == ConfigurationName)
                    return typeof(OAuthWebClientV2);
            return null;
        }

        private static OAuthConfigurationSection GetSection()
        {
            // A missing section, or one of another type, throws instead of returning null. Callers
            // therefore never see a null section.
            OAuthConfigurationSection section = ConfigurationManager.GetSection("oauth.configuration") as OAuthConfigurationSection;
            if (section == null)
                throw new OAuthProviderConfigurationNotFoundException();
            return section;
        }
    }
}
