using System.Collections.Generic;
using Rules.Objects;

namespace Rules
{
	/// <summary>
	/// A change to the sounds carrying the affected tags, of the named sound alter type with its settings.
	/// </summary>
	public class SoundAlter : RuleObject
	{
		public string type;
		public List<string> affectedTags = new List<string>();
		public KeyValueData data = new KeyValueData();
	}
}
