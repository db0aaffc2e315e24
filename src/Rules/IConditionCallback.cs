using System.Collections.Generic;

namespace Rules
{
	/// <summary>
	/// Measures one thing for a Condition, which compares the result; found in
	/// RulesManager.ConditionCallbacks by its class name. Statuses a callback finds go into
	/// foundStatus.
	/// </summary>
	public interface IConditionCallback
	{
		float Evaluate(Condition condition, object conditionTarget, object self, ref List<StatusInstance> foundStatus, RuleContext context);
	}
}
