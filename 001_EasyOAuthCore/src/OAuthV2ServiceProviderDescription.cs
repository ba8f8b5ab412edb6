/*
 * Describes an OAuth 2.0 service provider: the verifier URL, the access-token URL, the profile URL
 * and the client type to create. Unlike the V1 description it has no request-token URL and no
 * signature method. The constructor sets each value once through private setters.
 */
using System;

namespace EasyOAuth.Core
{
    public class OAuthV2ServiceProviderDescription
    {
        #region Private Variables
        private string _obtainProfileUrl = null;
        private string _verifierUrl = null;
        private string _requestAccessTokenUrl = null;
        /// <summary>
        /// OAuthWebFactory passes this to Activator.CreateInstance and casts the result to
        /// OAuthWebClientV2, so it must name a concrete subclass with a matching five-argument
        /// constructor.
        /// </summary>
        private Type _serviceProviderType = null;
        #endregion

        #region Properties
        public string ObtainProfileUrl
        {
            get { return _obtainProfileUrl; }
            private set { _obtainProfileUrl = value; }
        }

        public string VerifierUrl
        {
            get { return _verifierUrl; }
            private set { _verifierUrl = value; }
        }

        public string RequestAccessTokenUrl
        {
            get { return _requestAccessTokenUrl; }
            private set { _requestAccessTokenUrl = value; }
        }

        public Type ServiceProviderType
        {
            get { return _serviceProviderType; }
            private set { _serviceProviderType = value; }
        }
        #endregion

        #region Construcotr
        public OAuthV2ServiceProviderDescription(Type ServiceProviderType,
                        string VerifierUrl, string RequestAccessTokenUrl, string ObtainProfileUrl)
        {
            this.ServiceProviderType = ServiceProviderType;
            this.VerifierUrl = VerifierUrl;
            this.RequestAccessTokenUrl = RequestAccessTokenUrl;
            this.ObtainProfileUrl = ObtainProfileUrl;
        }
        #endregion 
    }
}
