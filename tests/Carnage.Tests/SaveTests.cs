using System;
using System.Buffers.Binary;
using System.IO;
using System.Text.Json;
using GameServer;
using UnityEngine;
using Xunit;

namespace Carnage.Tests
{
	[Collection("Engine")]
	public class SaveTests
	{
		static bool Landed()
		{
			return Application.loadedLevelName == "LandingScreen" && !GameManager.Instance.SavedData.waitingForServer;
		}

		// Job 5: each save file the game writes is read back by the next start (SavedData.Initialize), the
		// currencies too; a save of another version is refused.
		[Fact]
		public void SaveFilesAreReadBackAndOtherVersionsRefused()
		{
			string server = Server.Start(0);
			try
			{
				using (GameStart game = new GameStart(server))
				{
					Assert.True(game.RunUntil(Landed));
					SavedData saved = GameManager.Instance.SavedData;
					saved.CampaignData.SetProgressionValue("tutorial01", "done");
					saved.settingsData.ToggleHideControls();
					saved.fireteamLocalData.createdMissionScores["mission01"] = 120;
					saved.StoredTransactionData.AddTransaction(new StoredTransaction("item", "product", "t1", "receipt", StoredTransactionState.InProgress));
					saved.PersistentPlayerData.loot = 321;
					saved.PersistentPlayerData.premiumCurrency = 45;
					saved.PersistentPlayerData.pvpCurrency = 6;
					saved.SaveSettingsData();
					saved.SaveFireteamLocalData();
					GameManager.Instance.Save();
					int saveNumber = saved.PersistentPlayerData.saveNumber;

					SavedData next = new SavedData();
					next.Initialize();
					Assert.Equal("done", next.CampaignData.GetProgressionValue("tutorial01"));
					Assert.True(next.settingsData.hideControls);
					Assert.Equal(120, next.fireteamLocalData.createdMissionScores["mission01"]);
					Assert.Equal("t1", next.StoredTransactionData.GetTransaction("t1").transactionId);
					Assert.Equal(saveNumber, next.PersistentPlayerData.saveNumber);
					Assert.Equal(new[] { 321, 45, 6 }, new[] { next.PersistentPlayerData.loot, next.PersistentPlayerData.premiumCurrency, next.PersistentPlayerData.pvpCurrency });

					// A player file of another version is refused: the player starts afresh.
					string playerFile = Path.Combine(Application.persistentDataPath, "PersistentPlayerData.dat");
					File.WriteAllText(playerFile, File.ReadAllText(playerFile).Replace("\"versionNumber\":8.3", "\"versionNumber\":8.2"));
					next = new SavedData();
					next.Initialize();
					Assert.Equal(0, next.PersistentPlayerData.saveNumber);
					Assert.Equal("done", next.CampaignData.GetProgressionValue("tutorial01"));

					// A master file of another version clears every save.
					string masterFile = Path.Combine(Application.persistentDataPath, "MasterLocalData.dat");
					File.WriteAllText(masterFile, File.ReadAllText(masterFile).Replace("\"versionNumber\":3", "\"versionNumber\":2"));
					next = new SavedData();
					next.Initialize();
					Assert.Equal("", next.CampaignData.GetProgressionValue("tutorial01"));
					Assert.False(next.settingsData.hideControls);
					Assert.Empty(next.StoredTransactionData.storedTransactions);
				}
			}
			finally
			{
				Server.Stop();
			}
		}

		// Job 6: a new account, with no save on the server yet, uploads its own; a second device signing in to
		// the same account, whose scores on two levels the server holds, takes the server's newer save with them
		// (and a level's scores again when its local results are missing), and its own, newer still, goes back
		// up LZF-compressed and base64-encoded.
		[Fact]
		public void TheNewerSaveWinsAndIsUploaded()
		{
			string server = Server.Start(0);
			try
			{
				Server.Accounts["f:alice"] = new Server.Account { SocialID = "f:alice", PID = "7", DateCreated = "2015-01-01 00:00:00", PlayerName = "Alice", Inventory = null };
				Server.Account account = Server.Accounts["f:alice"];
				int firstSave;
				DateTime created;
				using (GameStart first = new GameStart(server, "alice"))
				{
					Assert.True(first.RunUntil(() => Landed() && account.Inventory != null));
					foreach (int level in new[] { 251, 252 })
					{
						IPlayerData.LevelResults[level].RecordChallengeResult("1-001", 0, true, 1, 500);
						CarnageOnlineManager.FRSInstance.ReportScore(level, 500, 1);
					}
					GameManager.Instance.SavedData.SavePlayerData(true);
					firstSave = GameManager.Instance.SavedData.PersistentPlayerData.saveNumber;
					Assert.True(first.RunUntil(() => account.Scores.Count == 2 && UploadedSaveNumber(account.Inventory) == firstSave));
					created = GameManager.Instance.SavedData.PersistentPlayerData.accountCreationDate;
				}
				using (GameStart second = new GameStart(server, "alice"))
				{
					Assert.True(second.RunUntil(() => Landed() && GameManager.Instance.SavedData.PersistentPlayerData.saveNumber > firstSave));
					PlayerData player = GameManager.Instance.SavedData.PersistentPlayerData;
					Assert.Equal(created, player.accountCreationDate);
					Assert.Equal(500, IPlayerData.LevelResults[252].challengeScores[0]);
					IPlayerData.LevelResults.Remove(252);
					GameManager.Instance.SavedData.ResolveOnlineResultsWithLocalResults();
					Assert.Equal(500, IPlayerData.LevelResults[252].challengeScores[0]);
					Assert.True(second.RunUntil(() => Landed() && UploadedSaveNumber(account.Inventory) == player.saveNumber));
				}
			}
			finally
			{
				Server.Stop();
			}
		}

		static int UploadedSaveNumber(string inventory)
		{
			Assert.StartsWith("compressed:", inventory);
			byte[] packed = Convert.FromBase64String(inventory.Substring("compressed:".Length));
			byte[] json = new byte[BinaryPrimitives.ReadInt32BigEndian(packed.AsSpan(packed.Length - 4))];
			LZF.Decompress(packed, packed.Length - 4, json, json.Length);
			return JsonDocument.Parse(json).RootElement.GetProperty("saveObject").GetProperty("saveNumber").GetInt32();
		}
	}
}
