using System;
using System.Collections.Generic;

namespace Rules
{
	/// <summary>
	/// One test: the condition callback named by type measures the target (or self when on="self")
	/// and the result is compared with comparisonValue. The default comparison "!=" with 0 passes on
	/// any non-zero result.
	/// </summary>
	public class Condition
	{
		public string type;
		public string value = string.Empty;
		public KeyValueData datas = new KeyValueData();
		public string compare = "!=";
		public float comparisonValue;
		public LocString locName;
		public string on = "target";

		public bool Evaluate(string context, object target, object self)
		{
			List<StatusInstance> found = null;
			return Evaluate(target, self, ref found, new RuleContext(context, self));
		}

		public bool Evaluate(object target, object self, ref List<StatusInstance> foundStatus, RuleContext context)
		{
			IConditionCallback callback = RulesManager.instance.ConditionCallbacks[type];
			if (callback == null)
				throw new Exception("No condition callback named " + type);

			object conditionTarget = (on == "self") ? self : target;
			float result = callback.Evaluate(this, conditionTarget, self, ref foundStatus, context);

			switch (compare)
			{
				case "==": return result == comparisonValue;
				case "<": return result < comparisonValue;
				case "<=": return result <= comparisonValue;
				case ">": return result > comparisonValue;
				case ">=": return result >= comparisonValue;
				default: return result != comparisonValue;
			}
		}
	}
}
