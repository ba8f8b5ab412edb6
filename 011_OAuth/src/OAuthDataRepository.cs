using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using EasyOAuth.Core;

namespace OAuth
{
    #region OAuthDataTag
    /// <summary>
    /// Marks a property of a data repository as an extra OAuth parameter of the given name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class OAuthDataTag : Attribute
    {
        public OAuthDataTag(string Name)
        {
            this.Name = Name;
        }

        /// <summary>
        /// Parameter name
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The parameter joins the request token phase.
        /// </summary>
        public bool RequireAtRequestToken { get; set; }
    }
    #endregion

    #region OAuthDataRepository
    /// <summary>
    /// The OAuth 1.0 data of one provider: consumer, token pair, verifier and the request
    /// parameters, with the signature and the Authorization header of each phase.
    /// Values may be kept URL-encoded or plain: each is encoded once when it is signed or sent.
    /// </summary>
    public class OAuthDataRepository
    {
        #region Properties
        public string ConsumerKey { get; set; }
        public string ConsumerSecret { get; set; }
        public string Version { get; set; }
        public string SignatureMethod { get; set; }
        public string Callback { get; set; }
        public string Token { get; set; }
        public string TokenSecret { get; set; }
        public string Verifier { get; set; }
        public string Signature { get; set; }
        public string ProviderUserID { get; set; }

        /// <summary>
        /// OAuth 1.0 access tokens don't expire unless the provider says so.
        /// </summary>
        public DateTime ExpireDate { get; set; } = DateTime.MaxValue;
        public DateTime ObtainAccessTokenDate { get; set; }

        private string _nonce;
        private string _timestamp;
        #endregion

        #region Request Parameters
        /// <summary>
        /// A new nonce and timestamp for the next request.
        /// </summary>
        public void MakeNewRequestParams()
        {
            _nonce = OAuthUtility.GetOAuthNonce();
            _timestamp = OAuthUtility.GetOAuthTimestamp();
        }

        /// <summary>
        /// The OAuth parameters of a phase, sorted, each value encoded once.
        /// </summary>
        private SortedDictionary<string, string> GetOAuthParameters(OAuthTagRenderPhraseEnum Phrase)
        {
            SortedDictionary<string, string> Params = new SortedDictionary<string, string>(StringComparer.Ordinal);
            Params["oauth_consumer_key"] = ConsumerKey;
            Params["oauth_nonce"] = _nonce;
            Params["oauth_signature_method"] = SignatureMethod;
            Params["oauth_timestamp"] = _timestamp;
            Params["oauth_version"] = Version;
            if (Phrase == OAuthTagRenderPhraseEnum.RequestToken)
            {
                Params["oauth_callback"] = Callback;
                foreach (PropertyInfo Property in GetType().GetProperties())
                    foreach (OAuthDataTag Tag in Property.GetCustomAttributes(typeof(OAuthDataTag), true))
                        if (Tag.RequireAtRequestToken)
                            Params[Tag.Name] = Property.GetValue(this, null) as string;
            }
            else
                Params["oauth_token"] = Token;
            if (Phrase == OAuthTagRenderPhraseEnum.AccessToken)
                Params["oauth_verifier"] = Verifier;
            foreach (string Key in Params.Keys.ToList())
                Params[Key] = Encode(Params[Key]);
            return Params;
        }

        private static string Encode(string Value)
        {
            return OAuthUtility.UrlEncode(Uri.UnescapeDataString(Value ?? string.Empty));
        }
        #endregion

        #region Signature
        /// <summary>
        /// The OAuth 1.0 signature base string: method, URL without its query, and the sorted
        /// parameters (the URL's query among them, each once).
        /// </summary>
        public string GetOAuthSiguatureBase(Uri RequestUri, string HttpMethod, OAuthTagRenderPhraseEnum Phrase)
        {
            SortedDictionary<string, string> Params = GetOAuthParameters(Phrase);
            foreach (string Pair in RequestUri.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] NameValue = Pair.Split(new[] { '=' }, 2);
                Params[Encode(NameValue[0])] = Encode(NameValue.Length > 1 ? NameValue[1] : string.Empty);
            }
            string NormalizedUrl = RequestUri.Scheme.ToLowerInvariant() + "://" + RequestUri.Host.ToLowerInvariant()
                + (RequestUri.IsDefaultPort ? string.Empty : ":" + RequestUri.Port) + RequestUri.AbsolutePath;
            string ParamString = string.Join("&", Params.Select(p => p.Key + "=" + p.Value));
            return HttpMethod.ToUpperInvariant() + "&" + OAuthUtility.UrlEncode(NormalizedUrl) + "&" + OAuthUtility.UrlEncode(ParamString);
        }

        /// <summary>
        /// Signs the request of a phase (HMAC-SHA1, or PLAINTEXT when configured) into Signature.
        /// </summary>
        public void PrepareRequestSignature(Uri RequestUri, string HttpMethod, OAuthTagRenderPhraseEnum Phrase)
        {
            string Key = Encode(ConsumerSecret) + "&" + (Phrase == OAuthTagRenderPhraseEnum.RequestToken ? string.Empty : Encode(TokenSecret));
            Signature = SignatureMethod == "PLAINTEXT" ? Key : OAuthUtility.ComputeHMACSHA1Hash(Key, GetOAuthSiguatureBase(RequestUri, HttpMethod, Phrase));
        }
        #endregion

        #region Authorization Header
        private string RenderOAuthAuthorizationHeader(OAuthTagRenderPhraseEnum Phrase)
        {
            SortedDictionary<string, string> Params = GetOAuthParameters(Phrase);
            Params["oauth_signature"] = Encode(Signature);
            return "OAuth " + string.Join(",", Params.Select(p => p.Key + "=\"" + p.Value + "\""));
        }

        public virtual string RenderOAuthAuthorizationHeaderForRequestToken()
        {
            return RenderOAuthAuthorizationHeader(OAuthTagRenderPhraseEnum.RequestToken);
        }

        public virtual string RenderOAuthAuthorizationHeaderForAccessToken()
        {
            return RenderOAuthAuthorizationHeader(OAuthTagRenderPhraseEnum.AccessToken);
        }

        public virtual string RenderOAuthAuthorizationHeaderForPerformRequest()
        {
            return RenderOAuthAuthorizationHeader(OAuthTagRenderPhraseEnum.PerformRequest);
        }
        #endregion
    }
    #endregion
}
