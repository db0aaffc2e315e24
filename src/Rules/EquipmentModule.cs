/*
 * Tracks the wargear one object wears. Each piece is kept once in equipmentList and once in the
 * slot list of every slot it takes. Equip first removes whatever held those slots. It then records
 * the statuses it added on the owner's mixin, so that Remove can take exactly those off again.
 * Slots start from the definition's atlas layouts, and a slot not listed there gets its list the
 * first time a piece takes it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Rules
{
	/// <summary>
	/// The wargear an object wears, one piece per slot: equipping puts the wargear's statuses on
	/// the wearer at the piece's level, unequipping takes them off.
	/// </summary>
	public class EquipmentModule
	{
		public List<WargearInstance> equipmentList = new List<WargearInstance>();
		public Dictionary<string, List<WargearInstance>> slotLookup = new Dictionary<string, List<WargearInstance>>();

		GameObject m_owner;
		RulesMixin m_mixin;

		public EquipmentModule(GameObject owner, RulesMixin mixin, Object definition)
		{
			m_owner = owner;
			m_mixin = mixin;
			foreach (EquipmentAtlasLayout layout in definition.EquipmentAtlasLayouts)
			{
				slotLookup[layout.equipmentSlot] = new List<WargearInstance>();
			}
		}

		/// <summary>
		/// Wears the named wargear, taking off whatever held its slots.
		/// </summary>
		public WargearInstance Equip(string name, int level, int maxLevel = 0)
		{
			Wargear desc = RulesManager.instance.GetByName<Wargear>(name, true);
			if (desc == null)
			{
				RulesManager.instance.callbacks.Error("Equip: no wargear named " + name);
				return null;
			}

			WargearInstance instance = new WargearInstance(desc, level, maxLevel);
			foreach (EquipmentSlot slot in desc.slots)
			{
				List<WargearInstance> inSlot;
				if (!slotLookup.TryGetValue(slot.slot, out inSlot))
				{
					inSlot = new List<WargearInstance>();
					slotLookup.Add(slot.slot, inSlot);
				}
				// This loops over a copy because Remove edits inSlot while the loop runs.
				foreach (WargearInstance worn in inSlot.ToArray())
				{
					Remove(worn);
				}
				inSlot.Add(instance);
			}

			equipmentList.Add(instance);
			foreach (Status status in desc.GivenStatuses())
			{
				// The owner is both source and target, and each returned instance is kept so that
				// removing this piece drops only what it added.
				instance.statusInstances.Add(m_mixin.AddStatus(status, m_owner, m_owner, level));
			}
			return instance;
		}

		public void UnEquip(string name)
		{
			WargearInstance worn = GetEquipmentByName(name);
			if (worn != null)
				Remove(worn);
		}

		public void ClearAllSlots()
		{
			foreach (WargearInstance worn in equipmentList.ToArray())
			{
				Remove(worn);
			}
		}

		public WargearInstance GetEquipmentByName(string name)
		{
			return equipmentList.Find(w => w.desc.name == name);
		}

		public string[] GetEquipmentList()
		{
			return equipmentList.ConvertAll(w => w.desc.name).ToArray();
		}

		void Remove(WargearInstance worn)
		{
			equipmentList.Remove(worn);
			// A piece can take several slots, so every slot list is cleared of it.
			foreach (List<WargearInstance> inSlot in slotLookup.Values)
			{
				inSlot.Remove(worn);
			}
			foreach (StatusInstance si in worn.statusInstances)
			{
				m_mixin.RemoveStatus(si);
			}
		}
	}
}
