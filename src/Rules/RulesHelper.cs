using System.Collections.Generic;

namespace Rules
{
	/// <summary>
	/// Lookups over everything the rules data holds.
	/// </summary>
	public static class RulesHelper
	{
		/// <summary>
		/// Every rules Object carrying the tag, in the order they were read.
		/// </summary>
		public static Object[] GetRulesObjectWithTag(string tag)
		{
			List<Object> tagged = RulesManager.instance.GetAllOfType<Object>().FindAll(o => o.tags.Contains(tag));
			return tagged.ToArray();
		}
	}
}
