using System.Collections.Generic;
using Rules.Objects;

namespace Rules
{
	/// <summary>
	/// An animator parameter to set (type bool, float, int or an enum type name), when to set it, rules registered for its animation events and the vars under it.
	/// </summary>
	public class AnimationVar : RuleObject
	{
		public string varName;
		public string type;
		public string value;
		public string when;
		public int layer;
		public EventRules ruleList = new EventRules();
		public List<AnimationVar> avList = new List<AnimationVar>();
	}
}
