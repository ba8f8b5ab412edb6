/*
 * Builds signed URLs for each step of Flickr's frob-based authorization: fetching a frob, sending
 * the user to the consent page, trading the frob for a token, and calling a method with that
 * token. Each URL carries an api_sig made by hashing the consumer secret followed by the request's
 * parameter names and values with MD5, then writing the hash as lowercase hex. The steps depend on
 * state set between calls. Frob must hold the frob from the first step before the consent and
 * token URLs are built, Permission picks the perms value, and the inherited Token must be set
 * before a method call is built.
 */
using System.Text;
using System;
using System.Security.Cryptography;
using System.Web;
using EasyOAuth.Core;


namespace OAuth.Web
{
    /// <summary>
    /// Maps to the perms word sent to Flickr: Read to "read", ReadWrite to "write", ReadWriteDelete
    /// to "delete". Read is what an unset field holds, since it is the first member.
    /// </summary>
    public enum FlickrRequestPermissionEnum
    {
        Read,
        ReadWrite,
        ReadWriteDelete
    }
    public class FlickrDataRepository : OAuthDataRepository
    {
        private FlickrRequestPermissionEnum _permission;
        /// <summary>
        /// Set by the caller from the getFrob response; used both in the signed text and in the
        /// query string of the consent and token URLs.
        /// </summary>
        private string _frob;
        private string _userId;
        private string _name;
        private string _fullName;

        public FlickrRequestPermissionEnum Permission
        {
            set { _permission = value; }
            get { return _permission; }
        }
        public string Frob
        {
            set { _frob = value; }
            get { return _frob; }
        }
        public string UserID
        {
            set { _userId = value; }
            get { return _userId; }
        }
        public string Name
        {
            set { _name = value; }
            get { return _name; }
        }
        public string FullName
        {
            set { _fullName = value; }
            get { return _fullName; }
        }

        public string BuildRequestUrlForRequestToken()
        {
            string requestUrl = "http://api.flickr.com/services/rest/?method=flickr.auth.getFrob&api_key={0}&api_sig={1}";
            // The secret comes first, then the parameter names with their values, in alphabetical
            // order by name. For secret "abc" and key "123" the hashed text is
            // "abcapi_key123methodflickr.auth.getFrob".
            string sigBase = "{0}api_key{1}methodflickr.auth.getFrob";

            MD5CryptoServiceProvider md5CryptoService = new MD5CryptoServiceProvider();
            var sb = new StringBuilder();
            byte[] bytes;

            // MD5 yields 16 bytes, and the x2 format writes each one as two lowercase hex digits,
            // so api_sig is always 32 characters.
            bytes = md5CryptoService.ComputeHash(Encoding.UTF8.GetBytes(String.Format(sigBase, ConsumerSecret, ConsumerKey)));
            foreach (byte b in bytes)
                sb.Append(String.Format("{0:x2}", b));

            return String.Format(requestUrl, ConsumerKey, sb.ToString());
        }

        public string BuildRequestUrlForConsentRequest()
        {
            string requestUrl = "http://www.flickr.com/services/auth/?api_key={0}&perms={1}&frob={2}&api_sig={3}";
            string sigBase = "{0}api_key{1}frob{2}perms{3}";

            // The perms word must be the same in the signed text and in the URL, so both switches
            // use the same mapping. The default branch is reached only for a value cast outside
            // the three members.
            switch (Permission)
            {
                case FlickrRequestPermissionEnum.Read:
                    sigBase = String.Format(sigBase, ConsumerSecret, ConsumerKey, Frob, "read");
                    break;
                case FlickrRequestPermissionEnum.ReadWrite:
                    sigBase = String.Format(sigBase, ConsumerSecret, ConsumerKey, Frob, "write");
                    break;
                case FlickrRequestPermissionEnum.ReadWriteDelete:
                    sigBase = String.Format(sigBase, ConsumerSecret, ConsumerKey, Frob, "delete");
                    break;
                default:
                    throw new OAuthException("ERROR_NOT_SUPPORTED_FLICKR_PERMISSION");
            }
            MD5CryptoServiceProvider md5CryptoService = new MD5CryptoServiceProvider();
            var sb = new StringBuilder();
            byte[] bytes;

            bytes = md5CryptoService.ComputeHash(Encoding.UTF8.GetBytes(sigBase));
            foreach (byte b in bytes)
                sb.Append(String.Format("{0:x2}", b));

            switch (Permission)
            {
                case FlickrRequestPermissionEnum.Read:
                    return String.Format(requestUrl, ConsumerKey, "read", Frob, sb.ToString());
                case FlickrRequestPermissionEnum.ReadWrite:
                    return String.Format(requestUrl, ConsumerKey, "write", Frob, sb.ToString());
                case FlickrRequestPermissionEnum.ReadWriteDelete:
                    return String.Format(requestUrl, ConsumerKey, "delete", Frob, sb.ToString());
                default:
                    throw new OAuthException("ERROR_NOT_SUPPORTED_FLICKR_PERMISSION");
            }

        }

        public string BuildRequestUrlForRequestAccessToken()
        {
            string requestUrl = "http://api.flickr.com/services/rest/?method=flickr.auth.getToken&api_key={0}&frob={1}&api_sig={2}";
            // Same scheme as the frob request with frob added; the names api_key, frob, method
            // stay in alphabetical order.
            string sigBase = "{0}api_key{1}frob{2}methodflickr.auth.getToken";

            MD5CryptoServiceProvider md5CryptoService = new MD5CryptoServiceProvider();
            var sb = new StringBuilder();
            byte[] bytes;

            bytes = md5CryptoService.ComputeHash(Encoding.UTF8.GetBytes(String.Format(sigBase, ConsumerSecret, ConsumerKey, Frob)));
            foreach (byte b in bytes)
                sb.Append(String.Format("{0:x2}", b));

            return String.Format(requestUrl, ConsumerKey, Frob, sb.ToString());
        }

        /// <summary>
        /// The signed text and the URL carry auth_token; any extra call parameters have no place
        /// here, so only methods taking no other arguments can be signed this way.
        /// </summary>
        public string BuildRequestUrlForPerformRequest(string Method)
        {
            string requestUrl = "http://api.flickr.com/services/rest/?method={0}&api_key={1}&auth_token={2}&api_sig={3}";
            string sigBase = "{0}api_key{1}auth_token{2}method{3}";

            MD5CryptoServiceProvider md5CryptoService = new MD5CryptoServiceProvider();
            var sb = new StringBuilder();
            byte[] bytes;

            bytes = md5CryptoService.ComputeHash(Encoding.UTF8.GetBytes(String.Format(sigBase, ConsumerSecret, ConsumerKey, Token, Method)));
            foreach (byte b in bytes)
                sb.Append(String.Format("{0:x2}", b));

            return String.Format(requestUrl, Method, ConsumerKey, Token, sb.ToString());
        }
    }
}
