/*
 * Copies the wargear equipped on the session's inventory player onto this object's WargearManager.
 * RefreshGear does this only when this object is the level's main player. It reads the inventory
 * object's equipment list, turns each item into name, level and max level data, and passes the
 * whole list to EquipWargear.
 */
using UnityEngine;
using Rules;
using System.Collections.Generic;
using TalviNia;

public class GearTracker : MonoBehaviour 
{
	public float m_topSpeed;
	public float m_turnAcceleration;
	public float m_jumpAcceleration;
	public float m_turnAssist;
	public float m_jumpAssist;

	RulesMixin m_mixin = null;

	void Awake ()
	{
		m_mixin = gameObject.GetComponent<RulesHandle>().RulesMixin;
	}

	void SwapInUllrHelmet()
	{

	}

	public void RefreshGear()
	{
		WargearManager gearManager = gameObject.GetComponent<WargearManager>();

		GameObject playerObject = null;

		// For any object other than the main player, the method returns without changing gear.
		if( this.gameObject == Singleton<LevelManager>.Instance.MainPlayer )
		{
		    playerObject = Singleton<GameManager>.Instance.SessionData.InventoryPlayerObject;
			WargearManager inventoryGearManager = playerObject.GetComponent<WargearManager>();
            // The inventory object is deactivated here and stays inactive after this call.
            playerObject.SetActive(false);

            List<Rules.WargearInstance> gearList = inventoryGearManager.EquipmentModule.equipmentList;
            List<WargearManager.WargearData> gearDataList = new List<WargearManager.WargearData>();
            foreach (Rules.WargearInstance instanceItem in gearList)
            {
                gearDataList.Add(new WargearManager.WargearData(instanceItem.desc.name, instanceItem.level, instanceItem.maxLevel));
            }

            gearManager.EquipWargear(gearDataList);
		}
	}
}
