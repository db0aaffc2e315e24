using System.Collections.Generic;

namespace Rules
{
	/// <summary>
	/// The rules run, in order, for one event.
	/// </summary>
	public class RuleList : List<Rule>
	{
		public void Execute(object source, object target, RuleContext context)
		{
			for (int i = 0; i < Count; ++i)
			{
				this[i].Execute(source, target, context);
			}
		}
	}
}
