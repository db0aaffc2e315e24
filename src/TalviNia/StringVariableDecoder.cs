using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace TalviNia
{
	/// <summary>
	/// Expands variables written {GROUP:NAME} in display text, e.g. "{FIRETEAM:KILLCOUNT}": the
	/// delegate registered for GROUP is called with NAME and its result replaces the variable.
	/// Variables of unregistered groups are left as they are.
	/// </summary>
	public static class StringVariableDecoder
	{
		public delegate string VariableDelegate(string variableName);

		private static readonly Regex s_variable = new Regex(@"\{([A-Za-z_]+):([^{}]*)\}");
		private static Dictionary<string, VariableDelegate> s_delegates = new Dictionary<string, VariableDelegate>();

		/// <summary>
		/// Registering a group again replaces its delegate.
		/// </summary>
		public static void RegisterVariableDelegate(string group, VariableDelegate variableDelegate)
		{
			s_delegates[group] = variableDelegate;
		}

		public static string Substitute(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return text;
			}
			return s_variable.Replace(text, match =>
			{
				VariableDelegate variableDelegate;
				if (s_delegates.TryGetValue(match.Groups[1].Value, out variableDelegate))
				{
					return variableDelegate(match.Groups[2].Value);
				}
				return match.Value;
			});
		}
	}
}
