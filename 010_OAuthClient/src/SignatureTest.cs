/*
 * Computes an MD5 digest of a fixed concatenated parameter string and prints it as lowercase hex.
 * It then sends that hex as the api_sig query value in a REST request and prints the response.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Net;

namespace OAuthClient
{
    class SignatureTest
    {
        [STAThread]
        public static void Main(string[] args)
        {
            string paramString = "YOUR_SHARED_SECRETapi_keyYOUR_API_KEYmethodflickr.auth.getFrob";

            MD5 md5 = new MD5CryptoServiceProvider();
            StringBuilder sb = new StringBuilder();
            byte[] result = md5.ComputeHash(System.Text.ASCIIEncoding.UTF8.GetBytes(paramString));

            // Each byte becomes two lowercase hex digits, so the 16-byte MD5 digest yields a
            // 32-character string.
            foreach (byte b in result)
            {
                sb.Append(String.Format("{0:x2}", b));
            }
            System.Console.WriteLine(sb.ToString());

            WebClient client = new WebClient();
            string response = client.DownloadString("http://api.flickr.com/services/rest/?method=flickr.auth.getFrob&api_key=YOUR_API_KEY&api_sig=" + sb.ToString());
            System.Console.WriteLine(response);
            System.Console.ReadLine();
        }
    }
}
