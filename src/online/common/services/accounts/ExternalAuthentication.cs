using online.common.services.social;

namespace online.common.services.accounts
{
	/// <summary>
	/// An identity at an outside provider.
	/// </summary>
	public class ExternalAuthentication
	{
		public ExternalIdentityProvider provider;
		public string externalUserId;
	}
}
