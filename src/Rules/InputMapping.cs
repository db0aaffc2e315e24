using Rules.Objects;

namespace Rules
{
	/// <summary>
	/// Which control event (its ControlEvents number) drives a gameplay action, and the input object it needs.
	/// </summary>
	public class InputMapping : RuleObject
	{
		public string gameplayAction;
		public int controlEvent;
		public string requiredInputObject;
	}
}
