using System.Windows.Forms;
using EasyOAuth.Core;
using EasyOAuth.DesktopConsent;

namespace OAuth.Desktop
{
    /// <summary>
    /// Google sign-in for desktop programs: the exchange of OAuth.Web.GoogleOAuthProvider, but the
    /// verifier is the PIN that the user types into the consent dialog instead of a redirect.
    /// </summary>
    public class GoogleOAuthProvider : OAuth.Web.GoogleOAuthProvider, IOAuthProvider
    {
        private string _consentUrl = null;

        public new void Initialize()
        {
            base.Initialize();
            _consentUrl = OAuthConfigurationFactory.GetConfigurationFactory("GoogleAccount").ConsentUrl;
        }

        /// <summary>
        /// Shows the consent page with the request token; Authorize hands on the PIN as the verifier.
        /// </summary>
        public new void ObtainVerifier()
        {
            using (AuthorizeConsentForm frmConsent = new AuthorizeConsentForm(_consentUrl, GetDataRepository().Token, true))
            {
                if (frmConsent.ShowDialog() != DialogResult.OK)
                    throw new OAuthUnauthorizedException("ERROR_UNAUTHORIZED_BY_USER", string.Empty, string.Empty, string.Empty, string.Empty);
                ObtainVerifier(null, null, frmConsent.AuthorizationToken);
            }
        }
    }
}
