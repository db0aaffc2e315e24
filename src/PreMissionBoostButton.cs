/*
 * Lets the player buy rage or grenade boosts before a mission. Start reads this button type's cost
 * and pack size from global tuning, picks the saved-data key, fills the count and cost labels and
 * hooks the click. A click charges premium currency through the shared cost checks. If the player
 * can afford it, the pack is added to the saved boost count and the labels and player bar are
 * refreshed.
 */
using UnityEngine;
using TalviNia;
using Rules;
using System.Collections.Generic;

public class PreMissionBoostButton : MonoBehaviour
{
	public BoostButtonPress.BoostType BoostButtonType;
    public UILabel boostCount;
    public UILabel boostCost;
    public PlayerBarModule playerStatsBar;

    int boostCostValue;
    int boostsPerPurchase;
    string boostKey;
	
	void Start()
	{
        GameplayData tuning = Rules.RulesManager.Instance().GetByName<Rules.GameTuningData>("GlobalTuningData", true).gameplayData;
        switch (BoostButtonType)
		{
            case BoostButtonPress.BoostType.Rage:
                boostCostValue = tuning.ragePreGameCost;
                boostsPerPurchase = tuning.ragePreGamePerPurchase;
                // Single-letter key into the saved boosts dictionary, used both for the count
                // label and for the purchase.
                boostKey = "r";
                break;
            case BoostButtonPress.BoostType.Grenade:
                boostCostValue = tuning.grenadePreGameCost;
                boostsPerPurchase = tuning.grenadePreGamePerPurchase;
                boostKey = "g";
                break;
        }

        if (boostCount != null)
        {
            // The count label is optional, so it is set only when assigned; the cost label below
            // works the same way.
            boostCount.text = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.boosts[boostKey].ToString();
        }

        if (boostCost != null)
        {
            boostCost.text = boostCostValue.ToString();
        }
        
		UIEventListener.Get(gameObject).onClick += ButtonClick;
	}
	
    void ButtonClick(GameObject go)
	{
		// The cost is built as key/value data with premium currency appended, so the same
		// CostCheck and ApplyCosts used elsewhere can handle it.
		KeyValueData cost = new KeyValueData("cost", "type");
		GameLogicFunctions.AppendPremiumCurrencyToKeyValueData(ref cost, boostCostValue);

		List<GameLogicFunctions.CostFailType> costFailReasons;
		// When the player can't afford it, the fail reasons are dropped and nothing changes.
		// Example: a cost of 50 and a pack size of 3 take a count of 2 to 5.
		if (GameLogicFunctions.CostCheck(cost, out costFailReasons))
		{
            GameLogicFunctions.ApplyCosts(cost);
			Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.boosts[boostKey] += boostsPerPurchase;
            if (boostCount != null)
            {
                boostCount.text = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.boosts[boostKey].ToString();
            }

            if (playerStatsBar != null)
            {
                playerStatsBar.RefreshPlayerStats();
            }
        }
	}
}
