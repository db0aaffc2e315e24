namespace Rules
{
	/// <summary>
	/// What a rule does to its target; found in RulesManager.RulesAffectCallbacks by its class name.
	/// </summary>
	public interface IAffectCallback
	{
		void Execute(object source, object target, float value, RuleContext context, Rule rule);
	}
}
