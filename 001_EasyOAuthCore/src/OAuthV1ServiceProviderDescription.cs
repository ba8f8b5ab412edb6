/*
 * Describes an OAuth 1.0 service provider: the request-token, verifier, access-token and profile
 * URLs, the signature method, the client type to create, and whether desktop mode needs a verify
 * code. A constructor sets every value once through private setters, and the values are only read
 * afterwards. OAuthWebClientV1 reads the URLs and signature method when it signs and sends each
 * phase. OAuthWebFactory reads ServiceProviderType to choose which client class to instantiate.
 */
using System;

namespace EasyOAuth.Core
{
    public class OAuthV1ServiceProviderDescription
    {
        #region Private Variables
        private string _requestTokenUrl = null;
        private string _verifierUrl = null;
        private string _accessTokenUrl = null;
        private string _obtainProfileUrl= null;
        private OAuthSignatureMethods _signatureMethod;
        private bool _verifyCodeRequiredInDesktopMode;
        /// <summary>
        /// OAuthWebFactory passes this to Activator.CreateInstance with five arguments
        /// (description, callback URL, consumer key, consumer secret, scope), so the named type
        /// needs a matching constructor.
        /// </summary>
        private Type _serviceProviderType = null; 
        #endregion

        #region Properties
        public string RequestTokenUrl
        {
            get { return _requestTokenUrl; }
            private set { _requestTokenUrl = value; }
        }

        public string VerifierUrl
        {
            get { return _verifierUrl; }
            private set { _verifierUrl = value; }
        }

        public string AccessTokenUrl
        {
            get { return _accessTokenUrl; }
            private set { _accessTokenUrl = value; }
        }

        public string ObtainProfileUrl
        {
            get { return _obtainProfileUrl; }
            private set { _obtainProfileUrl = value; }
        }

        public OAuthSignatureMethods SignatureMethod
        {
            get { return _signatureMethod; }
            private set { _signatureMethod = value; }
        }

        public bool IsVerifyCodeRequiredInDesktopMode
        {
            get { return _verifyCodeRequiredInDesktopMode; }
            private set { _verifyCodeRequiredInDesktopMode = value; }
        }

        public Type ServiceProviderType
        {
            get { return _serviceProviderType; }
            private set { _serviceProviderType = value; }
        }
        #endregion 

        #region Construcotr
        /// <summary>
        /// Six-argument form. The desktop-mode verify flag is not a parameter and is set to true
        /// below. The configuration path in OAuthWebFactory uses this form.
        /// </summary>
        public OAuthV1ServiceProviderDescription(Type ServiceProviderType, OAuthSignatureMethods SignatureMethod, 
                        string RequestTokenUrl, string VerifierUrl, string AccessTokenUrl, string ObtainProfileUrl)
        {
            this.ServiceProviderType = ServiceProviderType;
            this.SignatureMethod = SignatureMethod;
            this.RequestTokenUrl = RequestTokenUrl;
            this.VerifierUrl = VerifierUrl;
            this.AccessTokenUrl = AccessTokenUrl;
            this.ObtainProfileUrl = ObtainProfileUrl; 

            IsVerifyCodeRequiredInDesktopMode = true;
        }

        /// <summary>
        /// Same as the other constructor but takes the desktop-mode verify flag explicitly.
        /// OAuthWebFactory uses this form when it builds a description from explicit arguments.
        /// </summary>
        public OAuthV1ServiceProviderDescription(Type ServiceProviderType, OAuthSignatureMethods SignatureMethod,
                        string RequestTokenUrl, string VerifierUrl, string AccessTokenUrl, string ObtainProfileUrl, bool IsVerifyCodeRequiredInDesktopMode)
        {
            this.ServiceProviderType = ServiceProviderType;
            this.SignatureMethod = SignatureMethod;
            this.RequestTokenUrl = RequestTokenUrl;
            this.VerifierUrl = VerifierUrl;
            this.AccessTokenUrl = AccessTokenUrl;
            this.ObtainProfileUrl = ObtainProfileUrl;
            this.IsVerifyCodeRequiredInDesktopMode = IsVerifyCodeRequiredInDesktopMode;
        } 
        #endregion 
    }
}
