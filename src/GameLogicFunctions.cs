using System;
using System.Collections.Generic;
using Rules;
using TalviNia;
using UnityEngine;

/// <summary>
/// The economy: item levels, prices and upgrade times worked out from the wargear data, and
/// currencies checked, spent and given from the persistent player data. Costs and rewards travel
/// as KeyValueData pairs keyed "Currency", "PremiumCurrency" and "PvPCurrency", as in the rules
/// data, with the amount as the value.
/// </summary>
public static class GameLogicFunctions
{
	public enum CostFailType
	{
		NotEnoughCurrency,
		NotEnoughPremiumCurrency,
		NotEnoughPvPCurrency,
	}

	public const string CURRENCY_KEY = "Currency";
	public const string PREMIUM_CURRENCY_KEY = "PremiumCurrency";
	public const string PVP_CURRENCY_KEY = "PvPCurrency";

	// Item levels count from 6, the level of a new character.
	private const int BASE_ITEM_LEVEL = 6;
	// Each level above the base adds this share of the base price or time.
	private const float LEVEL_PRICE_STEP = 0.1f;
	// Each rarity step above common adds this share of the level as upgrade room.
	private const float RARITY_UPGRADE_ROOM = 0.25f;

	#region Item levels and prices

	/// <summary>
	/// Rolls an item level around the given level: one below, equal or one above.
	/// </summary>
	public static int GenerateItemLevel(int level)
	{
		return Mathf.Max(1, level + UnityEngine.Random.Range(-1, 2));
	}

	/// <summary>
	/// Common items (rarity 1) cannot be upgraded; each rarity above adds a quarter of the level.
	/// </summary>
	public static int GenerateItemMaxLevel(int level, int itemLevel, int rarity)
	{
		return itemLevel + (int)(level * RARITY_UPGRADE_ROOM * Mathf.Max(0, rarity - 1));
	}

	/// <summary>
	/// The levels one upgrade adds: half the rarity rounded up, never past the item's max level.
	/// </summary>
	public static int GenerateItemUpgradeRankValue(Wargear item, CommonInventoryManager.ItemStatus itemStatus)
	{
		int rank = (Mathf.Max(1, item.rarity) + 1) / 2;
		return Mathf.Max(0, Mathf.Min(rank, itemStatus.maxLevel - itemStatus.level));
	}

	public static int GenerateItemPrice(int level, Wargear item, GameConst.CurrencyEnum currencyType)
	{
		switch (currencyType)
		{
			case GameConst.CurrencyEnum.PREMIUM_CURRENCY:
				return GenerateItemPremiumPrice(level, item);
			case GameConst.CurrencyEnum.FREE:
				return 0;
			default:
				return LevelScaled(item.lootprice, level);
		}
	}

	public static int GenerateItemPremiumPrice(int level, Wargear item)
	{
		return LevelScaled(item.premiumprice, level);
	}

	/// <summary>
	/// Items sell for their value, which grows by valueLevel for each level above the base.
	/// </summary>
	public static int GenerateItemSellPrice(int level, Wargear item)
	{
		return (int)(item.value + item.valueLevel * Mathf.Max(0, level - BASE_ITEM_LEVEL));
	}

	/// <summary>
	/// An upgrade costs half the standard price of the item at the level it reaches.
	/// </summary>
	public static int GenerateItemUpgradePrice(CommonInventoryManager.ItemStatus itemStatus, Wargear item)
	{
		int upgradedLevel = itemStatus.level + GenerateItemUpgradeRankValue(item, itemStatus);
		return LevelScaled(item.lootprice, upgradedLevel) / 2;
	}

	public static int GenerateUpgradePremiumPrice(int level, Wargear item)
	{
		return Mathf.Max(1, GenerateItemPremiumPrice(level, item) / 2);
	}

	/// <summary>
	/// Upgrade time in seconds: the item's delivery time, growing with its level.
	/// </summary>
	public static double GenerateUpgradeTime(int level, Wargear item)
	{
		return item.deliverytime * (1.0 + LEVEL_PRICE_STEP * Mathf.Max(0, level - BASE_ITEM_LEVEL));
	}

	/// <summary>
	/// Skipping the rest of an upgrade costs one premium unit per deliverNowTimePerPremiumUnit
	/// seconds left, rounded up.
	/// </summary>
	public static int GenerateItemUpgradeSkipPrice(int level, Wargear item, double secondsRemaining)
	{
		float secondsPerUnit = RulesManager.Instance().GetAllOfType<GameTuningData>()[0].gameplayData.deliverNowTimePerPremiumUnit;
		if (secondsPerUnit <= 0f)
		{
			return 1;
		}
		return Mathf.Max(1, (int)Math.Ceiling(secondsRemaining / secondsPerUnit));
	}

	private static int LevelScaled(int basePrice, int level)
	{
		return basePrice + (int)(basePrice * LEVEL_PRICE_STEP * Mathf.Max(0, level - BASE_ITEM_LEVEL));
	}

	#endregion

	#region Currency data

	public static void AppendCurrencyToKeyValueData(ref KeyValueData data, int amount)
	{
		data.Add(CURRENCY_KEY, amount.ToString());
	}

	public static void AppendPremiumCurrencyToKeyValueData(ref KeyValueData data, int amount)
	{
		data.Add(PREMIUM_CURRENCY_KEY, amount.ToString());
	}

	public static void AppendPvPCurrencyToKeyValueData(ref KeyValueData data, int amount)
	{
		data.Add(PVP_CURRENCY_KEY, amount.ToString());
	}

	/// <summary>
	/// A free item is written as zero standard currency, so the data always has an entry.
	/// </summary>
	public static void AppendCurrencyByTypeToKeyValueData(ref KeyValueData data, GameConst.CurrencyEnum currencyType, int amount)
	{
		switch (currencyType)
		{
			case GameConst.CurrencyEnum.PREMIUM_CURRENCY:
				AppendPremiumCurrencyToKeyValueData(ref data, amount);
				break;
			case GameConst.CurrencyEnum.PVP_CURRENCY:
				AppendPvPCurrencyToKeyValueData(ref data, amount);
				break;
			case GameConst.CurrencyEnum.FREE:
				AppendCurrencyToKeyValueData(ref data, 0);
				break;
			default:
				AppendCurrencyToKeyValueData(ref data, amount);
				break;
		}
	}

	/// <summary>
	/// Totals of each currency in the data; other keys are ignored.
	/// </summary>
	private static void SumCurrencies(KeyValueData data, out int currency, out int premium, out int pvp)
	{
		currency = 0;
		premium = 0;
		pvp = 0;
		foreach (KeyValue pair in data)
		{
			int amount = (int)Convert.ToDouble(pair.value, System.Globalization.CultureInfo.InvariantCulture);
			if (pair.key == CURRENCY_KEY)
			{
				currency += amount;
			}
			else if (pair.key == PREMIUM_CURRENCY_KEY)
			{
				premium += amount;
			}
			else if (pair.key == PVP_CURRENCY_KEY)
			{
				pvp += amount;
			}
		}
	}

	#endregion

	#region Spending and giving

	/// <summary>
	/// True when the player holds enough of every currency the costs name; otherwise failures
	/// lists each currency that falls short.
	/// </summary>
	public static bool CostCheck(KeyValueData costs, out List<CostFailType> failures)
	{
		failures = new List<CostFailType>();
		int currency, premium, pvp;
		SumCurrencies(costs, out currency, out premium, out pvp);

		PlayerData pd = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData;
		if (currency > pd.loot)
		{
			failures.Add(CostFailType.NotEnoughCurrency);
		}
		if (premium > pd.premiumCurrency)
		{
			failures.Add(CostFailType.NotEnoughPremiumCurrency);
		}
		if (pvp > pd.pvpCurrency)
		{
			failures.Add(CostFailType.NotEnoughPvPCurrency);
		}
		return failures.Count == 0;
	}

	/// <summary>
	/// Takes the costs from the player and reports what was spent to the server.
	/// </summary>
	public static void ApplyCosts(KeyValueData costs)
	{
		int currency, premium, pvp;
		SumCurrencies(costs, out currency, out premium, out pvp);

		PlayerData pd = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData;
		pd.loot -= currency;
		pd.premiumCurrency -= premium;
		pd.pvpCurrency -= pvp;

		ReportBalances(premium, currency, pvp);
	}

	/// <summary>
	/// Adds the currencies to the player. Currency the server already knows of (a validated
	/// purchase) is given with reportToServer false.
	/// </summary>
	public static void GiveCurrency(KeyValueData rewards, bool reportToServer)
	{
		int currency, premium, pvp;
		SumCurrencies(rewards, out currency, out premium, out pvp);

		PlayerData pd = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData;
		pd.loot += currency;
		pd.premiumCurrency += premium;
		pd.pvpCurrency += pvp;

		if (reportToServer)
		{
			ReportBalances(0, 0, 0);
		}
	}

	/// <summary>
	/// Sets the balances of the currencies the data names, e.g. a new player's starting purse.
	/// </summary>
	public static void OverrideCurrency(KeyValueData balances)
	{
		PlayerData pd = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData;
		foreach (KeyValue pair in balances)
		{
			int amount = Convert.ToInt32(pair.value);
			if (pair.key == CURRENCY_KEY)
			{
				pd.loot = amount;
			}
			else if (pair.key == PREMIUM_CURRENCY_KEY)
			{
				pd.premiumCurrency = amount;
			}
			else if (pair.key == PVP_CURRENCY_KEY)
			{
				pd.pvpCurrency = amount;
			}
		}
	}

	/// <summary>
	/// Gives the currency earned in the last level.
	/// </summary>
	public static void AssignCurrency(bool reportToServer)
	{
		KeyValueData earned = new KeyValueData("mission", "reward");
		AppendCurrencyToKeyValueData(ref earned, Singleton<GameManager>.Instance.SessionData.levelResultsData.levelRewardCurrency);
		GiveCurrency(earned, reportToServer);
	}

	/// <summary>
	/// One popup for each currency the player was short of.
	/// </summary>
	public static void ApplyCostFailPopups(List<CostFailType> failures)
	{
		foreach (CostFailType failure in failures)
		{
			string locId = "costFail" + failure.ToString();
			PopupManager.PopupInfo info = new PopupManager.PopupInfo("notificationPopup", LocManager.Instance.GetLocString(locId + "Title"), LocManager.Instance.GetLocString(locId + "Desc"), string.Empty,
				2, 2, false, false, false, -1.0f, -1.0f, string.Empty, locId + "Title", PopupManager.ButtonsEnabled.CLOSE);
			PopupManager.Instance.RequestPopup(info);
		}
	}

	private static void ReportBalances(int premiumSpent, int currencySpent, int pvpSpent)
	{
		if (CarnageOnlineManager.FRSInstance != null && CarnageOnlineManager.FRSInstance.ServerConnected())
		{
			PlayerData pd = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData;
			CarnageOnlineManager.FRSInstance.SpendResources(premiumSpent, pd.premiumCurrency, currencySpent, pd.loot, pvpSpent, pd.pvpCurrency, SpendCallback);
		}
	}

	/// <summary>
	/// The server keeps the balances it was sent; a failed report leaves them for the next one.
	/// </summary>
	public static void SpendCallback(object response, int error)
	{
		if (error != WWWCallHelper.ERR_NONE)
		{
			Debug.LogWarning("[GameLogicFunctions] Currency balances not stored on the server, error " + error);
		}
	}

	#endregion
}
