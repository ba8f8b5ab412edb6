/*
 * Extends the shared repository with the user id and screen name that the Twitter provider reads
 * from the access-token reply.
 */
namespace OAuth.Web
{
	public class TwitterDataRepository : OAuthDataRepository
	{
		private string _userid;
		public string UserID
		{
			get { return _userid; }
			set { _userid = value; }
		}

		private string _screenname;
		public string ScreenName
		{
			get { return _screenname; }
			set { _screenname = value; }
		}
	}
}
