/*
 * Shows the result of the player's company's daily challenge and grants its reward.
 * GiveChallengeRewards takes the first queued daily challenge code and asks the server for its
 * winner. It sets the manager's m_CheckingChallenge flag so only one check runs at a time. The
 * callback consumes that code, fills the popup for a win or a placing, computes the reward from a
 * loot table and activates the popup. RewardButtonClick grants the cached totals only after a win,
 * then clears the flag and hides the popup.
 */
using UnityEngine;
using System;
using TalviNia;
using System.Collections.Generic;

public class StrikeRewardPopup : MonoBehaviour
{
		public UILabel missionTitle;
		public UILabel companyName;
		public UILabel missionResult;
		public UILabel rewardLabel;
		public UILabel rewardValue;
		public UILabel popupButtonLabel;
		public UISprite companySymbol;
		public UIButton rewardButton;
		public GameObject winBackground;
		public GameObject lossBackground;
		private bool rewardWin = false;
		/// <summary>
		/// Standard, premium and PvP currency totals from CalculateReward, kept between the server
		/// callback and the reward button.
		/// </summary>
		int tc;
		int tpc;
		int tpvpc;
		/// <summary>
		/// Name of the loot table that CalculateReward looks up in the rules.
		/// </summary>
		private string m_LootTable = "companyDailyChallengeReward";

		public void OnEnable()
		{
			// Paired with DeregisterDelegates in OnDisable and OnDestroy, so an enabled popup
			// holds one click handler. Removing a handler that is not registered does nothing.
			UIEventListener.Get(rewardButton.gameObject).onClick += RewardButtonClick;
		}

		public void OnDisable()
		{
			DeregisterDelegates();
		}
	
		public void OnDestroy()
		{
			DeregisterDelegates();
		}
	
		private void DeregisterDelegates()
		{
			UIEventListener.Get(rewardButton.gameObject).onClick -= RewardButtonClick;
		}

		private void Start ()
		{
				
		}
		
		private void Update ()
		{
				
		}


		public void GiveChallengeRewards()
		{
				// Requires that no check is already in flight, that the company GUID is not empty,
				// and that at least one challenge code is queued.
				if(!Singleton<CompanyChallengeManager>.Instance.m_CheckingChallenge && !String.IsNullOrEmpty(IPlayerData.guildGuid) && Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.dailyChallengeCodes.Count > 0)
				{
						int id = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.dailyChallengeCodes[0];
						Singleton<CompanyChallengeManager>.Instance.m_CheckingChallenge = true;
						CarnageOnlineManager.FRSInstance._GetDailyChallengeWinner(IPlayerData.guildGuid, id, DailyChallengeWinnerCallback);
				}
		}

		private void DailyChallengeWinnerCallback(object r, int error)
		{
				if(error != 0 || r == null)
				{
						Singleton<CompanyChallengeManager>.Instance.m_CheckingChallenge = false;
						return;
				}

				// The code is consumed once the server answers, whatever the result, so the next
				// call checks the next code.
				Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.dailyChallengeCodes.RemoveAt(0);

				Dictionary<string, object> result = (Dictionary<string, object>) r;
				if(result.ContainsKey("win"))
				{
						// The server's place is shifted by one: a returned -1 becomes 0, which
						// means the challenge had no winners, and a returned 0 becomes 1st.
						int place = System.Convert.ToInt32(result["place"]) + 1;
						if(place == 0)
						{//there are no winners
								Singleton<CompanyChallengeManager>.Instance.m_CheckingChallenge = false;
								return;
						}//else
						companyName.text = IPlayerData.guildName;
						// Computed before the outcome is known, so after a loss the PvP amount is
						// shown as the potential reward.
						CalculateReward(out tc, out tpc, out tpvpc);
						rewardValue.text = System.Convert.ToString(tpvpc);

						Rules.Object gld = Rules.RulesManager.Instance().GetByID<Rules.Object>(IPlayerData.guildSymbolID);
						if(gld != null)
						{
								companySymbol.spriteName = gld.icon;
						}
						string myChallenge = string.Empty;
						if(result.ContainsKey("challenge"))
						{
								myChallenge = System.Convert.ToString(result["challenge"]);
						}
							
						if(!String.IsNullOrEmpty(myChallenge))
						{//if I participated...
								// The first '|'-separated field is the challenge name, used as the
								// key into the manager's challenge table.
								string[] currentChallengeInfo = myChallenge.Split('|');
								CompanyChallengeManager.CompanyChallenge currentChallenge = Singleton<CompanyChallengeManager>.Instance.m_ChallengesByName[currentChallengeInfo[0]];
								missionTitle.text = LocManager.Instance.GetLocString(currentChallenge.locTitle.id);
						}
						else
						{//if I didn't participate...
						}

						int win = System.Convert.ToInt32(result["win"]);
						if(win == 1)
						{//you won!
								//Won the event
								missionResult.text = LocManager.Instance.GetLocString("rewardPopupVictory");
								rewardLabel.text = LocManager.Instance.GetLocString("rewardPopupReward");
								popupButtonLabel.text = LocManager.Instance.GetLocString("rewardPopupCollect");
								// Showing the popup leaves m_CheckingChallenge set until
								// RewardButtonClick clears it.
								gameObject.SetActive(true);
								winBackground.SetActive(true);
								lossBackground.SetActive(false);
								rewardWin = true;
						}
						else
						{//you didn't win
								//Loss
								string suffix = string.Empty;
								// Picks the English ordinal suffix. Last two digits of 11 to 13
								// force "th", so 12 gives 12th and 112 gives 112th, while 22 gives
								// 22nd and 3 gives 3rd.
								int lastDig = place % 10;
								int lastTwoDig = place % 100;
								if(lastTwoDig >= 11 && lastTwoDig <= 13)
								{
										lastDig = 0;
								}
								switch(lastDig)
								{
								case 1:
										suffix += "st";
										break;
								case 2:
										suffix += "nd";
										break;
								case 3:
										suffix += "rd";
										break;
								default:
										suffix += "th";
										break;
								}
								missionResult.text = LocManager.Instance.GetLocString("rewardPopupPlaced") + System.Convert.ToString(place) + suffix;
								rewardLabel.text = LocManager.Instance.GetLocString("rewardPopupPotentialReward");
								popupButtonLabel.text = LocManager.Instance.GetLocString("rewardPopupContinue");
								gameObject.SetActive(true);
								winBackground.SetActive(false);
								lossBackground.SetActive(true);
								rewardWin = false;
						}
				}
				else
				{
						// A response without a win field ends the check without showing the popup.
						Singleton<CompanyChallengeManager>.Instance.m_CheckingChallenge = false;
				}
		}

		public void RewardButtonClick(GameObject go)
		{
				if(rewardWin)
				{
						Singleton<CompanyChallengeManager>.Instance.GiveReward(tc, tpc, tpvpc);
				}
				// Clearing the flag here lets GiveChallengeRewards handle the next queued code.
				Singleton<CompanyChallengeManager>.Instance.m_CheckingChallenge = false;
				gameObject.SetActive(false);
		}

		public void CalculateReward(out int totalCurrency, out int totalPremiumCurrency, out int totalPvPCurrency)
		{
				totalCurrency = 0;
				totalPremiumCurrency = 0;
				totalPvPCurrency = 0;

				Rules.Loot lootTable = Rules.RulesManager.Instance().GetByName<Rules.Loot>(m_LootTable);
				if(lootTable != null)
				{
						List<string> rewardNames = new List<string>();
						List<Rules.ComplexLootResult> rewardData = new List<Rules.ComplexLootResult>();
						// The loot table is executed for the player's level and inventory object,
						// giving reward names and reward data entries.
						lootTable.Execute(IPlayerData.level, Singleton<GameManager>.Instance.SessionData.InventoryPlayerObject, out rewardNames, out rewardData);
					
						List<Rules.Wargear> resultGear = new List<Rules.Wargear>();
						for (int i = 0; i < rewardNames.Count; i++)
						{
								resultGear.Add(Rules.RulesManager.Instance().GetByName<Rules.Wargear>(rewardNames[i]));
						}
						
						for (int i = 0; i < rewardData.Count; i++)
						{
								float currency = 0.0f, curLevel = 0.0f, premiumCurrency = 0.0f, premLevel = 0.0f, pvpCurrency = 0.0f, pvpLevel = 0.0f;
								string currentRewardString = null;
								if(!String.IsNullOrEmpty(currentRewardString = rewardData[i].rewards.GetMaybe("Currency")))
								{
										float.TryParse(currentRewardString, out currency);
								}
								if(!String.IsNullOrEmpty(currentRewardString = rewardData[i].rewards.GetMaybe("CurrencyLevel")))
								{
										float.TryParse(currentRewardString, out curLevel);
								}
								if(!String.IsNullOrEmpty(currentRewardString = rewardData[i].rewards.GetMaybe("PremiumCurrency")))
								{
										float.TryParse(currentRewardString, out premiumCurrency);
								}
								if(!String.IsNullOrEmpty(currentRewardString = rewardData[i].rewards.GetMaybe("PremiumCurrencyLevel")))
								{
										float.TryParse(currentRewardString, out premLevel);
								}
								if(!String.IsNullOrEmpty(currentRewardString = rewardData[i].rewards.GetMaybe("PvPCurrency")))
								{
										float.TryParse(currentRewardString, out pvpCurrency);
								}
								if(!String.IsNullOrEmpty(currentRewardString = rewardData[i].rewards.GetMaybe("PvPCurrencyLevel")))
								{
										float.TryParse(currentRewardString, out pvpLevel);
								}
					
								// Each amount is the base plus base times per-level rate times
								// player level, truncated to int. Currency 100, CurrencyLevel 0.1
								// and level 5 give 100 + 100 * 0.1 * 5 = 150. Missing or
								// unparsable values count as 0.
								totalCurrency = (int)(currency + currency * curLevel * IPlayerData.level);
								totalPremiumCurrency = (int)(premiumCurrency + premiumCurrency * premLevel * IPlayerData.level);
								totalPvPCurrency = (int)(pvpCurrency + pvpCurrency * pvpLevel * IPlayerData.level);
						}						
				}
		}
}
