using System.Collections.Generic;
using Rules.Objects;

namespace Rules
{
	/// <summary>
	/// A group of conditions that passes when all of them pass, or any one of them when any is set.
	/// An empty group passes.
	/// </summary>
	public class Conditional : RuleObject
	{
		public List<Condition> conditions = new List<Condition>();
		public bool any;

		public bool Empty()
		{
			return conditions.Count == 0;
		}

		/// <summary>
		/// The localised names of the conditions that have one.
		/// </summary>
		public List<string> GetRulesLocDescriptions()
		{
			List<string> descriptions = new List<string>();
			foreach (Condition condition in conditions)
			{
				if (condition.locName != null)
					descriptions.Add(RulesManager.instance.callbacks.GetLocalizedStringByLocID(condition.locName.id));
			}
			return descriptions;
		}

		public bool Evaluate(string context, object target, object self)
		{
			List<StatusInstance> found = null;
			return Evaluate(new RuleContext(context, self), target, self, ref found);
		}

		public bool Evaluate(RuleContext context, object target, object self, ref List<StatusInstance> foundStatus)
		{
			if (conditions.Count == 0)
				return true;

			for (int i = 0; i < conditions.Count; ++i)
			{
				if (conditions[i].Evaluate(target, self, ref foundStatus, context) == any)
					return any;
			}
			return !any;
		}
	}
}
