using System.Collections.Generic;

namespace Rules
{
	/// <summary>
	/// Searches every game has; the game appends its own after them.
	/// </summary>
	public class CommonSearchCallbacks
	{
		public static ISearchCallback[] callbacks =
		{
			new Self(),
			new Creator(),
		};

		/// <summary>
		/// The searching object itself (kept, on a later step, only if already found).
		/// </summary>
		public class Self : ISearchCallback
		{
			List<object> ISearchCallback.Evaluate(Search search, object searchTarget, List<object> found, bool first)
			{
				return Narrow(searchTarget, found, first);
			}
		}

		/// <summary>
		/// The object that created the searching one (a projectile's shooter...).
		/// </summary>
		public class Creator : ISearchCallback
		{
			List<object> ISearchCallback.Evaluate(Search search, object searchTarget, List<object> found, bool first)
			{
				return Narrow(RulesManager.instance.callbacks.GetCreator(searchTarget), found, first);
			}
		}

		static List<object> Narrow(object result, List<object> found, bool first)
		{
			List<object> results = new List<object>();
			if (result != null && (first || found.Contains(result)))
				results.Add(result);
			return results;
		}
	}
}
