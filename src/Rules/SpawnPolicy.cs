using System.Collections.Generic;
using Rules.Objects;

namespace Rules
{
	/// <summary>
	/// What a level piece's spawner brings in: from minDistance on, every interval of distance
	/// travelled (up to maxSpawns times, 0 for no limit), count objects drawn from the objects table
	/// with wargear from the equipment table, on the allegiance's team, placed within height,
	/// length and depth of the spawner.
	/// </summary>
	public class SpawnPolicy : RuleObject
	{
		public class SpawnResult
		{
			public Object obj;
			public List<string> loot;
		}

		public string spawner = string.Empty;
		public Loot objects;
		public Loot equipment;
		public int count = 1;
		public float minDistance;
		public float interval;
		public int maxSpawns;
		public AllegianceTeam allegiance = AllegianceTeam.Team2;
		public float levelModifier;
		public float height;
		public float length;
		public float depth;

		float m_lastSpawnDistance = float.MinValue;
		int m_spawns;

		public uint GetAllegianceMask()
		{
			return (uint)allegiance;
		}

		public void ResetInstanceValues()
		{
			m_lastSpawnDistance = float.MinValue;
			m_spawns = 0;
		}

		/// <summary>
		/// The objects to spawn at this distance, or null when the policy is not due.
		/// </summary>
		public List<SpawnResult> Execute(Scene scene, float distance, int level)
		{
			if (distance < minDistance || distance - m_lastSpawnDistance < interval || (maxSpawns > 0 && m_spawns >= maxSpawns))
				return null;

			m_lastSpawnDistance = distance;
			++m_spawns;

			List<SpawnResult> results = new List<SpawnResult>();
			for (int i = 0; i < count; ++i)
			{
				foreach (string name in objects.Execute(level, null, scene.Rand))
				{
					SpawnResult result = new SpawnResult();
					result.obj = RulesManager.instance.GetByName<Object>(name, true);
					result.loot = (equipment != null) ? equipment.Execute(level, null, scene.Rand) : new List<string>();
					if (result.obj != null)
						results.Add(result);
				}
			}
			return results;
		}
	}
}
