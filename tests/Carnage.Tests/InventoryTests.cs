using System.Linq;
using GameServer;
using TalviNia;
using UnityEngine;
using Xunit;

namespace Carnage.Tests
{
	[Collection("Engine")]
	public class InventoryTests
	{
		// Boots offline to the landing screen, lets prepare set up the player, then opens the scene as the game does.
		static void Open(GameStart game, string scene, System.Action<PlayerData> prepare)
		{
			Assert.True(game.RunUntil(() => Application.loadedLevelName == "LandingScreen"));
			game.Host.Run("frames 1");
			prepare(GameManager.Instance.SavedData.PersistentPlayerData);
			GameManager.Instance.TransitionScene(scene, false);
			Assert.True(game.RunUntil(() => Application.loadedLevelName == scene));
			game.Host.Run("wait 1");
		}

		static InventoryComponentHandler Handler(string name)
		{
			return SceneLoader.Find(name).GetComponent<InventoryComponentHandler>();
		}

		// Job 10: offline after a mission, the mission's cache is opened, an item bought (the Equipped panel shows
		// what its slot holds), upgraded and finished at once, dragged onto the character; on the next visit the
		// item it replaced is scrapped, an inventory row bought once though a first request was cancelled, and the
		// screen left.
		[Fact]
		public void BuyUpgradeEquipScrapAndLeave()
		{
			string server = Server.Start(0);
			try
			{
				using (GameStart game = new GameStart(server))
				{
					Open(game, "inventory_screen", pd =>
					{
						pd.loot = 1000;
						pd.premiumCurrency = 200;
						IPlayerData.isMissionCacheOpen = false;
						GameManager.Instance.SessionData.levelResultsData.hasLevelStarted = true;
						GameManager.Instance.SessionData.levelResultsData.isLevelCompleted = true;
					});
					// set up to its end offline: the character's attributes show
					Assert.NotEmpty(SceneLoader.Find("ArmourValue").GetComponent<UILabel>().text);
					game.Host.Run("click open_button");
					InventoryComponentHandler store = Handler("StoreGrid");
					Assert.True(game.RunUntil(() => store.GetListOfICHObjects().Count == 3));

					// every cache item but the helm is superior or better, so it can be upgraded
					GameObject entry = store.GetListOfICHObjects().First(g => !g.name.EndsWith("mk7Helm"));
					string item = entry.name.Substring(2);
					Rules.Wargear gear = Rules.RulesManager.Instance().GetByName<Rules.Wargear>(item);
					game.Host.Run("click " + entry.name + "/select_button");
					game.Host.Run("click " + entry.name + "/buy_button");
					PlayerData pd = GameManager.Instance.SavedData.PersistentPlayerData;
					CommonInventoryManager.ItemStatus bought = IPlayerData.inventory.Single(s => s.name == item);
					Assert.Equal(1000 - GameLogicFunctions.GenerateItemPrice(bought.level, gear, GameConst.CurrencyEnum.CURRENCY), pd.loot);
					Assert.Equal((int)CommonInventoryManager.InventoryStates.Owned, bought.state);

					string replaced = IPlayerData.inventory.Single(s => s.state == (int)CommonInventoryManager.InventoryStates.Equipped && s.name != item
						&& Rules.RulesManager.Instance().GetByName<Rules.Wargear>(s.name).slots[0].slot == gear.slots[0].slot).name;
					game.Host.Run("click InventoryGrid/" + item);
					Assert.Equal(LocManager.Instance.GetLocString(Rules.RulesManager.Instance().GetByName<Rules.Wargear>(replaced).locName.id),
						SceneLoader.Find("equipped_item_name").GetComponent<UILabel>().text);
					int level = bought.level;
					int coins = pd.loot;
					game.Host.Run("click upgrade_button");
					Assert.Equal((int)CommonInventoryManager.InventoryStates.UpgradingOwned, bought.state);
					Assert.True(coins > pd.loot);
					Assert.Contains("Finish now", game.Host.Labels());
					game.Host.Run("click skip_button");
					game.Host.Run("frames 2");
					Assert.Equal(level + GameLogicFunctions.GenerateItemUpgradeRankValue(gear, new CommonInventoryManager.ItemStatus { level = level, maxLevel = bought.maxLevel }), bought.level);
					Assert.Equal(199, pd.premiumCurrency);

					// dragged onto the character's slots and let go: worn, and what it replaces goes to the inventory
					game.Host.Run("drag InventoryGrid/" + item + " EquipmentSlotsLeft");
					game.Host.Run("frames 1");
					Assert.Equal((int)CommonInventoryManager.InventoryStates.Equipped, bought.state);
					Assert.NotNull(GameManager.Instance.SessionData.InventoryPlayerObject.GetComponent<WargearManager>().EquipmentModule.GetEquipmentByName(item));
					Assert.NotNull(SceneLoader.Find("InventoryGrid/" + replaced));

					// the next visit: it can still be sold or upgraded
					game.Host.Run("click ContinueButton");
					Assert.True(game.RunUntil(() => Application.loadedLevelName == "campaign_screen"));
					GameManager.Instance.TransitionScene("inventory_screen", false);
					Assert.True(game.RunUntil(() => Application.loadedLevelName == "inventory_screen"));
					game.Host.Run("wait 1");
					coins = pd.loot;
					game.Host.Run("click InventoryGrid/" + replaced);
					Assert.True(SceneLoader.Find("upgrade_info").activeSelf);
					game.Host.Run("click buy_sell_button");
					Assert.True(game.RunUntil(() => game.Host.Labels().Contains("Scrap this item for coins?")));
					game.Host.Run("wait 1");
					game.Host.Run("click OkButton");
					Assert.DoesNotContain(IPlayerData.inventory, s => s.name == replaced);
					Assert.Equal(coins + GameLogicFunctions.GenerateItemSellPrice(6, Rules.RulesManager.Instance().GetByName<Rules.Wargear>(replaced)), pd.loot);

					// two rows of four come with the character; the third costs 25 gold a row owned
					for (int request = 0; request < 2; request++)
					{
						game.Host.Run("click locked_row_3");
						Assert.True(game.RunUntil(() => game.Host.Labels().Contains("BUY ANOTHER INVENTORY ROW FOR 50 GOLD?")));
						game.Host.Run("wait 1");
						game.Host.Run(request == 0 ? "click CancelButton" : "click OkButton");
					}
					Assert.Equal(12, IPlayerData.maxInventorySize);
					Assert.Equal(149, pd.premiumCurrency);

					game.Host.Run("click ContinueButton");
					Assert.True(game.RunUntil(() => Application.loadedLevelName == "campaign_screen"));
				}
			}
			finally
			{
				Server.Stop();
			}
		}

		// Job 14: a supply cache the player bought is opened on the inventory screen; its items are generated, shown
		// for sale and saved.
		[Fact]
		public void OpenABoughtSupplyCache()
		{
			string server = Server.Start(0);
			try
			{
				using (GameStart game = new GameStart(server))
				{
					Open(game, "inventory_screen", pd => pd.AddSupplyCache(SupplyCache.SupplyCacheType.crude));
					Assert.Contains("Crude supply cache", game.Host.Labels());
					game.Host.Run("click open_button");
					InventoryComponentHandler store = Handler("StoreGrid");
					Assert.True(game.RunUntil(() => store.GetListOfICHObjects().Count == 3));

					Assert.Equal("PurchasedSupply", store.CurrentCategory().name);
					Assert.All(store.CurrentCategory().FilteredItemStatuses, s => Assert.Equal((int)CommonInventoryManager.InventoryStates.SupplyCacheItem, s.state));
					PlayerData saved = new PlayerData();
					Assert.True(PersistenceManager.Instance.LoadObject(PersistenceManager.Instance.GetPath() + "PersistentPlayerData.dat", saved));
					Assert.Equal(3, saved.supplyCacheItems["ultraMarine"].Count);
					Assert.Empty(saved.supplyCaches["ultraMarine"]);
				}
			}
			finally
			{
				Server.Stop();
			}
		}

		// Job 11: the store sells supply caches for coins or gold; one the player can't afford shows the cost check's popup.
		[Fact]
		public void BuySupplyCachesOnTheStoreScreen()
		{
			string server = Server.Start(0);
			try
			{
				using (GameStart game = new GameStart(server))
				{
					Open(game, "purchase_screen", pd => { pd.loot = 150; pd.premiumCurrency = 10; });
					PlayerData pd = GameManager.Instance.SavedData.PersistentPlayerData;
					game.Host.Run("click 0_crudeSupplyCache/BUY_BUTTON");
					Assert.Equal(50, pd.loot);
					Assert.Equal(SupplyCache.SupplyCacheType.crude, pd.supplyCaches["ultraMarine"].Single().m_CacheType);
					Assert.Contains("50", game.Host.Labels());

					game.Host.Run("click 1_superiorSupplyCache/BUY_BUTTON");
					Assert.True(game.RunUntil(() => game.Host.Labels().Contains("Not enough gold")));
					Assert.Equal(10, pd.premiumCurrency);
					Assert.Single(pd.supplyCaches["ultraMarine"]);

					// the other category: gold, sold for cash at the app store's price
					game.Host.Run("click StoreCategory(Clone)#2");
					Assert.Contains("$0.99", game.Host.Labels());
				}
			}
			finally
			{
				Server.Stop();
			}
		}

		// Job 13: gold is a product of the app store; billing lists it but the purchase is not paid, so the
		// failure shows, nothing is given and no transaction is kept.
		[Fact]
		public void UnpaidCashPurchaseGivesNothing()
		{
			string server = Server.Start(0);
			try
			{
				Server.Accounts["f:alice"] = new Server.Account { SocialID = "f:alice", PID = "7", DateCreated = "2015-01-01 00:00:00", PlayerName = "Brother Alice" };
				using (GameStart game = new GameStart(server, "alice"))
				{
					Assert.True(game.RunUntil(() => OnlineManager.Instance.State == SocialWrapper.OnlineState.ONLINE));
					Open(game, "purchase_screen", pd => { });
					PlayerData pd = GameManager.Instance.SavedData.PersistentPlayerData;
					int gold = pd.premiumCurrency;
					Assert.True(game.RunUntil(() => InAppPurchaseUtility.Instance.isLoaded));
					game.Host.Run("click StoreCategory(Clone)#2");
					Assert.Contains("$0.99", game.Host.Labels());

					game.Host.Run("click 0_goldPack/BUY_BUTTON");
					game.Host.Run("frames 2");
					Assert.Contains(LocManager.Instance.GetLocString("transaction_failed_id"), game.Host.Labels());
					Assert.Equal(gold, pd.premiumCurrency);
					Assert.False(SceneLoader.Find("LoadingIndicator").activeSelf);
					Assert.Empty(GameManager.Instance.SavedData.StoredTransactionData.storedTransactions);
				}
			}
			finally
			{
				Server.Stop();
			}
		}

		// Job 13: purchases an earlier session left unconfirmed are confirmed again on the store screen: one the
		// store has no payment for is refused and gives nothing, one paid and still held by the store gives gold once.
		[Fact]
		public void UnfinishedTransactionsAreRevalidatedOnTheStoreScreen()
		{
			string server = Server.Start(0);
			try
			{
				Server.Purchases.Add("goldpack|token-2");
				using (GameStart game = new GameStart(server))
				{
					GoogleIAB.TestOwn("goldPack", "GPA.2", "token-2");
					int gold = 0;
					TransactionData transactions = null;
					Open(game, "purchase_screen", pd =>
					{
						gold = pd.premiumCurrency;
						transactions = GameManager.Instance.SavedData.StoredTransactionData;
						foreach (string order in new[] { "2", "1" })
						{
							transactions.AddTransaction(new StoredTransaction("goldPack", "goldpack", "GPA." + order,
								"{\"orderId\":\"GPA." + order + "\",\"productId\":\"goldpack\",\"purchaseToken\":\"token-" + order + "\"}", StoredTransactionState.InProgress));
						}
					});
					Assert.True(game.RunUntil(() => transactions.storedTransactions.All(t => t.transactionState != (int)StoredTransactionState.InProgress)));
					game.Host.Run("frames 3");
					Assert.Equal((int)StoredTransactionState.Failed, transactions.GetTransaction("GPA.1").transactionState);
					Assert.Equal((int)StoredTransactionState.Succeeded, transactions.GetTransaction("GPA.2").transactionState);
					PlayerData pd = GameManager.Instance.SavedData.PersistentPlayerData;
					Assert.Equal(gold + 100, pd.premiumCurrency);
					Assert.Equal(1, pd.playerPurchases["goldPack"].numberOfPurchases);
				}
			}
			finally
			{
				Server.Stop();
			}
		}

		// Job 12: a locked character is bought with gold and becomes the current one; an owned one is picked again
		// and the labels follow.
		[Fact]
		public void BuyAndPickCharacters()
		{
			string server = Server.Start(0);
			try
			{
				using (GameStart game = new GameStart(server))
				{
					Open(game, "purchase_character_screen", pd => { });
					PlayerData pd = GameManager.Instance.SavedData.PersistentPlayerData;
					Assert.Contains("Unlock", game.Host.Labels());
					game.Host.Run("click 1space_wolf_name/UNLOCK_PANEL/Buttons/UnlockButton");
					Assert.Equal("spaceWolf", pd.currentCharacterName);
					Assert.True(pd.characterDataDict.ContainsKey("spaceWolf"));
					Assert.Equal(10, pd.premiumCurrency);
					Assert.Equal(new[] { "Use", "Current" }, game.Host.Labels().Where(l => l == "Use" || l == "Current"));

					game.Host.Run("click 0ultramarine_name");
					Assert.Equal(new[] { "Current", "Use" }, game.Host.Labels().Where(l => l == "Use" || l == "Current"));
					Assert.Equal("ultraMarine", pd.currentCharacterName);
					Assert.Equal("ultraMarine", GameManager.Instance.SessionData.InventoryPlayerObject.GetComponent<ObjectDescription>().ObjectDefinitionReference.name);
				}
			}
			finally
			{
				Server.Stop();
			}
		}
	}
}
