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

		// Job 10: the mission's cache is opened, an item bought, upgraded and finished at once, dragged onto the
		// character, the item it replaced scrapped, an inventory row bought, and the screen left.
		[Fact]
		public void BuyUpgradeEquipScrapAndLeave()
		{
			string server = Server.Start(0);
			try
			{
				using (GameStart game = new GameStart(server))
				{
					Open(game, "inventory_screen", pd => { pd.loot = 1000; pd.premiumCurrency = 100; IPlayerData.isMissionCacheOpen = false; });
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

					game.Host.Run("click InventoryGrid/" + item);
					int level = bought.level;
					int coins = pd.loot;
					game.Host.Run("click upgrade_button");
					Assert.Equal((int)CommonInventoryManager.InventoryStates.UpgradingOwned, bought.state);
					Assert.True(coins > pd.loot);
					Assert.Contains("Finish now", game.Host.Labels());
					game.Host.Run("click skip_button");
					game.Host.Run("frames 2");
					Assert.Equal(level + GameLogicFunctions.GenerateItemUpgradeRankValue(gear, new CommonInventoryManager.ItemStatus { level = level, maxLevel = bought.maxLevel }), bought.level);
					Assert.Equal(99, pd.premiumCurrency);

					// dragged onto the character's slots and let go: worn, and what it replaces goes to the inventory
					string replaced = IPlayerData.inventory.Single(s => s.state == (int)CommonInventoryManager.InventoryStates.Equipped && s.name != item
						&& Rules.RulesManager.Instance().GetByName<Rules.Wargear>(s.name).slots[0].slot == gear.slots[0].slot).name;
					game.Host.Run("drag InventoryGrid/" + item + " EquipmentSlotsLeft");
					game.Host.Run("frames 1");
					Assert.Equal((int)CommonInventoryManager.InventoryStates.Equipped, bought.state);
					Assert.NotNull(GameManager.Instance.SessionData.InventoryPlayerObject.GetComponent<WargearManager>().EquipmentModule.GetEquipmentByName(item));
					Assert.NotNull(SceneLoader.Find("InventoryGrid/" + replaced));

					coins = pd.loot;
					game.Host.Run("click InventoryGrid/" + replaced);
					game.Host.Run("click buy_sell_button");
					Assert.True(game.RunUntil(() => game.Host.Labels().Contains("Scrap this item for coins?")));
					game.Host.Run("wait 1");
					game.Host.Run("click OkButton");
					Assert.DoesNotContain(IPlayerData.inventory, s => s.name == replaced);
					Assert.Equal(coins + GameLogicFunctions.GenerateItemSellPrice(6, Rules.RulesManager.Instance().GetByName<Rules.Wargear>(replaced)), pd.loot);

					// two rows of four come with the character; the third costs 25 gold a row owned
					game.Host.Run("click locked_row_3");
					Assert.True(game.RunUntil(() => game.Host.Labels().Contains("BUY ANOTHER INVENTORY ROW FOR 50 GOLD?")));
					game.Host.Run("wait 1");
					game.Host.Run("click OkButton");
					Assert.Equal(12, IPlayerData.maxInventorySize);
					Assert.Equal(49, pd.premiumCurrency);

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

					// the other category: gold, sold for cash, with no price while the app store has none
					game.Host.Run("click StoreCategory(Clone)#2");
					Assert.Contains("Price unavailable", game.Host.Labels());
				}
			}
			finally
			{
				Server.Stop();
			}
		}

		// Job 13: gold is a product of the app store; billing lists it but the purchase is not paid, so nothing is
		// given and no transaction is kept.
		[Fact]
		public void UnpaidCashPurchaseGivesNothing()
		{
			string server = Server.Start(0);
			GoogleIAB.TestOfferProduct("goldPack", "$0.99");
			try
			{
				Server.Accounts["f:alice"] = new Server.Account { SocialID = "f:alice", PID = "7", DateCreated = "2015-01-01 00:00:00", PlayerName = "Brother Alice" };
				using (GameStart game = new GameStart(server, "alice"))
				{
					Assert.True(game.RunUntil(() => OnlineManager.Instance.State == SocialWrapper.OnlineState.ONLINE));
					Open(game, "purchase_screen", pd => { });
					PlayerData pd = GameManager.Instance.SavedData.PersistentPlayerData;
					int gold = pd.premiumCurrency;
					Assert.True(InAppPurchaseUtility.Instance.isLoaded);
					game.Host.Run("click StoreCategory(Clone)#2");
					Assert.Contains("$0.99", game.Host.Labels());

					game.Host.Run("click 0_goldPack/BUY_BUTTON");
					game.Host.Run("frames 2");
					Assert.Equal(gold, pd.premiumCurrency);
					Assert.False(SceneLoader.Find("LoadingIndicator").activeSelf);
					Assert.Empty(GameManager.Instance.SavedData.StoredTransactionData.storedTransactions);
				}
			}
			finally
			{
				GoogleIAB.TestReset();
				Server.Stop();
			}
		}

		// Job 12: a locked character is bought with gold and becomes the current one; an owned one is picked again.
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
