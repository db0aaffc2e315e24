using System;
using System.Collections.Generic;

namespace Rules
{
	/// <summary>
	/// Conditions every game has; the game appends its own after them.
	/// </summary>
	public class CommonConditionCallbacks
	{
		public static IConditionCallback[] callbacks =
		{
			new HasStatus(),
			new Modifier(),
			new Random(),
			new Variable(),
		};

		/// <summary>
		/// 1 when the target has a status tagged value (those go into foundStatus), else 0.
		/// </summary>
		public class HasStatus : IConditionCallback
		{
			float IConditionCallback.Evaluate(Condition condition, object conditionTarget, object self, ref List<StatusInstance> foundStatus, RuleContext context)
			{
				return RulesManager.GetRulesMixin(conditionTarget).HasStatusWithTag(condition.value, ref foundStatus) ? 1f : 0f;
			}
		}

		/// <summary>
		/// The target's amount of the modifier named value.
		/// </summary>
		public class Modifier : IConditionCallback
		{
			float IConditionCallback.Evaluate(Condition condition, object conditionTarget, object self, ref List<StatusInstance> foundStatus, RuleContext context)
			{
				ModifierType type = (ModifierType)Enum.Parse(typeof(ModifierType), condition.value);
				return RulesManager.GetRulesMixin(conditionTarget).GetModifier(type);
			}
		}

		/// <summary>
		/// A roll from 0 to 100.
		/// </summary>
		public class Random : IConditionCallback
		{
			float IConditionCallback.Evaluate(Condition condition, object conditionTarget, object self, ref List<StatusInstance> foundStatus, RuleContext context)
			{
				return RulesManager.random.Range(0f, 100f);
			}
		}

		/// <summary>
		/// The number the event passed under the name value (0 when it passed none).
		/// </summary>
		public class Variable : IConditionCallback
		{
			float IConditionCallback.Evaluate(Condition condition, object conditionTarget, object self, ref List<StatusInstance> foundStatus, RuleContext context)
			{
				object variable = context.GetVariable(condition.value);
				return variable != null ? Convert.ToSingle(variable) : 0f;
			}
		}
	}
}
