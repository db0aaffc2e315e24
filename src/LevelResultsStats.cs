using System.Collections.Generic;

/// <summary>
/// A character's saved results for one campaign node: the missions completed, per challenge
/// (skull) index the best score, stars, attempts and successes, the collectables found and
/// whether the node has been revealed on the map and its campaign reward claimed. Saved with the
/// player data by field name.
/// </summary>
public class LevelResultsStats
{
	public float versionNumber;
	public int skullsAwarded;
	public bool campaignRewardCollected;
	public bool levelShownOnMap;
	public List<string> CompletedMissions = new List<string>();
	public Dictionary<string, bool> collectables = new Dictionary<string, bool>();
	public Dictionary<int, int> challengeScores = new Dictionary<int, int>();
	public Dictionary<int, int> challengeStars = new Dictionary<int, int>();
	public Dictionary<int, int> attemptCounts = new Dictionary<int, int>();
	public Dictionary<int, int> successCounts = new Dictionary<int, int>();

	/// <summary>
	/// Every challenge track a mission has starts with int.MinValue, no score.
	/// </summary>
	public LevelResultsStats()
	{
		versionNumber = DataObjectVersions.LevelResultStatsVersion;
		foreach (Rules.Mission mission in Rules.RulesManager.Instance().GetAllOfType<Rules.Mission>())
		{
			for (int track = challengeScores.Count; track < mission.challengeList.Count; ++track)
			{
				challengeScores[track] = int.MinValue;
			}
		}
	}

	public bool HasLevelBeenShown()
	{
		return levelShownOnMap;
	}

	public void LevelHasBeenShownOnMap()
	{
		levelShownOnMap = true;
	}

	public bool IsCampaignRewardCollected()
	{
		return campaignRewardCollected;
	}

	public void CollectCampaignReward()
	{
		campaignRewardCollected = true;
	}

	/// <summary>
	/// Records one play of a challenge of the mission. A success completes the mission and keeps
	/// the best stars and score; skullsAwarded is the most stars of any challenge.
	/// </summary>
	public void RecordChallengeResult(string missionName, int challengeIndex, bool success, int stars, int score)
	{
		attemptCounts[challengeIndex] = Count(attemptCounts, challengeIndex) + 1;
		if (!success)
		{
			return;
		}

		successCounts[challengeIndex] = Count(successCounts, challengeIndex) + 1;
		if (!CompletedMissions.Contains(missionName))
		{
			CompletedMissions.Add(missionName);
		}
		if (stars > Count(challengeStars, challengeIndex))
		{
			challengeStars[challengeIndex] = stars;
		}
		if (!challengeScores.ContainsKey(challengeIndex) || score > challengeScores[challengeIndex])
		{
			challengeScores[challengeIndex] = score;
		}
		foreach (int earned in challengeStars.Values)
		{
			if (earned > skullsAwarded)
			{
				skullsAwarded = earned;
			}
		}
	}

	private static int Count(Dictionary<int, int> counts, int challengeIndex)
	{
		int count = 0;
		counts.TryGetValue(challengeIndex, out count);
		return count;
	}
}
