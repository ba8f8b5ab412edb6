/*
 * Extends the shared repository with two integer lifetimes, a session handle and a GUID, all
 * filled from the Yahoo provider's access-token reply.
 */
namespace OAuth.Web
{
	public class YahooDataRepository : OAuthDataRepository
	{
		private int _expire;
		public int Expire
		{
			get { return _expire; }
			set { _expire = value; }
		}

		private string _sessionhanlde;
		public string SessionHandle
		{
			get { return _sessionhanlde; }
			set { _sessionhanlde = value; }
		}

		private int _authorizationexpire;
		public int AuthorizationExpire
		{
			get { return _authorizationexpire; }
			set { _authorizationexpire = value; }
		}

		private string _yahooGUID;
		public string YahooGUID
		{
			get { return _yahooGUID; }
			set { _yahooGUID = value; }
		}

	}
}
