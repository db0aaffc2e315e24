// Stand-in for Unity's Resources: reads the game's data from src/Resources/; prefabs come from a host-set builder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly string[] s_textExtensions = { ".txt", ".xml", ".json", ".bytes" };
		static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();
		static string s_root;

		// Builds the prefab at a Resources path (null when there is none). What it builds is kept as a dormant
		// asset: Instantiate makes the live copies.
		public static Func<string, GameObject> PrefabLoader = SceneLoader.LoadPrefab;

		public static string Folder
		{
			get
			{
				if (s_root == null)
				{
					s_root = Environment.GetEnvironmentVariable("CARNAGE_RESOURCES");
					// the checkout the program was built in, else the one it is run from (a build put elsewhere)
					foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
						for (string dir = start; string.IsNullOrEmpty(s_root) && dir != null; dir = Path.GetDirectoryName(dir))
							if (Directory.Exists(Path.Combine(dir, "src", "Resources"))) s_root = Path.Combine(dir, "src", "Resources");
				}
				return s_root;
			}
		}

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		public static Object Load(string path, Type systemTypeInstance)
		{
			string key = path + "|" + systemTypeInstance.FullName;
			if (s_cache.TryGetValue(key, out Object cached) && cached) return cached;
			Object found = null;
			string file = Folder == null ? null : s_textExtensions.Select(e => Path.Combine(Folder, path + e)).FirstOrDefault(File.Exists);
			// a prefab view is the asset at its path for any load a GameObject answers; other files are text
			if (systemTypeInstance.IsAssignableFrom(typeof(GameObject)) && PrefabLoader != null)
			{
				GameObject prefab = null;
				EngineLoop.Build(() => prefab = PrefabLoader(path));
				prefab?.Dormant(true);
				found = prefab;
			}
			if (found == null && file != null && systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
				found = new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
			else if (systemTypeInstance != typeof(Object) && systemTypeInstance != typeof(GameObject) && !systemTypeInstance.IsAbstract
				&& !typeof(Component).IsAssignableFrom(systemTypeInstance) && systemTypeInstance != typeof(TextAsset))
			{
				// art (textures, sounds, materials...) is not shipped: a blank placeholder of the asked type
				found = systemTypeInstance == typeof(Texture2D) ? new Texture2D(2, 2) : (Object)Activator.CreateInstance(systemTypeInstance);
				found.name = Path.GetFileName(path);
			}
			if (found != null) s_cache[key] = found;
			return found;
		}

		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }

		internal static void Reset() { s_cache.Clear(); }
	}
}
