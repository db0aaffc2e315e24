using online.common.services.social;

namespace online.common.services.accounts
{
	/// <summary>
	/// Every identity linked to the account once the link is made.
	/// </summary>
	public class LinkExternalIdentityResponse
	{
		public ExternalIdentity[] externalIdentities;
	}
}
