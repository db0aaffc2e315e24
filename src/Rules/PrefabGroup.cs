using System;
using System.Collections.Generic;
using Rules.Objects;

namespace Rules
{
	/// <summary>
	/// A run of level pieces on one layer: its groups in order, then count pieces picked at random
	/// from its prefabs (every prefab in order when count is 0; one at a time, again and again,
	/// when count is negative). Pieces point back to the group that picked them, whose spawn and
	/// camera policies and music apply to them.
	/// </summary>
	public class PrefabGroup : RuleObject
	{
		public PrefabGroupLayer layer = PrefabGroupLayer.GAMEPLAY;
		public int count;
		public List<PrefabGroup> prefabGroupList = new List<PrefabGroup>();
		public List<Prefab> prefabList = new List<Prefab>();
		public List<SpawnPolicy> instanceSpawnPolicyList = new List<SpawnPolicy>();
		public List<CameraPolicy> cameraPolicyList = new List<CameraPolicy>();
		public MusicTrigger musicTrigger;

		/// <summary>
		/// Adds the pieces to descriptions, pointing at pointer (this group when null). A random
		/// pick avoids the piece named previous (the one placed last) when it has a choice.
		/// </summary>
		public void Execute(List<SceneNodeDescription> descriptions, MonoRandom random, PrefabGroup pointer, string previous)
		{
			if (pointer == null)
				pointer = this;

			foreach (PrefabGroup group in prefabGroupList)
			{
				group.Execute(descriptions, random, null, previous);
				if (descriptions.Count > 0)
					previous = descriptions[descriptions.Count - 1].prefabName;
			}

			if (prefabList.Count == 0)
				return;

			if (count == 0)
			{
				foreach (Prefab prefab in prefabList)
					descriptions.Add(new SceneNodeDescription { prefabName = prefab.reference, prefabGroupPointer = pointer });
				return;
			}

			for (int i = 0, picks = count < 0 ? 1 : count; i < picks; ++i)
			{
				List<Prefab> choice = prefabList.FindAll(p => p.reference != previous);
				if (choice.Count == 0)
					choice = prefabList;

				previous = choice[random.Next(0, choice.Count)].reference;
				descriptions.Add(new SceneNodeDescription { prefabName = previous, prefabGroupPointer = pointer });
			}
		}

		public void AddAssets(List<string> assets)
		{
			foreach (Prefab prefab in prefabList)
			{
				if (!assets.Contains(prefab.reference))
					assets.Add(prefab.reference);
			}
			foreach (PrefabGroup group in prefabGroupList)
				group.AddAssets(assets);
		}

		public void ResetSpawnPolicies()
		{
			foreach (SpawnPolicy policy in instanceSpawnPolicyList)
				policy.ResetInstanceValues();
			foreach (PrefabGroup group in prefabGroupList)
				group.ResetSpawnPolicies();
		}
	}
}
