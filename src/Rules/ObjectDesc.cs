using Rules.Objects;

namespace Rules
{
	/// <summary>
	/// A rules object that only holds rules (buttons, UI), and conditions for using it.
	/// </summary>
	public class ObjectDesc : RuleObject
	{
		public EventRules ruleList = new EventRules();
		public ConditionList conditions;
	}
}
