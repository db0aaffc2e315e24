namespace online.common.services.productkey
{
	/// <summary>
	/// Who a product key call acts for: sent as the X-Auth-Provider, X-Auth-Uid and X-Auth-Token
	/// headers.
	/// </summary>
	public class Authenticator
	{
		public Headers.ExternalAuthProvider provider;
		public string uid;
		public string token;
	}
}
