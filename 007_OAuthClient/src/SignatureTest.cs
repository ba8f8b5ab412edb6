/*
 * Computes an HMAC-SHA1 signature over a fixed OAuth signature base string, keyed with the
 * URL-encoded consumer secret plus '&'. It prints the signature both as Base64 and URL-encoded.
 */
using System;
using System.Text;
using OAuth;
using EasyOAuth.Core;
using System.Security.Cryptography;

namespace OAuthClient
{
   internal class SignatureTest
    {

       [STAThread]
       public static void Main(string[] args)
       {
           string baseString = "POST&https%3A%2F%2Fapi.twitter.com%2Foauth%2Frequest_token&oauth_callback%3Dhttp%253A%252F%252Flocalhost%253A3005%252Fthe_dance%252Fprocess_callback%253Fservice_provider_id%253D11%26oauth_consumer_key%3DYOUR_CONSUMER_KEY%26oauth_nonce%3DQP70eNmVz8jvdPevU3oJD2AfF7R7odC2XJcn4XlZJqk%26oauth_signature_method%3DHMAC-SHA1%26oauth_timestamp%3D1272323042%26oauth_version%3D1.0";
           // The OAuth key joins the encoded consumer secret and token secret with '&'.
           HMACSHA1 hmac = new HMACSHA1(Encoding.UTF8.GetBytes(String.Format("{0}&{1}", OAuthUtility.UrlEncode("YOUR_CONSUMER_SECRET"), string.Empty)));
           byte[] dataBuffer = System.Text.Encoding.UTF8.GetBytes(baseString);
           byte[] hashBytes = hmac.ComputeHash(dataBuffer);
           Console.WriteLine("signature: " + Convert.ToBase64String(hashBytes));
           // Base64 output can contain '+', '/' and '=', so it is URL-encoded before use as
           // oauth_signature.
           Console.WriteLine("encoded s: " + OAuthUtility.UrlEncode(Convert.ToBase64String(hashBytes)));
           Console.ReadLine();
       }
    }
}
