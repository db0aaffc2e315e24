using online.common.services.social;

namespace online.common.services.accounts
{
	/// <summary>
	/// An identity at an outside provider together with the access token that proves it.
	/// </summary>
	public class ExternalAuthentication
	{
		public ExternalIdentityProvider provider;
		public string externalUserId;
		public string authToken;
	}
}
