using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Loads assets from Resources by folder and name, keeping each loaded asset until its folder is
/// unloaded.
/// </summary>
public class AssetManager : Singleton<AssetManager>
{
	private Dictionary<string, Object> m_assets = new Dictionary<string, Object>();

	/// <summary>
	/// Null when Resources has nothing at folder + name.
	/// </summary>
	public Object GetAsset(string name, string folder)
	{
		string path = folder + name;
		Object asset;
		if (!m_assets.TryGetValue(path, out asset) || asset == null)
		{
			asset = Resources.Load(path);
			if (asset != null)
			{
				m_assets[path] = asset;
			}
		}
		return asset;
	}

	/// <summary>
	/// Forgets every asset loaded from the folder, so Resources.UnloadUnusedAssets can free them.
	/// </summary>
	public void UnloadByPath(string folder)
	{
		List<string> paths = new List<string>();
		foreach (string path in m_assets.Keys)
		{
			if (path.StartsWith(folder))
			{
				paths.Add(path);
			}
		}
		foreach (string path in paths)
		{
			m_assets.Remove(path);
		}
	}
}
