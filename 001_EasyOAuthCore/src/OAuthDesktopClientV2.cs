/*
 * Wraps an OAuth 2 service for a desktop application: it gets an access token through a browser
 * consent dialog, then sends API calls that carry that token. The token must be set before Invoke,
 * which throws otherwise. It can come from VerifyAuthentication, the four-argument constructor or
 * SetAuthorizedInformation. Invoke builds a URL-encoded body from the given parameters, appends
 * access_token to the URL and passes both to a new OAuthNetworkService for a synchronous request.
 * Subclasses supply LoadProfile and may override HandlingOAuthCompleted to act on the values
 * returned with the token.
 */
using System.Net;
using System;
using System.Web;
using System.Windows.Forms;
using System.Text;
using System.Collections.Generic;
using System.Collections.Specialized;
using EasyOAuth.DesktopConsent;

namespace EasyOAuth.Core
{
    /// <summary>
    /// After construction only the token and its expiry change; the service description, consumer
    /// key and scope stay as the constructor received them.
    /// </summary>
    public abstract class OAuthDesktopClientV2 : IOAuthProfileLoader
    {
        #region 事件声明
        //验证码请求事件
        public event VerifierRequestedEventHandler VerifierRequested;
        //AccessToken请求事件
        public event AccessTokenRequestedEventHandler AccessTokenRequested;
        //调用服务事件
        public event ServiceMethodInvokedEventHandler ServiceMethodInvoked;
        //读取授权用户配置文件事件
        public event ProfileRequestedEventHandler ProfileRequested;
        #endregion

        #region 变量声明

        #region 内部设置变量
        //服务描述
        private OAuthV2ServiceProviderDescription _serviceProviderDescription = null;
        //应用标识
        private string _consumerKey = null;
        //回调URL地址
        private string _callbackUrl = "oob";
        //访问Token
        private string _token = null;
        //访问Token授权范围
        private string _scope = null;
        //Token到期时间
        private DateTime _expireDate = new DateTime(9999, 12, 31, 23, 59, 59);
        //参数集合
        private List<KeyValuePair<string, string>> _oauthParameters = new List<KeyValuePair<string, string>>();
        #endregion

        #endregion

        #region 属性定义
        /// <summary>
        /// 获取访问令牌
        /// </summary>
        public string Token { get { return this._token; } }
        /// <summary>
        /// 获取访问令牌过期时间
        /// </summary>
        public DateTime TokenExpireDate { get { return this._expireDate; } }
        /// <summary>
        /// 获取服务提供商描述
        /// </summary>
        public OAuthV2ServiceProviderDescription ServiceProvider { get { return this._serviceProviderDescription; } }
        #endregion

        #region OAuthService 构造函数
        /// <summary>
        /// 初始化构造函数
        /// </summary>
        /// <param name="ServiceProviderDescription">服务提供商描述</param>
        /// <param name="Scope">授权范围</param>
        /// <param name="ConsumerKey">应用标识</param>
        public OAuthDesktopClientV2(OAuthV2ServiceProviderDescription ServiceProviderDescription,
            string Scope, string ConsumerKey)
        {
            // No argument is checked here; a null description fails later, when
            // VerifyAuthentication reads its VerifierUrl.
            this._serviceProviderDescription = ServiceProviderDescription;
            this._consumerKey = ConsumerKey;
            this._scope = Scope;
        }

        /// <summary>
        /// 初始化OAuth客户端，不需要授权
        /// </summary>
        /// <param name="ServiceProviderDescription">服务提供商描述</param>
        /// <param name="Scope">授权范围</param>
        /// <param name="ConsumerKey">应用标识</param>
        /// <param name="AccessToken">令牌</param>
        public OAuthDesktopClientV2(OAuthV2ServiceProviderDescription ServiceProviderDescription,
            string Scope, string ConsumerKey, string AccessToken)
        {
            // Storing the token here lets Invoke work at once without the consent dialog, and the
            // expiry keeps its far-future default because no lifetime is known.
            this._serviceProviderDescription = ServiceProviderDescription;
            this._consumerKey = ConsumerKey;
            this._scope = Scope;
            this._token = AccessToken;
        }
        #endregion

        #region 外部调用接口

        /// <summary>
        /// 验证访问授权
        /// </summary>
        public void VerifyAuthentication()
        {
            // VerifierUrl is used as a format string: {0} receives the consumer key and {1} the
            // scope, so a placeholder above {1} makes string.Format throw FormatException. The
            // using block disposes the form on every exit, including the throws below.
            using (AuthorizeConsentForm frmConsent = new AuthorizeConsentForm(
                    string.Format(this._serviceProviderDescription.VerifierUrl, this._consumerKey, this._scope), false))
            {
                frmConsent.DisplayConsentPrompt = "Please signin and authorize application to access specified Authorization Service, " +
                    "Authorization Service will provide an verify code, please input Verify code at below field to authorize access. " +
                    "When you see 'Success' on browser screen, please click 'Authorize' to get access token.";

                // Success needs both an OK dialog result and a final URL containing access_token;
                // a cancelled dialog, or a final URL without a token, ends in
                // OAuthUnauthorizedException.
                if (frmConsent.ShowDialog() == DialogResult.OK)
                {
                    //解析重定向地址中的参数
                    if (frmConsent.FinalBrowserUrl.Contains("access_token"))
                    {
                        //解析参数授权结果，获取口令
                        NameValueCollection parameters = HttpUtility.ParseQueryString(frmConsent.FinalBrowserUrl.Substring(frmConsent.FinalBrowserUrl.LastIndexOfAny(new char[] { '#', '?' }) + 1));
                        // The token is read from the fragment after "#", or from the query where
                        // the URL has no fragment.
                        this._token = parameters["access_token"];
                        // The lifetime is counted from local time when the dialog closes. For
                        // example, expires_in=3600 gives now plus one hour. A missing expires_in
                        // leaves the expiry unknown.
                        if (parameters["expires_in"] != null)
                            this._expireDate = DateTime.Now.AddSeconds(Convert.ToInt32(parameters["expires_in"]));

                        // Runs only after the token and expiry are stored, so an override can
                        // already read Token and TokenExpireDate; it receives every parsed
                        // parameter, including any beyond access_token and expires_in.
                        this.HandlingOAuthCompleted(parameters);
                    }
                    else
                        throw new OAuthUnauthorizedException("ERROR_UNAUTHORIZED_BY_USER", string.Empty,
                            string.Empty, string.Empty, string.Empty);
                }
                else
                    throw new OAuthUnauthorizedException("ERROR_UNAUTHORIZED_BY_USER", string.Empty,
                        string.Empty, string.Empty, string.Empty);
            }
        }

        /// <summary>
        /// 请求用户数据
        /// </summary>
        /// <param name="InvokeURL">调用接口名</param>
        /// <param name="InvokeMethod">调用请求方式</param>
        /// <param name="Parameters">请求参数</param>
        /// <returns>返回内容</returns>
        public byte[] Invoke(string InvokeURL, string InvokeMethod, NameValueCollection Parameters)
        {
            // Checked before anything is built, so no request goes out without a token;
            // TokenExpireDate is not consulted, so an expired token is still sent.
            if (string.IsNullOrEmpty(this._token))
                throw new OAuthException("ERROR_VALID_ACCESS_TOKEN_IS_REQUIRED");

            StringBuilder builder = new StringBuilder();
            // For a key with several values, the NameValueCollection indexer returns them joined
            // by commas, so they are encoded together as one pair.
            if (Parameters != null && Parameters.Count > 0)
            {
                foreach (string key in Parameters.Keys)
                {
                    // The separator goes only between pairs, so the body never starts or ends with
                    // "&".
                    if (builder.Length > 0)
                        builder.Append("&");

                    // Keys and values are URL-encoded, so "&", "=" or spaces stay in their value.
                    builder.Append(string.Format("{0}={1}", OAuthUtility.UrlEncode(key), OAuthUtility.UrlEncode(Parameters[key])));
                }
            }

            if (Parameters == null || Parameters.Count == 0)
            {
                // The token is appended after "?", or after "&" where InvokeURL has a query.
                return new OAuthNetworkService().MakeHttpRequest(InvokeMethod.ToUpper(),
                    InvokeURL + (InvokeURL.Contains("?") ? "&" : "?") + "access_token=" + this._token, null, null);
            }
            else
            {
                //发起网络请求
                return new OAuthNetworkService().MakeHttpRequest(InvokeMethod.ToUpper(),
                    InvokeURL + (InvokeURL.Contains("?") ? "&" : "?") + "access_token=" + this._token, null,
                    System.Text.Encoding.UTF8.GetBytes(builder.ToString()));
            }
        }

        /// <summary>
        /// 设置已授权访问相关信息
        /// </summary>
        /// <param name="AccessToken">授权访问AccessToken</param>
        public void SetAuthorizedInformation(string AccessToken)
        {
            // An empty string is rejected with the same ArgumentNullException as null.
            if (string.IsNullOrEmpty(AccessToken))
                throw new ArgumentNullException("AccessToken", "ERROR_AUTHORIZATION_CANNOT_BE_NULL_OR_EMPTY");

            // Only the token is replaced; TokenExpireDate keeps whatever value it had before.
            this._token = AccessToken;
        }

        /// <summary>
        /// 用于处理用户授权完成任务
        /// </summary>
        public virtual void HandlingOAuthCompleted(NameValueCollection OAuthCompletedParameters) { }

        /// <summary>
        /// 加载授权用户配置文件
        /// </summary>
        /// <returns>返回用户配置文件参数</returns>
        public abstract NameValueCollection LoadProfile();

        #endregion

        #region 事件触发函数
        //请求Verifier方法
        public void OnVerifierRequested()
        {
            // Raising with no subscribers does nothing; every raise passes a new, empty EventArgs.
            if (VerifierRequested != null)
                VerifierRequested(this, new EventArgs());
        }
        //请求AccessToken方法
        public void OnAccessTokenRequested()
        {
            // Same pattern as OnVerifierRequested: nothing happens without subscribers.
            if (AccessTokenRequested != null)
                AccessTokenRequested(this, new EventArgs());
        }
        //调用服务方法
        public void OnServiceMethodInvoked()
        {
            // Same pattern again, with an empty EventArgs for each raise.
            if (ServiceMethodInvoked != null)
                ServiceMethodInvoked(this, new EventArgs());
        }
        //读取授权用户配置文件方法
        public void OnProfileRequested(OAuthProfileRequestedEventArgs e)
        {
            // Unlike the other raisers, the caller's own argument object is handed to the
            // handlers, so they all see that same instance.
            if (ProfileRequested != null)
                ProfileRequested(this, e);
        }
        #endregion
    }
}
