using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using GameServer;
using PelreTor;
using UnityEngine;
using Xunit;

namespace Carnage.Tests
{
	[Collection("Engine")]
	public class ServicesTests
	{
		// Job 38: once online, the landing screen fetches the versions file, manifests and bundles from the server
		// and records each bundle's version in the campaign save.
		[Fact]
		public void LandingDownloadsTheInitialBundles()
		{
			string server = Server.Start(0);
			try
			{
				using (GameStart game = new GameStart(server, "alice"))
				{
					Assert.True(game.RunUntil(() => Application.loadedLevelName == "LandingScreen" && CarnageAssetBundleManager.Instance.DownloadsComplete));
					game.Host.Run("frames 1");
					Assert.DoesNotContain("Downloading updates...", game.Host.Labels());
					Assert.Equal(Server.Bundles.Count, GameManager.Instance.SavedData.CampaignData.assetBundleVersions.Count);
					Assert.Contains("\"SpaceWolf\":1", File.ReadAllText(Path.Combine(Application.persistentDataPath, "CampaignProgress.dat")));
					Assert.Equal(new[] { "UltraMarine", "BloodAngel", "DarkAngel", "SpaceWolf" }, CarnageAssetBundleManager.Instance.GetBundleNamesByType(BundleInfo.Type.CHARACTER));
				}
			}
			finally
			{
				Server.Stop();
			}
		}

		// Job 37: a redeem code pushed to the device is kept in the player's save; leaving the app schedules the
		// reminders and keeps their ids; the app ended while away, its next start cancels them and carries on;
		// the campaign map's redeem dialog then opens.
		[Fact]
		public void PushedCodesAreKeptAndRemindersScheduledWhileAway()
		{
			string server = Server.Start(0);
			try
			{
				using (GameStart game = new GameStart(server))
				{
					Assert.True(game.RunUntil(() => Application.loadedLevelName == "LandingScreen"));
					LocalyticsUnity.Localytics.ReceivePush(new Dictionary<string, object> { { "redeem", "ABCDE-FGHIJ" } });
					PlayerData player = GameManager.Instance.SavedData.PersistentPlayerData;
					Assert.Contains("ABCDE-FGHIJ", player.marketingRedemptionCodes);

					game.Host.Run("pause on");
					Assert.Equal(3, player.localNotifications.Split('|').Length);
					Assert.Contains("\"localNotifications\":\"" + player.localNotifications + "\"", File.ReadAllText(Path.Combine(Application.persistentDataPath, "PersistentPlayerData.dat")));
					game.Host.Run("quit");

					game.Launch(server);
					Assert.True(game.RunUntil(() => Application.loadedLevelName == "LandingScreen"));
					Assert.Equal("", GameManager.Instance.SavedData.PersistentPlayerData.localNotifications);

					// the next screen with the redeem button opens its dialog for the code (offline: asking to connect)
					GameManager.Instance.TransitionScene("campaign_screen", false);
					Assert.True(game.RunUntil(() => Application.loadedLevelName == "campaign_screen" && HostCommands.Find("CodeError").activeSelf));
					Assert.Contains("Connect to a social network to redeem codes.", game.Host.Labels());
				}
			}
			finally
			{
				Server.Stop();
			}
		}

		// Job 30: the landing screen's status starts its playlist on the music category; pausing the music stops it
		// and unpausing plays the same playlist again. In the level the effects are pooled as the history asks;
		// rage (the level's shrine) plays its effect and halves the level's sounds (a pickup's) until it ends.
		[Fact]
		public void MusicSoundsAndEffectsPlayAndStop()
		{
			string server = Server.Start(0);
			try
			{
				using (GameStart game = new GameStart(server, "alice"))
				{
					Assert.True(game.RunUntil(() => Application.loadedLevelName == "LandingScreen" && AudioController.GetCurrentMusic() != null));
					Assert.Equal("mus_landing", AudioController.GetCurrentMusic().audioID);
					Audio.AudioManager.Instance.PauseMusic();
					Assert.Null(AudioController.GetCurrentMusic());
					Audio.AudioManager.Instance.UnPauseMusic();
					Assert.Equal("mus_landing", AudioController.GetCurrentMusic().audioID);

					GameManager.Instance.SessionData.sceneDefinitionName = "tutorialLevel01";
					GameManager.Instance.SessionData.characterData["host"] = "marineTutorial";
					GameManager.Instance.TransitionScene("1. prototype_level", false);
					Assert.True(game.RunUntil(() => LevelManager.Exists && LevelManager.Instance.MainPlayer != null && VFXManager.Instance.m_vfxTable.Count > 0, 15));
					GameObject player = LevelManager.Instance.MainPlayer;
					List<VFXHandle> rage = VFXManager.Instance.m_vfxTable["vfx_rage"];
					Assert.Equal(2, rage.Count);
					Assert.Single(VFXManager.Instance.m_vfxTable["vfx_teleport"]);

					// the level's rage shrine
					Assert.True(game.RunUntil(() => player.transform.position.x > 66f, 20));
					Assert.Contains(rage, h => !h.Available);
					GameObject pickup = null;
					Assert.True(game.RunUntil(() => (pickup = GameObject.Find("AudioObject:aud_sfx_treasureChest")) != null, 10));
					Assert.Equal(0.5f, pickup.GetComponent<AudioObject>().volume);
					Assert.True(game.RunUntil(() => rage.All(h => h.Available), 15));
				}
			}
			finally
			{
				Server.Stop();
			}
		}

		// Job 39: the game's events reach the analytics SDK; a GameAnalytics event is signed with the secret key
		// and posted to the server's analytics route.
		[Fact]
		public void EventsAreTaggedAndGameAnalyticsPostsSigned()
		{
			string server = Server.Start(0);
			try
			{
				using (GameStart game = new GameStart(server))
				{
					Assert.True(game.RunUntil(() => Application.loadedLevelName == "LandingScreen"));
					Assert.Contains("Splash", LocalyticsUnity.Localytics.Screens);

					EngineSettings settings = new EngineSettings { GameKey = "game", ApiKey = "api", SecretKey = "secret" };
					GameAnalyticsEngine engine = new GameAnalyticsEngine(settings, new GameObject("analytics").AddComponent<WWWCallHelper>());
					engine.PostEvent(AnalyticsEngine.Bucket.Design, new object[] { "Level", "Started" }, new Dictionary<string, object>(), null);
					Assert.True(game.RunUntil(() => Server.AnalyticsEvents.Count > 0, 5));
					string[] posted = Server.AnalyticsEvents.Single();
					Assert.Equal("api.gameanalytics.com/1/game/design", posted[0]);
					Assert.Equal(Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(posted[2] + "secret"))).ToLowerInvariant(), posted[1]);
					Assert.Contains("\"event_id\":\"Level:Started\"", posted[2]);
				}
			}
			finally
			{
				Server.Stop();
			}
		}
	}
}
