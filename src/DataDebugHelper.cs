/*
 * Holds debug amounts and switches for granting currencies, loot, boosts or all gear, plus an
 * inventory testbed flag; Update has an empty body.
 */
using UnityEngine;
using Rules;
using TalviNia;
using static SocialWrapper;

public class DataDebugHelper : Singleton<DataDebugHelper>
{
    // Variables
    int m_giveDebugPvpCurrency = 0;
    int m_giveDebugPremium = 0;
    int m_giveDebugLoot = 0;
    int m_giveDebugBoostAmount = 0;
    public string m_giveDebugBoostType;
    public bool m_giveAllGear = false;
    int m_openToTrackNum;

    public bool m_gotoInventoryTestbed = false;

    // Methods	

    public void Update()
    {
    }
}
