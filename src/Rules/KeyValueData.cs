using System.Collections.Generic;

namespace Rules
{
	/// <summary>
	/// Ordered string pairs (rule data, rewards, costs). keyName and valueName say what the two
	/// columns hold, e.g. ("cost", "type"). In the data each attribute of the element is one pair.
	/// </summary>
	public class KeyValueData : List<KeyValue>
	{
		public string keyName;

		public KeyValueData()
		{
		}

		public KeyValueData(string keyName, string valueName)
		{
			this.keyName = keyName;
		}

		public void Add(string key, string value)
		{
			Add(new KeyValue(key, value));
		}

		/// <summary>
		/// The value of a key that must be there.
		/// </summary>
		public string Get(string key)
		{
			KeyValue pair = Find(key);
			if (pair == null)
				throw new KeyNotFoundException(keyName + " data has no key " + key);
			return pair.value;
		}

		/// <summary>
		/// The value of a key, or defaultValue when the key is missing.
		/// </summary>
		public string GetMaybe(string key, string defaultValue = null)
		{
			KeyValue pair = Find(key);
			return pair != null ? pair.value : defaultValue;
		}

		KeyValue Find(string key)
		{
			for (int i = 0; i < Count; ++i)
			{
				if (this[i].key == key)
					return this[i];
			}
			return null;
		}
	}
}
