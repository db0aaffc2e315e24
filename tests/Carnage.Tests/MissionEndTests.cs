using System.Collections.Generic;
using GameServer;
using Rules;
using UnityEngine;
using Xunit;

namespace Carnage.Tests
{
	/// <summary>
	/// Jobs 29, 16, 17, 18: the mission's end, its results screen, the codex and onboarding.
	/// </summary>
	[Collection("Engine")]
	public class MissionEndTests
	{
		// The first mission picked on the map, as the campaign screen sets it.
		static void PickFirstMission()
		{
			SessionData session = GameManager.Instance.SessionData;
			session.currentNode = RulesManager.Instance().GetByName<Node>("node_1_001", true);
			session.currentNodeID = session.currentNode.id;
			session.currentMission = session.currentNode.missionList[0];
			session.sceneDefinitionName = session.currentMission.content;
			session.currentChallengeIndex = 0;
			session.currentChallenge = session.currentMission.challengeList[0];
		}

		static GameStart Boot()
		{
			GameStart game = new GameStart(Server.Start(0));
			Assert.True(game.RunUntil(() => Application.loadedLevelName == "LandingScreen"));
			return game;
		}

		// Job 29: the mission ends; the results are recorded for the node and the end popup shows,
		// a tap going on to the results screen. Too slow to score, it earns no skull (job 16).
		[Fact]
		public void MissionEndRecordsResultsAndShowsTheEndPopup()
		{
			try
			{
				using (GameStart game = Boot())
				{
					PickFirstMission();
					Utilities.LevelHelper.StartMission();
					Assert.True(game.RunUntil(() => Application.loadedLevelName == "1. prototype_level" && SceneController.Exists
						&& LevelManager.Exists && !LevelManager.Instance.SettingUpLevel));
					game.Host.Run("frames 10");
					GameObject player = LevelManager.Instance.MainPlayer;
					player.GetComponent<GameplayStatTracker>().LevelGainedCurrency = 40;
					player.GetComponent<GameplayStatTracker>().ResetTimeScore(60f);
					int loot = GameManager.Instance.SavedData.PersistentPlayerData.loot;

					RulesAffectCallbacks.DoEndMission(player, player, 0, null, null);
					game.Host.Run("frames 3");

					LevelResultsStats stats = IPlayerData.LevelResults[251];
					Assert.Contains("1-001", stats.CompletedMissions);
					Assert.Equal(1, stats.successCounts[0]);
					Assert.Equal(GameManager.Instance.SessionData.levelResultsData.levelScore, stats.challengeScores[0]);
					Assert.True(GameManager.Instance.SessionData.levelResultsData.isLevelCompleted);
					Assert.Equal(loot + 40, GameManager.Instance.SavedData.PersistentPlayerData.loot);
					Assert.Contains("Mission complete", game.Host.Labels());
					Assert.DoesNotContain("Pause", game.Host.Labels());
					Assert.True(GameManager.Instance.SessionData.BestPossibleMissionScore() > 0);
					Assert.Equal(0, GameManager.Instance.SessionData.levelResultsData.levelScore);
					Assert.Contains("No skulls", game.Host.Labels());

					game.Host.Run("click LevelEndPopup");
					Assert.True(game.RunUntil(() => Application.loadedLevelName == "level_results_screen"));
				}
			}
			finally
			{
				Server.Stop();
			}
		}

		// Job 16: the results screen tallies kills, combos, time and wounds into the score, shows
		// the skulls it earns and goes on to the inventory.
		[Fact]
		public void ResultsScreenTalliesTheScoreAndContinues()
		{
			try
			{
				using (GameStart game = Boot())
				{
					PickFirstMission();
					// as the level left it
					GameManager.Instance.SessionData.currentScene = RulesManager.Instance().GetByName<Scene>("forgeWorldLevel01", true);
					SessionData.LevelResultsData results = GameManager.Instance.SessionData.levelResultsData;
					results.isLevelCompleted = true;
					results.killScore = 300;
					results.comboScore = 120;
					results.timeScore = 50;
					results.levelTime = 30;
					results.levelKills = 6;
					results.levelDamageTaken = 40;
					results.levelScore = 450;
					IPlayerData.LevelResults[251].RecordChallengeResult("1-001", 0, true, 1, 450);

					GameManager.Instance.TransitionScene("level_results_screen", false);
					Assert.True(game.RunUntil(() => Application.loadedLevelName == "level_results_screen"));
					Assert.True(game.RunUntil(() => game.Host.Labels().Contains("450") && game.Host.Labels().Contains("6"), 20));

					List<string> labels = game.Host.Labels();
					Assert.Contains("Mission complete", labels);
					Assert.Contains("Challenge 1", labels);

					game.Host.Run("click ContinueButton");
					Assert.True(game.RunUntil(() => Application.loadedLevelName == "inventory_screen"));
				}
			}
			finally
			{
				Server.Stop();
			}
		}

		// Job 17: a DisplayCodex rule opens the codex on its entry, which is unlocked, read and kept.
		[Fact]
		public void DisplayCodexOpensAndKeepsTheEntry()
		{
			try
			{
				using (GameStart game = Boot())
				{
					GameManager.Instance.TransitionScene("campaign_screen", false);
					Assert.True(game.RunUntil(() => Application.loadedLevelName == "campaign_screen" && CodexManager.Exists));
					Assert.False(CodexManager.Instance.CodexPopup.activeSelf);

					Rule rule = new Rule { valueStr = "orkBoy_codex" };
					new RulesAffectCallbacks.DisplayCodex().Execute(null, null, 0, null, rule);
					game.Host.Run("frames 1");

					Assert.True(CodexManager.Instance.CodexPopup.activeSelf);
					Assert.Contains(TalviNia.LocManager.Instance.GetLocString("ork_boy_name"), game.Host.Labels());
					Assert.True(OnboardingManager.Instance.IsCodexUnlocked("orkBoy_codex"));
					Assert.Contains("orkBoy_codex", OnboardingManager.Instance.ViewedCodex);

					game.Host.Run("click CloseButton");
					Assert.False(CodexManager.Instance.CodexPopup.activeSelf);
					OnboardingManager.Instance.Save();
					TalviNia.PersistenceManager.Instance.SaveCachedData();
					OnboardingManager.Instance.ResetPersistentData();
					OnboardingManager.Instance.Load();
					Assert.True(OnboardingManager.Instance.IsCodexUnlocked("orkBoy_codex"));
				}
			}
			finally
			{
				Server.Stop();
			}
		}

		// Job 18: a won mission completes the first onboarding step, which advances the next one
		// (the results screen's continue button sparkles); both are kept when the app is paused.
		[Fact]
		public void OnboardingStepsAdvanceAndPersist()
		{
			try
			{
				using (GameStart game = Boot())
				{
					OnboardingManager onboarding = OnboardingManager.Instance;
					Assert.DoesNotContain("onboardFirstMission", onboarding.CompletedOnboardingNames);

					onboarding.RunLevelCompleteEvent();

					Assert.Contains("onboardFirstMission", onboarding.CompletedOnboardingNames);
					Assert.Contains("onboardResultsContinue", onboarding.CompletedOnboardingNames);
					Assert.Contains("ContinueButton", onboarding.SparkleUIElements);

					onboarding.gameObject.SendMessage("OnApplicationPause", true);
					onboarding.ResetPersistentData();
					Assert.Empty(onboarding.CompletedOnboardingNames);
					onboarding.Load();
					Assert.Contains("onboardFirstMission", onboarding.CompletedOnboardingNames);
					Assert.Contains("onboardResultsContinue", onboarding.CompletedOnboardingNames);
				}
			}
			finally
			{
				Server.Stop();
			}
		}
	}
}
