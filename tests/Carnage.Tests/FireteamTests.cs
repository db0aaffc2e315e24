/*
 * Checks, against a local test server, that a friend's fireteam mission invite can be joined and
 * launched and that a finished mission's reward is paid exactly once. The test seeds two
 * mutual-friend accounts and two fireteam missions, then boots the game signed in as alice. It
 * drives the campaign map's popups through the host's click commands and launches the invited
 * mission. A second launch on the same save folder must not offer the collected reward again.
 */
using System;
using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;

namespace Carnage.Tests
{
	[Collection("Engine")]
	public class FireteamTests
	{
		// Job 35: a finished mission's result collected once; a friend's fireteam mission invite shown on the
		// campaign map, its join popup opened from it, and the mission launched straight into the level.
		[Fact]
		public void FireteamInviteJoinedAndLaunched()
		{
			// The returned address is passed to each launch, and the finally block stops the
			// server even when an assertion fails.
			string server = Server.Start(0);
			try
			{
				// Each account lists the other as a friend, so the landing screen's wait for
				// exactly one friend can be met.
				Server.Accounts["f:alice"] = new Server.Account { SocialID = "f:alice", PID = "1", DateCreated = "2015-01-01 00:00:00", PlayerName = "Alice", Friends = { "f:bob" } };
				Server.Accounts["f:bob"] = new Server.Account { SocialID = "f:bob", PID = "2", DateCreated = "2015-01-02 00:00:00", PlayerName = "Brother Bob", Level = 5, Friends = { "f:alice" } };
				string date = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
				// Each mission gets one row per player. Only bob's row for mission 7 has a score,
				// which is why the join popup shows 12 against the goal of 50.
				foreach (string id in new[] { "f:bob", "f:alice" })
				{
					Server.Fireteams.Add(new Server.FireteamRow { SocialID = id, MissionID = "201|fireteamKills|0|1", Chapter = "ultraMarine", CreatorID = "f:bob", Date = date, FMID = 7, Goal = 50, Stats = id == "f:bob" ? 12 : 0 });
					// an earlier mission both played to its goal, its result waiting to be collected
					Server.Fireteams.Add(new Server.FireteamRow { SocialID = id, MissionID = "202|fireteamKills|0|1", Chapter = "ultraMarine", CreatorID = "f:alice", Date = date, FMID = 8, Goal = 20, Stats = 10, Status = 2 });
				}
				using (GameStart game = new GameStart(server, "alice"))
				{
					Assert.True(game.RunUntil(() => Application.loadedLevelName == "LandingScreen" && OnlineManager.Instance.Friends.Count == 1 && CarnageAssetBundleManager.Instance.DownloadsComplete));
					GameManager.Instance.TransitionScene("campaign_screen", false);
					Assert.True(game.RunUntil(() => Application.loadedLevelName == "campaign_screen" && HostCommands.Find("FireteamInvitePopup").activeInHierarchy));
					Assert.StartsWith("Brother Bob", HostCommands.Find("FireteamInvitePopup/FriendName").GetComponent<UILabel>().text);
					Assert.True(game.RunUntil(() => HostCommands.Find("FireteamRewardPopup").activeInHierarchy));
					Assert.Equal("Victory!", HostCommands.Find("FireteamRewardPopup/Result").GetComponent<UILabel>().text);
					// The reward and token count are read before the click, so the balance must
					// rise by exactly the amount the label showed.
					int reward = int.Parse(HostCommands.Find("FireteamRewardPopup/Reward").GetComponent<UILabel>().text);
					int tokens = GameManager.Instance.SavedData.PersistentPlayerData.pvpCurrency;
					game.Host.Run("click FireteamRewardButton");
					Assert.True(reward > 0);
					Assert.Equal(tokens + reward, GameManager.Instance.SavedData.PersistentPlayerData.pvpCurrency);

					game.Host.Run("frames 1");
					game.Host.Run("click FireteamHelpButton");
					Assert.True(game.RunUntil(() => HostCommands.Find("FireteamJoin").activeInHierarchy));
					Assert.Equal("Fireteam Purge", HostCommands.Find("FireteamJoin/MissionName").GetComponent<UILabel>().text);
					Assert.Equal("50", HostCommands.Find("FireteamJoin/Goal").GetComponent<UILabel>().text);
					Assert.Equal("12", HostCommands.Find("FireteamJoin/Score").GetComponent<UILabel>().text);
					Assert.Equal("Brother Bob", HostCommands.Find("FireteamJoin/PlayerName").GetComponent<UILabel>().text);
					// The join popup's reward label must match the reward paid for the finished
					// mission.
					Assert.Equal(reward.ToString(), HostCommands.Find("FireteamJoin/Rewards").GetComponent<UILabel>().text);

					game.Host.Run("frames 1");
					game.Host.Run("click FireteamJoinLaunch");
					Assert.True(game.RunUntil(() => Application.loadedLevelName == Utilities.LevelHelper.LEVEL_SCENE));
					// The creator comes from bob's mission 7 rows, not from alice's own completed
					// mission.
					Assert.Equal("f:bob", FireteamManager.Instance.ActiveFireteamMission.m_creatorId);
					Assert.Equal(251, GameManager.Instance.SessionData.currentNode.id);

					// the collected result is not offered again at the next launch
					game.Launch(server);
					Assert.True(game.RunUntil(() => Application.loadedLevelName == "LandingScreen" && CarnageAssetBundleManager.Instance.DownloadsComplete));
					GameManager.Instance.TransitionScene("campaign_screen", false);
					Assert.True(game.RunUntil(() => Application.loadedLevelName == "campaign_screen" && HostCommands.Find("FireteamInvitePopup").activeInHierarchy));
					// RunUntil returns false here only if the reward popup stays hidden for the
					// full five wall-clock seconds.
					Assert.False(game.RunUntil(() => HostCommands.Find("FireteamRewardPopup").activeInHierarchy, 5));
				}
			}
			finally
			{
				Server.Stop();
			}
		}
	}
}
