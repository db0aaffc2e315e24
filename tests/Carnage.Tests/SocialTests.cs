using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;

namespace Carnage.Tests
{
	[Collection("Engine")]
	public class SocialTests
	{
		// Alice (signed in with Facebook) and her friends Bob and Carol on the server.
		static void AddPlayers()
		{
			Server.Accounts["f:alice"] = new Server.Account { SocialID = "f:alice", PID = "1", DateCreated = "2015-01-01 00:00:00", PlayerName = "Alice", Friends = { "f:bob", "f:carol" } };
			Server.Accounts["f:bob"] = new Server.Account { SocialID = "f:bob", PID = "2", DateCreated = "2015-01-02 00:00:00", PlayerName = "Brother Bob", Level = 5, Wins = 3, Losses = 1, Friends = { "f:alice" } };
			Server.Accounts["f:carol"] = new Server.Account { SocialID = "f:carol", PID = "3", DateCreated = "2015-01-03 00:00:00", PlayerName = "Carol", Level = 2, Friends = { "f:alice" } };
		}

		// Boots signed in as Alice until her friends are in, then opens the campaign map until it has read her
		// friend challenges (that many).
		static GameStart Open(string server, int challenges = 0)
		{
			GameStart game = new GameStart(server, "alice");
			Assert.True(game.RunUntil(() => Application.loadedLevelName == "LandingScreen" && OnlineManager.Instance.Friends.Count == 2 && CarnageAssetBundleManager.Instance.DownloadsComplete));
			GameManager.Instance.TransitionScene("campaign_screen", false);
			Assert.True(game.RunUntil(() => Application.loadedLevelName == "campaign_screen" && CarnageOnlineManager.FRSInstance.FriendChallenges.Count == challenges));
			game.Host.Run("frames 2");
			return game;
		}

		// The map's button to a screen, and that screen.
		static void GoTo(GameStart game, string button, string scene)
		{
			game.Host.Run("click " + button);
			Assert.True(game.RunUntil(() => Application.loadedLevelName == scene));
			game.Host.Run("frames 2");
		}

		// One side of a friend challenge: owner's record of it against other.
		static Server.Challenge Challenge(int id, int otherId, string owner, string other, string status, bool creator)
		{
			return new Server.Challenge { ID = id, OtherID = otherId, Owner = owner, Other = other, Status = status, IsCreator = creator, LevelId = 252, Level = 4, Date = "2015-02-01 00:00:00" };
		}

		// Job 32: the map refreshes the friends' progress; the friends' challenges are listed, one rejected, the
		// winnings claimed, one accepted; a friend's score shows on the mission's leaderboard, which still starts, and
		// with the results of the mission (job 16).
		[Fact]
		public void ChallengesListedRejectedClaimedAndAccepted()
		{
			string server = Server.Start(0);
			try
			{
				AddPlayers();
				Server.Accounts["f:bob"].Scores[252] = new System.Collections.Generic.Dictionary<int, int> { { 0, 900 } };
				Server.Challenges.AddRange(new[] {
					Challenge(11, 12, "f:carol", "f:alice", "New", true), Challenge(12, 11, "f:alice", "f:carol", "New", false),
					Challenge(13, 14, "f:bob", "f:alice", "New", true), Challenge(14, 13, "f:alice", "f:bob", "New", false),
					Challenge(15, 16, "f:alice", "f:carol", "Won", true), Challenge(16, 15, "f:carol", "f:alice", "Lost", false) });
				using (GameStart game = Open(server, 3))
				{
					// the map's refresh asks for the friends' progress, reloads the map and then cools down
					GameObject refresh = HostCommands.Find("RefreshButton");
					game.Host.Run("click RefreshButton");
					Assert.True(game.RunUntil(() => Application.loadedLevelName == "campaign_screen" && HostCommands.Find("RefreshButton") != refresh
						&& HostCommands.Find("RefreshButton/Cooldown").GetComponent<UILabel>().text.StartsWith("00:")));
					game.Host.Run("frames 2");
					GoTo(game, "ChallengesButton", "challenger_screen");
					Assert.True(game.RunUntil(() => game.Host.Labels().Contains("Brother Bob")));
					Assert.Contains("Carol", game.Host.Labels());
					Assert.Contains("Manufactorum Prime", game.Host.Labels());
					// 20 company tokens and half as much again for each of the challenger's 4 levels
					Assert.Equal("60", HostCommands.Find("Winnings").GetComponent<UILabel>().text);

					int tokens = GameManager.Instance.SavedData.PersistentPlayerData.pvpCurrency;
					game.Host.Run("click CollectWinnings");
					Assert.True(game.RunUntil(() => HostCommands.Find("Winnings").GetComponent<UILabel>().text == "0"));
					Assert.True(Server.Challenges.Single(c => c.ID == 15).Claimed);
					Assert.Equal(tokens + 60, GameManager.Instance.SavedData.PersistentPlayerData.pvpCurrency);

					game.Host.Run("click RemoveButton");
					// the list is fetched and built again
					Assert.True(game.RunUntil(() => game.Host.Labels().Contains("Brother Bob") && !game.Host.Labels().Contains("Carol")));
					Assert.Equal("Rejected", Server.Challenges.Single(c => c.ID == 11).Status);

					game.Host.Run("frames 1");
					game.Host.Run("click AcceptButton");
					Assert.True(game.RunUntil(() => Application.loadedLevelName == "pre_race_screen"));
					Assert.Equal(252, GameManager.Instance.SessionData.currentNode.id);
					Assert.Equal(14, LeaderboardManager.acceptedChallengeID);

					// Bob's score on the node is a row of the leaderboard, and the mission still starts
					Assert.True(game.RunUntil(() => game.Host.Labels().Contains("900")));
					Assert.Contains("Brother", game.Host.Labels());
					game.Host.Run("click PlayButton");
					Assert.True(game.RunUntil(() => Application.loadedLevelName == Utilities.LevelHelper.LEVEL_SCENE));

					// job 16: with her score of the mission, the results screen ranks the friends' challenge results
					IPlayerData.LevelResults[252].RecordChallengeResult("1-002", 0, true, 1, 500);
					GameManager.Instance.TransitionScene("level_results_screen", false);
					Assert.True(game.RunUntil(() => Application.loadedLevelName == "level_results_screen"));
					game.Host.Run("frames 2");
					game.Host.Run("click ChallengeResultsButton");
					Transform rows = HostCommands.Find("ChallengeResultsList/Grid").transform;
					Assert.True(game.RunUntil(() => rows.childCount == 2));
					Assert.Equal(new[] { "Brother", "900", "1" }, new[] { "Name", "Score", "Rank" }.Select(n => rows.GetChild(0).Find(n).GetComponent<UILabel>().text));
				}
			}
			finally
			{
				Server.Stop();
			}
		}

		static void Click(GameStart game, GameObject go)
		{
			UICamera.Click(go);
			game.Host.Run("frames 1");
		}

		// Answers the confirmation popup with OK once its buttons are live.
		static void Confirm(GameStart game)
		{
			Assert.True(game.RunUntil(() => HostCommands.Find("confirmPopup").activeInHierarchy));
			game.Host.Run("frames 1");
			game.Host.Run("click OkButton");
		}

		// The member list's tile of that member at that status, once the list shows it.
		static GameObject MemberTile(GameStart game, string name, int status)
		{
			GuildMemberTile tile = null;
			Assert.True(game.RunUntil(() => (tile = Object.FindObjectsOfType<GuildMemberTile>().FirstOrDefault(t => t.gameObject.activeInHierarchy && t.memberName.text == name && t.memberGuildStatus == status)) != null));
			return tile.gameObject;
		}

		// Job 33: from the map, a company browsed (a member's info opened and closed) and joined, chat, leaving;
		// then a company created (its regions listed), a recruit accepted, promoted, demoted and ejected, and
		// the company disbanded; with no company left, another founded.
		[Fact]
		public void CompaniesJoinedLeftCreatedManagedAndDisbanded()
		{
			string server = Server.Start(0);
			try
			{
				AddPlayers();
				Server.Company ironHands = new Server.Company { GUID = "g1", Name = "Iron Hands", Emblem = "0,0" };
				ironHands.Members.Add(new Server.Member { Account = Server.Accounts["f:bob"], Chapter = "ultraMarine", Status = 2 });
				Server.Companies.Add(ironHands);
				using (GameStart game = Open(server))
				{
					GoTo(game, "CompaniesButton", "guild_screen");
					Assert.True(game.RunUntil(() => game.Host.Labels().Contains("Iron Hands")));
					game.Host.Run("click InfoButton");
					Assert.True(game.RunUntil(() => game.Host.Labels().Contains("Brother Bob")));
					game.Host.Run("click PlayerInfoButton");
					Assert.True(HostCommands.Find("PlayerInfoPopup").activeSelf);
					game.Host.Run("frames 1");
					game.Host.Run("click PlayerInfoPopup/CloseButton");
					Assert.False(HostCommands.Find("PlayerInfoPopup").activeSelf);
					game.Host.Run("click JoinButton");
					Assert.True(game.RunUntil(() => ironHands.Members.Any(m => m.Account.SocialID == "f:alice" && m.Status == -1)));

					// Bob accepts her
					ironHands.Members.Single(m => m.Account.SocialID == "f:alice").Status = 0;
					game.Host.Run("click CompaniesButton");
					Assert.True(game.RunUntil(() => IPlayerData.guildGuid == "g1" && game.Host.Labels().Contains("You have joined the company.")));
					game.Host.Run("click PlayerGuild/InfoButton");
					Assert.True(game.RunUntil(() => HostCommands.Find("ChatWindow").activeInHierarchy));
					game.Host.Run("type ChatInput For the Emperor");
					Assert.True(game.RunUntil(() => game.Host.Labels().Any(l => l.Contains(": For the Emperor"))));
					Assert.Equal("For the Emperor", ironHands.Messages.Single()["Message"]);

					game.Host.Run("click SelectedGuild/ManageButton");
					game.Host.Run("click QuitPopup/QuitButton");
					Assert.True(game.RunUntil(() => game.Host.Labels().Contains("Leave the company?")));
					Confirm(game);
					Assert.True(game.RunUntil(() => IPlayerData.guildStatus == -2));
					Assert.DoesNotContain(ironHands.Members, m => m.Account.SocialID == "f:alice");

					game.Host.Run("click CompaniesButton");
					game.Host.Run("click CreateGuild");
					Assert.Contains("North America", game.Host.Labels());
					Assert.Equal(5, HostCommands.Find("RegionList").GetComponent<UIPopupList>().items.Count);
					game.Host.Run("type NameInput Ultramarines Second");
					game.Host.Run("click CreateButton");
					Assert.True(game.RunUntil(() => IPlayerData.guildStatus == 2 && game.Host.Labels().Contains("Your company is founded.")));
					Server.Company mine = Server.Companies.Single(c => c.Name == "Ultramarines Second");
					game.Host.Run("frames 1");
					game.Host.Run("click notificationPopup/CloseButton");

					// Carol asks to join
					mine.Members.Add(new Server.Member { Account = Server.Accounts["f:carol"], Chapter = "ultraMarine", Status = -1 });
					game.Host.Run("click PlayerGuild/InfoButton");
					Assert.True(game.RunUntil(() => HostCommands.Find("RecruitButton").activeInHierarchy));
					game.Host.Run("click RecruitButton");
					Click(game, MemberTile(game, "Carol", -1));
					game.Host.Run("click RecruitPopup/AcceptButton");
					Assert.True(game.RunUntil(() => mine.Members.Single(m => m.Account.SocialID == "f:carol").Status == 0));

					game.Host.Run("click MemberButton");
					foreach (var step in new[] { ("PromoteButton", 0, 1), ("DemoteButton", 1, 0) })
					{
						Click(game, MemberTile(game, "Carol", step.Item2));
						game.Host.Run("click MemberPopup/" + step.Item1);
						Confirm(game);
						Assert.True(game.RunUntil(() => mine.Members.Single(m => m.Account.SocialID == "f:carol").Status == step.Item3));
					}
					Click(game, MemberTile(game, "Carol", 0));
					game.Host.Run("click MemberPopup/EjectButton");
					Confirm(game);
					Assert.True(game.RunUntil(() => mine.Members.Count == 1));

					game.Host.Run("click SelectedGuild/ManageButton");
					game.Host.Run("click ManagerPopup/DisbandButton");
					Confirm(game);
					Assert.True(game.RunUntil(() => !Server.Companies.Contains(mine) && IPlayerData.guildStatus == -2));

					// the replies about the company gone (its members, its place) must not stop the requests after them
					Server.Companies.Remove(ironHands);
					game.Host.Run("click MemberButton");
					game.Host.Run("click CompaniesButton");
					game.Host.Run("click CreateGuild");
					game.Host.Run("type NameInput Ultramarines Third");
					game.Host.Run("click CreateButton");
					Assert.True(game.RunUntil(() => IPlayerData.guildStatus == 2 && Server.Companies.Any(c => c.Name == "Ultramarines Third")));
				}
			}
			finally
			{
				Server.Stop();
			}
		}
	}
}
