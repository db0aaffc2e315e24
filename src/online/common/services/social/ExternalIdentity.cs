namespace online.common.services.social
{
	/// <summary>
	/// A user id at an outside provider.
	/// </summary>
	public class ExternalIdentity
	{
		public ExternalIdentityProvider provider;
		public string externalUserId;
		public string displayName;
	}
}
