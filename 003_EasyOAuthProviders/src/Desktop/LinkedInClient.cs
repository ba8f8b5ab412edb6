/*
 * Fetches the signed-in LinkedIn member's profile as XML for a desktop OAuth 1.0 client and maps
 * it to id, name and email entries. LoadProfile calls the inherited Invoke on the provider's
 * profile URL, reads three nodes with XPath and then hands the raw XML to the profile-requested
 * event.
 */
using System.Text;
using System.Collections.Specialized;
using System.Xml;

using EasyOAuth.Core;
using EasyOAuth.Providers.ServiceProviders;

namespace EasyOAuth.Providers.Desktop
{
    /// <summary>
    /// This class offers simple method to connect and access LinkedIn authenticated server.
    /// </summary>
    public class LinkedInClient : OAuthDesktopClientV1
    {
        #region Constructor

        public LinkedInClient(string ConsumerKey, string ConsumerSecret) : base(new LinkedInServiceProvider(), ConsumerKey, ConsumerSecret) { }

        public LinkedInClient(OAuthV1ServiceProviderDescription ServiceDescription, string ConsumerKey, string ConsumerSecret, string Scope) :
            base(ServiceDescription, ConsumerKey, ConsumerSecret, Scope) { }
        #endregion

        protected override void HandlingOAuthCompleted(NameValueCollection OAuthCompletedParameters) { }

        public override NameValueCollection LoadProfile()
        {
            string data = Encoding.UTF8.GetString(Invoke(this.ServiceProvider.ObtainProfileUrl, "GET", null));
            NameValueCollection nvcProfile = new NameValueCollection();

            XmlDocument xmldoc = new XmlDocument();
            // With no resolver, the parser loads no external DTDs or entities that the response
            // names.
            xmldoc.XmlResolver = null;

            // Load Email
            xmldoc.LoadXml(data);

            // LinkedIn currently doesn't return email address
            nvcProfile.Add("email", "");
            // "//person/id" matches at any depth and takes the first hit; a missing node makes
            // SelectSingleNode return null, and InnerText then throws NullReferenceException.
            nvcProfile.Add("id", xmldoc.SelectSingleNode("//person/id").InnerText);
            // First and last names are joined with one space, so "Jane" and "Doe" give "Jane Doe".
            nvcProfile.Add("name", xmldoc.SelectSingleNode("//person/first-name").InnerText + " " +
                xmldoc.SelectSingleNode("//person/last-name").InnerText);
            xmldoc = null;

            this.OnProfileRequested(new OAuthProfileRequestedEventArgs(data));

            return nvcProfile;
        }
    }
}
