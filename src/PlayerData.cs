/*
 * Holds the player's save state (currencies, purchases, boosts, rested-XP timing, and a
 * per-character record of level, inventory, guild and campaign results) and builds it either from
 * defaults or from a loosely typed dictionary tree. A new profile goes through
 * PopulateWithDefaultData, which adds and selects a character and generates armoury stock. A saved
 * profile goes through OnLoadPersistentData, which checks the version and then rebuilds the
 * collections entry by entry. Store, armoury and supply-cache stock comes from rules loot tables
 * through the Generate methods, which feed item names to GenerateStoreItemsInternal and switch
 * GameManager's inventory player to the target character, switching back to currentCharacterName
 * afterwards. currentCharacterName is the shared key into characterDataDict and the per-character
 * item and cache dictionaries.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using JsonFx.Json;

using TalviNia;
using static TalviNia.PersistenceManager;

public class PlayerData : IPersistentDataObject
{
	/// <summary>
	/// Stamps a fresh object with the current data version, so a default instance already matches
	/// the exact version check that OnLoadPersistentData applies to saved data.
	/// </summary>
	public PlayerData()
	{
		versionNumber = DataObjectVersions.PlayerDataVersion;
	}
	
	/// <summary>
	/// Per-character save record, stored in characterDataDict under the character's name. Fields
	/// missing from a save keep the initial values shown here, such as the empty guild strings and
	/// the guild status of -2.
	/// </summary>
	public class CharacterData
	{
		public int cdMaxInventorySize;
		public int cdLevel;
		public float cdExp;
		public float cdMaxHealthPoints;
		public int cdCurrentCampaignFloor;		//NODE 0 => 1
		/// <summary>
		/// On load, the string keys of the saved object are parsed as ints, and keys that are not
		/// numeric are dropped.
		/// </summary>
		public Dictionary<int,int> cdLastLevelShownID = new Dictionary<int,int>();
		public int cdGuildLevel;
		public int cdGuildSymbolID;
		public int cdGuildRegionID;
		public List<CommonInventoryManager.ItemStatus> cdInventory;
		public Dictionary<int,LevelResultsStats> cdLevelResults;					// LevelResultsStats are all the stats we need, per level
		public string	cdGuildGUID				= string.Empty;		//keep this just to make it easier to do a diff of the server data
		public string	cdGuildName				= string.Empty;
		public int		cdGuildStatus			= -2;

		public HashSet<int> starRewardsCollected = new HashSet<int>();
		public List<string> cachedStarRewardWargear = new List<string>();
		public List<Rules.ComplexLootResult> cachedStarRewardComplex = new List<Rules.ComplexLootResult>();
		
		public bool cdIsMissionCacheOpen = true;
		public SupplyCache.SupplyCacheType cdMissionCacheType;
	}
	
	/// <summary>
	/// Stock entry shared by the store, armoury, supply-cache and reward collections. The
	/// constructor always starts it as Purchaseable and not new, and the code that fills each
	/// collection then overwrites itemState, and for generated stock isNew.
	/// </summary>
	public class StoreItem
	{ 
		public StoreItem(string item_name, int item_start_level, int item_level, int item_max_level, int sub_upgrades, int item_currency_type)
		{
			itemName = item_name;
			startLevel = item_start_level;
			itemLevel = item_level;
			maxLevel = item_max_level;
			subUpgrades = sub_upgrades;
			curType = item_currency_type;
			isNew = false;
			itemState = CommonInventoryManager.InventoryStates.Purchaseable;
		}

		public string itemName;
		public int itemLevel;
		public int maxLevel;
		public int startLevel;
		public int subUpgrades;
		public int curType;
		public bool isNew;
		public CommonInventoryManager.InventoryStates itemState;
	}
	
    /// <summary>
    /// Compared for exact float equality with DataObjectVersions.PlayerDataVersion on load, so any
    /// other stored value is rejected with OldVersionException.
    /// </summary>
    public float versionNumber = 1.0f;
    public int sessionNumber = 1;
    public DateTime accountCreationDate = DateTime.Now;
    public Dictionary<string, int> boosts = new Dictionary<string, int>();
    public Dictionary<string, CommonInventoryManager.Purchases> playerPurchases = new Dictionary<string, CommonInventoryManager.Purchases>();
    public int totalDays = 16116; //Earliest/Smallest timestamp from the server
	public List<int> dailyChallengeCodes = new List<int>();
	public List<int> weeklyChallengeCodes = new List<int>();
    public List<string> marketingRedemptionCodes = new List<string>();
	
	public int		purchaseNumber;					//increment by one for each purchase made
	
	public Dictionary<string, CharacterData> characterDataDict = new Dictionary<string, CharacterData>();
	
	public string playerName = string.Empty;
	public string socialID = string.Empty;
	
	public bool dirty = false;

	//ultra-marine specific data
	public int pvpCurrency;					//get from server
	public int premiumCurrency;				//get from server

    public int loot; //get from server

	public Dictionary<string, List<SupplyCache>> supplyCaches = new Dictionary<string, List<SupplyCache>>();
	public Dictionary<string, List<StoreItem>> supplyCacheItems = new Dictionary<string, List<StoreItem>>();
	public Dictionary<string, List<StoreItem>> rewardItems = new Dictionary<string, List<StoreItem>>();
	/// <summary>
	/// Both stay null until they are loaded or generated. GenerateStoreItems creates storeItems on
	/// demand, while GenerateArmoryItems always replaces armouryItems with a new dictionary.
	/// </summary>
	public Dictionary<string, List<StoreItem>> storeItems;
	public Dictionary<string, List<StoreItem>> armouryItems;
	/// <summary>
	/// Scratch list for the weighted free-item draw in GenerateSupplyCacheItems. It is filled and
	/// then cleared inside one call, so it is empty between calls.
	/// </summary>
	private List<int> supplyRandomWeights = new List<int>();
	
	public int numSecondaryAttackResources;
	public bool completedTutorial;
	
	// Rested XP
	public DateTime lastLevelExitTime;				// Time at which the previous level exited
	public float accumulatedRestXP;					// Accumulated XP
	public DateTime lastTicketArrival;
	public int lastViewedGearTier;					// Last viewed item for notification and sorting purposes
    public int saveNumber;						//increment by one each time we save the game

    // Local notifications
    public string localNotifications;

	// Other data not persisted to disk
	public bool SavedDataExists = false;
	/// <summary>
	/// Key into characterDataDict and the per-character dictionaries. It is set only by
	/// SwitchCurrentCharacter, to a name already in characterDataDict, or read back from a save.
	/// </summary>
	public string currentCharacterName;				// Selected character
	
	/// <summary>
	/// The current character's rank, counted from 0 at the starting level of 6.
	/// </summary>
	public int playerRank
	{
		get
		{
			CharacterData character;
			// For example, cdLevel 9 gives rank 3. A null or unknown current name gives 0, the
			// same as a level-6 character.
			return (currentCharacterName != null && characterDataDict.TryGetValue(currentCharacterName, out character)) ? character.cdLevel - 6 : 0;
		}
	}

	public float ReturnBestGearRating()
	{
		float bestGear = 0;
		
		return bestGear;
	}

    public void AddDefaultBoosts()
    {
    }

	/// <summary>
	/// Resets this object to a new-player state for one character and selects that character.
	/// Boosts, purchases for that character, rested XP, tutorial state and the account creation
	/// date are all reset, and armoury stock is regenerated for every character already in the
	/// dictionary.
	/// </summary>
	public void PopulateWithDefaultData(string characterRace = "ultraMarine")
	{
        // Collects the starting amounts (0 PvP, 50 premium, 140 standard) into one key/value set,
        // which OverrideCurrency applies only after the character exists.
        Rules.KeyValueData defaultCurrencies = new Rules.KeyValueData("mission", "reward");
        GameLogicFunctions.AppendPvPCurrencyToKeyValueData(ref defaultCurrencies, 0);
        GameLogicFunctions.AppendPremiumCurrencyToKeyValueData(ref defaultCurrencies, 50);
        GameLogicFunctions.AppendCurrencyToKeyValueData(ref defaultCurrencies, 140);

        List<Rules.GameTuningData> tempGTD = Rules.RulesManager.Instance().GetAllOfType<Rules.GameTuningData>();

        // Add new player purchase debug override
        CommonInventoryManager.Purchases tempPurchase = new CommonInventoryManager.Purchases(1);

		// An existing purchase record for this character is overwritten rather than merged.
		if(playerPurchases.ContainsKey(characterRace))
		{
			playerPurchases[characterRace] = tempPurchase;
		}
        else
        {
            playerPurchases.Add(characterRace, tempPurchase);
        }

        // The four boost keys are recreated at 0, so repeated calls never hit Dictionary.Add's
        // duplicate-key exception.
        boosts.Clear();
        boosts.Add("g", 0);
        boosts.Add("r", 0);
        boosts.Add("hp", 0);
        boosts.Add("rxp", 0);
		
        numSecondaryAttackResources = 0;
        completedTutorial = false;
		
        lastLevelExitTime = DateTime.Now;
        accumulatedRestXP = 0.0f;

		// Order matters: SwitchCurrentCharacter ignores names not in characterDataDict, so the
		// character must be added first.
		AddNewCharacter(characterRace);
		SwitchCurrentCharacter(characterRace);

		GameLogicFunctions.OverrideCurrency(defaultCurrencies);

        AddDefaultBoosts();

        lastViewedGearTier = 0;

        versionNumber = DataObjectVersions.PlayerDataVersion;
        this.lastTicketArrival = DateTime.Now;
		
		// These two writes go through GameManager's saved player data and index it by
		// characterRace, so the character must already be present there.
		Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.characterDataDict[characterRace].cdIsMissionCacheOpen = true;
		Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.characterDataDict[characterRace].cdMissionCacheType = SupplyCache.SupplyCacheType.mission;
		
        // Runs after the character is added, because armoury stock is generated only for names in
        // characterDataDict.
        GenerateArmoryItems();

        purchaseNumber = 0;
        accountCreationDate = DateTime.Now;

    }

    /// <summary>
    /// Rebuilds state from a parsed save. Non-dictionary or null data leaves the defaults in place.
    /// A dictionary without versionNumber, or with a different version, throws OldVersionException.
    /// Top-level collections present in the save replace the current ones, and absent optional keys
    /// leave existing values untouched.
    /// </summary>
    public void OnLoadPersistentData(object data, int version)
    {
        Dictionary<string, object> dataDictionary = data as Dictionary<string, object>;
        if (dataDictionary != null)
        {
            if (dataDictionary.ContainsKey("versionNumber"))
            {
                versionNumber = Convert.ToSingle(dataDictionary["versionNumber"]);
                if (versionNumber != DataObjectVersions.PlayerDataVersion)
                {
                    throw new OldVersionException(versionNumber, DataObjectVersions.PlayerDataVersion);
                }
                
                SavedDataExists = true;
                
                // From here, sessionNumber, purchaseNumber, accountCreationDate, the three
                // currencies and totalDays are read without a ContainsKey check, as are
                // lastTicketArrival, lastViewedGearTier and saveNumber at the end. A save missing
                // any of them throws KeyNotFoundException.
                sessionNumber = Convert.ToInt32(dataDictionary["sessionNumber"]);
                // Each successful load counts as a new session: a saved value of 4 becomes 5.
                ++sessionNumber;

                purchaseNumber = Convert.ToInt32(dataDictionary["purchaseNumber"]);
                
                DateTime tempTime;
                // TryParse leaves DateTime.MinValue in tempTime when the text does not parse, so
                // an unreadable date loads as the minimum date rather than throwing.
                DateTime.TryParse(Convert.ToString(dataDictionary["accountCreationDate"]), out tempTime);
                accountCreationDate = tempTime;

				pvpCurrency = Convert.ToInt32(dataDictionary["pvpCurrency"]);
				premiumCurrency = Convert.ToInt32(dataDictionary["premiumCurrency"]);
				loot = Convert.ToInt32(dataDictionary["loot"]);

                totalDays = Convert.ToInt32(dataDictionary["totalDays"]);
				
				if (dataDictionary.ContainsKey ("characterDataDict"))
				{
					Dictionary<string, object> tempDataDictionary = dataDictionary["characterDataDict"] as Dictionary<string, object>;
					
					// Replaced only when the key exists. Characters are then rebuilt one by one,
					// and Add throws if the save somehow repeats a name.
					characterDataDict = new Dictionary<string, CharacterData>();
					
					foreach (KeyValuePair<string, object> characterIdentifier in tempDataDictionary)
					{
						CharacterData tempCD = new CharacterData();
						Dictionary<string, object> characterEntry = characterIdentifier.Value as Dictionary<string, object>;
						
						tempCD.cdMaxInventorySize = (int)characterEntry["cdMaxInventorySize"];
						tempCD.cdLevel = (int)characterEntry["cdLevel"];
						tempCD.cdExp = (float)Convert.ToDouble(characterEntry["cdExp"]);
						tempCD.cdMaxHealthPoints = (float)Convert.ToDouble(characterEntry["cdMaxHealthPoints"]);
						tempCD.cdCurrentCampaignFloor = (int)characterEntry["cdCurrentCampaignFloor"];
						
						tempCD.cdLastLevelShownID = new Dictionary<int,int>();
						
						Dictionary<string, object> characterSpecificLastLevelShown = characterEntry["cdLastLevelShownID"] as Dictionary<string, object>;
						if(characterSpecificLastLevelShown != null)
						{
						    foreach (KeyValuePair<string, object> idEntry in characterSpecificLastLevelShown)
						    {
						        int key;
						        if (int.TryParse(idEntry.Key, out key))
						        {
							        int value = Convert.ToInt32(idEntry.Value);
							        tempCD.cdLastLevelShownID.Add(key, value);
						        }
						    }
						}
						
						// The inventory always starts empty and is refilled only from the saved
						// cdInventory array below.
						tempCD.cdInventory = new List<CommonInventoryManager.ItemStatus>();


						// Guild
						if ( characterEntry.ContainsKey("cdGuildGUID") ) {
							tempCD.cdGuildGUID		= Convert.ToString( characterEntry["cdGuildGUID"] );
						}
						if ( characterEntry.ContainsKey("cdGuildName") ) {
							tempCD.cdGuildName		= Convert.ToString( characterEntry["cdGuildName"] );
						}
						if ( characterEntry.ContainsKey("cdGuildStatus") ) {
							tempCD.cdGuildStatus	= Convert.ToInt32(characterEntry["cdGuildStatus"]);
						}
						if ( characterEntry.ContainsKey("cdGuildLevel") ) {
							tempCD.cdGuildLevel	= Convert.ToInt32(characterEntry["cdGuildLevel"]);
						}
						if ( characterEntry.ContainsKey("cdGuildSymbolID") ) {
							tempCD.cdGuildSymbolID	= Convert.ToInt32(characterEntry["cdGuildSymbolID"]);
						}
						if ( characterEntry.ContainsKey("cdGuildRegionID") ) {
							tempCD.cdGuildRegionID	= Convert.ToInt32(characterEntry["cdGuildRegionID"]);
						}
						
						
						
						object[] wargearEntries = characterEntry["cdInventory"] as object[];
						
						// Deduplicate inventory items, prefering purchased to debug, and removing an item if there is only a debug one
						HashSet<string> processedWargear = new HashSet<string>();
						// Keeps at most one entry per item name. The first entry with a name is
						// always added. A later entry with the same name replaces it only when its
						// state is Wargear or DebugWargear, and any other later duplicate is
						// dropped. For example, a DebugWargear bolter followed by a Wargear bolter
						// leaves only the Wargear one, moved to the end of the list.
						foreach (object wargearItem in wargearEntries)
						{
							Dictionary<string, object> wargearItemStatus = wargearItem as Dictionary<string, object>;
							
							string wargearName = Convert.ToString(wargearItemStatus["name"]);
							int itemState = Convert.ToInt32(wargearItemStatus["state"]);

							if(!processedWargear.Contains(wargearName) || (itemState == (int)CommonInventoryManager.InventoryStates.Wargear) || (itemState == (int)CommonInventoryManager.InventoryStates.DebugWargear))
							{
								if (!processedWargear.Contains(wargearName))
								{
									processedWargear.Add(wargearName);
								}
								else
								{
									// Because the set above allows at most one entry per name,
									// removing the first match removes the only earlier copy.
									for (int index = 0, count = tempCD.cdInventory.Count;  index < count; ++index)
									{
										if (tempCD.cdInventory[index].name == wargearName)
										{
											tempCD.cdInventory.RemoveAt(index);
											break;
										}
									}
								}

	                            CommonInventoryManager.ItemStatus itemStatus = new CommonInventoryManager.ItemStatus();
	                            itemStatus.name = wargearName;
								itemStatus.state = itemState;
								itemStatus.startLevel = Convert.ToInt32 (wargearItemStatus["startLevel"]);
	                            itemStatus.level = Convert.ToInt32(wargearItemStatus["level"]);
	                            itemStatus.maxLevel = Convert.ToInt32(wargearItemStatus["maxLevel"]);
								itemStatus.subUpgrades = Convert.ToInt32(wargearItemStatus["subUpgrades"]);
								itemStatus.currencyType = Convert.ToInt32(wargearItemStatus["currencyType"]);
	
								DateTime time;
								// As with the account date, an unparseable time becomes
								// DateTime.MinValue. The same local is reused for TimeEnd.
								DateTime.TryParse(Convert.ToString(wargearItemStatus["TimeStart"]), out time);
								itemStatus.TimeStart = time;
	
								DateTime.TryParse(Convert.ToString(wargearItemStatus["TimeEnd"]), out time);
								itemStatus.TimeEnd = time;
								
								itemStatus.uses = Convert.ToInt32(wargearItemStatus["uses"]);
								
								tempCD.cdInventory.Add(itemStatus);
							}
						}

						// The as-casts here make these three lists optional: a missing or
						// differently typed value leaves the set or list empty.
						int[] rewardsCollected = characterEntry["starRewardsCollected"] as int[];
						if(rewardsCollected != null)
						{
							for(int index = 0, count = rewardsCollected.Length; index < count; ++index)
							{
								tempCD.starRewardsCollected.Add(rewardsCollected[index]);
							}
						}
						
						string[] starRewardWargear = characterEntry["cachedStarRewardWargear"] as string[];
						if(starRewardWargear != null)
						{
							for(int index = 0, count = starRewardWargear.Length; index < count; ++index)
							{
								tempCD.cachedStarRewardWargear.Add(starRewardWargear[index]);
							}
						}
						
						object[] starRewardComplex = characterEntry["cachedStarRewardComplex"] as object[];
						if(starRewardComplex != null)
						{
							for(int index = 0, count = starRewardComplex.Length; index < count; ++index)
							{
								// Each saved element is an object whose values are arrays of
								// key/value pairs. All pairs from every property are flattened
								// into one KeyValueData, and the property names themselves are not
								// kept.
								Rules.ComplexLootResult complexResult = new Rules.ComplexLootResult();
								complexResult.rewards = new Rules.KeyValueData("loot", "type");

								Dictionary<string, object> complexRewards = starRewardComplex[index] as Dictionary<string, object>;
								foreach (KeyValuePair<string, object> complexEntry in complexRewards)
								{
									Dictionary<string, object>[] values = complexEntry.Value as Dictionary<string, object>[];
									for(int subIndex = 0, subCount = values.Length; subIndex < subCount; ++subIndex)
									{
										Rules.KeyValue keyValue = new Rules.KeyValue();

										Dictionary<string, object> subEntry = values[subIndex];
										keyValue.key = subEntry["key"] as string;
										keyValue.value = subEntry["value"] as string;

										complexResult.rewards.Add(keyValue);
									}
								}
								tempCD.cachedStarRewardComplex.Add(complexResult);
							}
						}
						
						tempCD.cdLevelResults = new Dictionary<int, LevelResultsStats>();
						Dictionary<string, object> campaignStats = characterEntry["cdLevelResults"] as Dictionary<string, object>;
						
						if(campaignStats != null)
						{
						    foreach(KeyValuePair<string, object> campaign in campaignStats)
						    {
						        double number;
						        
						        // Campaign ids are saved as text. They are parsed as double and
						        // then converted to int, so "3" becomes 3, and keys that do not
						        // parse are skipped.
						        if(double.TryParse (campaign.Key, out number))
						        {
						            Dictionary<string, object> campaignEntry = campaign.Value as Dictionary<string, object>;
						            int id = Convert.ToInt32 (number);
						            
						            // create temporary LevelResultsStats object
						            LevelResultsStats tempStats = new LevelResultsStats();
						            
						            // this originally failed because it was being treated as an int (it is a float on the server)
						            tempStats.versionNumber = (float)Convert.ToDouble(campaignEntry["versionNumber"]);
						            // versionNumber, skullsAwarded, campaignRewardCollected,
						            // levelShownOnMap and CompletedMissions are required for each
						            // parsed campaign entry. The dictionaries below are optional.
						            tempStats.skullsAwarded = Convert.ToInt32(campaignEntry["skullsAwarded"]);
						            tempStats.campaignRewardCollected = Convert.ToBoolean(campaignEntry["campaignRewardCollected"]);
						            tempStats.levelShownOnMap = Convert.ToBoolean(campaignEntry["levelShownOnMap"]);
						            
						            if(campaignEntry.ContainsKey("collectables"))
						            {
						                Dictionary<string, object> collectablesDict = campaignEntry["collectables"] as Dictionary<string, object>;
						                
						                tempStats.collectables = new Dictionary<string, bool>();
						                
    					                // pull out collectables
    					                foreach(KeyValuePair<string, object> collectables in collectablesDict)
    					                {
    						                tempStats.collectables.Add(collectables.Key, Convert.ToBoolean(collectables.Value));
    					                }
						            }

									// Challenge scores, stars, attempt counts and success counts
									// share one pattern: string keys parsed as mission ids,
									// non-numeric keys dropped, and values unboxed with (int), so
									// they must arrive as boxed ints.
									if(campaignEntry.ContainsKey ("challengeScores"))
									{
										Dictionary<string, object> challengeScoresDict = campaignEntry["challengeScores"] as Dictionary<string, object>;

										tempStats.challengeScores = new Dictionary<int, int>();

										// pull out scores
										foreach(KeyValuePair<string, object> scoreEntry in challengeScoresDict)
										{
											int missionID = -1;

											if(int.TryParse(scoreEntry.Key, out missionID))
											{
												tempStats.challengeScores.Add(missionID, (int)scoreEntry.Value);
											}
										}
									}

									if(campaignEntry.ContainsKey ("challengeStars"))
									{
										Dictionary<string, object> challengeStarDict = campaignEntry["challengeStars"] as Dictionary<string, object>;
										
										tempStats.challengeStars = new Dictionary<int, int>();
										
										// pull out stars
										foreach(KeyValuePair<string, object> starEntry in challengeStarDict)
										{
											int missionID = -1;
											
											if(int.TryParse(starEntry.Key, out missionID))
											{
												tempStats.challengeStars.Add(missionID, (int)starEntry.Value);
											}
										}
									}
									
									if(campaignEntry.ContainsKey("attemptCounts"))
									{
										Dictionary<string, object> attemptCountsDict = campaignEntry["attemptCounts"] as Dictionary<string, object>;
										
										tempStats.attemptCounts = new Dictionary<int, int>();
										
										// pull out attempt counts
										foreach(KeyValuePair<string, object> attemptEntry in attemptCountsDict)
										{
											int missionID = -1;
											
											if(int.TryParse(attemptEntry.Key, out missionID))
											{
												tempStats.attemptCounts.Add(missionID, (int)attemptEntry.Value);
											}
										}
									}

									if(campaignEntry.ContainsKey("successCounts"))
									{
										Dictionary<string, object> successCountsDict = campaignEntry["successCounts"] as Dictionary<string, object>;
										
										tempStats.successCounts = new Dictionary<int, int>();
										
										// pull out success counts
										foreach(KeyValuePair<string, object> unlockEntry in successCountsDict)
										{
											int missionID = -1;
											
											if(int.TryParse(unlockEntry.Key, out missionID))
											{
												tempStats.successCounts.Add(missionID, (int)unlockEntry.Value);
											}
										}
									}
									
						            object[] missionKeys = campaignEntry["CompletedMissions"] as object[];
						            
						            foreach(object missionKey in missionKeys)
						            {
						                // The as-cast turns any non-string mission key into a null
						                // entry.
						                tempStats.CompletedMissions.Add(missionKey as string);
						            }
						            
						            // enter stats into campaign results
						            int ID = Convert.ToInt32(number);
						            tempCD.cdLevelResults.Add(ID, tempStats);
						        }
						    }
						}
						
						if (characterEntry.ContainsKey("cdIsMissionCacheOpen"))
						{
							tempCD.cdIsMissionCacheOpen = Convert.ToBoolean(characterEntry["cdIsMissionCacheOpen"]);
						}
						if (characterEntry.ContainsKey("cdMissionCacheType"))
						{
							object cacheType = characterEntry["cdMissionCacheType"];
							// Only defined values are applied, so an unknown number keeps the
							// default type. Enum.Parse on the value's text accepts either the
							// numeric form or the member name.
							if (Enum.IsDefined(typeof(SupplyCache.SupplyCacheType), cacheType))
							{
								tempCD.cdMissionCacheType = (SupplyCache.SupplyCacheType)(int)Enum.Parse(typeof(SupplyCache.SupplyCacheType), cacheType.ToString());
							}
						}
						
						characterDataDict.Add(characterIdentifier.Key, tempCD);
					} // foreach characterEntry
				} // if (dataDictionary.ContainsKey ("characterDataDict"))
				if ( dataDictionary.ContainsKey("currentCharacterName") ) {
					currentCharacterName = dataDictionary["currentCharacterName"] as string;
				}
				if (dataDictionary.ContainsKey ("playerName"))
				{
					playerName = dataDictionary["playerName"] as string;
				}
		
				// Store stock keeps the Purchaseable state from the StoreItem constructor. The
				// armoury, supply-cache and reward blocks below rebuild the same shape but stamp
				// GuildLoot, SupplyCacheItem and RewardToClaim, and every loaded item starts with
				// isNew false.
				if (dataDictionary.ContainsKey ("storeItems"))
				{
					Dictionary<string, object> characterSpecificItemsDict = dataDictionary["storeItems"] as Dictionary<string, object>;
					if (characterSpecificItemsDict != null)
					{
						storeItems = new Dictionary<string, List<StoreItem>>();
						
						foreach (KeyValuePair<string, object> characterEntry in characterSpecificItemsDict)
						{
							
							object[] storeEntries = characterEntry.Value as object[];
							
							List<StoreItem> storeItemsList = new List<StoreItem>();
							
							foreach	(object storeEntry in storeEntries)
							{
								Dictionary<string, object> storeEntryItem = storeEntry as Dictionary<string, object>;
								
								string itemName = Convert.ToString(storeEntryItem["itemName"]);
								int startLevel = Convert.ToInt32 (storeEntryItem["startLevel"]);
								int itemLevel = Convert.ToInt32 (storeEntryItem["itemLevel"]);
								int maxLevel = Convert.ToInt32 (storeEntryItem["maxLevel"]);
								int subUpgrades = Convert.ToInt32(storeEntryItem["subUpgrades"]);
								int curType = Convert.ToInt32 (storeEntryItem["curType"]);
								
								storeItemsList.Add (new StoreItem(itemName, startLevel, itemLevel, maxLevel, subUpgrades, curType));
							}
							
							storeItems.Add (characterEntry.Key, storeItemsList);
						} // foreach characterEntry
					}
				}
				
				if (dataDictionary.ContainsKey ("armouryItems"))
				{
					Dictionary<string, object> characterSpecificItemsDict = dataDictionary["armouryItems"] as Dictionary<string, object>;
					if (characterSpecificItemsDict != null)
					{
						armouryItems = new Dictionary<string, List<StoreItem>>();
						
						foreach (KeyValuePair<string, object> characterEntry in characterSpecificItemsDict)
						{
							
							object[] storeEntries = characterEntry.Value as object[];
							
							List<StoreItem> armouryItemsList = new List<StoreItem>();
							
							foreach	(object storeEntry in storeEntries)
							{
								Dictionary<string, object> storeEntryItem = storeEntry as Dictionary<string, object>;
								
								string itemName = Convert.ToString(storeEntryItem["itemName"]);
								int startLevel = Convert.ToInt32 (storeEntryItem["startLevel"]);
								int itemLevel = Convert.ToInt32 (storeEntryItem["itemLevel"]);
								int maxLevel = Convert.ToInt32 (storeEntryItem["maxLevel"]);
								int subUpgrades = Convert.ToInt32(storeEntryItem["subUpgrades"]);
								int curType = Convert.ToInt32 (storeEntryItem["curType"]);
								
								StoreItem storeItem = new StoreItem(itemName, startLevel, itemLevel, maxLevel, subUpgrades, curType);
								storeItem.itemState = CommonInventoryManager.InventoryStates.GuildLoot;

								armouryItemsList.Add (storeItem);
							}

							armouryItems.Add(characterEntry.Key, armouryItemsList);
						} // foreach characterEntry
					}
				}
				
				if (dataDictionary.ContainsKey ("supplyCaches"))
				{
					Dictionary<string, object> characterSpecificItemsDict = dataDictionary["supplyCaches"] as Dictionary<string, object>;
					if (characterSpecificItemsDict != null)
					{
						supplyCaches = new Dictionary<string, List<SupplyCache>>();

						foreach (KeyValuePair<string, object> characterEntry in characterSpecificItemsDict)
						{
							
							object[] cacheEntries = characterEntry.Value as object[];

							List<SupplyCache> supplyCachesList = new List<SupplyCache>();

							foreach (object cacheEntry in cacheEntries)
							{
								Dictionary<string, object> cacheEntryItem = cacheEntry as Dictionary<string, object>;

								// A saved cache type that is not a defined enum value falls back
								// to crude.
								SupplyCache.SupplyCacheType cacheType = SupplyCache.SupplyCacheType.crude;
								int characterLevelWhenCacheIsObtained = 0;
								bool isSupplyCacheFromMission = false;
								
								object cacheTypeValue = cacheEntryItem["m_CacheType"];
								if( Enum.IsDefined(typeof(SupplyCache.SupplyCacheType), cacheTypeValue))
								{
									cacheType = (SupplyCache.SupplyCacheType)(int)Enum.Parse(typeof(SupplyCache.SupplyCacheType), cacheTypeValue.ToString ());
								}
								characterLevelWhenCacheIsObtained = Convert.ToInt32(cacheEntryItem["m_CharacterLevelWhenCacheIsObtained"]);
								isSupplyCacheFromMission = Convert.ToBoolean(cacheEntryItem["m_IsSupplyCacheFromMission"]);
							
								supplyCachesList.Add ( new SupplyCache(cacheType, characterLevelWhenCacheIsObtained, isSupplyCacheFromMission) );
							}
							
							supplyCaches.Add (characterEntry.Key, supplyCachesList);
						} // foreach characterEntry
					}
				}
				
				if (dataDictionary.ContainsKey ("supplyCacheItems"))
				{
					Dictionary<string, object> characterSpecificItemsDict = dataDictionary["supplyCacheItems"] as Dictionary<string, object>;
					
					if (characterSpecificItemsDict != null)
					{
						supplyCacheItems = new Dictionary<string, List<StoreItem>>();
						
						foreach (KeyValuePair<string, object> characterEntry in characterSpecificItemsDict)
						{
							
							object[] cacheEntries = characterEntry.Value as object[];
							
							List<StoreItem> supplyCachesList = new List<StoreItem>();
							
							foreach	(object cacheEntry in cacheEntries)
							{
								Dictionary<string, object> cacheEntryItem = cacheEntry as Dictionary<string, object>;
								
								string itemName = Convert.ToString(cacheEntryItem["itemName"]);
								int startLevel 	= Convert.ToInt32 (cacheEntryItem["startLevel"]);
								int itemLevel 	= Convert.ToInt32 (cacheEntryItem["itemLevel"]);
								int maxLevel 	= Convert.ToInt32 (cacheEntryItem["maxLevel"]);
								int subUpgrades = Convert.ToInt32(cacheEntryItem["subUpgrades"]);
								int curType 	= Convert.ToInt32 (cacheEntryItem["curType"]);
								
								StoreItem storeItem = new StoreItem(itemName, startLevel, itemLevel, maxLevel, subUpgrades, curType);
								storeItem.itemState = CommonInventoryManager.InventoryStates.SupplyCacheItem;

								supplyCachesList.Add (storeItem);
							}
							
							supplyCacheItems.Add (characterEntry.Key, supplyCachesList);
						} // foreach characterEntry
					}
				}

				if (dataDictionary.ContainsKey ("rewardItems"))
				{
					Dictionary<string, object> characterSpecificItemsDict = dataDictionary["rewardItems"] as Dictionary<string, object>;
					
					if (characterSpecificItemsDict != null)
					{
						rewardItems = new Dictionary<string, List<StoreItem>>();
						
						foreach (KeyValuePair<string, object> characterEntry in characterSpecificItemsDict)
						{
							
							object[] cacheEntries = characterEntry.Value as object[];
							
							List<StoreItem> supplyCachesList = new List<StoreItem>();
							
							foreach	(object cacheEntry in cacheEntries)
							{
								Dictionary<string, object> cacheEntryItem = cacheEntry as Dictionary<string, object>;
								
								string itemName = Convert.ToString(cacheEntryItem["itemName"]);
								int startLevel 	= Convert.ToInt32 (cacheEntryItem["startLevel"]);
								int itemLevel 	= Convert.ToInt32 (cacheEntryItem["itemLevel"]);
								int maxLevel 	= Convert.ToInt32 (cacheEntryItem["maxLevel"]);
								int subUpgrades = Convert.ToInt32(cacheEntryItem["subUpgrades"]);
								int curType 	= Convert.ToInt32 (cacheEntryItem["curType"]);
								
								StoreItem storeItem = new StoreItem(itemName, startLevel, itemLevel, maxLevel, subUpgrades, curType);
								storeItem.itemState = CommonInventoryManager.InventoryStates.RewardToClaim;
								
								supplyCachesList.Add (storeItem);
							}
							
							rewardItems.Add (characterEntry.Key, supplyCachesList);
						} // foreach characterEntry
					}
				}

                // A saved boosts object replaces the defaults wholesale, and each value must be a
                // boxed int for the (int) unboxing to succeed.
                if (dataDictionary.ContainsKey("boosts"))
                {
                    Dictionary<string, object> boostsDict = dataDictionary["boosts"] as Dictionary<string, object>;
                    boosts = new Dictionary<string, int>();

                    foreach (KeyValuePair<string, object> boostEntry in boostsDict)
                    {
                        boosts.Add(boostEntry.Key, (int)boostEntry.Value);
                    }
                }
				
				if (dataDictionary.ContainsKey("numSecondaryAttackResources"))
					numSecondaryAttackResources = (int)dataDictionary["numSecondaryAttackResources"];
				
				if (dataDictionary.ContainsKey("completedTutorial"))
					completedTutorial = (bool)dataDictionary["completedTutorial"];
				
				// The challenge and redemption lists are cleared before reading, so a save without
				// these keys loads with them empty rather than keeping earlier values.
				dailyChallengeCodes.Clear();
				if (dataDictionary.ContainsKey ("dailyChallengeCodes"))
				{
					int[] tempArray = dataDictionary["dailyChallengeCodes"] as int[];
					if(tempArray != null)
					{
						foreach(object item in tempArray)
						{
							int tempInt = Convert.ToInt32(item);
							dailyChallengeCodes.Add(tempInt);
						}
					}
				}
				
				weeklyChallengeCodes.Clear();
				if (dataDictionary.ContainsKey ("weeklyChallengeCodes"))
				{
					int[] tempArray = dataDictionary["weeklyChallengeCodes"] as int[];
					if(tempArray != null)
					{
						foreach(object item in tempArray)
						{
							int tempInt = Convert.ToInt32(item);
							weeklyChallengeCodes.Add(tempInt);
						}
					}
				}

                marketingRedemptionCodes.Clear();
                if (dataDictionary.ContainsKey("marketingRedemptionCodes"))
                {
                    object[] tempArray = dataDictionary["marketingRedemptionCodes"] as object[];
                    if (tempArray != null)
                    {
                        foreach (object item in tempArray)
                        {
                            // values are strings
                            marketingRedemptionCodes.Add(item as string);
                        }
                    }
                }

                if (dataDictionary.ContainsKey("lastLevelExitTime"))
                {
                    // Unlike the TryParse calls elsewhere, DateTime.Parse throws FormatException
                    // on unreadable text.
                    lastLevelExitTime = DateTime.Parse((string)dataDictionary["lastLevelExitTime"]);
                }

                if (dataDictionary.ContainsKey("accumulatedRestXP"))
                {
                    accumulatedRestXP = (float)Convert.ToDouble(dataDictionary["accumulatedRestXP"]);
                }

                // The whole purchase table is replaced, and each entry must carry a boxed-int
                // numberOfPurchases.
                if (dataDictionary.ContainsKey("playerPurchases"))
                {
                    Dictionary<string, object> playerPurchasesDict = dataDictionary["playerPurchases"] as Dictionary<string, object>;

                    playerPurchases = new Dictionary<string, CommonInventoryManager.Purchases>();
                    foreach (KeyValuePair<string, object> purchaseEntry in playerPurchasesDict)
                    {
                        Dictionary<string, object> purchaseNumEntry = purchaseEntry.Value as Dictionary<string, object>;

                        playerPurchases.Add(purchaseEntry.Key, new CommonInventoryManager.Purchases((int)purchaseNumEntry["numberOfPurchases"]));
                    }
                }
                if (dataDictionary.ContainsKey("localNotifications"))
                {
                    localNotifications = dataDictionary["localNotifications"] as string;
                }
				
                //Shouldn't need to overwrite boosts
                AddDefaultBoosts();
				
				// TryParse writes straight into the field, so an unreadable value sets
				// lastTicketArrival to DateTime.MinValue.
				DateTime.TryParse(Convert.ToString(dataDictionary["lastTicketArrival"]), out lastTicketArrival);
				lastViewedGearTier = Convert.ToInt32(dataDictionary["lastViewedGearTier"]);
				
				saveNumber = Convert.ToInt32(dataDictionary["saveNumber"]);
            }
            else
            {
                // We found the data in the persistence manager, but we couldn't read the version number.
                SavedDataExists = false;
                throw new OldVersionException(-1, DataObjectVersions.PlayerDataVersion);
            }
        }
        else
        {
            // There was nothing in the persistence manager; this is our default data object.
            SavedDataExists = false;
        }
    }

	/// <summary>
	/// Returns the rested XP owed since the last level exit, added to the stored accumulatedRestXP
	/// and capped at expRequired times maxRestXPPercent. With expRequired 1000, tick 60,
	/// xpGainedPerTick 0.01, an hour away gives 60 ticks of 10 XP = 600. A stored 1000 plus 600
	/// exceeds a 1.5 cap of 1500, so 1500 is returned. It reads GameManager's saved player data,
	/// not this instance.
	/// </summary>
	public float CalculateRestedXP(GameObject playerObject)
	{
        Rules.RestXPTuningData tempRestData = Rules.RulesManager.Instance().GetByName<Rules.GameTuningData>("GlobalTuningData", true).restXPTuningData;
        CombatData playerDataTemp = playerObject.GetComponent<CombatData>();

        // Whole seconds since the last exit. The fractional part is truncated by the int cast.
        int secondsBetweenLevels = (int)(DateTime.Now - Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.lastLevelExitTime).TotalSeconds;
        float tickCount = (float)secondsBetweenLevels / tempRestData.tick;

        float xpGainedPerTick = playerDataTemp.expRequired * tempRestData.xpGainedPerTick;

        float totalRestXP = tickCount * xpGainedPerTick;

        if (Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.accumulatedRestXP + totalRestXP > (playerDataTemp.expRequired * tempRestData.maxRestXPPercent))
        {
            //return max rest xp
            return playerDataTemp.expRequired * tempRestData.maxRestXPPercent;
        }
        else
        {
            //return calculated rest xp and added to what was saved from last session
            return Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.accumulatedRestXP + totalRestXP;
        }
    }

    /// <summary>
    /// The order is required: the XP is calculated from the old exit time first, and then the time
    /// is reset so the next calculation counts only time after now.
    /// </summary>
    public void GiveAcquiredRestedXP(GameObject playerObject)
    {
        //Add the rest XP to the player accumulated rest XP before it expires
        Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.accumulatedRestXP = CalculateRestedXP(playerObject);
		
		lastLevelExitTime = DateTime.Now;
    }
	
	/// <summary>
	/// Ignores names not in characterDataDict, leaving the selection unchanged. On a switch it
	/// resets mission difficulty to its 100% default when GameManager exists, and when online
	/// copies the character's guild GUID and status from the online user.
	/// </summary>
	public void SwitchCurrentCharacter(string newCharacterName)
	{
		if (characterDataDict.ContainsKey(newCharacterName))
		{
			currentCharacterName = newCharacterName;
            if (Singleton<GameManager>.Exists)
            {
                Singleton<GameManager>.Instance.SessionData.missionDifficultySetting = "100%";
                Singleton<GameManager>.Instance.SessionData.missionDifficultyMultiplier = 1.0f;
            }
			if(Singleton<OnlineManager>.Instance.State == SocialWrapper.OnlineState.ONLINE)
			{
				CarnageOnlineUser user = Singleton<OnlineManager>.Instance.User as CarnageOnlineUser;
				if(user.GuildByChapterName.ContainsKey(currentCharacterName))
				{
					IPlayerData.guildGuid   = user.GuildByChapterName[currentCharacterName];
					IPlayerData.guildStatus = user.GuildStatusByGUID[IPlayerData.guildGuid];
				}
			}
		}
	}
	
	/// <summary>
	/// Does nothing if the name already exists. Otherwise it builds a character at level 6 (plus
	/// the debug offset), with starting inventory and empty level results, and adds it without
	/// selecting it.
	/// </summary>
	public void AddNewCharacter(string name)
	{
		if (!characterDataDict.ContainsKey(name))
		{
			CharacterData tempCD = new CharacterData();
			if (Singleton<GameManager>.Instance.m_debug != null && Singleton<GameManager>.Instance.m_debug.newCharactersLevel > 0)
			{
				// With a debug newCharactersLevel of 3, the character starts at level 9.
				tempCD.cdLevel = 6 + Singleton<GameManager>.Instance.m_debug.newCharactersLevel;
			}
			else
			{
				tempCD.cdLevel = 6;
			}
			
			List<Rules.GameTuningData> tempGTD = Rules.RulesManager.Instance().GetAllOfType<Rules.GameTuningData>();
			
			// Takes the inventory size from the first tuning entry, so at least one GameTuningData
			// must be loaded.
			tempCD.cdMaxInventorySize = tempGTD[0].gameplayData.initialInventorySize;
			tempCD.cdInventory = new List<CommonInventoryManager.ItemStatus>();
			
			//Set up inventory
			Rules.Object tempRuleObject = Rules.RulesManager.Instance().GetByName<Rules.Object>(name, true);
			if (Singleton<GameManager>.Instance.m_debug != null && Singleton<GameManager>.Instance.m_debug.newCharactersGear.useDebugWargear)
			{
				for (int index = 0, count = Singleton<GameManager>.Instance.m_debug.newCharactersGear.listOfGear.Count; index < count; ++index)
				{
					DebugWargearEntry gearEntry = Singleton<GameManager>.Instance.m_debug.newCharactersGear.listOfGear[index];
					CommonInventoryManager.ItemStatus newItemStatus = new CommonInventoryManager.ItemStatus();
					Rules.Wargear tempWeaponObject = Rules.RulesManager.Instance().GetByName<Rules.Wargear>(gearEntry.type, true);
					
					newItemStatus.name = gearEntry.type;
					newItemStatus.state = (int)CommonInventoryManager.InventoryStates.Wargear;
					newItemStatus.TimeStart = DateTime.Now;
					newItemStatus.TimeEnd = DateTime.Now;
					newItemStatus.uses = 0;
					
					// Debug gear levels are offset by 6 like character levels. For level 4 with
					// rarity 5, level and startLevel are 10 and maxLevel is 4 + (int)(10 * 0.25 *
					// 4) = 14.
					newItemStatus.level = gearEntry.level + 6;
					newItemStatus.startLevel = newItemStatus.level;
					newItemStatus.maxLevel = gearEntry.level + (int)((gearEntry.level + 6) * 0.25f * (tempWeaponObject.rarity - 1));

					newItemStatus.subUpgrades = 0;
					newItemStatus.currencyType = (int)CommonInventoryManager.CurrencyTypes.Mission;
					
					tempCD.cdInventory.Add(newItemStatus);
				}
			}
			else
			{
				// Normal starting gear comes from the character's creation loot table, and each
				// item is set to the character's level for its start, current and maximum level.
				List<string> lootTemp = tempRuleObject.lootOnCreation.Execute(1, tempRuleObject, null);
				
				for (int index = 0, count = lootTemp.Count;  index < count; ++index)
				{
					string itemName = lootTemp[index];
					
					CommonInventoryManager.ItemStatus newItemStatus = new CommonInventoryManager.ItemStatus();
					newItemStatus.name = itemName;
					newItemStatus.state = (int)CommonInventoryManager.InventoryStates.Wargear;
					newItemStatus.TimeStart = DateTime.Now;
					newItemStatus.TimeEnd = DateTime.Now;
					newItemStatus.uses = 0;
					
					newItemStatus.startLevel = tempCD.cdLevel;
					newItemStatus.level = tempCD.cdLevel;
					newItemStatus.maxLevel = tempCD.cdLevel;
					newItemStatus.subUpgrades = 0;
					newItemStatus.currencyType = (int)CommonInventoryManager.CurrencyTypes.Mission;

					tempCD.cdInventory.Add(newItemStatus);
				}
			}
			
			//Build the level data
			tempCD.cdLevelResults = new Dictionary<int,LevelResultsStats>();
			// A level played without a node (the tutorial) reads its results under 0.
			tempCD.cdLevelResults.Add(0, new LevelResultsStats());
			string campaignName = Singleton<GameManager>.Instance.SessionData.selectedCampaign;
			if (String.IsNullOrEmpty(campaignName))
			{
				// With no selected campaign, the character is added with empty level results and
				// the campaign lookup below is skipped.
				characterDataDict.Add(name, tempCD);
				return;
			}
			
			Rules.Campaign campaign = Rules.RulesManager.Instance().GetByName<Rules.Campaign>(campaignName, true);
			if (campaign != null)
			{
				foreach (Rules.Node node in campaign.nodeList)
				{
					LevelResultsStats newResultStats = new LevelResultsStats();
					// Each campaign node gets an empty results entry under its id. Ids must be
					// unique and nonzero, since Dictionary.Add throws on a key already present,
					// including the 0 added above.
					tempCD.cdLevelResults.Add(node.id, newResultStats);
				}
			}
			
			characterDataDict.Add(name, tempCD);
		}
	}
	
	/// <summary>
	/// Rebuilds one character's store stock. The character's old list is removed first but kept, so
	/// GenerateStoreItemsInternal can mark only names not in it as new. The character must exist in
	/// GameManager's saved characterDataDict.
	/// </summary>
	public void GenerateStoreItems(string characterName, SupplyCache.SupplyCacheType cacheType, bool debugAllStoreItems = false)
	{
		List<StoreItem> prevStoreItems = null;
		
		if (this.storeItems == null)
		{
			this.storeItems = new Dictionary<string, List<StoreItem>>();
		}
		else
		{
			if (this.storeItems.ContainsKey(characterName))
            {
                prevStoreItems = this.storeItems[characterName];
                this.storeItems.Remove(characterName);
            }
		}
		
		CharacterData character = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.characterDataDict[characterName];
		Rules.Object ruleObj = Rules.RulesManager.Instance().GetByName<Rules.Object>(characterName, true);
		bool getBackToOurPlayerLater = false;
		GameObject inventoryPlayerObject = Singleton<GameManager>.Instance.SessionData.InventoryPlayerObject;
		// Loot tables can depend on the inventory player, so a character other than the current
		// one is temporarily made the inventory player and switched back at the end.
		if ((!characterName.Equals(currentCharacterName)) && (ruleObj != null))
		{
			// Generate the untracked inventory object for the new character
			getBackToOurPlayerLater = true;
			inventoryPlayerObject = Singleton<GameManager>.Instance.SessionData.SwitchInventoryPlayer(characterName);
		}
		List<string> storeItemNames = new List<string>();

		// The choice of source takes precedence in this order: the debug override table, then
		// every store item when debugAllStoreItems is set, then the character's store table
		// filtered by cacheType. All stock is priced in Mission currency.
		if ((Singleton<GameManager>.Instance.m_debug != null) && (Singleton<GameManager>.Instance.m_debug.debugStoreOverrideContent == true))
		{
			Rules.Loot tempLoot = Rules.RulesManager.Instance().GetByName<Rules.Loot>(Singleton<GameManager>.Instance.m_debug.debugStoreLootTable, true);
			// Loot tables take the level relative to the base of 6, so cdLevel 10 is passed as 4.
			storeItemNames = tempLoot.Execute(character.cdLevel - 6, characterName);
			storeItems.Add(characterName, GenerateStoreItemsInternal(storeItemNames, character, prevStoreItems, (int)CommonInventoryManager.CurrencyTypes.Mission, CommonInventoryManager.InventoryStates.Purchaseable));
		}
		else if (debugAllStoreItems == true)
		{
			storeItemNames = ruleObj.lootForStore.GetEverything();
			storeItems.Add(characterName, GenerateStoreItemsInternal(storeItemNames, character, prevStoreItems, (int)CommonInventoryManager.CurrencyTypes.Mission, CommonInventoryManager.InventoryStates.Purchaseable));
		}
		else
		{
			storeItemNames = ruleObj.lootForStore.Execute(character.cdLevel - 6, characterName, null, (int)cacheType);
			storeItems.Add(characterName, GenerateStoreItemsInternal(storeItemNames, character, prevStoreItems, (int)CommonInventoryManager.CurrencyTypes.Mission, CommonInventoryManager.InventoryStates.Purchaseable));
		}

		//Switch things back to how they were. Could be better to make it so that this player data doesn't change ...
		if (getBackToOurPlayerLater)
			Singleton<GameManager>.Instance.SessionData.SwitchInventoryPlayer(currentCharacterName);
	}

	/// <summary>
	/// Rebuilds armoury stock, priced in Token currency and stamped GuildLoot, for every character
	/// in characterDataDict that has a rules object. Characters without one get no entry.
	/// </summary>
	public void GenerateArmoryItems()
	{
		List<StoreItem> prevArmouryItems = null;
		
		// Only the list belonging to IPlayerData.characterName is kept for the isNew comparison,
		// and that same list is passed for every character in the loop.
		if ((this.armouryItems != null) && (this.armouryItems.ContainsKey(IPlayerData.characterName)))
		{
			prevArmouryItems = this.armouryItems[IPlayerData.characterName];
		}
		
		// The whole dictionary is replaced, dropping any previous entry for characters skipped
		// below.
		this.armouryItems = new Dictionary<string, List<StoreItem>>();
		
		GameObject inventoryPlayer;

		foreach (string characterName in characterDataDict.Keys)
		{
			CharacterData character = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.characterDataDict[characterName];
			
			List<string> storeItemNames = new List<string>();
			
			Rules.Object ruleObj = Rules.RulesManager.Instance().GetByName<Rules.Object>(characterName, true);
			if (ruleObj != null)
			{
				// Each character with a rules object becomes the inventory player in turn, and the
				// current character is restored after the loop.
				inventoryPlayer = Singleton<GameManager>.Instance.SessionData.SwitchInventoryPlayer(characterName);
				
				if ((Singleton<GameManager>.Instance.m_debug != null) && (Singleton<GameManager>.Instance.m_debug.debugStoreOverrideContent == true))
				{
					Rules.Loot tempLoot = Rules.RulesManager.Instance().GetByName<Rules.Loot>(Singleton<GameManager>.Instance.m_debug.debugStoreLootTable, true);
					storeItemNames = tempLoot.Execute(character.cdLevel - 6, characterName);
					armouryItems.Add(characterName, GenerateStoreItemsInternal(storeItemNames, character, prevArmouryItems, (int)CommonInventoryManager.CurrencyTypes.Token, CommonInventoryManager.InventoryStates.GuildLoot));
				}
				else
				{
					storeItemNames = ruleObj.lootForGuild.Execute(character.cdLevel - 6, characterName, null);
					armouryItems.Add(characterName, GenerateStoreItemsInternal(storeItemNames, character, prevArmouryItems, (int)CommonInventoryManager.CurrencyTypes.Token, CommonInventoryManager.InventoryStates.GuildLoot));
				}
			}
		}
		
		//Undo that
		Singleton<GameManager>.Instance.SessionData.SwitchInventoryPlayer(currentCharacterName);
	}
	
	/// <summary>
	/// Fills one character's supply-cache stock from the store loot table at cacheLevel and
	/// cacheType, then may mark one item as free. No previous list is kept, so every item comes out
	/// as new.
	/// </summary>
	public void GenerateSupplyCacheItems(string characterName, SupplyCache.SupplyCacheType cacheType, int cacheLevel)
	{
		int cacheTypeIndex = (int)cacheType;
		
		if (this.supplyCacheItems == null)
		{
			this.supplyCacheItems = new Dictionary<string, List<StoreItem>>();
		}
		else
		{
			if (this.supplyCacheItems.ContainsKey(characterName))
			{
				this.supplyCacheItems.Remove(characterName);
			}
		}
		
		CharacterData character = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.characterDataDict[characterName];
		Rules.Object ruleObj = Rules.RulesManager.Instance().GetByName<Rules.Object>(characterName, true);
		bool getBackToOurPlayerLater = false;
		GameObject inventoryPlayerObject = Singleton<GameManager>.Instance.SessionData.InventoryPlayerObject;
		if ((!characterName.Equals(currentCharacterName)) && (ruleObj != null))
		{
			// Generate the untracked inventory object for the new character
			getBackToOurPlayerLater = true;
			inventoryPlayerObject = Singleton<GameManager>.Instance.SessionData.SwitchInventoryPlayer(characterName);
		}
		List<string> storeItemNames = new List<string>();
		
		// As in GenerateStoreItems, the level is passed relative to 6, so a cacheLevel of 8
		// becomes 2.
		storeItemNames = ruleObj.lootForStore.Execute(cacheLevel - 6, characterName, null, cacheTypeIndex);
		
		List<StoreItem> loot = GenerateStoreItemsInternal(storeItemNames, character, null, (int)CommonInventoryManager.CurrencyTypes.Mission, CommonInventoryManager.InventoryStates.SupplyCacheItem);
		
		// free item derived from chances/weightings
		Rules.Graph chanceGraph = Rules.RulesManager.Instance().GetByName<Rules.Graph>("supplyCacheFreePercentChance", true);
		// Random.Range(0, 100) returns 0 to 99, so a chance of 100 or more always grants a free
		// item and 0 or less never does.
		int chance = (int)chanceGraph.Evaluate(cacheTypeIndex, inventoryPlayerObject);
		if(UnityEngine.Random.Range(0, 100) < chance)
		{
			Rules.Graph weightingGraph = Rules.RulesManager.Instance().GetByName<Rules.Graph>("supplyCacheFreeWeighting", true);
			int totalWeight = 0;
			
			// Each item's weight comes from its rarity. Weights are collected in order, so index i
			// in the weight list matches loot[i].
			for(int index = 0, count = loot.Count; index < count; ++index)
			{
				Rules.Wargear tempWeapon = Rules.RulesManager.Instance().GetByName <Rules.Wargear>(loot[index].itemName, true);
				int weight = (int)weightingGraph.Evaluate(tempWeapon.rarity, inventoryPlayerObject);
				supplyRandomWeights.Add(weight);
				totalWeight += weight;
			}
			
			// Walks the cumulative weights: with weights 5, 3 and 2, total 10 and a roll of 6, the
			// roll passes the first (6 is not below 5), drops to 1, and the second item becomes
			// free. Zero-weight items are never picked, and when the total is 0 the roll is 0 and
			// no item is marked.
			int randomNumber = UnityEngine.Random.Range(0, totalWeight);
			
			for(int index = 0, count = supplyRandomWeights.Count; index < count; ++index)
			{
				int value = supplyRandomWeights[index];
				if(randomNumber < value)
				{
					loot[index].curType = (int)CommonInventoryManager.CurrencyTypes.Free;
					break;
				}
				randomNumber -= value;
			}

			// Cleared so the next call starts with an empty weight list aligned to its own loot.
			supplyRandomWeights.Clear ();
		}
		
		supplyCacheItems.Add(characterName, loot);
		
		//Switch things back to how they were. Could be better to make it so that this player data doesn't change ...
		if (getBackToOurPlayerLater)
			Singleton<GameManager>.Instance.SessionData.SwitchInventoryPlayer(currentCharacterName);
	}
	
	/// <summary>
	/// Appends a cache to the current character's list, creating the list on first use. Together
	/// with RemoveSupplyCache this gives first-in, first-out order.
	/// </summary>
	public void AddSupplyCache(SupplyCache.SupplyCacheType cacheType)
	{
		SupplyCache cache = new SupplyCache(cacheType, IPlayerData.level, false);
		
		if (!supplyCaches.ContainsKey(currentCharacterName))
		{
			List<SupplyCache> newSupplyCacheList = new List<SupplyCache>();
			supplyCaches.Add(currentCharacterName, newSupplyCacheList);
		}
		
		supplyCaches[currentCharacterName].Add (cache);
	}
	
	/// <summary>
	/// Removes the oldest cache of the current character. The character must have a list with at
	/// least one cache, or the indexer or RemoveAt throws.
	/// </summary>
	public void RemoveSupplyCache()
	{
		supplyCaches[currentCharacterName].RemoveAt(0);
	}
	
	/// <summary>
	/// Returns the mean level of IPlayerData.inventory. An empty inventory divides 0 by 0 in float
	/// and yields NaN rather than throwing.
	/// </summary>
	public float GetAverageWarGearLevel()
	{
		float gearRating = 0;
		
		for (int i = 0; i < IPlayerData.inventory.Count; i++)
		{
			gearRating += IPlayerData.inventory[i].level;
		}
		
		float averageRating = gearRating / IPlayerData.inventory.Count;
		
		return averageRating;
	}
	
	/// <summary>
	/// Turns loot names into stock entries with the given currency and state. Each name gets a
	/// fresh level from the character's level and a max level from its rarity, with no
	/// sub-upgrades. A name repeated in the input produces separate entries.
	/// </summary>
	List<StoreItem> GenerateStoreItemsInternal(List<string> storeItemNames, CharacterData tempCharData, List<StoreItem> prevStoreItems, int currencyType, CommonInventoryManager.InventoryStates presetState = CommonInventoryManager.InventoryStates.Purchaseable)
	{
		List<StoreItem> storeItemsList = new List<StoreItem>();
		
		foreach	(string itemName in storeItemNames)
		{
			Rules.Wargear tempItem = Rules.RulesManager.Instance().GetByName<Rules.Wargear>(itemName, true);
			int itemLevel = GameLogicFunctions.GenerateItemLevel(tempCharData.cdLevel);
			int maxLevel = GameLogicFunctions.GenerateItemMaxLevel(tempCharData.cdLevel, itemLevel, tempItem.rarity);
			
			// startLevel and itemLevel are both the generated level, so a new item starts with no
			// upgrades applied.
			StoreItem newStoreItem = new StoreItem(itemName, itemLevel, itemLevel, maxLevel, 0, currencyType);
			newStoreItem.itemState = presetState;

			bool found = false;
			
			// The isNew check is a linear scan of the previous list by name. A null previous list
			// makes every item new.
			if (prevStoreItems != null)
			{
				for(int index = 0; index < prevStoreItems.Count; ++index)
				{
					if (itemName == prevStoreItems[index].itemName) 
					{
						found = true;
						break;
					}
				}
			}
				
			newStoreItem.isNew = !found;
			
			storeItemsList.Add (newStoreItem);
		}
		
		return storeItemsList;
	}
	
	/// <summary>
	/// Returns the position of the current character among the character bundle names, compared
	/// without case. A name not found gives 0, the same as the first entry, and
	/// currentCharacterName must not be null or ToUpper throws.
	/// </summary>
	public int GetCurrentChapterID()
	{
	    int returnInt = -1;
	    
	    List<string> characters = Singleton<CarnageAssetBundleManager>.Instance.GetBundleNamesByType(BundleInfo.Type.CHARACTER);
	    
	    for(int index = 0; index < characters.Count; ++index)
	    {
	        if(currentCharacterName.ToUpper().Equals(characters[index].ToUpper()))
	        {
	            returnInt = index;
	            break;
	        }
	    }
	    
	    if (returnInt == -1)
	    {
	        returnInt = 0;
	    }
	    
	    return returnInt;
	}
	
	class GearRatingHelper
    {
        public Rules.Wargear gear;
        public float rating;
    }
}
