namespace online.common.services.accounts
{
	/// <summary>
	/// Profile fields the session user may change; a null field is left as it is.
	/// </summary>
	public class UpdateMeRequest
	{
		public string displayName;
		public string email;
		public string password;
	}
}
