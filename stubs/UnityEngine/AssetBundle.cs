// Stand-in for Unity's AssetBundle: a holder over named objects (a downloaded bundle is not unpacked: the art it holds is missing).
using System.Collections.Generic;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		readonly Dictionary<string, Object> m_Objects = new Dictionary<string, Object>();

		public Object Load(string assetName) => m_Objects.TryGetValue(assetName, out Object o) ? o : null;

		/// <summary>Forgets the bundle's contents; with unloadAllLoadedObjects the objects loaded from it are destroyed too.</summary>
		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects) foreach (Object o in m_Objects.Values) if (o != null) Destroy(o);
			m_Objects.Clear();
		}
	}
}
