using System.Collections.Generic;

namespace Rules
{
	/// <summary>
	/// The rules an object, status, button or popup holds, grouped by the event that runs them.
	/// </summary>
	public class EventRules : List<Rule>
	{
		Dictionary<string, RuleList> m_rulesByEventName;

		public Dictionary<string, RuleList> rulesByEventName
		{
			get
			{
				if (m_rulesByEventName == null)
				{
					m_rulesByEventName = new Dictionary<string, RuleList>();
					foreach (Rule rule in this)
					{
						RuleList list;
						if (!m_rulesByEventName.TryGetValue(rule.eventName, out list))
						{
							list = new RuleList();
							m_rulesByEventName.Add(rule.eventName, list);
						}
						list.Add(rule);
					}
				}
				return m_rulesByEventName;
			}
		}

		/// <summary>
		/// Runs the rules of that event, if there are any.
		/// </summary>
		public void Fire(string eventName, object source, object target, RuleContext context)
		{
			RuleList list;
			if (rulesByEventName.TryGetValue(eventName, out list))
			{
				list.Execute(source, target, context);
			}
		}
	}
}
