using online.common.services.social;

namespace online.common.services.accounts
{
	/// <summary>
	/// The logged-in user and the session token that the other calls take; the account secret
	/// logs the same user in again later.
	/// </summary>
	public class LoginResponse
	{
		public string userId;
		public string displayName;
		public string sessionToken;
		public string accountSecret;
		public ExternalIdentity[] externalIdentities;
	}
}
