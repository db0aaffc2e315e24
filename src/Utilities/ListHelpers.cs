using System.Collections.Generic;

namespace Utilities
{
	public static class ListHelpers
	{
		/// <summary>
		/// Removes the element at index by moving the last element into its place: no shifting,
		/// but the order changes.
		/// </summary>
		public static void SwapDelete<T>(List<T> list, int index)
		{
			int last = list.Count - 1;
			list[index] = list[last];
			list.RemoveAt(last);
		}
	}
}
