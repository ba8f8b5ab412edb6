/*
 * Extends the shared OAuth data repository with the token lifetime and requested scope used by the
 * Facebook provider.
 */
namespace OAuth.Web
{
	public class FacebookDataRepository : OAuthDataRepository
	{
		private int _expire;
		public int Expire
		{
			get { return _expire; }
			set { _expire = value; }
		}

		private string _scope;
		public string Scope
		{
			get { return _scope; }
			set { _scope = value; }
		}
	}
}
