using System;
using System.Collections.Generic;
using UnityEngine;
using TalviNia;

/// <summary>
/// Popup for the company weekly challenge (crusade) result: the oldest queued week is checked
/// with the server; a win shows the reward and pays it on collect, a loss shows the place.
/// </summary>
public class CrusadeRewardPopup : MonoBehaviour
{
	public UILabel missionTitle;
	public UILabel companyName;
	public UILabel missionResult;
	public UILabel rewardValue;
	public UIButton rewardButton;
	public GameObject winBackground;
	public GameObject lossBackground;

	private string m_LootTable = "companyWeeklyChallengeReward";
	private bool m_rewardWin = false;
	private int m_currency;
	private int m_premiumCurrency;
	private int m_pvpCurrency;

	public void OnEnable()
	{
		UIEventListener.Get(rewardButton.gameObject).onClick += RewardButtonClick;
	}

	public void OnDisable()
	{
		UIEventListener.Get(rewardButton.gameObject).onClick -= RewardButtonClick;
	}

	/// <summary>
	/// Shares the company challenge manager's check flag with the daily popup, so one check runs
	/// at a time.
	/// </summary>
	public void GiveChallengeRewards()
	{
		List<int> weeks = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.weeklyChallengeCodes;
		if (!Singleton<CompanyChallengeManager>.Instance.m_CheckingChallenge && !String.IsNullOrEmpty(IPlayerData.guildGuid) && weeks.Count > 0)
		{
			Singleton<CompanyChallengeManager>.Instance.m_CheckingChallenge = true;
			CarnageOnlineManager.FRSInstance._GetWeeklyChallengeWinner(IPlayerData.guildGuid, weeks[0], WeeklyChallengeWinnerCallback);
		}
	}

	private void WeeklyChallengeWinnerCallback(object r, int error)
	{
		Dictionary<string, object> result = r as Dictionary<string, object>;
		if (error != 0 || result == null)
		{
			// The week stays queued and is checked again later.
			Singleton<CompanyChallengeManager>.Instance.m_CheckingChallenge = false;
			return;
		}
		Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.weeklyChallengeCodes.RemoveAt(0);

		// The server's place counts from 0, and -1 means nobody took part.
		int place = result.ContainsKey("place") ? Convert.ToInt32(result["place"]) + 1 : 0;
		if (!result.ContainsKey("win") || place == 0)
		{
			Singleton<CompanyChallengeManager>.Instance.m_CheckingChallenge = false;
			return;
		}

		CalculateReward();
		companyName.text = IPlayerData.guildName;
		rewardValue.text = Convert.ToString(m_pvpCurrency);
		if (result.ContainsKey("challenge"))
		{
			string challengeName = Convert.ToString(result["challenge"]).Split('|')[0];
			CompanyChallengeManager.CompanyChallenge challenge;
			if (Singleton<CompanyChallengeManager>.Instance.m_ChallengesByName.TryGetValue(challengeName, out challenge))
			{
				missionTitle.text = LocManager.Instance.GetLocString(challenge.locTitle.id);
			}
		}

		m_rewardWin = Convert.ToInt32(result["win"]) == 1;
		missionResult.text = m_rewardWin ? LocManager.Instance.GetLocString("rewardPopupVictory") : LocManager.Instance.GetLocString("rewardPopupPlaced") + place;
		winBackground.SetActive(m_rewardWin);
		lossBackground.SetActive(!m_rewardWin);
		gameObject.SetActive(true);
	}

	public void RewardButtonClick(GameObject go)
	{
		if (m_rewardWin)
		{
			Singleton<CompanyChallengeManager>.Instance.GiveReward(m_currency, m_premiumCurrency, m_pvpCurrency);
		}
		Singleton<CompanyChallengeManager>.Instance.m_CheckingChallenge = false;
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Rolls the weekly reward table at the player's level; each currency grows with the level
	/// by its "...Level" factor.
	/// </summary>
	private void CalculateReward()
	{
		m_currency = 0;
		m_premiumCurrency = 0;
		m_pvpCurrency = 0;
		Rules.Loot lootTable = Rules.RulesManager.Instance().GetByName<Rules.Loot>(m_LootTable, false);
		if (lootTable == null)
		{
			return;
		}
		foreach (Rules.ComplexLootResult reward in lootTable.ExecuteComplex(IPlayerData.level, Singleton<GameManager>.Instance.SessionData.InventoryPlayerObject))
		{
			m_currency += LevelAmount(reward.rewards, "Currency");
			m_premiumCurrency += LevelAmount(reward.rewards, "PremiumCurrency");
			m_pvpCurrency += LevelAmount(reward.rewards, "PvPCurrency");
		}
	}

	private static int LevelAmount(Rules.KeyValueData rewards, string currency)
	{
		float amount = 0f;
		float perLevel = 0f;
		float.TryParse(rewards.GetMaybe(currency, "0"), out amount);
		float.TryParse(rewards.GetMaybe(currency + "Level", "0"), out perLevel);
		return (int)(amount + amount * perLevel * IPlayerData.level);
	}
}
