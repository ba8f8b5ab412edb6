/*
 * Lists the three OAuth signature methods: plain text, HMAC-SHA1 and RSA-SHA1.
 */
using System.Security.Cryptography.X509Certificates;

namespace EasyOAuth.Core
{
    /// <summary>
    /// OAuth签名类型
    /// </summary>
    public enum OAuthSignatureMethods
    {
        PLAINTEXT,
        HMACSHA1,
        RSASHA1
    }
}
