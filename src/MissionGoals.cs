/*
 * Campaign-map marker that shows a mission goal or a claimable mission reward. Start looks up the
 * goal and reward rule objects and their campaign node buttons, then picks a state. The marker
 * stays hidden unless both nodes have level results and the reward is uncollected. OnPress rolls
 * the reward object's loot, turns it into currency amounts and shows a popup; in the reward state
 * it also registers the claim handler. MissionRewardCollected grants currency from the
 * complexRewards filled by the latest press, so a press must come first or no currency is given,
 * though the reward is still marked collected.
 */
using UnityEngine;

public class MissionGoals : MonoBehaviour
{

	public UILabel missionLabel;
	public UISprite missionSprite;
	public UISprite missionSpriteGlow;

	public string missionGoalName;
	public string missionRewardName;
	
	/// <summary>
	/// Looked up by name in Start. OnPress reads its sfxAlterList, so the lookup must succeed
	/// before any press.
	/// </summary>
	public string buttonPressSFXTriggerName = "Button1";
	
	private Rules.Object missionGoal;
	private Rules.Object missionReward;
	
	public CampaignScreenContext campaignScreenContextScript;
	private CampaignNodeButton completeCampaignNodeButton;
	private CampaignNodeButton previousCampaignNodeButton;
	private Rules.SFXTrigger buttonPressSFXTrigger;
	private MissionGoalState currentState;
	
	/// <summary>
	/// Both lists are replaced on every press and filled by the loot roll in the GOAL or REWARD
	/// branch. MissionRewardCollected reads complexRewards.
	/// </summary>
	private System.Collections.Generic.List<string> rewards = new System.Collections.Generic.List<string>();
	private System.Collections.Generic.List<Rules.ComplexLootResult> complexRewards = new System.Collections.Generic.List<Rules.ComplexLootResult>();
	
	public enum MissionGoalState
	{
		HIDDEN,
		GOAL,
		REWARD,
	}
	
	#region MonoBehaviour Methods
	/// <summary>
	/// Static, so it is shared by all markers. It holds the last REWARD marker pressed, and any
	/// instance's Start or a reward collection clears it.
	/// </summary>
	private static GameObject CurrentMissionNodeReward = null;
    // Use this for initialization
    void Start()
    {
		CurrentMissionNodeReward = null;
		
		buttonPressSFXTrigger = Rules.RulesManager.Instance().GetByName<Rules.SFXTrigger>(buttonPressSFXTriggerName, true);
		
		GameObject inventoryPlayerObject = Singleton<GameManager>.Instance.SessionData.InventoryPlayerObject;
		
		// Every early return below leaves the marker hidden and inactive.
		currentState = MissionGoalState.HIDDEN;
		gameObject.SetActive(false);
		
		// Get the mission goal
		missionGoal = Rules.RulesManager.Instance().GetByName<Rules.Object>(missionGoalName, true);
		// A goal with no location name never shows a marker.
		if (string.IsNullOrEmpty(missionGoal.gameObjectName))
		{
			return;
		}
		
		NodeButton node;
		GameObject temp = Singleton<CampaignManager>.Instance.GetGameObjectFromLocation(missionGoal.gameObjectName, out node);
		
		if (temp == null)
		{
			return;
		}
		
		previousCampaignNodeButton = temp.GetComponent<CampaignNodeButton>();
		
		if (previousCampaignNodeButton == null)
		{
			return;
		}
		
		// The goal node must already have level results, otherwise no marker is shown.
		if (!IPlayerData.LevelResults.ContainsKey(previousCampaignNodeButton.node.id))
		{
			return;
		}
		
		// Get the mission reward
		missionReward = Rules.RulesManager.Instance().GetByName<Rules.Object>(missionRewardName, true);
		NodeButton node2;
		GameObject temp2 = Singleton<CampaignManager>.Instance.GetGameObjectFromLocation(missionReward.gameObjectName, out node2);
		
		if (temp2 == null)
		{
			return;
		}
		
		completeCampaignNodeButton = temp2.GetComponent<CampaignNodeButton>();
		
		if (completeCampaignNodeButton == null)
		{
			return;
		}
		
		if (!IPlayerData.LevelResults.ContainsKey(completeCampaignNodeButton.node.id))
		{
			return;
		}
		
		LevelResultsStats results = null;
		results = IPlayerData.LevelResults[node2.node.id];
		
		// An already collected reward keeps the marker hidden on every later Start.
		if (results.IsCampaignRewardCollected())
		{
			return;
		}
		
		// Decide what state we're in
		if ((missionReward.conditions.Empty() && Singleton<CampaignManager>.Instance.IsNodeComplete(completeCampaignNodeButton.node)) ||
			(!missionReward.conditions.Empty() && missionReward.conditions.Evaluate("missionReward", inventoryPlayerObject, inventoryPlayerObject)))
		{
			// Reward is tested before goal, so it wins when both hold. For either state, empty
			// conditions fall back to whether the node is complete; otherwise the conditions are
			// evaluated with the inventory player object as both arguments.
			currentState = MissionGoalState.REWARD;
			
			missionSprite.spriteName = "ui_campaignUI_map_questcomplete";
			missionSpriteGlow.spriteName = "ui_campaignUI_map_questcomplete_glow";
			
			gameObject.SetActive(true);
			
			// The codex key is the rule name plus "_codex"; the goal branch does the same with
			// missionGoalName.
			Singleton<OnboardingManager>.Instance.UnlockCodex(missionRewardName + "_codex");
		}
		else if ((missionGoal.conditions.Empty() && Singleton<CampaignManager>.Instance.IsNodeComplete(previousCampaignNodeButton.node)) ||
			     (!missionGoal.conditions.Empty() && missionGoal.conditions.Evaluate("missionReward", inventoryPlayerObject , inventoryPlayerObject)))
		{
			// If neither test passes, the marker stays hidden.
			currentState = MissionGoalState.GOAL;
			
			missionSprite.spriteName = "ui_campaignUI_map_quest";
			missionSpriteGlow.spriteName = "ui_campaignUI_map_quest_glow";
			
			gameObject.SetActive(true);
			
			Singleton<OnboardingManager>.Instance.UnlockCodex(missionGoalName +"_codex");
		}
    }

    // Update is called once per frame
	void Update()
	{
    
	}
	#endregion
	
	#region Public Methods
	public void MissionRewardCollected()
	{
		CurrentMissionNodeReward = null;
		currentState = MissionGoalState.HIDDEN;
		gameObject.SetActive(false);
		
		// Fetches the CampaignNodeButton on the same game object as the stored button.
		CampaignNodeButton campaignNodeButton = completeCampaignNodeButton.GetComponent<CampaignNodeButton>();
		Rules.Object rewardObject = Rules.RulesManager.instance.GetByName<Rules.Object>(missionRewardName, true);
		
		if (campaignNodeButton != null && IPlayerData.LevelResults.ContainsKey(campaignNodeButton.node.id))
		{	
			// Give currency
			for (int rew = 0; rew < complexRewards.Count; rew++)
			{
				float lootPercentage = 0.0f;
				float multiplier = 0.0f;
				
				lootPercentage = (float)System.Convert.ToDouble( complexRewards[rew].rewards.GetMaybe("Currency", lootPercentage.ToString()) );
				multiplier = (float)System.Convert.ToDouble( complexRewards[rew].rewards.GetMaybe("CurrencyLevel", multiplier.ToString()) );
				
				if (lootPercentage > 0.0f)
				{
					// For example, a currency of 0.25, a multiplier of 1 and a reward level of 3
					// give ceil(0.25 × 1 × 3 × 7) = ceil(5.25) = 6.
					int rewardCurrency = GetMissionReward(lootPercentage, multiplier, rewardObject.level);
					Rules.KeyValueData keyValue = new Rules.KeyValueData("mission", "reward");
					GameLogicFunctions.AppendCurrencyToKeyValueData(ref keyValue, rewardCurrency);
					GameLogicFunctions.GiveCurrency(keyValue, true);
					
					CarnageAnalytics.Rewards(PelreTor.Localytics.Instance, "Mission Reward", GameConst.CurrencyEnum.CURRENCY, rewardCurrency);
				}
			}
			
			// Once marked, Start's collected check hides this marker on later loads; the save then
			// persists the change.
			IPlayerData.LevelResults[campaignNodeButton.node.id].CollectCampaignReward();
			Singleton<GameManager>.Instance.SavedData.SavePlayerData(false);
		}
	}
	#endregion
	
	#region Private Methods
	
	/// <summary>
	/// Acts only on press-down; release events do nothing.
	/// </summary>
	private void OnPress(bool isPressed)
	{
		if (isPressed)
		{
			Singleton<Audio.AudioManager>.Instance.QueueSFX(buttonPressSFXTrigger, transform, null, buttonPressSFXTrigger.sfxAlterList);
			
			// Fresh lists here mean a press while HIDDEN leaves nothing for MissionRewardCollected
			// to pay out.
			rewards = new System.Collections.Generic.List<string>();
			complexRewards = new System.Collections.Generic.List<Rules.ComplexLootResult>();
			
			if (currentState == MissionGoalState.GOAL)
			{
				Rules.Popup locPopup = Rules.RulesManager.instance.GetByName<Rules.Popup>("showMissionGoal", true);
				string title = null;
				string desc = null;
				string reward = null;
						
				if (missionGoal != null && missionGoal.locName != null)
				{
					title = TalviNia.LocManager.Instance.GetLocString(missionGoal.locName.id);
					desc = TalviNia.LocManager.Instance.GetLocString(missionGoal.locDescription.id);
					
					Rules.Object rewardObject = Rules.RulesManager.instance.GetByName<Rules.Object>(missionRewardName, true);
					
					reward = string.Empty;
					
					if (rewardObject != null && rewardObject.locDescription != null)
					{
						// The roll uses the reward object's level and a MonoRandom seeded with its
						// id.
						rewardObject.lootOnCreation.Execute(rewardObject.level, Singleton<GameManager>.Instance.SessionData.InventoryPlayerObject, out rewards, out complexRewards, new System.MonoRandom( rewardObject.id ), 0);
						
						// Add currency
						for (int rew = 0; rew < complexRewards.Count; rew++)
						{
							float lootPercentage = 0.0f;
							float multiplier = 0.0f;
							
							lootPercentage = (float)System.Convert.ToDouble( complexRewards[rew].rewards.GetMaybe("Currency", lootPercentage.ToString()) );
							multiplier = (float)System.Convert.ToDouble( complexRewards[rew].rewards.GetMaybe("CurrencyLevel", multiplier.ToString()) );
							int rewardCurrency = GetMissionReward(lootPercentage, multiplier, rewardObject.level);
							// Each amount is appended with no separator; with a single currency
							// entry the popup shows just that number.
							reward += rewardCurrency.ToString();
						}
					}
					
					// With no loot entries the popup shows "0".
					if (string.IsNullOrEmpty(reward))
					{
						reward = "0";
					}
				}
				
				// If the goal has no locName, title, description and reward all stay null.
				locPopup.Execute(title, desc, reward);
			}
			else if (currentState == MissionGoalState.REWARD)
			{
				// Makes this marker the one returned by GetCurrentMissionForRewardClaim.
				CurrentMissionNodeReward = gameObject;
				
				Rules.Popup locPopup = Rules.RulesManager.instance.GetByName<Rules.Popup>("showMissionReward", true);
				string reward = null;
				string title = null;
				string desc = null;
				
				Rules.Object rewardObject = Rules.RulesManager.instance.GetByName<Rules.Object>(missionRewardName, true);
				
				if (rewardObject != null && rewardObject.locDescription != null)
				{
					// Level and seed come from missionReward here, while the currency amounts
					// below use rewardObject.level; both are looked up by missionRewardName.
					rewardObject.lootOnCreation.Execute(missionReward.level, Singleton<GameManager>.Instance.SessionData.InventoryPlayerObject, out rewards, out complexRewards, new System.MonoRandom(missionReward.id), 0);
					reward = string.Empty;
					
					for (int rew = 0; rew < complexRewards.Count; rew++)
					{
						float lootPercentage = 0.0f;
						float multiplier = 0.0f;
						
						lootPercentage = (float)System.Convert.ToDouble( complexRewards[rew].rewards.GetMaybe("Currency", lootPercentage.ToString()) );
						multiplier = (float)System.Convert.ToDouble( complexRewards[rew].rewards.GetMaybe("CurrencyLevel", multiplier.ToString()) );
						int rewardCurrency = GetMissionReward(lootPercentage, multiplier, rewardObject.level);
						reward += rewardCurrency.ToString();
					}
					
					if (string.IsNullOrEmpty(reward))
					{
						reward = "0";
					}
					
					title = TalviNia.LocManager.Instance.GetLocString(rewardObject.locName.id);
					desc = TalviNia.LocManager.Instance.GetLocString(rewardObject.locDescription.id);
				}
				locPopup.Execute(title, desc, reward);
				
				// Each run of this branch adds another handler to the close event.
				TalviNia.PopupManager.Instance.closeButtonClicked += campaignScreenContextScript.ClaimMissionReward;
			}
		}
	}
	
	/// <summary>
	/// The result is rounded up, e.g. 0.5 × 2 × level 3 × 7 = 21, and 0.25 × 1 × 3 × 7 = 5.25
	/// becomes 6.
	/// </summary>
	private int GetMissionReward(float reward, float rewardModifier, int level)
	{
		return (int)Mathf.Ceil(reward * rewardModifier * level * 7f);
	}
		
	#endregion
	
	/// <summary>
	/// Returns null after any Start, after collection, or when no reward marker has been pressed.
	/// </summary>
	public static GameObject GetCurrentMissionForRewardClaim()
	{
		return CurrentMissionNodeReward;
	}
}
