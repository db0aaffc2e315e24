using System;
using GameServer;
using UnityEngine;
using Xunit;

namespace Carnage.Tests
{
	[Collection("Engine")]
	public class CompanyChallengeTests
	{
		// Job 34: the day's and week's challenges chosen, a mission's stats uploaded to the company, and the
		// won daily challenge of a past day rewarded on the campaign map.
		[Fact]
		public void ChallengesChosenStatsUploadedAndRewardGiven()
		{
			string server = Server.Start(0);
			try
			{
				int today = Convert.ToInt32((DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalDays);
				Server.Accounts["f:alice"] = new Server.Account { SocialID = "f:alice", PID = "1", DateCreated = "2015-01-01 00:00:00", PlayerName = "Alice" };
				Server.Company company = new Server.Company { GUID = "g1", Name = "Iron Hands", Emblem = "0,0" };
				company.Members.Add(new Server.Member { Account = Server.Accounts["f:alice"], Chapter = "ultraMarine", Status = 2 });
				// the company played the oldest day the game catches up on (a week ago) alone, so it won it
				company.Stats["d" + (today - 7)] = 5;
				company.Challenges["d" + (today - 7)] = "dailyBolterKills|1.0";
				Server.Companies.Add(company);
				using (GameStart game = new GameStart(server, "alice"))
				{
					Assert.True(game.RunUntil(() => Application.loadedLevelName == "LandingScreen" && CarnageAssetBundleManager.Instance.DownloadsComplete));
					GameManager.Instance.TransitionScene("campaign_screen", false);
					Assert.True(game.RunUntil(() => Application.loadedLevelName == "campaign_screen" && HostCommands.Find("StrikeRewardPopup").activeInHierarchy
						&& HostCommands.Find("StrikeRewardPopup/Result").GetComponent<UILabel>().text != ""));
					Assert.Equal("Iron Hands", HostCommands.Find("StrikeRewardPopup/Company").GetComponent<UILabel>().text);
					Assert.Equal("Victory!", HostCommands.Find("StrikeRewardPopup/Result").GetComponent<UILabel>().text);
					Assert.Equal("Bolter Purge", HostCommands.Find("StrikeRewardPopup/Title").GetComponent<UILabel>().text);
					int reward = (int)(20 + 20 * 0.1f * IPlayerData.level);
					Assert.Equal(reward.ToString(), HostCommands.Find("StrikeRewardPopup/Reward").GetComponent<UILabel>().text);

					int tokens = GameManager.Instance.SavedData.PersistentPlayerData.pvpCurrency;
					game.Host.Run("frames 1");
					game.Host.Run("click StrikeRewardButton");
					Assert.False(HostCommands.Find("StrikeRewardPopup").activeInHierarchy);
					Assert.Equal(tokens + reward, GameManager.Instance.SavedData.PersistentPlayerData.pvpCurrency);
					Assert.DoesNotContain(today - 7, GameManager.Instance.SavedData.PersistentPlayerData.dailyChallengeCodes);

					CompanyChallengeManager challenges = CompanyChallengeManager.Instance;
					Assert.NotNull(challenges.GetDailyChallenge());
					Assert.Equal("weeklyKills", challenges.GetWeeklyChallenge().name);
					SessionData.LevelResultsData results = GameManager.Instance.SessionData.levelResultsData;
					results.levelKills = 4;
					challenges.UpdateChallengeStats(results);
					Assert.True(game.RunUntil(() => company.Stats.ContainsKey("d" + today) && company.Stats.ContainsKey("w" + today / 7)));
					Assert.Equal(challenges.GetDailyChallenge().name + "|1.0", company.Challenges["d" + today]);
					// the week's challenge takes any weapon and any target: the level's kills, counted once
					Assert.Equal(4, company.Stats["w" + today / 7]);

					// the days still to be checked are saved and read back at the next start
					game.Launch(server);
					Assert.True(game.RunUntil(() => Application.loadedLevelName == "LandingScreen"));
					Assert.Contains(today - 1, GameManager.Instance.SavedData.PersistentPlayerData.dailyChallengeCodes);
					Assert.Contains((today - 1) / 7, GameManager.Instance.SavedData.PersistentPlayerData.weeklyChallengeCodes);
				}
			}
			finally
			{
				Server.Stop();
			}
		}
	}
}
