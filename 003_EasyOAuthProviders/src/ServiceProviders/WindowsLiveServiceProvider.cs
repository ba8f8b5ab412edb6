namespace EasyOAuth.Providers.ServiceProviders
{
    /// <summary>
    /// This class provides Windows Live service detail information and endpoint URL for OAuth communication.
    /// </summary>
    public class WindowsLiveServiceProvider : Core.OAuthV2ServiceProviderDescription
    {
        /// <summary>
        /// Initialize new instance of WindowsLiveServiceProvider class.
        /// </summary>
        /// <remarks>
        /// The default Property value and URL link for OAuth communication are following :
        /// VerifierUrl ("https://oauth.live.com/authorize?client_id={0}&scope={1}&response_type=token&redirect_uri=https://oauth.live.com/desktop"),
        /// RequestAccessTokenUrl ("https://oauth.live.com/token?client_id={0}&redirect_uri={1}&client_secret={2}&code={3}&grant_type=authorization_code"),
        /// ObtainProfileUrl ("https://apis.live.net/v5.0/me")
        /// </remarks>
        public WindowsLiveServiceProvider() : base(typeof(WindowsLiveServiceProvider), 
            "https://oauth.live.com/authorize?client_id={0}&scope={1}&response_type=token&redirect_uri=https://oauth.live.com/desktop",
            "https://oauth.live.com/token?client_id={0}&redirect_uri={1}&client_secret={2}&code={3}&grant_type=authorization_code",
            "https://apis.live.net/v5.0/me") { }

        /// <summary>
        /// Initialize new instance of WindowsLiveServiceProvider class.
        /// </summary>
        /// <param name="VerifierUrl">The URL that request token to connect Windows Live</param>
        /// <param name="RequestAccessTokenUrl">The URL that verify the authority</param>
        /// <param name="ObtainProfileUrl">The URL that obtain profile</param>
        public WindowsLiveServiceProvider(string VerifierUrl, string RequestAccessTokenUrl,
            string ObtainProfileUrl) : base(typeof(WindowsLiveServiceProvider), VerifierUrl, RequestAccessTokenUrl, ObtainProfileUrl)
        { }
        
    }
}
