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

		/// <summary>
		/// Job 31: the Facebook friends who play become the player's friends with their server records,
		/// their pictures are fetched through the server, and logging out from the options and in again
		/// through the landing screen's Facebook button drops and restores them.
		/// </summary>
		[Fact]
		public void FriendsAvatarsLogoutAndLoginAgain()
		{
			string server = Server.Start(0);
			try
			{
				Server.Accounts["f:alice"] = new Server.Account { SocialID = "f:alice", PID = "1", DateCreated = "2015-01-01 00:00:00", PlayerName = "Alice", Friends = { "f:bob" } };
				Server.Accounts["f:bob"] = new Server.Account { SocialID = "f:bob", PID = "2", DateCreated = "2015-01-02 00:00:00", PlayerName = "Brother Bob", Level = 5, Wins = 3, Friends = { "f:alice" } };
				using (GameStart game = new GameStart(server, "alice"))
				{
					string picture = System.IO.Path.Combine(Application.persistentDataPath, "bob");
					Assert.True(game.RunUntil(() => Application.loadedLevelName == "LandingScreen" && System.IO.File.Exists(picture)));
					CarnageOnlineUser bob = (CarnageOnlineUser)OnlineManager.Instance.Friends["f:bob"];
					Assert.Equal(new object[] { "Brother Bob", 5, 3, OnlineUser.eFriendType.Both }, new object[] { bob.username, bob.Level, bob.Wins, bob.FriendType });

					// the landing screen shows its social buttons 30 frames in
					game.Host.Run("frames 31");
					game.Host.Run("click OptionsButton");
					game.Host.Run("frames 2");
					game.Host.Run("click LogoutButton");
					game.Host.Run("click logout_facebook/OkButton");
					Assert.False(HostCommands.Find("logout_facebook").activeSelf);
					Assert.True(game.RunUntil(() => OnlineManager.Instance.State == SocialWrapper.OnlineState.OFFLINE, 5));
					Assert.Empty(OnlineManager.Instance.Friends);
					Assert.False(FacebookAndroid.isSessionValid());
					game.Host.Run("click optionsPopup/CloseButton");

					game.Host.Run("click FacebookButton");
					Assert.True(game.RunUntil(() => OnlineManager.Instance.State == SocialWrapper.OnlineState.ONLINE && OnlineManager.Instance.Friends.ContainsKey("f:bob")));
					Assert.Equal("f:alice", OnlineManager.Instance.User.socialID);
					Assert.Equal(2, Server.Accounts.Count);
				}
			}
			finally
			{
				Server.Stop();
			}
		}
	}
}
