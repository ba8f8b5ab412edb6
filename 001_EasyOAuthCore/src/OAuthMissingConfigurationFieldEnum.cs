namespace EasyOAuth.Core
{
    /// <summary>
    /// OAuth缺失必要Config配置项类型枚举定义
    /// </summary>
    public enum OAuthMissingConfigurationFieldEnum
    {
        /// <summary>
        /// 缺少应用标识
        /// </summary>
        ConsumerKey = 0,
        /// <summary>
        /// 缺少应用密钥
        /// </summary>
        ConsumerSecret = 1,
        /// <summary>
        /// 缺少授权范围
        /// </summary>
        Scope = 2,
        /// <summary>
        /// 缺少设置请求Token的URL
        /// </summary>
        RequestTokenUrl = 3,
        /// <summary>
        /// 缺少设置请求验证码的URL
        /// </summary>
        RequestVerifierUrl = 4,
        /// <summary>
        /// 缺少设置请求访问Token的URL
        /// </summary>
        RequestAccessTokenUrl = 5,
        /// <summary>
        /// 缺少设置获取用户信息
        /// </summary>
        ObtainUserInfoUrl = 6,
    }
}
