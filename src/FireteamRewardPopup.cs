using System.Collections.Generic;
using UnityEngine;
using TalviNia;

/// <summary>
/// Popup for a finished fireteam mission: the oldest mission waiting for its rewards is shown as
/// won when the team reached its goal, and collecting pays its reward and marks it collected.
/// </summary>
public class FireteamRewardPopup : MonoBehaviour
{
	public UILabel missionTitle;
	public UILabel missionResult;
	public UILabel rewardValue;
	public UIButton rewardButton;
	public GameObject winBackground;
	public GameObject lossBackground;

	private FireteamManager.FireteamMissionData m_mission;
	private int m_reward;

	public void OnEnable()
	{
		UIEventListener.Get(rewardButton.gameObject).onClick += RewardButtonClick;
	}

	public void OnDisable()
	{
		UIEventListener.Get(rewardButton.gameObject).onClick -= RewardButtonClick;
	}

	/// <summary>
	/// Called every frame while results wait; does nothing while a result is on show.
	/// </summary>
	public void GiveChallengeRewards()
	{
		List<FireteamManager.FireteamMissionData> waiting = Singleton<FireteamManager>.Instance.m_checkForRewardsList;
		if (m_mission != null || waiting.Count == 0)
		{
			return;
		}

		m_mission = waiting[0];
		bool won = m_mission.m_stats >= m_mission.m_goal;
		Rules.Mission mission = Rules.RulesManager.Instance().GetByID<Rules.Mission>(m_mission.m_levelID);
		missionTitle.text = (mission != null && mission.locName != null) ? LocManager.Instance.GetLocString(mission.locName.id) : m_mission.m_missionName;
		missionResult.text = LocManager.Instance.GetLocString(won ? "rewardPopupVictory" : "rewardPopupDefeat");
		int currency, premiumCurrency;
		m_reward = 0;
		if (won)
		{
			Singleton<FireteamManager>.Instance.CalculateReward(out currency, out premiumCurrency, out m_reward);
		}
		rewardValue.text = m_reward.ToString();
		winBackground.SetActive(won);
		lossBackground.SetActive(!won);
		gameObject.SetActive(true);
	}

	public void RewardButtonClick(GameObject go)
	{
		if (m_mission == null)
		{
			return;
		}
		if (m_reward > 0)
		{
			Rules.KeyValueData reward = new Rules.KeyValueData("mission", "reward");
			GameLogicFunctions.AppendPvPCurrencyToKeyValueData(ref reward, m_reward);
			GameLogicFunctions.GiveCurrency(reward, true);
			Singleton<GameManager>.Instance.SavedData.SavePlayerData(false);
		}
		m_mission.SetCollected();
		Singleton<GameManager>.Instance.SavedData.fireteamLocalData.collectedMissions.Add(m_mission.m_fmid);
		Singleton<GameManager>.Instance.SavedData.SaveFireteamLocalData();
		Singleton<FireteamManager>.Instance.m_checkForRewardsList.Remove(m_mission);
		m_mission = null;
		gameObject.SetActive(false);
	}
}
