using System.Collections.Generic;
using Rules.Objects;

namespace Rules
{
	/// <summary>
	/// A mission: the scene it plays (content), its challenges and rewards.
	/// </summary>
	public class Mission : RuleObject
	{
		public string content;
		public List<Challenge> challengeList = new List<Challenge>();
		public KeyValueData data = new KeyValueData();
		public KeyValueData rewards = new KeyValueData();
		public bool repeatable;
		public bool enableClickOnCooldown;
		public LocString locName;
	}
}
