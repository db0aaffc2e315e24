using UnityEngine;

namespace Utilities
{
	public static class LayerHelpers
	{
		/// <summary>
		/// Puts the object and its descendants down to depth levels below it on the named layer.
		/// An unknown layer name changes nothing.
		/// </summary>
		public static void SetLayersRecursively(GameObject obj, string layerName, float depth = float.PositiveInfinity)
		{
			int layer = LayerMask.NameToLayer(layerName);
			if (layer >= 0)
			{
				SetLayer(obj, layer, depth);
			}
		}

		private static void SetLayer(GameObject obj, int layer, float depth)
		{
			obj.layer = layer;
			if (depth >= 1f)
			{
				foreach (Transform child in obj.transform)
				{
					SetLayer(child.gameObject, layer, depth - 1f);
				}
			}
		}
	}
}
