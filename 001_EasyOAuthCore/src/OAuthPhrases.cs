/*
 * Numbers the four stages of an OAuth exchange, from request token to invocation.
 */
namespace EasyOAuth.Core
{
    /// <summary>
    /// OAuth获取访问授权阶段
    /// </summary>
    public enum OAuthPhrases
    {
        RequestToken = 0,
        Verifier = 1,
        RequestAccessToken = 2,
        Invoke = 3
    }
}
