/*
 * Keeps the web OAuth context in the ASP.NET session under the key OAuthContext, so a later
 * request such as the provider callback can find it through Current. Both constructors store the
 * new instance, and the overrides that change token state write it back after the base step. Clean
 * drops it. The three-argument ObtainVerifier passes the callback's values straight to the
 * provider's web interface.
 */
using System.Web;

namespace OAuth.Web
{
	public class OAuthContext : OAuth.OAuthContext
	{
		private IPersistProvider _persistProvider = null;
		public OAuthContext(string OAuthProviderConfigurationName)
			: base(OAuthProviderConfigurationName)
		{
			// Session.Add overwrites an entry with the same key, so a new context replaces the one
			// from an earlier sign-in.
			HttpContext.Current.Session.Add("OAuthContext", this);
		}

		public OAuthContext(string OAuthProviderConfigurationName, string PersistProviderName)
			: base(OAuthProviderConfigurationName, PersistProviderName)
		{
			_persistProvider = PersistProviderFactory.CreateProvider(PersistProviderName);
			HttpContext.Current.Session.Add("OAuthContext", this);
		}
		
		public void Clean()
		{
			if (HttpContext.Current.Session["OAuthContext"] != null)
				HttpContext.Current.Session.Remove("OAuthContext");
		}

		/// <summary>
		/// Null when nothing is stored under the key or when the stored object is of another type.
		/// </summary>
		public static OAuthContext Current
		{
			get { return HttpContext.Current.Session["OAuthContext"] as OAuthContext; }
		}

		public override void ObtainRequestToken()
		{
			base.ObtainRequestToken();
			// Written back after the base call so the session entry holds this context with its
			// new token state.
			HttpContext.Current.Session["OAuthContext"] = this;
		}

		public override void ObtainVerifier()
		{
			base.ObtainVerifier();
		}

		/// <summary>
		/// Requires a provider that implements IOAuthProviderWeb; otherwise the cast yields null
		/// and the call throws NullReferenceException.
		/// </summary>
		public void ObtainVerifier(string Token, string TokenSecret, string Verifier)
		{
			(Provider as IOAuthProviderWeb).ObtainVerifier(Token, TokenSecret, Verifier);
		}

		public override void ObtainAccessToken()
		{
			base.ObtainAccessToken();
			HttpContext.Current.Session["OAuthContext"] = this;
		}

		public override void LoadAccessToken(string UserID)
		{
			base.LoadAccessToken(UserID);
			HttpContext.Current.Session["OAuthContext"] = this;
		}

		public override void PersistAccessToken(string UserID)
		{
			base.PersistAccessToken(UserID);
			HttpContext.Current.Session["OAuthContext"] = this;
		}

		public override void DeleteAccessToken(string UserID)
		{
			base.DeleteAccessToken(UserID);
			HttpContext.Current.Session["OAuthContext"] = this;
		}

		public override bool IsAccessTokenValid(string UserID)
		{
			return base.IsAccessTokenValid(UserID);
		}

		public override string PerformRequest(string RequestUrl)
		{
			return base.PerformRequest(RequestUrl);
		}
	}
}
