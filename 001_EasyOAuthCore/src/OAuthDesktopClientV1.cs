using System.Windows.Forms;
using EasyOAuth.DesktopConsent;

namespace EasyOAuth.Core
{
    /// <summary>
    /// Desktop OAuth 1.0 client: the exchange of OAuthWebClientV1 with the callback "oob", where the
    /// user reads the PIN on the provider's page and types it into the consent dialog.
    /// </summary>
    public abstract class OAuthDesktopClientV1 : OAuthWebClientV1
    {
        #region 事件声明
        public event ProfileRequestedEventHandler ProfileRequested;
        #endregion

        #region Constructor
        public OAuthDesktopClientV1(OAuthV1ServiceProviderDescription ServiceProviderDescription, string ConsumerKey, string ConsumerSecret)
            : base(ServiceProviderDescription, "oob", ConsumerKey, ConsumerSecret)
        {
        }

        public OAuthDesktopClientV1(OAuthV1ServiceProviderDescription ServiceProviderDescription, string ConsumerKey, string ConsumerSecret, string Scope)
            : base(ServiceProviderDescription, "oob", ConsumerKey, ConsumerSecret, Scope)
        {
        }
        #endregion

        #region 外部调用接口
        /// <summary>
        /// Fetches the request token, shows the consent dialog on the authorize page and exchanges
        /// the PIN typed there for the access token. A cancelled dialog raises
        /// OAuthUnauthorizedException.
        /// </summary>
        public void VerifyAuthentication()
        {
            ObtainRequestToken();
            using (AuthorizeConsentForm frmConsent = new AuthorizeConsentForm(
                    this.ServiceProvider.VerifierUrl, this.Token, this.ServiceProvider.IsVerifyCodeRequiredInDesktopMode))
            {
                if (frmConsent.ShowDialog() != DialogResult.OK)
                    throw new OAuthUnauthorizedException("ERROR_UNAUTHORIZED_BY_USER", string.Empty,
                        string.Empty, string.Empty, string.Empty);
                EndAuthentication(frmConsent.AuthorizationToken, null, null);
            }
        }
        #endregion

        #region 事件触发函数
        public void OnProfileRequested(OAuthProfileRequestedEventArgs e)
        {
            if (ProfileRequested != null)
                ProfileRequested(this, e);
        }
        #endregion
    }
}
