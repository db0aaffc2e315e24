using System.Collections.Generic;

namespace Rules
{
	/// <summary>
	/// What a rule runs in: the event or caller that started it, the object the chain began at,
	/// the status that holds the rule (if any) and named variables passed with the event.
	/// </summary>
	public class RuleContext
	{
		public string name;
		public object origin;
		public StatusInstance statusInstance;

		Dictionary<string, object> m_variables = new Dictionary<string, object>();

		public RuleContext(string name, object origin)
		{
			this.name = name;
			this.origin = origin;
		}

		/// <summary>
		/// The context a status's rules run in: the same event and variables, and that status.
		/// </summary>
		public RuleContext(RuleContext parent, StatusInstance statusInstance)
		{
			name = parent.name;
			origin = parent.origin;
			m_variables = parent.m_variables;
			this.statusInstance = statusInstance;
		}

		public object GetVariable(string variable)
		{
			object value;
			m_variables.TryGetValue(variable, out value);
			return value;
		}

		public void SetVariable(string variable, object value)
		{
			m_variables[variable] = value;
		}
	}
}
