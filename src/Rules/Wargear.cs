using System.Collections.Generic;
using Rules.Objects;

namespace Rules
{
	/// <summary>
	/// A piece of wargear (or a character sold as one): the slots it takes, its models, the
	/// statuses it gives its wearer, its prices and delivery time.
	/// </summary>
	public class Wargear : RuleObject
	{
		public string archetype = string.Empty;
		public string icon;
		public LocString locName;
		public LocString locDescription;
		public LocString locRarity;
		public int rarity;
		public float value;
		public float valueLevel;
		public float cashprice;
		public int premiumprice;
		public int lootprice;
		public int deliverytime;
		public bool consumable;
		public List<EquipmentSlot> slots = new List<EquipmentSlot>();
		public List<ModelData> modelDataList = new List<ModelData>();
		public List<Status> statusList = new List<Status>();
		public Status dedicatedStatus;
		public EventRules ruleList = new EventRules();
		public ConditionList conditions = new ConditionList();

		/// <summary>
		/// An instance of the named wargear at that level, or null when there is none.
		/// </summary>
		public static WargearInstance CreateInstance(string name, int level)
		{
			Wargear desc = RulesManager.instance.GetByName<Wargear>(name, true);
			return desc == null ? null : new WargearInstance(desc, level, level);
		}

		/// <summary>
		/// The statuses it gives, as descriptions at that level (the target's below 0).
		/// </summary>
		public List<string> GetRulesLocDescriptions(object target, int level)
		{
			return Status.GetLocDescriptions(GivenStatuses(), target, level);
		}

		public IEnumerable<Status> GivenStatuses()
		{
			foreach (Status status in statusList)
				yield return status;
			if (dedicatedStatus != null)
				yield return dedicatedStatus;
		}
	}
}
