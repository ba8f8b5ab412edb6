/*
 * Declares an empty class whose constructor does nothing.
 */
using OAuth;
using System.Security.Cryptography;
namespace OAuthClient
{
    public class Authentication
    {
        public Authentication()
        { 
                
        }
    }
}
