using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Rules;

/// <summary>
/// Manages the wargear, specifically equipping and unequipping it. 
/// </summary>
public class WargearManager : EntityComponent 
{
	public List<WargearInstance> equippedGear;
	private EquipmentModule m_equipment;
	
	public EquipmentModule EquipmentModule
	{
		get { return m_equipment; }
	}

	/// <summary>
	/// Expects RulesHandle and ObjectDescription components on the same object.
	/// </summary>
	protected override void entityEvent_OnInitialize (Hashtable data)
	{
		base.entityEvent_OnInitialize (data);
		RulesMixin myMixin = GetComponent<RulesHandle>().RulesMixin;
		Rules.Object myObject = GetComponent<ObjectDescription>().ObjectDefinitionReference;
		m_equipment = new EquipmentModule( this.gameObject, myMixin, myObject );
		// Points to the module's own list, so changes made by the module show up here.
		equippedGear = m_equipment.equipmentList;
	}

	protected override void entityEvent_OnReuse (Hashtable data)
	{
	}
	
	/// <summary>
	/// Clears all of the slots, which also unregisters the wargear tags.
	/// </summary>
	public void ClearEquipment()
	{
		m_equipment.ClearAllSlots();
	}
	
	/// <summary>
	/// Equips a singular wargear by name (Using the (Model Name) (Upgrade Suffix)) form.
	/// Also specifies the level and the maximum level.
	/// </summary>
	public void EquipWargear( string wargear, int level, int maxLevel )
	{
		m_equipment.Equip( wargear, level, maxLevel);
		// The load notification goes out once after equipping, not once per item.
		m_entityController.OnEquipmentLoad(null);
	}
    
    public void EquipWargear( List<WargearData> wargearList )
	{
        for (int iLoop = 0; iLoop < wargearList.Count; iLoop++)
        {
		    m_equipment.Equip( wargearList[iLoop].id, wargearList[iLoop].level, wargearList[iLoop].maxLevel);
        }
		m_entityController.OnEquipmentLoad(null);
	}
	
	/// <summary>
	/// Loads all of the wargear in the list. Wargear is equipped in the order specified here.
	/// Also allows to level for each corresponding name.
	/// </summary>
	public void EquipWargear( List<string> wargearNameList, List<int> wargearLevelList = null)
	{
		bool useDefaultLevel = wargearLevelList == null;
		
		for (int i = 0; i < wargearNameList.Count; i++)
		{
			// The level list is read by the same index as the names, so it must be at least as
			// long.
			m_equipment.Equip( wargearNameList[i], (useDefaultLevel) ? 0 : wargearLevelList[i] );
		}
		m_entityController.OnEquipmentLoad(null);
	}
	
	/// <summary>
	/// Unequips the item given in the appropriate slot by name.
	/// Refer to the (Model Name) (Upgrade Suffix) scheme.
	/// </summary>
	public void UnequipWargear( string wargearName )
	{
		// Unlike the equip methods, this does not send OnEquipmentLoad.
		m_equipment.UnEquip( wargearName );
	}
    
    public class WargearData
    {
        public string id;
        public int level;
        public int maxLevel;

        public WargearData(string i, int l, int mLevel)
        {
            id = i;
            level = l;
            maxLevel = mLevel;
        }
    }
}
