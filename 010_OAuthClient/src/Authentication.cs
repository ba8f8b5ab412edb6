/*
 * Declares an empty class with only a parameterless constructor and no members.
 */
namespace OAuthClient
{
    public class Authentication
    {
        public Authentication()
        {
        }


    }
}
