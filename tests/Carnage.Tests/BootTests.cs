using GameServer;
using UnityEngine;
using Xunit;

namespace Carnage.Tests
{
	/// <summary>
	/// Job 1: the program starts from its first scene, the loader creates and initializes the managers, and once
	/// the online state settles the game moves through the transition screen to the landing screen.
	/// </summary>
	[Collection("Engine")]
	public class BootTests
	{
		[Fact]
		public void BootReachesTheLandingScreen()
		{
			string server = Server.Start(0);
			try
			{
				using (GameStart game = new GameStart(server))
				{
					Assert.True(game.RunUntil(() => Application.loadedLevelName == "LandingScreen"));
					game.Host.Run("frames 1");

					Assert.Equal("LandingScreen", Application.loadedLevelName);
					Assert.Contains("Play", game.Host.Labels());
					Assert.Equal(SocialWrapper.OnlineState.OFFLINE, OnlineManager.Instance.State);
				}
			}
			finally
			{
				Server.Stop();
			}
		}

		[Fact]
		public void BootWithoutServerReachesTheLandingScreenOffline()
		{
			// nothing listens on port 1
			using (GameStart game = new GameStart("http://127.0.0.1:1/", "alice"))
			{
				Assert.True(game.RunUntil(() => Application.loadedLevelName == "LandingScreen"));
				game.Host.Run("frames 1");

				Assert.Equal(SocialWrapper.OnlineState.OFFLINE, OnlineManager.Instance.State);
				Assert.Contains("No connection to the server.", game.Host.Labels());
			}
		}
	}
}
