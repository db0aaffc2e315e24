using System.Collections.Generic;

namespace Rules
{
	/// <summary>
	/// One step of a Search; found in RulesManager.SearchCallbacks by its class name. The first
	/// step builds the list, later steps narrow what the earlier ones found.
	/// </summary>
	public interface ISearchCallback
	{
		List<object> Evaluate(Search search, object searchTarget, List<object> found, bool first);
	}
}
