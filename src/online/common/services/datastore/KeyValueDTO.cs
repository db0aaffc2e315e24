/*
 * One datastore entry, a key with its string value, carried as JSON fields.
 */
namespace online.common.services.datastore
{
	public class KeyValueDTO
	{
		public string key;
		public string value;
	}
}
