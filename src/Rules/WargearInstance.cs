using System.Collections.Generic;

namespace Rules
{
	/// <summary>
	/// A piece of wargear someone wears, at its level, and the statuses it put on them.
	/// </summary>
	public class WargearInstance
	{
		public Wargear desc;
		public int level;
		public int maxLevel;
		public List<StatusInstance> statusInstances = new List<StatusInstance>();

		public WargearInstance(Wargear desc, int level, int maxLevel)
		{
			this.desc = desc;
			this.level = level;
			this.maxLevel = maxLevel;
		}

		/// <summary>
		/// Changes the level, and with it the level of the statuses it gives.
		/// </summary>
		public void LevelSet(int newLevel)
		{
			level = newLevel;
			foreach (StatusInstance si in statusInstances)
			{
				si.level = newLevel;
			}
		}

		public List<string> GetRulesLocDescriptions(object target)
		{
			return desc.GetRulesLocDescriptions(target, level);
		}
	}
}
