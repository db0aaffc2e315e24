using System.Collections.Generic;
using UnityEngine;
using TalviNia;

/// <summary>
/// The mission details popup of the campaign map: the selected mission's name, a button
/// "challenge1".."challengeN" for each of its skull challenges, the selected challenge's
/// description, and the friends' leaderboard for it.
/// </summary>
public class MissionDetailsModule : ModuleContext
{
	private LeaderboardManager m_leaderboardManager;

	/// <summary>
	/// Fills the popup for the mission in the session and selects its first challenge.
	/// </summary>
	public void Show(LeaderboardManager leaderboardManager)
	{
		m_leaderboardManager = leaderboardManager;
		SessionData session = Singleton<GameManager>.Instance.SessionData;
		if (session.currentMission.locName != null)
		{
			SetLabel("mission_name", LocManager.Instance.GetLocString(session.currentMission.locName.id));
		}

		List<Rules.Challenge> skullChallenges = SkullChallenges();
		for (int i = 1; ; ++i)
		{
			GameObject challengeButton = GetElement("challenge" + i, true);
			if (challengeButton == null)
			{
				break;
			}
			challengeButton.SetActive(i <= skullChallenges.Count);
		}

		UpdateCurrentChallenge();
	}

	/// <summary>
	/// Selects the challenge of a "challengeN" button.
	/// </summary>
	public void SwitchToChallenge(GameObject challengeObject)
	{
		int number;
		List<Rules.Challenge> skullChallenges = SkullChallenges();
		if (challengeObject == null || !int.TryParse(challengeObject.name.Substring("challenge".Length), out number) || number < 1 || number > skullChallenges.Count)
		{
			return;
		}

		SessionData session = Singleton<GameManager>.Instance.SessionData;
		session.currentChallengeIndex = number - 1;
		session.currentChallenge = skullChallenges[number - 1];
		UpdateCurrentChallenge();
	}

	/// <summary>
	/// Builds the selected challenge's gameplay again (the difficulty may have changed) and shows
	/// it with its leaderboard.
	/// </summary>
	public void UpdateCurrentChallenge()
	{
		SessionData session = Singleton<GameManager>.Instance.SessionData;
		if (session.currentChallenge == null)
		{
			return;
		}

		session.currentChallengeGameplay = session.currentChallenge.GenerateGameplay(session.InventoryPlayerObject);
		if (session.currentChallenge.locName != null)
		{
			SetLabel("challenge_description", StringVariableDecoder.Substitute(LocManager.Instance.GetLocString(session.currentChallenge.locName.id)));
		}

		if (m_leaderboardManager != null)
		{
			m_leaderboardManager.Refresh();
		}
	}

	private List<Rules.Challenge> SkullChallenges()
	{
		List<Rules.Challenge> skullChallenges = new List<Rules.Challenge>();
		foreach (Rules.Challenge challenge in Singleton<GameManager>.Instance.SessionData.currentMission.challengeList)
		{
			if (challenge.tags.Contains("skull"))
			{
				skullChallenges.Add(challenge);
			}
		}
		return skullChallenges;
	}
}
