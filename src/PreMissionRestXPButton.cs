/*
 * Handles the pre-mission rest XP boost button. Start reads the boost cost and the boosts granted
 * per purchase from global tuning data, then fills the labels from the saved boost count. Each
 * click first buys boosts with premium currency if the player has none, then toggles the level
 * setup's usingRestXPBoost flag. The saved boost count and that flag are shared with the rest of
 * the game through GameManager.
 */
using UnityEngine;
using Rules;
using System.Collections.Generic;

public class PreMissionRestXPButton : MonoBehaviour 
{
    public UILabel restXPBoostCount;
    public GameObject restXPPurchaseArtRef;
    public UILabel restXPBoostCost;
    public GameObject restXPBoostEnabledArtRef;
    public PlayerBarModule playerStatsBar;

    private int restXPBoostCostValue = 0;
    private int restXPBoostsPerPurchase = 0;

	// Use this for initialization
	void Start () 
    {
        GameTuningData gameTuningData = RulesManager.Instance().GetByName<GameTuningData>("GlobalTuningData", true);
        RestXPTuningData restXPTuning = gameTuningData.restXPTuningData;
        restXPBoostCostValue = restXPTuning.restXPBoostCost;
        restXPBoostsPerPurchase = restXPTuning.restXPBoostPerPurchase;
	
        // Check if we should set the count from saved data
        if (restXPBoostCount != null)
        {
            restXPBoostCount.text = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.boosts["rxp"].ToString();
        }

        // Set the cost on the UI from our rules data.
        if (restXPBoostCost != null)
        {
            restXPBoostCost.text = restXPBoostCostValue.ToString();
        }

        // Make sure this is off by default
        if (restXPBoostEnabledArtRef != null)
        {
            restXPBoostEnabledArtRef.SetActive(false);
        }

        if (restXPPurchaseArtRef != null)
        {
            // This class only ever hides the purchase art: here when boosts are already owned, and
            // after a successful purchase.
            if (Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.boosts["rxp"] > 0)
            {
                restXPPurchaseArtRef.SetActive(false);
            }
        }

        UIEventListener.Get(gameObject).onClick += ButtonClick;
	}

    private void ButtonClick(GameObject go)
    {
        // A purchase happens only when no boosts are left. If the cost check fails, nothing is
        // charged and the count stays at 0, so the toggle below is skipped as well.
        if(Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.boosts["rxp"] <= 0)
        {
            KeyValueData purchaseData = new KeyValueData("cost", "type");
            GameLogicFunctions.AppendPremiumCurrencyToKeyValueData(ref purchaseData, restXPBoostCostValue);

            List<GameLogicFunctions.CostFailType> failures;
            if(GameLogicFunctions.CostCheck(purchaseData, out failures))
            {
                GameLogicFunctions.ApplyCosts(purchaseData);
                Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.boosts["rxp"] += restXPBoostsPerPurchase;
            
                if(restXPBoostCount != null)
                {
                    restXPBoostCount.text = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.boosts["rxp"].ToString();    
                }

            
                if (playerStatsBar != null)
                {
                    playerStatsBar.RefreshPlayerStats();
                }

                if(restXPPurchaseArtRef != null)
                {
                    restXPPurchaseArtRef.SetActive(false);
                }
            }
        }

        // Runs after any purchase in the same click, so buying from 0 boosts turns the boost on at
        // once. Example: with 0 boosts, a successful purchase adds restXPBoostsPerPurchase, the
        // count becomes positive, and the flag flips from false to true. The enabled art flips its
        // own active state rather than reading the flag.
        if(Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.boosts["rxp"] > 0)
        {
            Singleton<GameManager>.Instance.SessionData.levelSetupData.usingRestXPBoost = !Singleton<GameManager>.Instance.SessionData.levelSetupData.usingRestXPBoost;

            if(restXPBoostEnabledArtRef != null)
            {
                restXPBoostEnabledArtRef.SetActive(!restXPBoostEnabledArtRef.activeSelf);
            }	
        }
    }
}
