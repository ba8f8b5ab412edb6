using System;

namespace EasyOAuth.Core
{
    /// <summary>
    /// Carries the raw profile text that a provider returned.
    /// </summary>
    public class OAuthProfileRequestedEventArgs : EventArgs
    {
        private string _profileData;

        public string ProfileData
        {
            get { return _profileData; }
        }

        public OAuthProfileRequestedEventArgs(string ProfileData)
        {
            _profileData = ProfileData;
        }
    }
}
