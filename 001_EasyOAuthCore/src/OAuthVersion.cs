namespace EasyOAuth.Core
{
    /// <summary>
    /// OAuth版本类型枚举定义
    /// </summary>
    public enum OAuthVersion
    {
        /// <summary>
        /// OAuth V1.x
        /// </summary>
        V1 = 0,
        /// <summary>
        /// OAuth V2.0
        /// </summary>
        V2 = 1
    }
}
