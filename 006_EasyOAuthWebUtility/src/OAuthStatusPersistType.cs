/*
 * Values for the type attribute of the oauth.statuspersist configuration section.
 */
namespace EasyOAuth.WebUtility
{
    public enum OAuthStatusPersistType
    {
        Session,
        Database
    }
}
