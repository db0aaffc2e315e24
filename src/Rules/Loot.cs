using System;
using System.Collections.Generic;
using Rules.Objects;

namespace Rules
{
	/// <summary>
	/// A loot table. Each of its draws picks one offered entry at random by weight (without
	/// repeats when unique); with all set every offered entry is given instead. Draws use the
	/// random passed in (seeded for repeatable rewards) or RulesManager.random.
	/// </summary>
	public class Loot : RuleObject
	{
		public int draws = 1;
		public bool unique;
		public bool all;
		public List<LootItem> items = new List<LootItem>();

		public List<string> Execute(int level, object target, MonoRandom random = null, int type = 0)
		{
			List<string> wargear;
			List<ComplexLootResult> complex;
			return Execute(level, target, out wargear, out complex, random, type);
		}

		/// <summary>
		/// Returns every item name drawn; wargear gets those of them that are wargear, complex the
		/// reward sets drawn.
		/// </summary>
		public List<string> Execute(int level, object target, out List<string> wargear, out List<ComplexLootResult> complex, MonoRandom random = null, int type = 0)
		{
			List<string> names = new List<string>();
			complex = new List<ComplexLootResult>();
			Draw(level, target, random ?? RulesManager.random, type, names, complex);

			wargear = names.FindAll(n => RulesManager.instance.GetByName<Wargear>(n, true) != null);
			return names;
		}

		public List<ComplexLootResult> ExecuteComplex(int level, object target, MonoRandom random = null, int type = 0)
		{
			List<string> wargear;
			List<ComplexLootResult> complex;
			Execute(level, target, out wargear, out complex, random, type);
			return complex;
		}

		/// <summary>
		/// Every item the table (and the tables in it) can give.
		/// </summary>
		public List<string> GetEverything()
		{
			List<string> everything = new List<string>();
			foreach (LootItem item in items)
			{
				if (item.loot != null)
					everything.AddRange(item.loot.GetEverything());
				if (!string.IsNullOrEmpty(item.item))
					everything.Add(item.item);
			}
			return everything;
		}

		void Draw(int level, object target, MonoRandom random, int type, List<string> names, List<ComplexLootResult> complex)
		{
			List<LootItem> offered = items.FindAll(i => i.IsOffered(level, target, type));
			if (all)
			{
				foreach (LootItem item in offered)
					Give(item, level, target, random, type, names, complex);
				return;
			}

			for (int d = 0; d < draws && offered.Count > 0; ++d)
			{
				float total = 0f;
				foreach (LootItem item in offered)
					total += item.weight;

				float roll = random.Range(0f, total);
				int picked = 0;
				while (picked < offered.Count - 1 && roll >= offered[picked].weight)
				{
					roll -= offered[picked].weight;
					++picked;
				}

				Give(offered[picked], level, target, random, type, names, complex);
				if (unique)
					offered.RemoveAt(picked);
			}
		}

		static void Give(LootItem item, int level, object target, MonoRandom random, int type, List<string> names, List<ComplexLootResult> complex)
		{
			if (item.loot != null)
				item.loot.Draw(level, target, random, type, names, complex);
			if (item.rewards != null)
				complex.Add(new ComplexLootResult { rewards = item.rewards });
			if (!string.IsNullOrEmpty(item.item))
				names.Add(item.item);
		}
	}
}
