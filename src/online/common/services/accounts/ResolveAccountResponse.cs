namespace online.common.services.accounts
{
	/// <summary>
	/// The account the resolve kept, and a session for it.
	/// </summary>
	public class ResolveAccountResponse
	{
		public string userId;
		public string sessionToken;
	}
}
