using UnityEngine;

namespace Utilities
{
	public static class GameObjectHelpers
	{
		/// <summary>
		/// The first descendant called name, inactive ones included, searching depth first; null if
		/// none.
		/// </summary>
		public static GameObject FindChildWithName(GameObject parent, string name)
		{
			foreach (Transform child in parent.transform)
			{
				if (child.name == name)
				{
					return child.gameObject;
				}
				GameObject found = FindChildWithName(child.gameObject, name);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}
	}
}
