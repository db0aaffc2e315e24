namespace online.common.services.datastore
{
	/// <summary>
	/// The user's stored keys, without their values.
	/// </summary>
	public class GetKeyListingResponse
	{
		public string[] keys;
	}
}
