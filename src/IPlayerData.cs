/*
 * Static properties that read and write the current character's entry in the persistent player
 * data held by the GameManager's saved data. Each access fetches that data afresh through PD, so
 * it always reflects whatever saved data is loaded at the time. Every per-character property looks
 * up characterDataDict by currentCharacterName, so all of them need that name to have an entry.
 * Setters change the entry in memory only; persisting it needs a separate save call, as
 * MissionGoals makes after collecting a reward.
 */
using System.Collections.Generic;
using TalviNia;

/// <summary>
/// Wrapper around PlayerData.cs. Wrapper is a basic forwarding function.
/// </summary>
public class IPlayerData
{
	/// <summary>
	/// Nothing is cached, so replacing the saved data object or switching character takes effect on
	/// the next property access.
	/// </summary>
	private static PlayerData PD {
		get
		{
			return Singleton<GameManager>.Instance.SavedData.PersistentPlayerData;
		}
	}
	
	#region Wrapper Functions
	/// <summary>
	/// This name is the dictionary key for every per-character property below. None of them handle
	/// a missing key themselves.
	/// </summary>
	public static string characterName { get { return PD.currentCharacterName; } }
	/// <summary>
	/// Counts every stored character, not only the current one.
	/// </summary>
	public static int characterCount { get { return PD.characterDataDict.Count; } }
	/// <summary>
	/// The setter writes into the current character's entry only; other characters' guild fields
	/// are untouched.
	/// </summary>
	public static string guildGuid { get { return PD.characterDataDict[characterName].cdGuildGUID; } set { PD.characterDataDict[characterName].cdGuildGUID = value; } }
	public static string guildName { get { return PD.characterDataDict[characterName].cdGuildName; } set { PD.characterDataDict[characterName].cdGuildName = value; } }
	public static int guildStatus { get { return PD.characterDataDict[characterName].cdGuildStatus; } set { PD.characterDataDict[characterName].cdGuildStatus = value; } }
    public static int guildLevel { get { return PD.characterDataDict[characterName].cdGuildLevel; } set { PD.characterDataDict[characterName].cdGuildLevel = value; } }
    public static int guildSymbolID { get { return PD.characterDataDict[characterName].cdGuildSymbolID; } set { PD.characterDataDict[characterName].cdGuildSymbolID = value; } }
    public static int guildRegionID { get { return PD.characterDataDict[characterName].cdGuildRegionID; } set { PD.characterDataDict[characterName].cdGuildRegionID = value; } }
    public static int maxInventorySize { get { return PD.characterDataDict[characterName].cdMaxInventorySize; } set { PD.characterDataDict[characterName].cdMaxInventorySize = value; } }

	public static int level { get { return PD.characterDataDict[characterName].cdLevel; } set { PD.characterDataDict[characterName].cdLevel = value; } }
    public static float exp { get { return PD.characterDataDict[characterName].cdExp; } set { PD.characterDataDict[characterName].cdExp = value; } }
    public static float maxHealthPoints { get { return PD.characterDataDict[characterName].cdMaxHealthPoints; } set { PD.characterDataDict[characterName].cdMaxHealthPoints = value; } }

    public static int currentCampaignFloor { get { return PD.characterDataDict[characterName].cdCurrentCampaignFloor; } set { PD.characterDataDict[characterName].cdCurrentCampaignFloor = value; } }
    /// <summary>
    /// Maps to the current character's entry, so after a character switch the same property returns
    /// another character's dictionary.
    /// </summary>
    public static Dictionary<int, int> lastLevelShownID { get { return PD.characterDataDict[characterName].cdLastLevelShownID; } set { PD.characterDataDict[characterName].cdLastLevelShownID = value; } }
    public static List<CommonInventoryManager.ItemStatus> inventory { get { return (PD.characterDataDict[characterName].cdInventory); } set { (PD.characterDataDict[characterName].cdInventory) = value; } }
    /// <summary>
    /// Keyed by campaign node id. MissionGoals checks ContainsKey before indexing, and it marks a
    /// reward as collected on the LevelResultsStats stored here.
    /// </summary>
    public static Dictionary<int, LevelResultsStats> LevelResults { get { return PD.characterDataDict[characterName].cdLevelResults; } set { PD.characterDataDict[characterName].cdLevelResults = value; } }
    public static HashSet<int> starRewardsCollected { get { return PD.characterDataDict[characterName].starRewardsCollected; } set { PD.characterDataDict[characterName].starRewardsCollected = value; } }

    public static List<string> cachedStarRewardWargear { get { return PD.characterDataDict[characterName].cachedStarRewardWargear; } set { PD.characterDataDict[characterName].cachedStarRewardWargear = value; } }
    public static List<Rules.ComplexLootResult> cachedStarRewardComplex { get { return PD.characterDataDict[characterName].cachedStarRewardComplex; } set { PD.characterDataDict[characterName].cachedStarRewardComplex = value; } }

    /// <summary>
    /// Read and written separately from missionCacheType; nothing here keeps the two in step.
    /// </summary>
    public static bool isMissionCacheOpen { get { return PD.characterDataDict[characterName].cdIsMissionCacheOpen; } set { PD.characterDataDict[characterName].cdIsMissionCacheOpen = value; } }
    public static SupplyCache.SupplyCacheType missionCacheType { get { return PD.characterDataDict[characterName].cdMissionCacheType; } set { PD.characterDataDict[characterName].cdMissionCacheType = value; } }
	#endregion

}
