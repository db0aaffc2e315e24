using System;
using System.Collections.Generic;
using Rules.Objects;

namespace Rules
{
	/// <summary>
	/// A mission level: its pieces (prefab groups per layer), the characters it spawns, its look
	/// (sky, fog, clip plane), music, level and the seed its random layout is drawn from.
	/// </summary>
	public class Scene : RuleObject
	{
		public int level;
		public float levelIncrease;
		public int seed;
		public int preloadCount = 1;
		public string image;
		public LocString locName;
		public LocString locDescription;
		public SceneSkybox skybox;
		public string fogColor = "0,0,0,1";
		public float fogStart;
		public float fogEnd;
		public float farClipPlane = -1f;
		public MusicTrigger musicTrigger;
		public KeyValueData data = new KeyValueData();
		public List<PlayerSpawn> playerSpawnList = new List<PlayerSpawn>();
		public List<PrefabGroup> prefabGroupList = new List<PrefabGroup>();

		public MonoRandom Rand = new MonoRandom(0);

		/// <summary>
		/// Restarts the layout's random sequence, so the scene lays out the same again.
		/// </summary>
		public void ResetRandomSeed()
		{
			Rand = new MonoRandom(seed);
		}

		/// <summary>
		/// Puts the scene's spawn policies back to their start.
		/// </summary>
		public void Reset()
		{
			foreach (PrefabGroup group in prefabGroupList)
				group.ResetSpawnPolicies();
		}

		/// <summary>
		/// The layers the scene has pieces on, each once.
		/// </summary>
		public List<PrefabGroupLayer> GetLayers()
		{
			List<PrefabGroupLayer> layers = new List<PrefabGroupLayer>();
			foreach (PrefabGroup group in prefabGroupList)
			{
				if (!layers.Contains(group.layer))
					layers.Add(group.layer);
			}
			return layers;
		}

		/// <summary>
		/// Lays out the pieces of one layer, in order.
		/// </summary>
		public List<SceneNodeDescription> ExecuteLayer(PrefabGroupLayer layer)
		{
			List<SceneNodeDescription> descriptions = new List<SceneNodeDescription>();
			foreach (PrefabGroup group in prefabGroupList)
			{
				if (group.layer == layer)
					group.Execute(descriptions, Rand, null, null);
			}
			return descriptions;
		}

		/// <summary>
		/// Every piece the scene may use, each once.
		/// </summary>
		public List<string> GetStringListOfAllAssets()
		{
			List<string> assets = new List<string>();
			foreach (PrefabGroup group in prefabGroupList)
				group.AddAssets(assets);
			return assets;
		}
	}
}
