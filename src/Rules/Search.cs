using System;
using System.Collections.Generic;
using Rules.Objects;

namespace Rules
{
	/// <summary>
	/// Finds the objects a rule acts on: the search callback named by type builds the list, then
	/// each following step (next) narrows it.
	/// </summary>
	public class Search : RuleObject
	{
		public string type;
		public string value = string.Empty;
		public float length;
		public float radius;
		public float angleOffset;
		public float directionOffset = 1f;
		public Direction direction;
		public Search next;

		public List<object> Execute(object searchTarget)
		{
			List<object> found = new List<object>();
			bool first = true;
			for (Search step = this; step != null; step = step.next)
			{
				ISearchCallback callback = RulesManager.instance.SearchCallbacks[step.type];
				if (callback == null)
					throw new Exception("No search callback named " + step.type);
				found = callback.Evaluate(step, searchTarget, found, first);
				first = false;
			}
			return found;
		}
	}
}
