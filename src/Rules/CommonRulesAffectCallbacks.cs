using System.Collections.Generic;

namespace Rules
{
	/// <summary>
	/// Affects every game has; the game appends its own after them.
	/// </summary>
	public class CommonRulesAffectCallbacks
	{
		public static IAffectCallback[] callbacks =
		{
			new ApplyStatus(),
			new RemoveStatus(),
			new FireEvent(),
			new ExecuteRule(),
		};

		/// <summary>
		/// Puts the status named valueStr on the target, at level value (the target's own when 0).
		/// </summary>
		public class ApplyStatus : IAffectCallback
		{
			public void Execute(object source, object target, float value, RuleContext context, Rule rule)
			{
				Status status = RulesManager.instance.GetByName<Status>(rule.valueStr, true);
				int level = value > 0f ? (int)value : -1;
				RulesManager.GetRulesMixin(target).AddStatus(status, source, target, level);
			}
		}

		/// <summary>
		/// Takes every status tagged valueStr off the target.
		/// </summary>
		public class RemoveStatus : IAffectCallback
		{
			public void Execute(object source, object target, float value, RuleContext context, Rule rule)
			{
				RulesMixin mixin = RulesManager.GetRulesMixin(target);
				List<StatusInstance> found = null;
				if (mixin.HasStatusWithTag(rule.valueStr, ref found))
				{
					foreach (StatusInstance si in found)
						mixin.RemoveStatus(si);
				}
			}
		}

		/// <summary>
		/// Fires the event named valueStr on the target, with the source as its selected object.
		/// </summary>
		public class FireEvent : IAffectCallback
		{
			public void Execute(object source, object target, float value, RuleContext context, Rule rule)
			{
				RulesManager.GetRulesMixin(target).OnEvent(rule.valueStr, target, source, context);
			}
		}

		/// <summary>
		/// Runs the rule named valueStr from the source on the target.
		/// </summary>
		public class ExecuteRule : IAffectCallback
		{
			public void Execute(object source, object target, float value, RuleContext context, Rule rule)
			{
				RulesManager.instance.GetByName<Rule>(rule.valueStr, true).Execute(source, target, context);
			}
		}
	}
}
