using UnityEngine;
using Rules;

/// <summary>
/// Gives a game object its RulesMixin, fires rule events on it and counts down its statuses. UI
/// objects keep running while the game is paused, so this counts in real time.
/// </summary>
public class RulesHandle : MonoBehaviour
{
	RulesMixin m_rulesMixin;

	public RulesMixin RulesMixin
	{
		get
		{
			if (m_rulesMixin == null)
				m_rulesMixin = new RulesMixin(new System.Collections.Generic.Dictionary<ModifierType, float>());
			return m_rulesMixin;
		}
	}

	protected virtual float DeltaTime
	{
		get { return Time.unscaledDeltaTime; }
	}

	public void Update()
	{
		if (m_rulesMixin != null)
			m_rulesMixin.Update(DeltaTime);
	}

	/// <summary>
	/// Runs the event's rules with self (this object when null) as source and selected (self when
	/// null) as target.
	/// </summary>
	public void FireEvent(string eventName, object self = null, object selected = null)
	{
		if (self == null)
			self = gameObject;
		RulesMixin.OnEvent(eventName, self, selected ?? self);
	}

	/// <summary>
	/// FireEvent with named variables (keys[i] = values[i]) the rules can read from their context.
	/// </summary>
	public void FireEventWithArgs(string eventName, object self, object selected, string[] keys, object[] values)
	{
		RuleContext context = new RuleContext(eventName, self);
		for (int i = 0; i < keys.Length; ++i)
		{
			context.SetVariable(keys[i], values[i]);
		}
		RulesMixin.OnEvent(eventName, self, selected, context);
	}

	/// <summary>
	/// Runs the rules a button, item, popup or animation holds for the event on this object.
	/// </summary>
	public void FireEventOnRuleList(string eventName, EventRules rules)
	{
		rules.Fire(eventName, gameObject, gameObject, new RuleContext(eventName, gameObject));
	}

	/// <summary>
	/// Runs the rule of that name on this object.
	/// </summary>
	public void TriggerRule(string ruleName)
	{
		Rule rule = RulesManager.instance.GetByName<Rule>(ruleName, true);
		if (rule == null)
			RulesManager.instance.callbacks.Error("TriggerRule: no rule named " + ruleName);
		else
			rule.Execute(gameObject, gameObject);
	}

	public bool HasStatusWithTag(string tag)
	{
		return RulesMixin.HasStatusWithTag(tag);
	}

	public bool HasModifier(ModifierType type)
	{
		return RulesMixin.HasModifier(type);
	}
}
