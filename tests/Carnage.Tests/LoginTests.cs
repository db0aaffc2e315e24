using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;

namespace Carnage.Tests
{
	/// <summary>
	/// Job 31: with a Facebook identity on the device, the start logs in to the game server through
	/// CarnageOnlineManager and holds the player the server has for that identity.
	/// </summary>
	[Collection("Engine")]
	public class LoginTests
	{
		[Fact]
		public void StartLogsInAndReadsTheServersUser()
		{
			string server = Server.Start(0);
			try
			{
				Server.Accounts["f:alice"] = new Server.Account { SocialID = "f:alice", PID = "7", DateCreated = "2015-01-01 00:00:00", PlayerName = "Brother Alice", Level = 12, CampaignLevel = 3 };
				using (GameStart game = new GameStart(server, "alice"))
				{
					Assert.True(game.RunUntil(() => Application.loadedLevelName == "LandingScreen" && OnlineManager.Instance.State == SocialWrapper.OnlineState.ONLINE));
					game.Host.Run("frames 1");

					CarnageOnlineUser user = (CarnageOnlineUser)CarnageOnlineManager.FRSInstance.User;
					Server.Account account = Server.Accounts.Values.Single();
					Assert.Equal(account.SocialID, user.socialID);
					Assert.Equal(account.PlayerName, user.username);
					Assert.Equal(account.Level, user.Level);
					Assert.Equal(account.CampaignLevel, user.CampaignLevel);
					Assert.NotEqual(0, account.Token);
					Assert.DoesNotContain("No connection to the server.", game.Host.Labels());
				}
			}
			finally
			{
				Server.Stop();
			}
		}
	}
}
