using System.Collections.Generic;

namespace Rules
{
	/// <summary>
	/// One entry of a loot table: an item name, a nested table or a set of rewards, drawn with its
	/// weight. It is only offered within its level range, for the listed loot types (any when
	/// empty), when the target's container has space and, for once entries, when the target does
	/// not own the item yet. An entry with nothing in it is a draw of nothing.
	/// </summary>
	public class LootItem
	{
		public string item = string.Empty;
		public Loot loot;
		public KeyValueData rewards;
		public float weight = 1f;
		public int minLevel = int.MinValue;
		public int maxLevel = int.MaxValue;
		public List<int> types = new List<int>();
		public string containerHasSpace;
		public bool once;

		public bool IsOffered(int level, object target, int type)
		{
			IGameCallbacks callbacks = RulesManager.instance.callbacks;
			if (level < minLevel || level > maxLevel)
				return false;
			if (types.Count > 0 && !types.Contains(type))
				return false;
			if (!string.IsNullOrEmpty(containerHasSpace) && !callbacks.DoesContainerHaveSpace(target, containerHasSpace))
				return false;
			if (once && callbacks.GetNumberAquired(target, item) > 0)
				return false;
			return true;
		}
	}
}
