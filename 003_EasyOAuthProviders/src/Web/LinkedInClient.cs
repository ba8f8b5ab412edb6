/*
 * Reads the LinkedIn member profile as XML for a web OAuth 1.0 client and returns the id, the name
 * and an always-empty email. Unlike the desktop LinkedInClient, it fires no profile-requested
 * event.
 */
using System.Text;
using System.Collections.Specialized;
using System.Xml;

using EasyOAuth.Core;
using EasyOAuth.Providers.ServiceProviders;

namespace EasyOAuth.Providers.Web
{
    /// <summary>
    /// This class offers simple method to connect and access LinkedIn authenticated server.
    /// </summary>
    public class LinkedInClient : OAuthWebClientV1
    {
        #region Constructor

        public LinkedInClient(string CallbackUrl, string ConsumerKey, string ConsumerSecret) :
            base(new LinkedInServiceProvider(), CallbackUrl, ConsumerKey, ConsumerSecret) { }

        public LinkedInClient(OAuthV1ServiceProviderDescription ServiceDescription, string CallbackUrl, string ConsumerKey,
            string ConsumerSecret, string Scope) : base(ServiceDescription, CallbackUrl, ConsumerKey, ConsumerSecret, Scope) { }
        #endregion

        /// <summary>
        /// Nothing from the token exchange response is stored.
        /// </summary>
        protected override void HandlingOAuthCompleted(NameValueCollection OAuthCompletedParameters) { }

        public override NameValueCollection LoadProfile()
        {
            string data = Encoding.UTF8.GetString(Invoke(this.ServiceProvider.ObtainProfileUrl, "GET", null));
            NameValueCollection nvcProfile = new NameValueCollection();

            XmlDocument xmldoc = new XmlDocument();
            // A null resolver keeps the parser from loading external DTDs or entities that the XML
            // refers to.
            xmldoc.XmlResolver = null;

            xmldoc.LoadXml(data);

            // LinkedIn currently doesn't return email address
            nvcProfile.Add("email", "");
            // Each XPath takes the first matching node anywhere in the document. A missing node
            // makes SelectSingleNode return null, and InnerText then throws.
            nvcProfile.Add("id", xmldoc.SelectSingleNode("//person/id").InnerText);
            // One space joins the parts, so "Jane" and "Doe" give "Jane Doe".
            nvcProfile.Add("name", xmldoc.SelectSingleNode("//person/first-name").InnerText + " " +
                xmldoc.SelectSingleNode("//person/last-name").InnerText);
            xmldoc = null;

            return nvcProfile;
        }
    }
}
