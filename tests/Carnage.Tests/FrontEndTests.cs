using System.Collections;
using System.Linq;
using GameServer;
using TalviNia;
using UnityEngine;
using Xunit;

namespace Carnage.Tests
{
	/// <summary>
	/// The front end from the landing screen: transitions and their warnings, login and Play, naming the
	/// marine, options and the popup queue.
	/// </summary>
	[Collection("Engine")]
	public class FrontEndTests
	{
		static void Landing(GameStart game)
		{
			Assert.True(game.RunUntil(() => Application.loadedLevelName == "LandingScreen"));
			game.Host.Run("frames 1");
		}

		// Job 3 (with job 16's tutorial branch): Play on a fresh save runs the tutorial level, whose end shows the
		// checkpoint panel and goes on to naming the marine.
		[Fact]
		public void PlayRunsTheTutorialToTheNamingScreen()
		{
			string server = Server.Start(0);
			try
			{
				using (GameStart game = new GameStart(server, "alice"))
				{
					Assert.True(game.RunUntil(() => Application.loadedLevelName == "LandingScreen" && OnlineManager.Instance.State == SocialWrapper.OnlineState.ONLINE));
					game.Host.Run("frames 1");
					game.Host.Run("click PlayButton");
					Assert.Equal("tutorialLevel01", GameManager.Instance.SessionData.sceneDefinitionName);
					Assert.Equal("marineTutorial", GameManager.Instance.SessionData.characterData["host"]);
					Assert.True(game.RunUntil(() => LevelManager.Exists && LevelManager.Instance.MainPlayer != null));
					Assert.True(LevelManager.Instance.IsTutorialLevel);

					Assert.True(game.RunUntil(() => game.Host.Labels().Contains("Checkpoint reached")));
					game.Host.Run("frames 1");
					Assert.DoesNotContain("Mission complete", game.Host.Labels());
					Assert.True(game.RunUntil(() => Application.loadedLevelName == "NameSpaceMarineScreen"));
					game.Host.Run("frames 1");
					Assert.Contains("Type your name", game.Host.Labels());
				}
			}
			finally
			{
				Server.Stop();
			}
		}

		// Job 3: offline, Skip tutorial marks the tutorial done for good. The next launch checks the client
		// version and goes from Play to the map, where a mission's pause menu offers Quit (job 28).
		[Fact]
		public void SkipTutorialThenTheNextLaunchGoesToTheMap()
		{
			string server = Server.Start(0);
			try
			{
				Server.MinClientVersion = 99;
				// nothing listens on port 1
				using (GameStart game = new GameStart("http://127.0.0.1:1/", "alice"))
				{
					Landing(game);
					game.Host.Run("click SkipTutorialButton");
					Assert.Equal("campaign_screen", GameManager.Instance.GetNextSceneName());

					game.Launch(server);
					Assert.True(game.RunUntil(() => Application.loadedLevelName == "LandingScreen" && OnlineManager.Instance.State == SocialWrapper.OnlineState.ONLINE));
					game.Host.Run("frames 2");
					Assert.Contains("This version is no longer supported. Please update the game.", game.Host.Labels());
					game.Host.Run("click PlayButton");
					Assert.True(game.RunUntil(() => Application.loadedLevelName == "campaign_screen"));
					game.Host.Run("frames 2");
					game.Host.Run("click node_1_001");
					game.Host.Run("click PlayButton");
					Assert.True(game.RunUntil(() => Application.loadedLevelName == "pre_race_screen"));
					game.Host.Run("frames 2");
					game.Host.Run("click PlayButton");
					Assert.True(game.RunUntil(() => LevelManager.Exists && LevelManager.Instance.MainPlayer != null));
					game.Host.Run("click Pause Button");
					Assert.Contains("Quit", game.Host.Labels());
				}
			}
			finally
			{
				Server.Stop();
			}
		}

		// Job 2: a low-memory warning raised on the device holds the next transition until the player dismisses it.
		[Fact]
		public void LowMemoryWarningHoldsTheTransition()
		{
			string server = Server.Start(0);
			try
			{
				using (GameStart game = new GameStart(server))
				{
					Landing(game);
					game.Host.Run("send MemoryManager ReceivedMemoryWarning low");
					game.Host.Run("click PlayButton");
					game.Host.Run("frames 2");
					Assert.Equal("transition_screen", Application.loadedLevelName);
					Assert.Contains("Your device is low on memory.", game.Host.Labels());

					game.Host.Run("click OkButton");
					Assert.DoesNotContain("Your device is low on memory.", game.Host.Labels());
					Assert.False(MemoryManager.Instance.isLowMemoryWarningMessage);
				}
			}
			finally
			{
				Server.Stop();
			}
		}

		// Job 4 (with job 18's onboarding missions): the player types a name and confirms it; it is saved locally
		// and on the server, and the onboarding missions follow each other, through their results and inventory
		// screens, to the map.
		[Fact]
		public void NamingTheMarineSavesTheNameAndLeadsThroughOnboardingToTheMap()
		{
			string server = Server.Start(0);
			try
			{
				Server.Accounts["f:alice"] = new Server.Account { SocialID = "f:alice", PID = "7", DateCreated = "2015-01-01 00:00:00" };
				using (GameStart game = new GameStart(server, "alice"))
				{
					Assert.True(game.RunUntil(() => Application.loadedLevelName == "LandingScreen" && OnlineManager.Instance.State == SocialWrapper.OnlineState.ONLINE));
					Application.LoadLevel("NameSpaceMarineScreen");
					Assert.True(game.RunUntil(() => Application.loadedLevelName == "NameSpaceMarineScreen"));
					game.Host.Run("frames 1");

					game.Host.Run("click DoneButton");
					game.Host.Run("frames 3");
					Assert.DoesNotContain("Confirm name", game.Host.Labels());

					game.Host.Run("type NameInput Brother Alice");
					game.Host.Run("click DoneButton");
					game.Host.Run("frames 3");
					Assert.Contains("Name your marine Brother Alice?", game.Host.Labels());

					game.Host.Run("click confirmPopup/OkButton");
					Assert.True(game.RunUntil(() => Server.Accounts["f:alice"].PlayerName == "Brother Alice", 5));

					foreach (string node in new[] { "node_1_001", "node_1_002" })
					{
						Assert.True(game.RunUntil(() => Application.loadedLevelName == "1. prototype_level" && LevelManager.Exists
							&& !LevelManager.Instance.SettingUpLevel && LevelManager.Instance.MainPlayer != null));
						Assert.Equal(node, GameManager.Instance.SessionData.currentNode.name);
						game.Host.Run("frames 10");
						GameObject player = LevelManager.Instance.MainPlayer;
						RulesAffectCallbacks.DoEndMission(player, player, 0, null, null);
						Assert.True(game.RunUntil(() => Application.loadedLevelName == "level_results_screen"));
						game.Host.Run("frames 1");
						game.Host.Run("click ContinueButton");
						Assert.True(game.RunUntil(() => Application.loadedLevelName == "inventory_screen"));
						game.Host.Run("frames 1");
						game.Host.Run("click ContinueButton");
					}
					Assert.True(game.RunUntil(() => Application.loadedLevelName == "campaign_screen"));

					GameManager.Instance.SavedData.InitializePlayerData();
					Assert.Equal("Brother Alice", GameManager.Instance.SavedData.PersistentPlayerData.playerName);
					Assert.True(GameManager.Instance.SavedData.PersistentPlayerData.completedTutorial);
				}
			}
			finally
			{
				Server.Stop();
			}
		}

		// Job 19: the options popup opens from the landing screen; graphics and language changes apply and persist.
		[Fact]
		public void OptionsChangeAndKeepTheSettings()
		{
			string server = Server.Start(0);
			try
			{
				using (GameStart game = new GameStart(server))
				{
					Landing(game);
					game.Host.Run("click OptionsButton");
					game.Host.Run("frames 3");
					Assert.Contains("Options", game.Host.Labels().Skip(1));
					Assert.Contains("v" + PlatformInfo.GetVersionFromFile(), game.Host.Labels());
					Assert.Contains("AA: off", game.Host.Labels());

					game.Host.Run("click AAButton");
					Assert.Equal(2, QualitySettings.antiAliasing);
					Assert.Contains("AA: 2x", game.Host.Labels());

					// dragging the slider to the low end picks the level once the finger lifts, keeping AA
					game.Host.Run("drag QualitySlider 0");
					Assert.Contains("Fastest", game.Host.Labels());
					Assert.Equal(0, QualitySettings.GetQualityLevel());
					Assert.Equal(2, QualitySettings.antiAliasing);

					game.Host.Run("click EnglishButton");
					Assert.Equal("en", PlayerPrefs.GetString(LocManager.LANGUAGE_PREF, null));
					Assert.Equal("LandingScreen", GameManager.Instance.GetNextSceneName());
				}
			}
			finally
			{
				Server.Stop();
			}
		}

		// Job 20: queued popups show one at a time, page through long text, close and fire their events;
		// an overlay shows beside them.
		[Fact]
		public void QueuedPopupsShowPageAndClose()
		{
			string server = Server.Start(0);
			try
			{
				using (GameStart game = new GameStart(server))
				{
					Landing(game);
					int closed = 0;
					PopupManager.Instance.closeButtonClicked += () => closed++;
					PopupManager.Instance.RequestPopup(new PopupManager.PopupInfo(new Hashtable
					{
						{ PopupManager.POPUPINFO_NAME, "notificationPopup" }, { PopupManager.POPUPINFO_TITLE, "News" },
						{ PopupManager.POPUPINFO_DESCRIPTION, "First page\fSecond page" }, { PopupManager.POPUPINFO_PAGELENGTH, 100 },
						{ PopupManager.POPUPINFO_LIFETIME, 0f }, { PopupManager.POPUPINFO_ENABLED_BUTTONS, (int)PopupManager.ButtonsEnabled.CLOSE }
					}));
					RulesManagerPopup("confirmName", "Second in line");
					PopupManager.Instance.RequestPopup(new PopupManager.PopupInfo(new Hashtable
					{
						{ PopupManager.POPUPINFO_NAME, "optionsPopup" }, { PopupManager.POPUPINFO_TITLE, "Overlay" }, { PopupManager.POPUPINFO_IS_OVERLAY, true },
						{ PopupManager.POPUPINFO_LIFETIME, 0f }
					}));
					game.Host.Run("frames 3");

					Assert.Contains("News", game.Host.Labels());
					Assert.Contains("First page ", game.Host.Labels());
					Assert.Contains("Overlay", game.Host.Labels());
					Assert.DoesNotContain("Second in line", game.Host.Labels());

					game.Host.Run("click notificationPopup/CloseButton");
					Assert.Contains("Second page ", game.Host.Labels());
					Assert.Equal(1, closed);

					game.Host.Run("click notificationPopup/CloseButton");
					game.Host.Run("frames 3");
					Assert.Equal(2, closed);
					Assert.DoesNotContain("News", game.Host.Labels());
					Assert.Contains("Second in line", game.Host.Labels());
				}
			}
			finally
			{
				Server.Stop();
			}
		}

		static void RulesManagerPopup(string name, string description)
		{
			Rules.RulesManager.Instance().GetByName<Rules.Popup>(name).Execute(null, description, null);
		}
	}
}
