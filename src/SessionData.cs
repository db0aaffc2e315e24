/*
 * Holds the state of one play session: the selected campaign, mission and challenge, per-level
 * results, friend challenge data and a hidden inventory player that persists across scenes.
 * Initialize spawns that player from the saved character, equips it from saved data and
 * deactivates it; SwitchInventoryPlayer destroys it and rebuilds it for another character. The
 * notification methods are given to NotificationManager as delegates; they add reminder
 * notifications and save and restore notification IDs through the persistent player data.
 * BestPossibleMissionTime and BestPossibleMissionScore estimate targets for currentMission from
 * scene info and global tuning data, and cache each result by scene id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rules;
using UnityEngine;
using TalviNia;
using Utilities;

public class SessionData
{
	public String currentSceneName = String.Empty;
	public String sceneDefinitionName;
	public Hashtable characterData = new Hashtable();
	public int SkipCampaignMapNum = -1;
	public bool DEBUG_LoopLevel = false;
	public bool GoToCharaterScreenFromResultsScreen = false;
	public bool UsePrototype1Controls = false;
	public bool UsePrototype2Controls = false;
	public String selectedCampaign = "ForgeWorld";
	public String selectedFloor = "ImperialRuins";
	public CampaignScrollPosition campaignScrollHelper = new CampaignScrollPosition();
	public int currentNodeID = -1;
	public float targetRecord = 0f;
	public String missionDifficultySetting = "100%";
	public float missionDifficultyMultiplier = 1.0f;
	public Color missionDifficultyColor = Color.white;
	public Dictionary<String, object> missionNodes = new Dictionary<String, object>();
	public String PurchaseScreenInitialCategory = String.Empty;
	
	public LevelResultsData levelResultsData = new LevelResultsData();
	public LevelSetupData levelSetupData = new LevelSetupData();

	public FriendChallengeData friendChallengeData = new FriendChallengeData();
	public Cooldowns cooldowns = new Cooldowns();
	public ChallengeData challengerData = new ChallengeData();
	
	public List<PlayerData.StoreItem> wargearRewards = new List<PlayerData.StoreItem>();
	
	public Rules.Campaign currentCampaign = null;
	public Rules.Node currentNode = null;
	public Rules.Mission currentMission = null;
	public Rules.Challenge currentChallenge = null;
	public List<Rules.ChallengeGameplay> currentChallengeGameplay = null;
	public Rules.Scene currentScene = null;
	
	/// <summary>
	/// Estimates keyed by scene id. Once an id is stored, its value is returned unchanged for the
	/// rest of the session, even if the tuning data or the mission data changes.
	/// </summary>
	private Dictionary<Int32, Single> cachedBestPossibleTimes = new Dictionary<Int32, Single>();
	private Dictionary<Int32, Single> cachedBestPossibleScores = new Dictionary<Int32, Single>();

	public int currentChallengeIndex = 0;
	
	/// <summary>
	/// Spawned by SetInventoryPlayer and marked DontDestroyOnLoad, so it survives scene changes.
	/// GearTracker reads its equipment list to equip the main player.
	/// </summary>
	public GameObject InventoryPlayerObject;

	public int swrveLastCampaignLevelSent = 0;

	public RarityFrameColors rarityColors;

	/// <summary>
	/// The experience each rank of the current character needs, from its rules definition.
	/// </summary>
	public LevelData playerRankCurve
	{
		get
		{
			// Each read looks the character up again and builds a new LevelData, so the curve
			// follows any change to currentCharacterName.
			Rules.Object character = RulesManager.Instance().GetByName<Rules.Object>(GameManager.Instance.SavedData.PersistentPlayerData.currentCharacterName, true);
			return new LevelData(0, 0, character.expForLevel, character.expLevelModifier);
		}
	}
	
	public bool needAllCharactersLoaded = false; // used to spawn all the characters on a mission. Set to false when you want a subset of the characters
	
	public void Initialize()
	{
		// A null or empty saved character name falls back to the "ultraMarine" object.
		string objectName = GameManager.Instance.SavedData.PersistentPlayerData.currentCharacterName;
		if (string.IsNullOrEmpty(objectName))
		{
			objectName = "ultraMarine";
		}

		// The rarity colour prefab is optional; if Resources has no such prefab, rarityColors
		// stays null.
		GameObject rarityColorPrefab = Resources.Load("Prefabs/RarityFrameColors") as GameObject;
		if (rarityColorPrefab != null)
		{
			rarityColors = rarityColorPrefab.GetComponent<RarityFrameColors>();
		}

		// Deactivated right after it is set up, unlike SwitchInventoryPlayer, which returns the
		// object without changing its active state.
		SetInventoryPlayer(objectName);
		InventoryPlayerObject.SetActive(false);
	}

	public GameObject SwitchInventoryPlayer(string objectName)
	{
		// DestroyImmediate removes the object at once. Unity's null check in SetInventoryPlayer
		// then treats the destroyed object as null and spawns a fresh one for the new character.
		GameObject.DestroyImmediate(InventoryPlayerObject);
		return SetInventoryPlayer(objectName);
	}

	private GameObject SetInventoryPlayer(string objectName)
	{
		Rules.Object referenceObject = RulesManager.Instance().GetByName<Rules.Object>(objectName, true);
		
		// An existing object is reused. Calling this again without destroying it keeps the old
		// spawn and only reapplies the tag, the saved gear and the combat values.
		if (InventoryPlayerObject == null)
		{
			InventoryPlayerObject = WorldObjectHelpers.SpawnObject(null, "InventoryPlayer", referenceObject, Vector3.zero, Quaternion.identity);
		}
		InventoryPlayerObject.tag = AllegianceTeam.Team1.ToString();
		GameObject.DontDestroyOnLoad(InventoryPlayerObject);
		
		GameManager.Instance.SavedData.EquipInventoryPlayerFromPlayerData();
		
		//load persistent data
		CombatData combatData = InventoryPlayerObject.GetComponent<CombatData>();
		// Each saved value replaces the spawned object's value only when it is above zero; zero or
		// less leaves the spawn's own value. Level goes through LevelSet, while experience and max
		// health are written straight to the fields.
		if (IPlayerData.level > 0)
		{
			combatData.LevelSet(IPlayerData.level);
		}
		if (IPlayerData.exp > 0)
		{
			combatData.m_exp = IPlayerData.exp;
		}
		if (IPlayerData.maxHealthPoints > 0)
		{
			combatData.m_maxHealthPoints = IPlayerData.maxHealthPoints;
		}
		
		return InventoryPlayerObject;
	}

	/// <summary>
	/// Overwrites any existing value for the key. A missing key is added first, so the Add call
	/// never meets a duplicate; a null key still throws, as Hashtable does.
	/// </summary>
	public void SetCharacterData(string key, object data)
	{
		if (!characterData.ContainsKey(key))
		{
			characterData.Add(key, null);
		}
		
		characterData[key] = data;
	}

	public void ClearCharacterData()
	{
		characterData.Clear();
	}

	public void InitializeGameSideNotifications()
	{
		// Hands the three FRS methods below to NotificationManager as delegates, then calls
		// CancellAllNotifications.
		Singleton<NotificationManager>.Instance.RegisterAddNotificationsDelegate(new NotificationManager.AddNotifications(FRSAddNotifications));
		Singleton<NotificationManager>.Instance.RegisterAddNotificationIDsDelegate(new NotificationManager.AddNotificationIDs(FRSAddNotificationIDs));
		Singleton<NotificationManager>.Instance.RegisterSaveNotificationIDsDelegate(new NotificationManager.SaveNotificationIDs(FRSSaveNotificationIDs));
		Singleton<NotificationManager>.Instance.CancellAllNotifications();
	}

	public void FRSAddNotifications(ref List<LocalNotificationData> NotificationList)
	{
		// Every notification built here shares this title. The three fixed reminders are added on
		// each call, whatever the inventory holds.
		string notificationTitle = LocManager.Instance.GetLocString("FRS_id");

		// reminder after 7 days
		LocalNotificationData sevenDayNotification = new LocalNotificationData();
		sevenDayNotification.secondsFromNow = 604800;
		sevenDayNotification.title = notificationTitle;
		sevenDayNotification.subtitle = LocManager.Instance.GetLocString("7DayNotificationTitle");
		sevenDayNotification.tickerText = LocManager.Instance.GetLocString("7DayNotificationDesc");
		NotificationList.Add(sevenDayNotification);

		// reminder after 2 days
		LocalNotificationData twoDayNotification = new LocalNotificationData();
		twoDayNotification.secondsFromNow = 172800;
		twoDayNotification.title = notificationTitle;
		twoDayNotification.subtitle = LocManager.Instance.GetLocString("2DayNotificationTitle");
		twoDayNotification.tickerText = LocManager.Instance.GetLocString("2DayNotificationDesc");
		NotificationList.Add(twoDayNotification);

		// reminder after 1 day
		LocalNotificationData challengeNotification = new LocalNotificationData();
		challengeNotification.secondsFromNow = 86400;
		challengeNotification.title = notificationTitle;
		challengeNotification.subtitle = LocManager.Instance.GetLocString("CreateChallengesNotificationTitle");
		challengeNotification.tickerText = LocManager.Instance.GetLocString("CreateChallengesNotificationDesc");
		NotificationList.Add(challengeNotification);

		foreach (CommonInventoryManager.ItemStatus item in IPlayerData.inventory)
		{
			// Only items whose state equals 4 get a delivery notification.
			if (item.state == 4)
			{
				// Seconds from now to the item's end time, truncated toward zero. An end time 90.7
				// seconds away gives 90; one already past gives zero or less, which the next check
				// drops.
				int secondsUntilDelivery = (int)(item.TimeEnd - DateTime.Now).TotalSeconds;
				if (secondsUntilDelivery > 0)
				{
					LocalNotificationData deliveredNotification = new LocalNotificationData();
					deliveredNotification.secondsFromNow = secondsUntilDelivery;
					deliveredNotification.title = notificationTitle;
					deliveredNotification.subtitle = LocManager.Instance.GetLocString("GearDeliveredNotificationTitle");
					deliveredNotification.tickerText = LocManager.Instance.GetLocString("GearDeliveredNotificationDesc");
					NotificationList.Add(deliveredNotification);
				}
			}
		}
	}

	public void FRSAddNotificationIDs(ref List<int> NotificationIDList)
	{
		// The saved IDs are one string joined by '|', in the form FRSSaveNotificationIDs writes;
		// "12|7" adds 12 and 7.
		string savedIDs = GameManager.Instance.SavedData.PersistentPlayerData.localNotifications;
		if (!string.IsNullOrEmpty(savedIDs))
		{
			foreach (string idText in savedIDs.Split('|'))
			{
				// Convert.ToInt32 throws FormatException on a segment that is not a number, such
				// as an empty segment left by two separators in a row.
				NotificationIDList.Add(Convert.ToInt32(idText));
			}
		}
	}

	public void FRSSaveNotificationIDs(List<int> NotificationIDList)
	{
		string savedIDs = string.Empty;
		// An empty list saves an empty string, which FRSAddNotificationIDs reads back as no IDs.
		if (NotificationIDList.Count > 0)
		{
			savedIDs = NotificationIDList[0].ToString();
			// The first ID starts the string and is removed from the caller's list, so after the
			// call that list no longer holds it. For example, [12, 7, 30] is saved as "12|7|30".
			NotificationIDList.RemoveAt(0);
			foreach (int id in NotificationIDList)
			{
				savedIDs = savedIDs + "|" + id.ToString();
			}
		}
		GameManager.Instance.SavedData.PersistentPlayerData.localNotifications = savedIDs;
		// The player data is saved on every call, including when the list is empty.
		GameManager.Instance.SavedData.SavePlayerData(true);
	}
	
	/// <summary>
	/// Pairs a player object with a level. BestPossibleMissionScore passes one as both arguments to
	/// condition evaluation and to loot execution.
	/// </summary>
	public class LevelDataObject
	{
		public GameObject playerGameObject;
		public int level;
		
		public LevelDataObject( GameObject playerRef, int desiredLevel )
		{
			playerGameObject = playerRef;
			level = desiredLevel;
		}
	
	}
	
	public class FriendChallengeData
	{
		public class UserData
		{
			public CarnageOnlineUser user = null;
			public int rating = 0;
			public float? time = null;
			public List<string> gear = null;
		}

		public ChallengeTracks.TrackData trackSelected = null;
		public int challengeID = 0;
		public bool matchGear = false;
		public bool sendChallenge = false;
		public UserData user1 = new UserData();
		public UserData user2 = new UserData();
		
		public string ghostData = null;

		public CarnageOnlineUser winnerResults = null;
		public bool claimReward = false;

		public bool errorSending = false;
	}
	
	public class Cooldowns
	{
		public DateTime campaignRefreshCooldown;
	}

	public class ChallengeData
	{
		public int challengeID = 0;
		public List<string> challengers = new List<string>();
		public int score = 100;
		public bool claimReward = false;
	}

	public class LevelResultsData
	{
		public class StatTracker
		{
			public Dictionary<string, int> killsByCreatureType = new Dictionary<string, int>();
			public Dictionary<string, int> damageByCreatureType = new Dictionary<string, int>();
		}
		
		public List<PlayerData.StoreItem> levelLootRewards = new List<PlayerData.StoreItem>();
		
		public int levelScore = 0;
		public int levelBestScore = 0;
		public int killScore = 0;
		public int comboScore = 0;
		public int timeScore = 0;
		public int levelStars = 0;
		public float levelTime = 0;
		public int levelKills = 0;
		public int respawnCount = 0;
		public int deathCount = 0;
		public int envDeathCount = 0;
		public int enemyDeathCount = 0;
		public float levelDamageDone = 0;
		public float levelDamageTaken = 0;
		public float levelDamageBlocked = 0;
		public float levelRangeDamage = 0;
		public float levelMeleeDamage = 0;
		public float missionLevel = 0;
		public int levelRewardCurrency = 0;

		public Dictionary<String, int> pickedUpBoosts = new Dictionary<string, int>();
		public Dictionary<String, int> usedBoosts = new Dictionary<string, int>();

		public StatTracker m_rangedStats = new StatTracker();
		public StatTracker m_meleeStats = new StatTracker();

		public bool unlockedFireTeamMission = false;
		public bool setBestScore = false;
		public bool isLevelCompleted = false;
		public bool hasLevelStarted = false;
		
		/// <summary>
		/// Resets the results for a new level. It also clears
		/// RulesSystemCallbacks.temporarilyAquiredWargear, which lives outside this object.
		/// </summary>
		public void Clear()
		{
			levelScore = 0;
			levelBestScore = 0;
			killScore = 0;
			comboScore = 0;
			timeScore = 0;
			levelStars = 0;
			levelTime = 0;
			levelKills = 0;
			respawnCount = 0;
			deathCount = 0;
			envDeathCount = 0;
			enemyDeathCount = 0;
			levelDamageDone = 0;
			levelDamageTaken = 0;
			levelRangeDamage = 0;
			levelMeleeDamage = 0;
			missionLevel = 0;
			levelRewardCurrency = 0;

			levelLootRewards.Clear();
			RulesSystemCallbacks.temporarilyAquiredWargear.Clear();
			m_meleeStats.killsByCreatureType.Clear();
			m_meleeStats.damageByCreatureType.Clear();
			m_rangedStats.killsByCreatureType.Clear();
			m_rangedStats.damageByCreatureType.Clear();
			
			setBestScore = false;
			unlockedFireTeamMission = false;
			isLevelCompleted = false;
			
			// Each boost dictionary is cleared before the three keys are added back at zero;
			// without the clear, Add would throw on the keys already there.
			pickedUpBoosts.Clear();
			pickedUpBoosts.Add("g", 0);
			pickedUpBoosts.Add("r", 0);
			pickedUpBoosts.Add("hp", 0);
			
			usedBoosts.Clear();
			usedBoosts.Add("g", 0);
			usedBoosts.Add("r", 0);
			usedBoosts.Add("hp", 0);
		}
	}

	public class LevelSetupData
	{
		public bool usingRestXPBoost = false;
	}

	/// <summary>
	/// Requires currentMission. The scene named by the mission's content lists asset paths, and
	/// only the part after the last '/' is used to find a SceneInfo.
	/// </summary>
	public List<SceneInfo> GetCurrentSceneInfoList()
	{
		Scene scene = RulesManager.Instance().GetByName<Scene>(currentMission.content, true);
		List<string> sceneAssets = scene.GetStringListOfAllAssets();
		List<SceneInfo> sceneInfoList = new List<SceneInfo>();
		
		for(int i = 0, ic = sceneAssets.Count; i < ic; ++i)
		{
			string assetName = sceneAssets[i];
			string[] groupSplit = assetName.Split('/');
			// For example, "Levels/Ruins/RuinsA" is looked up as "RuinsA", and a path with no '/'
			// is used whole. Assets that have no SceneInfo are skipped.
			SceneInfo info = SceneInfoManager.Instance.Find( groupSplit[groupSplit.Length-1] );
			if( info != null )
				sceneInfoList.Add(info);
		}
		return sceneInfoList;
	}

	/// <summary>
	/// Requires currentMission to be set, since it is used here without a null check.
	/// </summary>
	public float BestPossibleMissionTime()
	{
		Scene scene = RulesManager.Instance().GetByName<Scene>(currentMission.content, true);
		if(cachedBestPossibleTimes.ContainsKey(scene.id))
			return cachedBestPossibleTimes[scene.id];
		
		List<SceneInfo> sceneInfoList = GetCurrentSceneInfoList();
		float bestPossibleTime = 0.0f;
		GameTuningData gameTuningData = RulesManager.Instance().GetByName<GameTuningData>("GlobalTuningData", true);
		
		// Example: a total distance of 100 at 0.5 seconds per distance gives 50. Two character
		// entries with extraTime 3 add 6, and characterValue 10 with timeFromValue 2 adds 20, for
		// 76 seconds.
		if( sceneInfoList.Count > 0 )
		{
			for(int i = 0, ic = sceneInfoList.Count; i < ic; ++i)
			{
				SceneInfo sceneInfo = sceneInfoList[i];
				// add the cost of moving at max speed from start to finish
				bestPossibleTime += sceneInfo.totalDistance * gameTuningData.scoreData.secondsPerDistance;
				// Each character entry adds the extraTime of the first score entry with the same
				// name. This happens once per entry, whatever its count in the level, and names
				// with no score entry add nothing.
				for(int j = 0, jc = sceneInfo.characterList.characterList.Count; j < jc; ++j)
				{
					CharacterStats cs = sceneInfo.characterList.characterList[j];

					for(int k = 0, kc = gameTuningData.scoreData.characterScores.Count; k < kc; ++k)
					{
						CharacterScore cScore = gameTuningData.scoreData.characterScores[k];
						if(cs.name == cScore.character)
						{
							bestPossibleTime += cScore.extraTime;
							break;
						}
					}
				}
				// add the cost of dying x times
				bestPossibleTime += sceneInfo.characterValue * gameTuningData.scoreData.timeFromValue;
			}
		}
		else
		{
			float timeScoreTime = 0.0f;
			// With no scene info, the time comes from the mission's "scoreTime" data. A missing or
			// unparsable value gives 0, because TryParse sets the out value to 0 when it fails.
			float.TryParse(currentMission.data.GetMaybe("scoreTime"), out timeScoreTime);
			
			bestPossibleTime += timeScoreTime;
		}

		// Add cannot collide here, because an id already in the cache returned earlier.
		cachedBestPossibleTimes.Add(scene.id, bestPossibleTime);

		return bestPossibleTime;
	}
	
	public float BestPossibleMissionScore()
	{
		if( currentMission == null )
		{
			// -1 signals that there is no mission to score.
			return -1.0f;
		}
		
		Scene scene = RulesManager.Instance().GetByName<Scene>(currentMission.content, true);
		if(cachedBestPossibleScores.ContainsKey(scene.id))
			return cachedBestPossibleScores[scene.id];

		// The character level used throughout is the scene level plus 6, so scene level 4 gives
		// 10.
		int charLevel = scene.level + 6;

		List<SceneInfo> sceneInfoList = GetCurrentSceneInfoList();

		RulesManager rulesManager = RulesManager.Instance();
		LevelDataObject levelData = new LevelDataObject( InventoryPlayerObject, charLevel );
		float bestPossibleScore = 0.0f;
		float missionHealth = 0.0f;
		GameTuningData gameTuningData = RulesManager.Instance().GetByName<GameTuningData>("GlobalTuningData", true);
		float averageHealthPerComboHit = gameTuningData.scoreData.averageHealthPerComboHit;
		
		if( sceneInfoList.Count > 0 )
		{
			// With charLevel 10, a scene info with characterValue 5 adds 5 + 50 = 55 to the score.
			// With averageHealthPerComboHit 2, it adds 10 + 100 = 110 to missionHealth.
			for(int i = 0, ic = sceneInfoList.Count; i < ic; ++i)
			{
				SceneInfo sceneInfo = sceneInfoList[i];
				
				// estimate the damage that the player will do by (some constant) * characters level. This is not perfect, but its better than nothing
				bestPossibleScore += sceneInfo.characterValue + (sceneInfo.characterValue * charLevel);
				
				// estimate the missionHealth by estimating the player doing X hits per second using (constant) * characters level
				missionHealth += (sceneInfo.characterValue * averageHealthPerComboHit) + (sceneInfo.characterValue * averageHealthPerComboHit * charLevel);

				for(int j = 0, jc = sceneInfo.characterList.characterList.Count; j < jc; ++j)
				{
					CharacterStats cs = sceneInfo.characterList.characterList[j];
					
					// An entry with a condition counts only if the condition evaluates true for
					// the assumed level. Entries without a condition always count.
					if(cs.condition != null && cs.condition.Length > 0)
					{
						ConditionList cl = rulesManager.GetByName<ConditionList>(cs.condition, true);
						if(!cl.Evaluate("BestPossibleMissionScore", levelData, levelData))
							continue;
					}
					
					Rules.Object obj = rulesManager.GetByName<Rules.Object>(cs.name, true);
					
					// Value scales with level: value 20 with valueLevel 0.5 at charLevel 10 gives
					// 20 + 100 = 120. Each wargear item from lootOnCreation adds its own value in
					// the same way.
					float valueForThisObjectType = obj.value + obj.value * obj.valueLevel * charLevel;
					
					if(obj.lootOnCreation != null)
					{
						List<string> extraWargear = obj.lootOnCreation.Execute(charLevel, levelData);
						for(int k = 0, kc = extraWargear.Count; k < kc; ++k)
						{
							Wargear wgObj = rulesManager.GetByName<Wargear>(extraWargear[k], true);
							valueForThisObjectType += wgObj.value + (wgObj.value * wgObj.valueLevel * charLevel);
						}
					}
					
					// The value counts once per instance in the level and is then scaled by
					// killMultiplier.
					bestPossibleScore += valueForThisObjectType * cs.numberInLevel * gameTuningData.scoreData.killMultiplier;

					// Health is added once per character entry, not once per instance.
					missionHealth += obj.health + obj.health * obj.healthLevel * charLevel;
				}
			}
		}
		else
		{
			float enemyScoreValue = 0.0f;
			// In the fallback with no scene info, missing or unparsable mission values count as 0.
			float.TryParse(currentMission.data.GetMaybe("enemyScoreValue"), out enemyScoreValue);
			float enemyScoreHealthValue = 0.0f;
			float.TryParse(currentMission.data.GetMaybe("enemyScoreHealthValue"), out enemyScoreHealthValue);
			
			// Example: value 10 with charLevel 10 and killMultiplier 2 gives 10 + 200 = 210.
			enemyScoreValue += (enemyScoreValue * charLevel * gameTuningData.scoreData.killMultiplier);
			bestPossibleScore += enemyScoreValue;
			missionHealth += (enemyScoreHealthValue + (enemyScoreHealthValue * charLevel));
		}

		float averageComboBonusPercent = 0.0f;
		// This is the mean scoreBonus over the combo streak list; an empty list leaves it at 0.
		for(int i = 0, ic = gameTuningData.comboStreakList.Count; i < ic; ++i)
			averageComboBonusPercent += gameTuningData.comboStreakList[i].scoreBonus;

		if(gameTuningData.comboStreakList.Count > 0)
			averageComboBonusPercent /= gameTuningData.comboStreakList.Count;
		
		// missionHealth divided by averageHealthPerComboHit is taken as the number of combo hits.
		// Bonuses of 0.1 and 0.3 average 0.2, and health 1000 at 50 per hit gives 20 hits, which
		// adds 4. The guard avoids dividing by zero.
		if(averageHealthPerComboHit > 0 && missionHealth > 0)
			bestPossibleScore += (averageComboBonusPercent * (missionHealth / averageHealthPerComboHit));

		cachedBestPossibleScores.Add(scene.id, bestPossibleScore);

		return bestPossibleScore;
	}

}
