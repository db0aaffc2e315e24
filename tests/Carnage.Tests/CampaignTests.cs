/*
 * Drives the running game through campaign-map scenarios against a local server. Each test starts
 * the server, boots a GameStart to the landing screen with seeded mission results through
 * OpenCampaign, and then sends host commands (click, key, frames, wait, pick, send). It asserts on
 * scene names, visible labels, saved player data and session data. Server.Stop sits in a finally
 * block and the GameStart is disposed by using, so teardown runs even when an assertion fails. All
 * tests read and write static state such as IPlayerData and GameManager.Instance.
 */
using System;
using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;

namespace Carnage.Tests
{
	/// <summary>
	/// xUnit runs tests of the same collection one after another, so these tests never share the
	/// static player data and singletons at the same moment.
	/// </summary>
	[Collection("Engine")]
	public class CampaignTests
	{
		// Boots to the landing screen, records the given missions as won (node id, mission, stars) as the
		// results screen saves them, then opens the campaign map as the program does.
		static GameStart OpenCampaign(string server, params (int node, string mission, int stars)[] won)
		{
			// Results are written after the boot reaches LandingScreen and before the campaign
			// scene is requested, so the map reads them when it opens.
			GameStart game = new GameStart(server);
			Assert.True(game.RunUntil(() => Application.loadedLevelName == "LandingScreen"));
			foreach (var w in won)
			{
				// Each entry becomes a fresh record keyed by node id, replacing any earlier one,
				// and only the first challenge slot gets stars; (251, "1-001", 2) stores mission
				// 1-001 as completed with two stars, which the first test later reads back as "2"
				// on node_1_001's stat label.
				LevelResultsStats stats = new LevelResultsStats();
				stats.CompletedMissions.Add(w.mission);
				stats.challengeStars[0] = w.stars;
				IPlayerData.LevelResults[w.node] = stats;
			}
			GameManager.Instance.TransitionScene("campaign_screen", false);
			Assert.True(game.RunUntil(() => Application.loadedLevelName == "campaign_screen"));
			// Two extra frames let the map finish building before callers look up its objects.
			game.Host.Run("frames 2");
			return game;
		}

		/// <summary>
		/// The tests read the state field of the node returned here as an int and compare it with
		/// CampaignScreenContext.NodeState values.
		/// </summary>
		static Rules.Node Node(string name)
		{
			return Rules.RulesManager.Instance().GetByName<Rules.Node>(name);
		}

		// Job 7: node states, the new node revealed once, a mission selected, floors switched, the map's buttons, the back key.
		[Fact]
		public void CampaignMapShowsRevealsSelectsAndSwitchesFloors()
		{
			string server = Server.Start(0);
			try
			{
				using (GameStart game = OpenCampaign(server, (251, "1-001", 2)))
				{
					// Finishing the first mission marks its node FINISHED and makes the next one
					// UNLOCKED_NEW.
					Assert.Equal((int)CampaignScreenContext.NodeState.FINISHED, Node("node_1_001").state);
					Assert.Equal((int)CampaignScreenContext.NodeState.UNLOCKED_NEW, Node("node_1_002").state);
					Assert.Equal("2", HostCommands.Find("node_1_001/stat_value_label").GetComponent<UILabel>().text);
					// Node 252 was never seeded, so this waits until the map has created its
					// record and flagged it as shown; index 0 of lastLevelShownID then holds 252.
					Assert.True(game.RunUntil(() => IPlayerData.LevelResults[252].HasLevelBeenShown()));
					Assert.Equal(252, IPlayerData.lastLevelShownID[0]);

					// Selecting a node sets the session's current mission and opens a panel whose
					// title becomes a visible label.
					game.Host.Run("click node_1_002");
					Assert.Equal("1-002", GameManager.Instance.SessionData.currentMission.name);
					Assert.Contains("Hold the Manufactorum", game.Host.Labels());
					Assert.True(HostCommands.Find("challenge2").activeSelf);
					game.Host.Run("click challenge2");
					Assert.Equal("1-002_skull2", GameManager.Instance.SessionData.currentChallenge.name);
					// job 8: the chosen challenge's medal draws the pointer onto itself
					game.Host.Run("frames 30");
					// After 30 frames the pointer must sit one unit above the chosen medal, within
					// 0.01.
					Assert.True((HostCommands.Find("challenge2").transform.position + Vector3.up - HostCommands.Find("ChallengePointer").transform.position).magnitude < 0.01f);
					// job 35: a fireteam mission for the node is offered
					game.Host.Run("click FireteamButton");
					Assert.True(HostCommands.Find("FireteamCreate").activeSelf);
					Assert.Equal("Fireteam Purge", HostCommands.Find("FireteamCreate/MissionName").GetComponent<UILabel>().text);
					game.Host.Run("click FireteamCreateClose");
					// Escape closes the mission panel, so its title leaves the labels.
					game.Host.Run("key Escape");
					Assert.DoesNotContain("Hold the Manufactorum", game.Host.Labels());

					// The transfer node moves the map to floor 1; after three seconds the upper
					// floor's labels are shown and the lower floor's are gone.
					game.Host.Run("click node_1_transfer01");
					game.Host.Run("wait 3");
					Assert.Equal(1, IPlayerData.currentCampaignFloor);
					Assert.Contains("Forge World: Upper Spires", game.Host.Labels());
					Assert.Contains("The Spire Bridge", game.Host.Labels());
					Assert.DoesNotContain("The Forge Gates", game.Host.Labels());

					// the map's buttons lead to the friend challenges and the companies, which lead back; the privacy
					// notice (job 2) hides itself after a while
					foreach (var to in new[] { ("ChallengesButton", "challenger_screen"), ("CompaniesButton", "guild_screen") })
					{
						game.Host.Run("click " + to.Item1);
						Assert.True(game.RunUntil(() => Application.loadedLevelName == to.Item2));
						game.Host.Run("frames 2");
						((CarnageOnlineUser)OnlineManager.Instance.User).privacySetting = CarnageOnlineUser.PRIVACYSETTING.CONFIRM;
						game.Host.Run("click BackButton");
						Assert.True(game.RunUntil(() => Application.loadedLevelName == "campaign_screen" && HostCommands.Find("PrivacySettingMessage").activeSelf));
						game.Host.Run("frames 2");
					}
					// Five seconds later the notice has hidden itself.
					game.Host.Run("wait 5");
					Assert.False(HostCommands.Find("PrivacySettingMessage").activeSelf);

					game.Host.Run("key Escape");
					// Escape on the map only queues LandingScreen as the next scene, and the test
					// checks that request rather than a finished load.
					Assert.Equal("LandingScreen", GameManager.Instance.GetNextSceneName());
				}
			}
			finally
			{
				Server.Stop();
			}
		}

		// Job 8: the reward marker pays out once claimed; collected unlocks open the difficulty tiers.
		[Fact]
		public void MissionRewardIsClaimedAndDifficultyTiersOpen()
		{
			string server = Server.Start(0);
			try
			{
				using (GameStart game = OpenCampaign(server, (251, "1-001", 3), (252, "1-002", 3)))
				{
					// Adding the unlock's id directly to the collected rewards opens the higher
					// tiers without going through the collect flow.
					IPlayerData.starRewardsCollected.Add(Rules.RulesManager.Instance().GetByName<Rules.StarRewards.StarReward>("missionDifficultyUnlock").id);
					// The balance is taken before the claim so that the payout is checked as a
					// difference.
					int loot = GameManager.Instance.SavedData.PersistentPlayerData.loot;
					GameObject marker = HostCommands.Find("ForgeGoal01");
					Assert.True(marker.activeSelf);
					Assert.Equal("ui_campaignUI_map_questcomplete", HostCommands.Find("ForgeGoal01/Icon").GetComponent<UISprite>().spriteName);

					game.Host.Run("click ForgeGoal01");
					game.Host.Run("frames 2");
					Assert.Contains("Forge secured", game.Host.Labels());
					Assert.Contains("70", game.Host.Labels());
					game.Host.Run("click notificationPopup/CloseButton");
					// ceil(Currency 5 x CurrencyLevel 1 x level 2 x 7)
					Assert.Equal(loot + 70, GameManager.Instance.SavedData.PersistentPlayerData.loot);
					Assert.True(IPlayerData.LevelResults[252].IsCampaignRewardCollected());
					// Once the reward is collected the marker hides itself.
					Assert.False(marker.activeSelf);

					game.Host.Run("click node_1_002");
					UIPopupList tiers = HostCommands.Find("Difficulty").GetComponent<UIPopupList>();
					// Exactly three tiers are offered, and picking one by its text sets the
					// session multiplier.
					Assert.Equal(new[] { "100%", "150%", "200%" }, tiers.items);
					game.Host.Run("pick Difficulty 150%");
					Assert.Equal(1.5f, GameManager.Instance.SessionData.missionDifficultyMultiplier);
					Assert.Contains("150%", game.Host.Labels());
					game.Host.Run("pick Difficulty 200%");
					Assert.Equal(2f, GameManager.Instance.SessionData.missionDifficultyMultiplier);
				}
			}
			finally
			{
				Server.Stop();
			}
		}

		// Job 9: boosts and rested XP bought with premium currency only when affordable; the mission is
		// entered once its cost is met, and the rested XP, used up, doubles the exp of a kill.
		[Fact]
		public void PreMissionBuysBoostsAndEntersTheMissionOnlyWhenAffordable()
		{
			string server = Server.Start(0);
			try
			{
				using (GameStart game = OpenCampaign(server, (251, "1-001", 1)))
				{
					PlayerData pd = GameManager.Instance.SavedData.PersistentPlayerData;
					// a replay: offline, the player's own best is ranked but draws no row
					IPlayerData.LevelResults[252] = new LevelResultsStats { challengeScores = { [0] = 500 } };
					game.Host.Run("click node_1_002");
					game.Host.Run("click PlayButton");
					Assert.True(game.RunUntil(() => Application.loadedLevelName == "pre_race_screen"));
					game.Host.Run("frames 2");
					Assert.Contains("Manufactorum Prime", game.Host.Labels());

					// Rage costs 3 of the 4 premium, leaving 1; with 1 left, the grenade boost and
					// rested XP are both refused and their counts stay at 0.
					pd.premiumCurrency = 4;
					game.Host.Run("click RageBoostButton");
					Assert.Equal(1, pd.premiumCurrency);
					Assert.Equal(3, pd.boosts["r"]);
					game.Host.Run("click GrenadeBoostButton");
					game.Host.Run("click RestXPButton");
					Assert.Equal(1, pd.premiumCurrency);
					Assert.Equal(0, pd.boosts["g"]);
					Assert.Equal(0, pd.boosts["rxp"]);
					Assert.False(GameManager.Instance.SessionData.levelSetupData.usingRestXPBoost);

					// Exactly 5 premium buys rested XP and leaves 0, and the session flag turns
					// on.
					pd.premiumCurrency = 5;
					game.Host.Run("click RestXPButton");
					Assert.Equal(0, pd.premiumCurrency);
					Assert.Equal(1, pd.boosts["rxp"]);
					Assert.True(GameManager.Instance.SessionData.levelSetupData.usingRestXPBoost);
					Assert.Contains("Rested XP on", game.Host.Labels());

					// With 10 coins entry is refused, the screen stays and nothing is spent; with
					// 60 it costs 50, leaving 10.
					pd.loot = 10;
					game.Host.Run("click PlayButton");
					Assert.True(game.RunUntil(() => game.Host.Labels().Contains("Not enough coins"), 5));
					Assert.Equal("pre_race_screen", Application.loadedLevelName);
					Assert.Equal(10, pd.loot);

					pd.loot = 60;
					game.Host.Run("click notificationPopup/CloseButton");
					game.Host.Run("click PlayButton");
					Assert.Equal(10, pd.loot);
					Assert.Equal(Utilities.LevelHelper.LEVEL_SCENE, GameManager.Instance.GetNextSceneName());

					// Entering the level consumes the rested XP boost: the count drops to 0, the
					// session flag clears and the player's CombatData carries the flag instead.
					Assert.True(game.RunUntil(() => LevelManager.Exists && LevelManager.Instance.MainPlayer != null));
					CombatData marine = LevelManager.Instance.MainPlayer.GetComponent<CombatData>();
					Assert.True(marine.usingRestXPBoost);
					Assert.Equal(0, pd.boosts["rxp"]);
					Assert.False(GameManager.Instance.SessionData.levelSetupData.usingRestXPBoost);
					// Q is pressed every two frames until exactly one kill is recorded.
					Assert.True(game.RunUntil(() =>
					{
						game.Host.Run("key Q");
						game.Host.Run("frames 2");
						return marine.kills == 1;
					}));
					// the exp kicker: "+2n (+n bonus XP)"
					string[] exp = game.Host.Labels().First(l => l.EndsWith(" bonus XP)")).Split(new[] { '+', ' ', '(' }, StringSplitOptions.RemoveEmptyEntries);
					Assert.Equal(int.Parse(exp[0]), 2 * int.Parse(exp[1]));
				}
			}
			finally
			{
				Server.Stop();
			}
		}

		// Job 15: a reached star tier is collected and paid; redeem codes are refused locally.
		[Fact]
		public void StarRewardIsCollectedAndBadCodesAreRefused()
		{
			string server = Server.Start(0);
			try
			{
				using (GameStart game = OpenCampaign(server, (251, "1-001", 3)))
				{
					// The balance is read before collecting so that the reward is checked as a
					// difference.
					int loot = GameManager.Instance.SavedData.PersistentPlayerData.loot;
					Assert.True(HostCommands.Find("StarsReadyToCollect").activeSelf);
					game.Host.Run("click CollectButton");
					// Currency 500 + 500 x CurrencyLevel 0.1 x level 6
					Assert.Contains("800", game.Host.Labels());
					game.Host.Run("click StarRewardPopup/OkButton");
					Assert.Equal(loot + 800, GameManager.Instance.SavedData.PersistentPlayerData.loot);
					// Reward 701 is recorded as collected, the cache is emptied and the panel
					// switches to showing progress.
					Assert.Contains(701, IPlayerData.starRewardsCollected);
					Assert.Empty(IPlayerData.cachedStarRewardComplex);
					Assert.True(HostCommands.Find("StarsInProgress").activeSelf);

					// Offline, the redeem button only prompts for a social network login.
					game.Host.Run("click RedeemButton");
					Assert.Contains("Connect to a social network to redeem codes.", game.Host.Labels());
					game.Host.Run("send MarketingRedeemButton OnSubmit abc");
					// A short input is rejected as invalid, a correctly shaped one as mistyped,
					// and the loading indicator never shows.
					Assert.Contains("That is not a valid code.", game.Host.Labels());
					game.Host.Run("send MarketingRedeemButton OnSubmit abcde-fghij-klmn2");
					Assert.Contains("That code is mistyped. Please check it.", game.Host.Labels());
					Assert.False(HostCommands.Find("CodeLoading").activeSelf);
				}
			}
			finally
			{
				Server.Stop();
			}
		}
	}
}
