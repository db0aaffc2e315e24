/*
 * One string pair of a KeyValueData; the empty constructor leaves both null.
 */
namespace Rules
{
	public class KeyValue
	{
		public string key;
		public string value;

		public KeyValue()
		{
		}

		public KeyValue(string key, string value)
		{
			this.key = key;
			this.value = value;
		}
	}
}
