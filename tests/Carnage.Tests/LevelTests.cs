using System.Collections.Generic;
using GameServer;
using Rules;
using UnityEngine;
using Xunit;

namespace Carnage.Tests
{
	/// <summary>
	/// The mission level: it builds from its rules scene, the player runs, moves and reaches the level's objects,
	/// the HUD follows the game, and the level pauses, restarts and respawns the player.
	/// </summary>
	[Collection("Engine")]
	public class LevelTests
	{
		// Boots, then a new player's Play enters the first tutorial level, and runs until the level has started
		// (SceneController ready, input on).
		static GameStart StartLevel()
		{
			GameStart game = new GameStart(Server.Start(0));
			Assert.True(game.RunUntil(() => Application.loadedLevelName == "LandingScreen"));
			game.Host.Run("frames 2");
			game.Host.Run("click PlayButton");
			Assert.True(game.RunUntil(() => Application.loadedLevelName == "1. prototype_level" && SceneController.Exists
				&& LevelManager.Exists && LevelManager.Instance.MainPlayer != null));
			game.Host.Run("frames 10");
			return game;
		}

		static GameObject Player
		{
			get { return LevelManager.Instance.MainPlayer; }
		}

		static bool HasStatus(GameObject go, string tag)
		{
			List<StatusInstance> found = new List<StatusInstance>();
			return RulesManager.GetRulesMixin(go).HasStatusWithTag(tag, ref found);
		}

		// Job 21: the level builds its pieces from the rules scene, spawns the player on the first lane, the HUD
		// comes up (the player turns active) and the level starts with input on: the player runs.
		[Fact]
		public void LevelStartBuildsTheLevelAndSpawnsThePlayer()
		{
			try
			{
				using (GameStart game = StartLevel())
				{
					Assert.False(LevelManager.Instance.SettingUpLevel);
					Assert.Equal(2, LevelManager.Instance.GetActiveNodes(PrefabGroupLayer.GAMEPLAY).Count);
					Assert.Equal("host", Player.name);
					Assert.True(UnityEngine.Object.FindObjectOfType<PlayerHUD>().IsReady);
					Assert.True(HasStatus(Player, "active"));
					Assert.Contains("Pause", game.Host.Labels());

					float x = Player.transform.position.x;
					game.Host.Run("frames 30");
					Assert.True(Player.transform.position.x > x + 5f);
					Assert.Equal(1f, Player.transform.position.y, 2);
				}
			}
			finally
			{
				Server.Stop();
			}
		}

		// Job 22: a swipe up jumps and lands again, swipes left and right turn the runner; it slides down a ramp,
		// a swipe up lobs it onto the upper lane's platform, which breaks; the tether holds it within its reach
		// of where it was set.
		[Fact]
		public void PlayerSlidesBreaksAPlatformJumpsTurnsAndIsTethered()
		{
			try
			{
				using (GameStart game = StartLevel())
				{
					game.Host.Run("swipe up");
					game.Host.Run("frames 8");
					Assert.True(Player.transform.position.y > 3f);
					game.Host.Run("frames 40");
					Assert.Equal(1f, Player.transform.position.y, 2);

					float x = Player.transform.position.x;
					game.Host.Run("swipe left");
					game.Host.Run("frames 30");
					Assert.True(Player.transform.position.x < x - 3f);
					x = Player.transform.position.x;
					game.Host.Run("swipe right");
					game.Host.Run("frames 30");
					Assert.True(Player.transform.position.x > x + 3f);

					MovementController movement = Player.GetComponent<MovementController>();
					Assert.True(game.RunUntil(() => movement.m_movementAccelerator.sliding));
					Assert.InRange(Player.transform.position.x, 32.5f, 36.5f);
					Assert.True(game.RunUntil(() => !movement.m_movementAccelerator.sliding));

					Assert.True(game.RunUntil(() => Player.transform.position.x > 45f && movement.IsGrounded));
					game.Host.Run("swipe up");
					Assert.True(game.RunUntil(() => !HostCommands.Find("Platform/Floor").activeSelf, 5));
					Assert.True(Player.transform.position.y > 4f);
					Assert.True(game.RunUntil(() => movement.IsGrounded && Player.transform.position.y < 1.1f, 5));

					game.Host.Run("key T");
					float anchor = Player.transform.position.x;
					game.Host.Run("frames 200");
					Assert.True(Player.GetComponent<MovementController>().IsTetherActive());
					Assert.InRange(Player.transform.position.x - anchor, 25f, 30.5f);
				}
			}
			finally
			{
				Server.Stop();
			}
		}

		// Job 25 (with job 22's distance along the lanes, job 17's codex marker): running on, the player meets the
		// endless marker, which places the next piece, a rule marker, a camera region, a codex marker, a boost drop, a
		// hazard zone, and the end of level marker at the last piece, which ends the mission.
		[Fact]
		public void LevelObjectsReactToThePlayer()
		{
			try
			{
				using (GameStart game = StartLevel())
				{
					// the props scene is loaded beside the level; the banner turns to the camera
					Assert.NotNull(GameObject.Find("tutorial_props"));
					Transform banner = GameObject.Find("Banner").transform;
					Assert.True(Vector3.Dot(banner.forward, (Camera.main.transform.position - banner.position).normalized) > 0.9f);
					Assert.False(OnboardingManager.Instance.IsCodexUnlocked("ultraMarine_codex"));
					// the codex marker has started in a level without a node: its pickup effect waits hidden
					Assert.False(HostCommands.Find("CodexPickUpVFX").activeSelf);

					game.RunUntil(() => Player.transform.position.x > 65f);
					Assert.Equal(3, LevelManager.Instance.GetActiveNodes(PrefabGroupLayer.GAMEPLAY).Count);
					// the distance run is measured along the pieces' lanes, from piece to piece
					Assert.InRange(Player.GetComponent<MovementController>().TotalDistanceTravelled, 64f, 68f);
					Assert.False(GameManager.Instance.SessionData.levelResultsData.isLevelCompleted);

					// past the rule marker, the camera region, the codex marker and the boost drop
					game.RunUntil(() => Player.transform.position.x > 78f);
					Assert.True(HasStatus(Player, "raging"));
					Assert.Null(GameObject.Find("RageShrine"));
					Assert.Equal("tutorialWideCamera", LevelManager.Instance.GameplayCamera.GetCurrentCameraPolicy().CameraPolicy.name);
					// the region names no target of its own: the camera follows the player
					Assert.Same(Player, LevelManager.Instance.GameplayCamera.GetCurrentCameraPolicy().Target);
					Assert.True(OnboardingManager.Instance.IsCodexUnlocked("ultraMarine_codex"));
					Assert.Equal(1, Player.GetComponent<CombatData>().pickedUpBoosts["g"]);
					Assert.Equal(1, GameManager.Instance.SessionData.levelResultsData.pickedUpBoosts["g"]);

					// the hazard zone wakes its vent and warning light; the vent burns the player running through
					CombatData combat = Player.GetComponent<CombatData>();
					game.RunUntil(() => Player.transform.position.x > 84f);
					float health = combat.m_healthPoints;
					game.RunUntil(() => Player.transform.position.x > 87f);
					Assert.True(GameObject.Find("WarningLight").GetComponent<Renderer>().enabled);
					game.RunUntil(() => Player.transform.position.x > 96f);
					Assert.True(combat.m_healthPoints < health);

					game.RunUntil(() => GameManager.Instance.SessionData.levelResultsData.isLevelCompleted);
					Assert.Null(GameObject.Find("FlameVent"));
					Assert.True(GameManager.Instance.SessionData.levelResultsData.isLevelCompleted);
					Assert.True(Player.GetComponent<MovementController>().m_endOfLevel);
				}
			}
			finally
			{
				Server.Stop();
			}
		}

		// Job 27: the HUD's health and score follow the player's combat data and the level's score, its block bar
		// the player's blocking.
		[Fact]
		public void HudFollowsTheGameState()
		{
			try
			{
				using (GameStart game = StartLevel())
				{
					CombatData combat = Player.GetComponent<CombatData>();
					string full = (int)combat.m_healthPoints + "/" + (int)combat.m_maxHealthPoints;
					Assert.Contains(full, game.Host.Labels());

					combat.DirectDamage(100, Player, false, null);
					Scores.Instance.AddScorePoints(50);
					game.Host.Run("frames 1");
					Assert.Contains((int)combat.m_healthPoints + "/" + (int)combat.m_maxHealthPoints, game.Host.Labels());
					Assert.DoesNotContain(full, game.Host.Labels());
					Assert.Contains("50", game.Host.Labels());

					// the block bar shows while the player blocks, less full as the block takes damage, and goes with the block
					Assert.Equal(1f, HostCommands.Find("BlockFill").GetComponent<UISprite>().fillAmount);
					Input.KeyDown(KeyCode.S);
					game.Host.Run("frames 2");
					UISlider blockBar = HostCommands.Find("BlockBarSmall(Clone)").GetComponent<UISlider>();
					Assert.True(blockBar.gameObject.activeSelf);
					combat.m_damageWhileBlocking = 40;
					game.Host.Run("frames 1");
					Assert.InRange(blockBar.sliderValue, 0.55f, 0.65f);
					Input.KeyUp(KeyCode.S);
					game.Host.Run("frames 2");
					Assert.False(blockBar.gameObject.activeSelf);
				}
			}
			finally
			{
				Server.Stop();
			}
		}

		// Job 28: pause and resume stop and restart the game, speed and quality change, hidden controls are kept
		// for the next start, the charge is bought, a dead player respawns for premium currency, and restart
		// leaves for the level again.
		[Fact]
		public void PauseSpeedQualityRespawnAndRestart()
		{
			try
			{
				using (GameStart game = StartLevel())
				{
					game.Host.Run("click Pause Button");
					Assert.Equal(0f, Time.timeScale);
					Assert.Contains("Paused", game.Host.Labels());
					// no quitting the tutorial
					Assert.DoesNotContain("Quit", game.Host.Labels());
					game.Host.Run("click ResumeButton");
					Assert.Equal(1f, Time.timeScale);
					Assert.DoesNotContain("Paused", game.Host.Labels());

					SceneController.Instance.AdjustGameSpeed(0.5f);
					game.Host.Run("frames 10");
					Assert.Equal(0.5f, Time.timeScale, 2);
					game.Host.Run("click Label_temp_quality");
					game.Host.Run("click Label_temp_quality");
					Assert.Contains("SQ", game.Host.Labels());
					// past the tutorial, the pause menu offers hiding the controls
					GameManager.Instance.SavedData.PersistentPlayerData.completedTutorial = true;
					game.Host.Run("click Pause Button");
					game.Host.Run("click HideControlsButton");
					game.Host.Run("click ResumeButton");
					SavedData next = new SavedData();
					next.Initialize();
					Assert.True(next.settingsData.hideControls);

					CombatData combat = Player.GetComponent<CombatData>();
					GameManager.Instance.SavedData.PersistentPlayerData.premiumCurrency = 100;
					// the charge runs low: its cost shows, and coins buy it full again
					GameManager.Instance.SavedData.PersistentPlayerData.loot = 1000;
					combat.secondaryResourceRemaining = 10;
					game.Host.Run("frames 1");
					game.Host.Run("click SecondaryCost");
					Assert.Equal(100, combat.secondaryResourceRemaining);
					Assert.True(GameManager.Instance.SavedData.PersistentPlayerData.loot < 1000);
					combat.DirectDamage(combat.m_maxHealthPoints * 10, Player, false, null);
					game.Host.Run("frames 5");
					Assert.False(combat.IsAlive);
					Assert.Contains("You are dead", game.Host.Labels());
					game.Host.Run("click RespawnButton");
					Assert.True(combat.IsAlive);
					Assert.True(GameManager.Instance.SavedData.PersistentPlayerData.premiumCurrency < 100);
					Assert.Equal(1, GameManager.Instance.SessionData.levelResultsData.respawnCount);

					game.Host.Run("click Pause Button");
					game.Host.Run("click RestartButton");
					// restarting unpauses, back to the speed the game had
					Assert.Equal(0.5f, Time.timeScale, 2);
					Assert.Equal("1. prototype_level", GameManager.Instance.GetNextSceneName());
				}
			}
			finally
			{
				Server.Stop();
			}
		}
	}
}
