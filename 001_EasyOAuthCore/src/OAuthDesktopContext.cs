/*
 * Wraps one desktop OAuth client, of version 1.0 or 2.0, behind a single surface that does not
 * depend on the version. Each constructor sets one client field and the matching version. The
 * other field stays null, and every getter decides which path to take by testing the fields for
 * null. Authenticate dispatches to the wrapped client's VerifyAuthentication.
 */
using System;
using System.Linq;
using System.Collections.Specialized;

namespace EasyOAuth.Core
{
    public class OAuthDesktopContext
    {
        private OAuthVersion _version = OAuthVersion.V1;
        private OAuthDesktopClientV1 _oauthClientV1 = null;
        private OAuthDesktopClientV2 _oauthClientV2 = null;
        private NameValueCollection _lastErrors = new NameValueCollection();
        private NameValueCollection _completedParams = new NameValueCollection();

        public NameValueCollection OAuthCompletedParams { get { return _completedParams; } }
        public NameValueCollection OAuthFailedParams { get { return _lastErrors; } }

        /// <summary>
        /// False without a v2.0 client. Otherwise it depends only on whether the verifier URL
        /// contains "oauth.live.com".
        /// </summary>
        public bool IsWindowsLiveOAuthProvider { get { if (_oauthClientV2 == null) return false; return _oauthClientV2.ServiceProvider.VerifierUrl.Contains("oauth.live.com"); } }

        public string LastOAuthBaseString { get { if (_oauthClientV1 != null) return _oauthClientV1.LastOAuthBaseString; return null; } }
        /// <summary>
        /// The v1.0 client is checked first. Null is returned only if neither client is set, for
        /// example after constructing with a null client.
        /// </summary>
        public string Token { get { if (_oauthClientV1 != null) return _oauthClientV1.Token; else if (_oauthClientV2 != null) return _oauthClientV2.Token; return null; } }
        /// <summary>
        /// Only v1.0 has a token secret, so this is null for a v2.0 context.
        /// </summary>
        public string TokenSecret { get { if (_oauthClientV1 != null) return _oauthClientV1.TokenSecret; return null; } }

        /// <summary>
        /// A v1.0 token is reported as never expiring (MaxValue). A v2.0 token reports the client's
        /// expiry, and MinValue means no client is set.
        /// </summary>
        public DateTime ExpireDate { get { if (_oauthClientV1 != null) return DateTime.MaxValue; else if (_oauthClientV2 != null) return _oauthClientV2.TokenExpireDate; return DateTime.MinValue; } }
        
        public OAuthDesktopContext(OAuthDesktopClientV1 client)
        {
            _oauthClientV1 = client;
            _version = OAuthVersion.V1;
        }

        public OAuthDesktopContext(OAuthDesktopClientV2 client)
        {
            _oauthClientV2 = client;
            _version = OAuthVersion.V2;
        }

        public static OAuthDesktopContext Create(OAuthDesktopClientV1 client)
        {
            return new OAuthDesktopContext(client);
        }

        public static OAuthDesktopContext Create(OAuthDesktopClientV2 client)
        {
            return new OAuthDesktopContext(client);
        }

        public void Authenticate()
        {
            // windows form use different method when requested, does not required for Web Application.
            switch (_version)
            {
                case OAuthVersion.V1:
                    _oauthClientV1.VerifyAuthentication();
                    break;
                case OAuthVersion.V2:
                    _oauthClientV2.VerifyAuthentication();
                    break;
            }
        }
    }
}
