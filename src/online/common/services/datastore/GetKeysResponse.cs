namespace online.common.services.datastore
{
	/// <summary>
	/// The requested keys that exist, with their values.
	/// </summary>
	public class GetKeysResponse
	{
		public KeyValueDTO[] keyValues;
	}
}
