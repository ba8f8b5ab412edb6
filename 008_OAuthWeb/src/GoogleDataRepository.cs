/*
 * Adds a Scope value carrying an OAuthDataTag marked for the request-token step. It also rebuilds
 * the base class's request-token Authorization header with the scope entry taken out.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Web;
using System.Security.Cryptography;

namespace OAuth.Web
{
    public class GoogleDataRepository : OAuthDataRepository
    {
        private string _scope;
        [OAuthDataTag("scope", RequireAtRequestToken = true)]
        public string Scope
        {
            get { return _scope; }
            set { _scope = value; }
        }

        /// <summary>
        /// Splits the base header on commas and each part at '=', then drops the part keyed scope.
        /// For example, oauth_nonce="n",scope="s",oauth_version="1.0" becomes
        /// oauth_nonce="n",oauth_version="1.0".
        /// </summary>
        public override string RenderOAuthAuthorizationHeaderForRequestToken()
        {
            string _header = base.RenderOAuthAuthorizationHeaderForRequestToken();

            StringBuilder _builder = new StringBuilder();

            Dictionary<string, string> _headerdic = new Dictionary<string, string>();
            // parse oauth header
            string[] _params = _header.Split(',');
            foreach (string _param in _params)
            {
                // Each part needs an '=' and a key not seen before, since Dictionary.Add throws on
                // a repeated key.
                _headerdic.Add(_param.Split('=')[0], _param.Split('=')[1]);
            }
            // remove scope from oauth header
            _headerdic.Remove("scope");
            foreach (KeyValuePair<string, string> _par in _headerdic)
            {
                // Commas go only between entries, so the result has no leading or trailing comma.
                if (_builder.Length == 0)
                    _builder.Append(_par.Key + "=" + _par.Value);
                else
                    _builder.Append("," + _par.Key + "=" + _par.Value);
            }

            return _builder.ToString();
        }
    }
}
