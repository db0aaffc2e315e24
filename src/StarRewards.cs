using UnityEngine;
using System.Collections.Generic;

using Rules.StarRewards;
using Rules;


using System;

/// <summary>
/// Works out the next star-reward tier from earned stars, then shows its progress or hands out its
/// loot one popup at a time.
/// </summary>
public class StarRewards : MonoBehaviour
{
	protected int totalCurrentStars = 0;
	protected int previousStarRewardTarget = 0;
	protected int nextStarRewardTarget = 0;
	
	public StarRewardsInProgress inProgress;
	public StarRewardsReadyToCollect readyToCollect;
	public StarRewardsCollectedAll collectedAllTheRewards;

	protected StarReward nextStarReward;
	protected Loot nextLoot;
	public StarRewardPopup starRewardPopup;
	public PlayerBarModule currencyBar;

	public RarityFrameColors rarityColors;

	
	public CampaignScreenContext campaignScreenContext;

	public static int debugStars = 0;
	public static StarRewards debugLastLoadedStarReward;

	private Wargear wargear;
	private ComplexLootResult complexLootResult;
	private string transitionScene;

	private int rarityColorIndex;

	private List<string> wargearResults = new List<string>();
	private List<ComplexLootResult> complexLootResults = new List<ComplexLootResult>();

    protected bool needResults = true;
	/// <summary>
	/// Stars are summed across every challenge of every level, plus the debug offset. The method
	/// runs again after collection to refresh the panels.
	/// </summary>
	public virtual void Start ()
	{
		totalCurrentStars = 0;
		foreach(LevelResultsStats levelResults in IPlayerData.LevelResults.Values)
		{
			foreach(int starEarnedThisLevel in levelResults.challengeStars.Values)
			{
				totalCurrentStars += starEarnedThisLevel;
			}
		}
		
		totalCurrentStars += debugStars;

		debugLastLoadedStarReward = this;

		nextStarReward = GetNextStarReward();
		if(nextStarReward != null)
		{
			nextLoot = RulesManager.Instance().GetByName<Loot>(nextStarReward.loot, true);

			nextStarRewardTarget = nextStarReward.stars;

			// When next is null, nextStarRewardTarget keeps its previous value, which the
			// collected-all panel ignores anyway.
			if(nextStarReward.stars > totalCurrentStars)
			{
				//haven't reached the reward yet!
				inProgress.gameObject.SetActive(true);
				inProgress.PrepareDisplay(totalCurrentStars, nextStarRewardTarget, previousStarRewardTarget);

				readyToCollect.gameObject.SetActive(false);
				collectedAllTheRewards.gameObject.SetActive(false);
			}else{
				//unlocked, but haven't collected the reward
				inProgress.gameObject.SetActive(false);

				readyToCollect.gameObject.SetActive(true);
				readyToCollect.PrepareDisplay(totalCurrentStars, nextStarRewardTarget, previousStarRewardTarget);
			
				collectedAllTheRewards.gameObject.SetActive(false);
			}
		}else{
			//we have collected everything, the rewards are all gone
			inProgress.gameObject.SetActive(false);
			readyToCollect.gameObject.SetActive(false);

			collectedAllTheRewards.gameObject.SetActive(true);
			collectedAllTheRewards.PrepareDisplay(totalCurrentStars, nextStarRewardTarget, previousStarRewardTarget);
		}
	}

	/// <summary>
	/// Shows one reward per call and removes it from the local lists. Wargear always comes before
	/// complex loot, and each list is taken from the end.
	/// </summary>
	public void CollectRewardPopup(GameObject senderButton)
	{
		string rewardName = string.Empty;
		string rewardDescription = string.Empty;
		string rewardValueText = string.Empty;
		string iconReference = "ui_shared_currencyIcon_premium";

		if(needResults)
		{
			// Clear the results from the previous pass, if any
			wargearResults.Clear();
			complexLootResults.Clear();
		
			// A non-empty cache means the popup is reopening for loot that was rolled but not
			// confirmed, so it is replayed instead of rolled again.
			if(IPlayerData.cachedStarRewardComplex.Count > 0 || IPlayerData.cachedStarRewardWargear.Count > 0)
			{
				// Populate from the cache, the player hasn't collected the reward yet from last time
				for(int i = 0, j = IPlayerData.cachedStarRewardWargear.Count; i < j; ++i)
				{
					wargearResults.Add(IPlayerData.cachedStarRewardWargear[i]);
				}

				for(int i = 0, j = IPlayerData.cachedStarRewardComplex.Count; i < j; ++i)
				{
					complexLootResults.Add(IPlayerData.cachedStarRewardComplex[i]);
				}
			}
			else
			{
				// Nothing cached - the player has confirmed their last collection so we need fresh loot
				object persistentPlayerData = Singleton<GameManager>.Instance.SessionData.InventoryPlayerObject;
				// Loot is cached and the tier is marked claimed straight after the roll, so
				// quitting mid-popup cannot roll the same tier again.
				nextLoot.Execute(IPlayerData.level, persistentPlayerData, out wargearResults, out complexLootResults, null);


				// Cache it
				for (int i = 0, j = wargearResults.Count; i < j; ++i)
				{
					IPlayerData.cachedStarRewardWargear.Add(wargearResults[i]);
				}

				for(int i = 0, j = complexLootResults.Count; i < j; ++i)
				{
					IPlayerData.cachedStarRewardComplex.Add(complexLootResults[i]);
				}

				// Record that it has been claimed
				SaveRewardClaimed(nextStarReward);
			}

			needResults = false;
		}

		// Gather the data to display to the player
		if(wargearResults.Count > 0)
		{
			string latestResult = wargearResults[wargearResults.Count - 1];
			wargearResults.RemoveAt(wargearResults.Count - 1);

			wargear = RulesManager.Instance().GetByName<Wargear>(latestResult, true);

			rewardName = TalviNia.LocManager.Instance.GetLocString(wargear.archetype);
			rewardDescription = TalviNia.LocManager.Instance.GetLocString(wargear.locName.id); //this is shown in the blue text, which will be the color of the wargear rarity

			iconReference = "iconS_" + wargear.icon;
			// Wargear rarity is 1-based; the colour tables are 0-based.
			rarityColorIndex = wargear.rarity-1;
		}
		else if(complexLootResults.Count > 0)
		{
			rarityColorIndex = 0;
			
			complexLootResult = complexLootResults[complexLootResults.Count - 1];
			complexLootResults.RemoveAt(complexLootResults.Count - 1);

			string lootPickerValue = complexLootResult.rewards.GetMaybe("Rarity");
			if (lootPickerValue != null)
				rarityColorIndex = int.Parse(lootPickerValue)-1;

			lootPickerValue = complexLootResult.rewards.GetMaybe("LocNameID");
            if (lootPickerValue != null)
				rewardName = TalviNia.LocManager.Instance.GetLocString(lootPickerValue);

			lootPickerValue = complexLootResult.rewards.GetMaybe("LocDescriptionID");
            if (lootPickerValue != null)
				rewardDescription = TalviNia.LocManager.Instance.GetLocString(lootPickerValue); //this is shown in the blue text, which will be the color of the wargear rarity

			lootPickerValue = complexLootResult.rewards.GetMaybe("Icon");
            if (lootPickerValue != null)
				iconReference = lootPickerValue;

			lootPickerValue = complexLootResult.rewards.GetMaybe("PremiumCurrency");
            if (lootPickerValue != null)
				rewardValueText = lootPickerValue;

			// Figure out the amount of premium currency this will give
			lootPickerValue = complexLootResult.rewards.GetMaybe("Currency");
            if (lootPickerValue != null)
			{
                float durrencyDingers = float.Parse(lootPickerValue);
                float currencyLevel = 0;
                float.TryParse(complexLootResult.rewards.GetMaybe("CurrencyLevel"), out currencyLevel);

                // The currency amount scales with player level, e.g. base 100, CurrencyLevel 0.1
                // and level 20 gives 100 + 100*0.1*20 = 300.
                durrencyDingers += (durrencyDingers * currencyLevel) * IPlayerData.level;
				rewardValueText = RulesManager.Instance().callbacks.GetDisplayNumber(durrencyDingers);
			}
		}

		// Display
		starRewardPopup.PopUp(rewardName, rewardDescription, rewardValueText, iconReference, rarityColors, rarityColorIndex);
	}

	/// <summary>
	/// Grants the reward shown last, removes it from the persistent cache, then either shows the
	/// next popup or resets the screen and changes scene.
	/// </summary>
	public void CollectReward(GameObject senderButton)
	{
		if(wargear != null)
		{
			// The item level starts at 90% of player level, truncated, e.g. level 15 gives 13.
			int itemLevel = (int)(IPlayerData.level * 0.9);
			int generatedItemLevel = GameLogicFunctions.GenerateItemLevel(itemLevel);
			int generatedItemMaxLevel = GameLogicFunctions.GenerateItemMaxLevel(itemLevel, generatedItemLevel, wargear.rarity);
			int enchanter = 3;
			
			Singleton<GameManager>.Instance.SessionData.wargearRewards.Add(
				new PlayerData.StoreItem(wargear.name, generatedItemLevel, generatedItemLevel, generatedItemMaxLevel, 0, enchanter));
			
			transitionScene = "inventory_screen";
			RulesSystemCallbacks.temporarilyAquiredWargear.Add(wargear.name);

			if(IPlayerData.cachedStarRewardWargear.Contains(wargear.name)){
				IPlayerData.cachedStarRewardWargear.Remove(wargear.name);
			}

			wargear = null;
		}
		else if(complexLootResult != null)
		{
			int premCur = 0;
			int durrency = 0;

			string lootPickerValue = complexLootResult.rewards.GetMaybe("PremiumCurrency");
			if(lootPickerValue != null)
			{
				int.TryParse(lootPickerValue, out premCur);

				// Run through the function used to make loot drops to so we have the save analytics calls
				KeyValueData data = new KeyValueData("mission", "reward");
				GameLogicFunctions.AppendPremiumCurrencyToKeyValueData(ref data, premCur);
				GameLogicFunctions.GiveCurrency(data, true);

                //localytics
                CarnageAnalytics.Rewards(PelreTor.Localytics.Instance, "Star Rewards " + previousStarRewardTarget, "Gold Coins", premCur);
                
                currencyBar.RefreshPlayerStats();
			}

			lootPickerValue = complexLootResult.rewards.GetMaybe("Currency");
            if (lootPickerValue != null)
			{
				float durrencyDingers = 0f;
                float currencyLevel = 0f;
                float.TryParse(lootPickerValue, out durrencyDingers);
                float.TryParse(complexLootResult.rewards.GetMaybe("CurrencyLevel"), out currencyLevel);

                // Uses the same formula as the popup, truncated to an int, so the granted amount
                // matches the displayed amount apart from rounding.
                durrency = (int)(durrencyDingers + (durrencyDingers * currencyLevel) * IPlayerData.level);

				// Run through the function used to make loot drops to so we have the save analytics calls
                KeyValueData data = new KeyValueData("mission", "reward");
                GameLogicFunctions.AppendCurrencyToKeyValueData(ref data, durrency);
                GameLogicFunctions.GiveCurrency(data, true);

                //localytics
                CarnageAnalytics.Rewards(PelreTor.Localytics.Instance,"Star Rewards " + previousStarRewardTarget,"Silver Coins", durrency);

                currencyBar.RefreshPlayerStats();
			}

			lootPickerValue = complexLootResult.rewards.GetMaybe("CharacterUnlock");
            if (lootPickerValue != null)
			{
				PlayerData playerData = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData;
				playerData.AddNewCharacter(lootPickerValue);
				playerData.GenerateStoreItems(lootPickerValue, SupplyCache.SupplyCacheType.mission, false);
				playerData.GenerateArmoryItems();
				transitionScene = "purchase_character_screen";
				
				// Unlock their codex entry, if we have one
				Singleton<OnboardingManager>.Instance.UnlockCodex(lootPickerValue + "_codex");
			}

			lootPickerValue = complexLootResult.rewards.GetMaybe("SupplyCache");
            if (lootPickerValue != null)
			{
				PlayerData playerData = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData;
				// Enum.Parse throws if the value is not a SupplyCacheType name.
				playerData.AddSupplyCache((SupplyCache.SupplyCacheType)System.Enum.Parse(typeof(SupplyCache.SupplyCacheType), lootPickerValue));
				transitionScene = "inventory_screen";
			}

			lootPickerValue = complexLootResult.rewards.GetMaybe("CampaignMapUnlock");
            if (lootPickerValue != null)
			{
				if(campaignScreenContext != null)
				{
					campaignScreenContext.SwitchToMap(lootPickerValue);
				}

				transitionScene = "campaign_screen";

				if(lootPickerValue == "ImperialVerthand")
				{
					IPlayerData.currentCampaignFloor = 1;
				}
			}
			
			if(IPlayerData.cachedStarRewardComplex.Contains(complexLootResult)){
				IPlayerData.cachedStarRewardComplex.Remove(complexLootResult);
			}
			complexLootResult = null;
		}

		if(wargearResults.Count > 0 || complexLootResults.Count > 0)
		{
			//more you have rewards to process display so generate the next one and try again
			Singleton<GameManager>.Instance.SavedData.SavePlayerData();

			Singleton<GameManager>.Instance.Save();

			CollectRewardPopup(gameObject);
		}
		else
		{
			//no rewards left to process, reset this whole object and either move where we need to, or stop and begin to look like a normal instance of this screen.
			nextStarReward = null;
            needResults = true;
			// Start runs again to recompute the next tier now that this one is in
			// starRewardsCollected.
			Start();
			starRewardPopup.gameObject.SetActive(false);

			// Going to character purchase screen?
			if(transitionScene != null)
			{
				Singleton<GameManager>.Instance.TransitionScene(transitionScene);
				transitionScene = null;
			}
			else
			{
				// Save if we haven't already
				Singleton<GameManager>.Instance.SavedData.SavePlayerData();

				Singleton<GameManager>.Instance.Save();
			}
		}
	}

	public void SaveRewardClaimed(StarReward reward)
	{
		if(reward != null && !IPlayerData.starRewardsCollected.Contains(reward.id))
		{
			IPlayerData.starRewardsCollected.Add(reward.id);
		}
		
		Singleton<GameManager>.Instance.SavedData.SavePlayerData();
		
		Singleton<GameManager>.Instance.Save();
	}

	/// <summary>
	/// Returns the first reward in list order that has not been collected, reached or not. Passing
	/// over collected rewards that are reached records the previous target for the progress bar.
	/// Null means everything is collected.
	/// </summary>
	public StarReward GetNextStarReward()
	{
		GameTuningData gameTuningData = RulesManager.Instance().GetByName<GameTuningData>("GlobalTuningData", true);
		StarReward rewardToUnload = null;
		
		for(int i = 0, j = gameTuningData.starRewards.rewardList.Count; i < j; ++i)
		{
			StarReward reward = gameTuningData.starRewards.rewardList[i];
			
			if(reward.stars <= totalCurrentStars)
			{
				//we are high enough that we probably have already got this reward
				if(IPlayerData.starRewardsCollected.Contains(reward.id))
				{
                    // We've already got this reward, so keep track of it so we can set it as the previous entry in the UI and continue
                    previousStarRewardTarget = reward.stars;
					continue;
				}

                // We haven't got it and we have enough stars to collect the reward, so display it to the player
				rewardToUnload = reward;
				break;
			}else{
				//we still haven't reached the required amount
				if(!IPlayerData.starRewardsCollected.Contains(reward.id))
				{
					rewardToUnload = reward;
					break;
				}
			}
		}

		return rewardToUnload;
	}
}
