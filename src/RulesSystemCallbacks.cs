/*
 * Acts as the game-side half of a rules engine. RulesSystemCallbacks answers the rules manager's
 * queries about objects, such as health, level, allegiance, inventory counts and mission state. It
 * also carries out rule and status effects through spawning, animator inputs, sound, visual
 * effects, camera policies and music. Init must run first: it creates the single instance, passes
 * it to RulesManager.Init and installs the affect, search and condition tables, and the static
 * accessors call it on every use. Nested ConditionCallbacks turn a Condition into a float where 1
 * and 0 mean true and false, and nested SearchCallbacks build or narrow candidate lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Audio;
using JsonFx.Json;
using Rules;
using Utilities;

using Object = UnityEngine.Object;
using Debug = UnityEngine.Debug;
using CustomAssets;
using CustomAssets.CommandFramework;

/// <summary>
/// Main manager for rules callback data.  This contains and registers all application specific rule callback sets.
/// </summary>
public class RulesSystemCallbacks : IGameCallbacks
{
	/// <summary>
	/// Initial capacity of the shared search buffer _searchFilteredObjects; the list still grows
	/// past it when more objects are added.
	/// </summary>
	private const int FILTERED_OBJECTS_BUFFER = 20;

	GameObject dummySourceObj = null;
	GameObject GetDummySourceObj()
	{
		if (dummySourceObj == null)
		{
		}

		return dummySourceObj;
	}

	static RulesSystemCallbacks _instance = null;

	/// <summary>
	/// Maps both the long boost names and their short codes to the short code, so
	/// DoesContainerHaveSpace accepts either spelling. Example: "HealthPack" and "hp" both become
	/// "hp". A name missing here yields null there, and the space check fails.
	/// </summary>
	public static Dictionary<string, string> boostLookup = new Dictionary<string, string>()
	{
		{ "Grenade", "g" },
		{ "Rage", "r" },
		{ "HealthPack", "hp" },
		{ "RestedXP", "rxp" },
		{ "g", "g" },
		{ "r", "r" },
		{ "hp", "hp" },
		{ "rxp", "rxp" },
	};

	/// <summary>
	/// Item names, one entry per item. GetNumberAquired counts every matching entry, so a name
	/// listed twice adds two to the count.
	/// </summary>
	public static List<string> temporarilyAquiredWargear = new List<string>();

	/// <summary>
	/// Creates the instance lazily on the first call, and every later call reuses it. Instance and
	/// RulesManager below call this on each access, so reading either is enough to get the callback
	/// tables in place.
	/// </summary>
	public static void Init()
	{
		if (_instance == null)
		{
			_instance = new RulesSystemCallbacks ();
		}
		// The tables are installed once per rules manager (a fresh start makes a new one), after
		// RulesManager.Init has received this instance.
		if (RulesManager.Instance ().callbacks != _instance)
		{
			RulesManager.Init (_instance);
			RulesManager.Instance ().RulesAffectCallbacks = new CallbackableTable<IAffectCallback> (RulesAffectCallbacks.Get());
			// The search and condition tables come from the nested Get methods, which put the
			// common rules-library callbacks ahead of the ones declared in this file.
			RulesManager.Instance ().SearchCallbacks = new CallbackableTable<ISearchCallback> (SearchCallbacks.Get());
			RulesManager.Instance ().ConditionCallbacks = new CallbackableTable<IConditionCallback> (ConditionCallbacks.Get ());
            RulesManager.Instance().EaseFunctionCallbacks = new EaseLibrary();
			RulesManager.Instance ().SoundEffectCallbackNames = SoundAlterInstance.SoundAlterTypes.GetTypeNameList ();
			RulesManager.Instance ().SoundAlterCallbackNames = SoundAlterInstance.SoundAlterTypes.GetTypeNameList ();
		}

		_instance.GetDummySourceObj ();
	}

	/// <summary>
	/// Calls Init on every read, so the returned instance is registered with the current rules
	/// manager before any caller uses it.
	/// </summary>
	public static RulesSystemCallbacks Instance
	{
		get
		{
			Init();
			return _instance as RulesSystemCallbacks;
		}
	}

	/// <summary>
	/// Calls Init first, so rules code that reaches the manager through this property finds the
	/// callback tables already installed.
	/// </summary>
	public static RulesManager RulesManager
	{
		get
		{
			Init();
			return RulesManager.Instance();
		}
	}

	/// <summary>
	/// Returns true only when three lookups all succeed: the session's missionNodes holds the name,
	/// the stored value is a Node, and the player's level results for that node's id list the name
	/// among CompletedMissions. The target argument is not read. Example: if a name maps to a node
	/// with id 7 and LevelResults[7].CompletedMissions contains that name, the result is true.
	/// </summary>
	public bool IsMissionComplete(object target, String name)
	{
		bool missionComplete = false;
        
        object missionNode = null;

        if (Singleton<GameManager>.Instance.SessionData.missionNodes.TryGetValue(name, out missionNode))
        {
            Node node = missionNode as Node;

            if (node != null)
            {
                LevelResultsStats stats = null;
                if (IPlayerData.LevelResults.TryGetValue(node.id, out stats))
                {
                    if (stats.CompletedMissions.Contains(name))
                    {
                        missionComplete = true;
                    }
                }
            }
        }

		return missionComplete;
	}

    public String GetDebugName(object target)
    {
        if (target != null && target is GameObject)
        {
            GameObject go = (GameObject)target;

            // A destroyed GameObject passes the type test above but compares equal to null under
            // Unity's overloaded equality, so it falls through to the empty string.
            if (go != null)
            {
                return go.name;
            }
        }

        return string.Empty;
    }

    public object GetGameObjectByName(object source, string name)
    {
        return null;
    }

    /// <summary>
    /// Two objects are allies when their CombatData Allegiance bitmasks share at least one bit.
    /// Example: 0b0011 &amp; 0b0010 = 0b0010 gives ALLY, while 0b0001 &amp; 0b0010 = 0 gives ENEMY.
    /// A null or non-GameObject on either side, or a missing CombatData, also gives ENEMY. An
    /// object compared with itself is ALLY, and that case is checked before any components are
    /// read.
    /// </summary>
    static public RelationshipType GetRelationship(object source, object target)
    {
        GameObject sourceObj = source as GameObject;
        GameObject targetObj = target as GameObject;

        if (sourceObj == null || targetObj == null)
            return RelationshipType.ENEMY;

        if (sourceObj == targetObj)
            return RelationshipType.ALLY;

        CombatData sourceCombatData = sourceObj.GetComponent<CombatData>();
        CombatData targetCombatData = targetObj.GetComponent<CombatData>();

        if (sourceCombatData != null && targetCombatData != null)
        {
            uint allySourceBit = sourceCombatData.Allegiance;
            uint allyTargetBit = targetCombatData.Allegiance;

            uint result = allySourceBit & allyTargetBit;
            if (result != 0)
                return RelationshipType.ALLY;
        }

        return RelationshipType.ENEMY;
    }

    public void Log(String s)
    {
        if (Singleton<GameManager>.Instance.Debug.debugRulesLogging)
        {
        }
    }

    public void Error(String s)
    {
    }

    public float GetPower(object target)
    {
        return 0;
    }

    public float GetCurrentHealth(object target)
    {
        CombatData combatData = null;
        if (target != null && target is GameObject)
        {
            combatData = (target as GameObject).GetComponent<CombatData>();
        }
        
        // A null target, a non-GameObject target or a missing CombatData all give 0 rather than an
        // error; GetMaxHealth below follows the same rule.
        return combatData != null ? combatData.m_healthPoints : 0f;
    }

    public float GetMaxHealth(object target)
    {
        CombatData combatData = null;
        if (target != null && target is GameObject)
        {
            combatData = (target as GameObject).GetComponent<CombatData>();
        }

        return combatData != null ? combatData.m_maxHealthPoints : 0f;
    }

    /// <summary>
    /// Sums a worth figure. The object's base value grows linearly with its combat level, and each
    /// equipped item adds the same formula with its own level. Example: value 10, valueLevel 0.5
    /// and level 4 give 10 + 10*0.5*4 = 30. One item of value 2, valueLevel 1 and level 3 adds 2 +
    /// 6 = 8, for a total of 38. Without a WargearManager the result is 0, even for the base
    /// object.
    /// </summary>
    public float GetTotalValueFromTarget(object target)
    {
        float value = 0;

        GameObject go = target as GameObject;
        // Precondition: the target is a GameObject carrying ObjectDescription, and CombatData when
        // it has a WargearManager. These components are read without null tests.
        CombatData combatData = go.GetComponent<CombatData>();
        Rules.Object obj = go.GetComponent<ObjectDescription>().ObjectDefinitionReference;
        WargearManager wargearManager = go.GetComponent<WargearManager> ();

        if (wargearManager != null)
        {
            EquipmentModule equipment = go.GetComponent<WargearManager>().EquipmentModule;

            value += obj.value + (obj.value * obj.valueLevel * combatData.m_level);

            for (int i = 0, count = equipment.equipmentList.Count; i < count; ++i)
            {
                WargearInstance wargear = equipment.equipmentList[i];
                
                value += wargear.desc.value + (wargear.desc.value * (wargear.desc.valueLevel) * wargear.level);
            }
        }

        return value;
    }

    /// <summary>
    /// Precondition: the target must be a GameObject. The as-cast yields null for any other type,
    /// and reading its name then throws.
    /// </summary>
    public string GetObjectName(object target)
    {
        return (target as GameObject).name;
    }

    /// <summary>
    /// Takes the level from the first source available. A running LevelManager's CurrentLevel comes
    /// first, then the campaign's last selected mission, and otherwise the level stored in the
    /// session's results.
    /// </summary>
    public int GetCurrentMissionLevel()
    {
        int level = 0;

        if (Singleton<LevelManager>.Exists)
        {
            level = Singleton<LevelManager>.Instance.CurrentLevel;
        }
        else if (Singleton<CampaignManager>.Exists)
        {
            // In the campaign case, the mission's scene level is offset by 6, scaled by the
            // session difficulty multiplier and truncated toward zero. Example: scene level 4 and
            // multiplier 1.5 give (4 + 6) * 1.5 = 15. The CurrentMissionLevel and Level conditions
            // subtract the same 6.
            Mission currentMission = Singleton<CampaignManager>.Instance.LastSelectedMission.mission;
            Scene scene = RulesManager.Instance().GetByName<Scene>(currentMission.content);
            float multiplier = Singleton<GameManager>.Instance.SessionData.missionDifficultyMultiplier;
            
            level = (int)((scene.level + 6) * multiplier);
        }
        else
        {
            // missionLevel is cast to int, which drops any fraction.
            level = (int)Singleton<GameManager>.Instance.SessionData.levelResultsData.missionLevel;
        }

        return level;
    }

    public int GetCurrentGuildLevel()
    {
        return IPlayerData.guildLevel;
    }

	/// <summary>
	/// Returns 1 when PlatformHelpers reports the premium build and 0 otherwise. The PremiumLevel
	/// condition hands this number to rules.
	/// </summary>
	public int GetPremiumLevel()
	{
		if(Utilities.PlatformHelpers.IsPremiumCarnage())
		{
			return 1;
		}
		return 0;
	}

	/// <summary>
	/// A name counts as unlocked when it is a key of the saved character data, or else when it
	/// names a Node that the campaign manager reports as available. Any other name returns false.
	/// Character names are checked first, so a name used for both passes without the campaign
	/// check.
	/// </summary>
	public bool IsUnlocked(String targetName)
	{
		PlayerData playerData = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData;

		if (playerData.characterDataDict.ContainsKey (targetName)) 
		{
			return true;
		}

		Node node = RulesManager.Instance().GetByName<Node>(targetName, false);
		if (node != null) 
		{
			return Singleton<CampaignManager>.Instance.IsNodeAvailable(node);
		}

		return false;
	}

	/// <summary>
	/// Looks the reward up by name and tests whether its id is among the collected star rewards.
	/// The name must resolve to a StarReward, because its id is read directly.
	/// </summary>
	public static bool HasReceivedStarReward(String reward)
	{
		Rules.StarRewards.StarReward rewardObject = RulesManager.Instance ().GetByName<Rules.StarRewards.StarReward>(reward);
		if(IPlayerData.starRewardsCollected.Contains(rewardObject.id))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Formats a number for display in five bands. Below 10 it keeps two decimals by truncation:
	/// 3.14159 becomes 314.159, then 314, then about 3.14. Below 100,000 only the integer part is
	/// shown, so 12345.9 becomes "12345". Below 10 million it shows thousands, so 2,345,678 becomes
	/// "2345K". Below 100 billion it shows millions, so 12,345,678 becomes "12M". Larger values
	/// show billions, so 123,456,789,012 becomes "123B".
	/// </summary>
	public string GetDisplayNumber(float number)
	{
		string displayNumber = string.Empty;

		if (number < 10)
		{
			number *= 100f;
			number = (int)number;
			number *= .01f;

			displayNumber = number.ToString();
		}
		else if (number < 100000)
		{
			displayNumber = ((int)number).ToString();
		}
		else if (number < 10000000) //everything updto < 10M
		{
			number *= .001f;
			displayNumber = ((int)number).ToString() + "K";
		}
		else if (number < 100000000000) //everything updto < 100B
		{
			number *= .000001f;
			displayNumber = ((int)number).ToString() + "M";
		}
		else
		{
			number *= .000000001f;
			displayNumber = ((int)number).ToString() + "B";
		}
		
		return displayNumber;
	}

    /// <summary>
    /// Returns the level from a GameObject's CombatData or from a LevelDataObject. Any other type,
    /// or a GameObject without CombatData, gives 0.
    /// </summary>
    public int GetLevel(object target)
    {
        if (target is GameObject)
        {
            CombatData combatData = (target as GameObject).GetComponent<CombatData>();
            return combatData != null ? combatData.m_level : 0;
        }
        
        if (target is SessionData.LevelDataObject)
        {
            return ((target as SessionData.LevelDataObject)).level;
        }

        return 0;
    }

    /// <summary>
    /// Resolves the container name through boostLookup and reads that boost's capacity modifier
    /// from the target's RulesMixin. It returns true only while the target's CombatData holds fewer
    /// in-game boosts than that capacity. Example: a HealthPackContainer modifier of 3 with 2
    /// health packs held gives true, and with 3 held gives false. Names missing from boostLookup go
    /// to Error and return false.
    /// </summary>
    public bool DoesContainerHaveSpace(object target, String containerName)
    {
        string boostName = null;
        boostLookup.TryGetValue(containerName, out boostName);

        if (boostName == null)
        {
            Error("Loot containerHasSpace requirement has BAD DATA: " + containerName);
            return false;
        }

        int maxSpace = int.MaxValue;

        RulesMixin rulesMixin = RulesManager.Instance().callbacks.GetRulesMixin(target);

        // "rxp" matches no case, so its capacity stays int.MaxValue and the test passes whenever
        // the held count is below that.
        switch (boostName)
        {
            case "hp":
                // The float modifier is truncated to int, so a capacity of 2.9 allows 2.
                // GetRulesMixin above throws for a GameObject without RulesHandle, so the target
                // needs one.
                maxSpace = (int)rulesMixin.GetModifier(ModifierType.HealthPackContainer);
                break;
            case "r":
                maxSpace = (int)rulesMixin.GetModifier(ModifierType.RageContainer);
                break;
            case "g":
                maxSpace = (int)rulesMixin.GetModifier(ModifierType.GrenadeContainer);
                break;
        }

        GameObject go = target as GameObject;
        if (go != null)
        {
            CombatData combatData = go.GetComponent<CombatData>();
            if (combatData != null)
            {
                if (maxSpace > BoostCombatHelpers.GetNumInGameBoosts(combatData, boostName))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Counts copies of an item across several sources added together. Every matching inventory
    /// entry counts, and so does every matching temporary wargear entry. The store, armoury and
    /// supply-cache lists stored under the target's key add at most one each. Example: two
    /// inventory entries, one temporary entry and a store match give 4.
    /// </summary>
    public int GetNumberAquired(object target, String name)
    {
        int foundObjects = 0;
        for (int i = 0, iCount= IPlayerData.inventory.Count; i < iCount; ++i)
        {
            if (IPlayerData.inventory[i].name == name)
                foundObjects++;
        }

        // Account for items which were temporarily acquired in the armoury state during this session
        for (int i = 0, iCount = temporarilyAquiredWargear.Count; i < iCount; ++i)
        {
            if (temporarilyAquiredWargear[i] == name)
                foundObjects++;
        }

        // The key is the target itself when it is a string, or else the definition name from a
        // GameObject's ObjectDescription. With neither, only the inventory and temporary sources
        // are counted.
        String targetString = target as String;
        if (targetString == null && target is GameObject)
        {
            ObjectDescription od = ((GameObject)target).GetComponent<ObjectDescription>();
            if (od != null)
            {
                targetString = od.ObjectDefinitionReference.name;
            }
        }

        if (targetString != null)
        {
            // Each saved dictionary is consulted only when it exists and holds the key, so a
            // player with no store data for this target simply adds nothing here.
            if (Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.storeItems != null && Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.storeItems.ContainsKey(targetString))
            {
                List<PlayerData.StoreItem>  storeItems = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.storeItems[targetString];
                
                for (int i = 0, iCount = storeItems.Count; i < iCount; ++i)
                {
                    // break stops at the first match, so duplicate names within one list still add
                    // only one.
                    if (storeItems[i].itemName == name)
                    {
                        foundObjects++;
                        break;
                    }
                }
            }
            if (Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.armouryItems != null && Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.armouryItems.ContainsKey(targetString))
            {
                List<PlayerData.StoreItem> armouryItems = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.armouryItems[targetString];
                for (int i = 0, iCount = armouryItems.Count; i < iCount; ++i)
                {
                    if (armouryItems[i].itemName == name)
                    {
                        foundObjects++;
                        break;
                    }
                }
            }
            if (Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.supplyCacheItems != null && Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.supplyCacheItems.ContainsKey(targetString))
            {
                List<PlayerData.StoreItem> supplyCacheItems = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.supplyCacheItems[targetString];
                for (int i = 0; i < supplyCacheItems.Count; ++i)
                {
                    if (supplyCacheItems[i].itemName == name)
                    {
                        foundObjects++;
                        break;
                    }                    
                }
            }
        }

        return foundObjects;
    }

    /// <summary>
    /// Resolves a rules Object definition from a codex entry, from a GameObject's
    /// ObjectDescription, or from a definition name. Null and other types give null. A GameObject
    /// must carry ObjectDescription, because its reference is read directly.
    /// </summary>
    public Rules.Object GetObjectDefinition(object target)
    {
        if (target == null)
            return null;

        if (target is CodexMapEntry)
        {
            return ((CodexMapEntry)target).codexObjectDefinition;
        }

        GameObject go = target as GameObject;
        if (go != null)
        {
            ObjectDescription od = go.GetComponent<ObjectDescription>();
            return od.ObjectDefinitionReference;
        }

        String s = target as String;
        if (s != null)
        {
            return RulesManager.Instance().GetByName<Rules.Object>(s);
        }

        return null;
    }

    /// <summary>
    /// Reactivates every GameObject that MegaBossDestructible.nodeLookup lists for this node's
    /// GameObject. A node with no entry is left unchanged.
    /// </summary>
    public void ReuseCommonNode(CommonSceneNode node)
    {
        List<GameObject> gameobjects = null;
        MegaBossDestructible.nodeLookup.TryGetValue(node.gameObject, out gameobjects);

        if (gameobjects != null)
        {
            for(int i = 0, iCount = gameobjects.Count; i < iCount; ++i)
            {
                gameobjects[i].SetActive(true);
            }
        }
    }

	public object GetInstanceController(object target)
	{   
		GameObject inst = null;
		return inst;
    }

    public object FindChildWithName(object obj, String name)
    {
        return GameObjectHelpers.FindChildWithName(obj as GameObject, name);
    }

    /// <summary>
    /// Time.time counts seconds since the game started, so this is whole seconds truncated, not
    /// frames: 12.7 s gives 12.
    /// </summary>
    public int GetTickCount()
    {
        return (int)Time.time;
    }

    /// <summary>
    /// Creates the object a rule spawns and aims it. The source falls back to dummySourceObj. The
    /// spawn point is the source's position, or a named bone's position when the source's
    /// CharacterManager finds that bone. Objects tagged "character" go through SpawnCharacter with
    /// the source's allegiance, and others go through SpawnObject. The object is then turned toward
    /// the target or along the source's facing, after which its movement components are started.
    /// The using block times the whole spawn under the object's name.
    /// </summary>
    public object SpawnObject(object source, object target, float value, RuleContext context, Rule rule, Rules.Object spawnObject)
    {
        GameObject spawned = null;

		using (TalviNia.Benchmark.Start ("SpawnObject {0}", new object[]{ spawnObject.gameObjectName })) 
		{
	        if (source == null) 
				source = dummySourceObj; 

	        GameObject sourceObj = source as GameObject;
	        // Precondition: the source is a GameObject. It is dereferenced here, ahead of the
	        // checks on target, context and rule below.
	        CombatData combatData = sourceObj.GetComponent<CombatData>();

	        // Target, context and rule are all required, and each missing one raises an exception
	        // instead of returning null.
	        if (target == null)
	            throw new Exception("RulesSystemCallbacks.TriggerAffect Null target - error" + rule.name);

	        if (context == null)
	            throw new Exception("RulesSystemCallbacks.TriggerAffect Null context - error" + rule.name);
	        
			if (rule == null)
	            throw new Exception("RulesSystemCallbacks.TriggerAffect Null rule - error");

	        GameObject attachedTo = null;
	        Vector3 direction = Vector3.right;

	        // Beginning spawn from Vector3
			Vector3 spawnPos = sourceObj.transform.position;

			if(!String.IsNullOrEmpty(spawnObject.spawnFromChildGameObject))
			{
				// The source needs a CharacterManager on this path. If the bone is not found,
				// spawnPos keeps the source's own position.
				attachedTo = sourceObj.GetComponent<CharacterManager>().FindBoneGameObject(spawnObject.spawnFromChildGameObject);

				if(attachedTo != null)
				{
					spawnPos = attachedTo.transform.position;
				}
			}

			if(!spawnObject.tags.Contains("character"))
			{
				spawned = WorldObjectHelpers.SpawnObject(sourceObj, spawnObject.gameObjectName, spawnObject, spawnPos, Quaternion.identity);
			}
			else 
			{
                // The rule value becomes both level arguments after subtracting one, so a value of
                // 5 passes 4 and 4. The source is recorded as Creator, which GetCreator and the
                // IsCreatorDead condition later read.
                spawned = WorldObjectHelpers.SpawnCharacter(sourceObj, spawnObject, sourceObj, combatData.Allegiance, (int)value - 1, (int)value - 1);
                spawned.GetComponent<ObjectDescription>().Creator = sourceObj;
			}

			if (!rule.valueStr.Equals ("AimAtTarget")) 
			{
				// Both branches pick the source's forward, reversed when valueStr is "BACKWARDS".
				// A source not named "host", or one with no attach bone, also has attachedTo
				// cleared.
				if (attachedTo != null && sourceObj.name.Equals ("host")) 
				{
					if (!String.IsNullOrEmpty (rule.valueStr) && rule.valueStr.Equals ("BACKWARDS")) 
					{
						direction = -sourceObj.transform.forward;
					} 
					else 
					{
						direction = sourceObj.transform.forward;
					}
				} 
				else 
				{
					attachedTo = null;

					if (sourceObj != null)
					{
						if (!String.IsNullOrEmpty (rule.valueStr) && rule.valueStr.Equals ("BACKWARDS"))
						{
							direction = -sourceObj.transform.forward;
						}
						else 
						{
							direction = sourceObj.transform.forward;
						}
					}
				}

				// The chosen direction is tilted by the context's SHOT_ANGLE variable, when it is
				// set, plus the definition's angleOffset. The turn is about the source's negative
				// right axis. Example: SHOT_ANGLE 10 and angleOffset 5 give a 15 degree turn.
				// LookAt then points the spawned object along the result.
				float angleWithModifiers = 0;
				object snapAngle;

				snapAngle = context.GetVariable("SHOT_ANGLE");
				// Convert.ToSingle accepts any boxed numeric type stored in the context, so the
				// variable may hold an int or a double as well as a float.
				angleWithModifiers += (snapAngle != null) ? Convert.ToSingle (snapAngle) : 0;

				angleWithModifiers += spawnObject.angleOffset;

				direction = Quaternion.AngleAxis (angleWithModifiers, -sourceObj.transform.right) * direction;

				spawned.transform.LookAt (spawned.transform.position + direction);
			}
			else 
			{
                // With "AimAtTarget" the target must be a GameObject that has a CharacterManager
                // with a CenterRoot_joint bone; the spawned object faces that bone directly, and
                // no angle offsets apply.
                GameObject target_go = target as GameObject;
				GameObject forwardJoint = target_go.GetComponent<CharacterManager>().FindBoneGameObject("CenterRoot_joint");
				spawned.transform.LookAt (forwardJoint.transform);
			}

			// Projectile and movement set-up run after the rotation is fixed, so both start with
			// the final facing. MovementController.Update is invoked once directly here, right
			// after spawning.
			ProjectileMovement projectileMovement = spawned.GetComponent<ProjectileMovement>();

			if(projectileMovement != null)
			{
				projectileMovement.Initialize();
			}

			MovementController movementController = spawned.GetComponent<MovementController>();

			if(movementController != null)
			{
				movementController.Update();
			}
		}

        return spawned;
	}
    
	/// <summary>
	/// Applies a rule's presentation effects to the target in a fixed order. Animator inputs are
	/// queued on the target's AnimationController first, then each VFX trigger, then each SFX
	/// trigger, then each popup. Source falls back to dummySourceObj. Target, context and rule are
	/// required, and each missing one raises an exception. The value argument is not read.
	/// </summary>
	public void TriggerAffect(object source, object target, float value, RuleContext context, Rule rule)
	{
		if (source == null) 
			source = dummySourceObj; 

		GameObject sourceObj = source as GameObject;
        GameObject targetObj = target as GameObject;

        if (target == null)
            throw new Exception("RulesSystemCallbacks.TriggerAffect Null target - error" + rule.name);

        if (context == null)
            throw new Exception("RulesSystemCallbacks.TriggerAffect Null context - error" + rule.name);
        
		if (rule == null)
            throw new Exception("RulesSystemCallbacks.TriggerAffect Null rule - error");

		// animationVars may be null. vfxtriggers, sfxtriggers and popups are iterated without a
		// test, so they must be non-null lists.
		if (rule.animationVars != null) 
		{
			foreach (AnimationVar animationVar in rule.animationVars) 
			{
				if(Singleton<GameManager>.Instance.Debug.debugEventsOfCharacter != null && Singleton<GameManager>.Instance.Debug.debugEventsOfCharacter.Equals(sourceObj.name))
				{
				}

				// The target must be a GameObject here, because its name is read for the benchmark
				// label. A target without an AnimationController skips the input.
				using (TalviNia.Benchmark.Start ("Queueing Animation Var {0} {1} {2} {3}", new object[] {targetObj.name, animationVar.varName, animationVar.type, animationVar.value})) 
				{
					AnimationController animationController = targetObj.GetComponent<AnimationController> ();
					if (animationController != null) 
					{
						animationController.QueueAnimatorInputs (animationVar);
					}
				}
			}
		}

        for (int i = 0, iCount=rule.vfxtriggers.Count; i < iCount; ++i)
        {
            // Rule effects pass Vector3.zero as the vector argument and no StatusInstance.
            // OnStatusAdded, by contrast, attaches the StatusInstance to each effect.
            PlayVFX(rule.vfxtriggers[i], sourceObj, targetObj, Vector3.zero);
        }
        
        for (int i = 0, iCount=rule.sfxtriggers.Count; i < iCount; ++i)
        {
            var sfx = rule.sfxtriggers[i];
            // The raw source, not sourceObj, is passed on, so the trigger's conditions see the
            // same object the rule supplied.
            PlaySFXOnRule(sfx, targetObj, source);
        }

        foreach (Popup popup in rule.popups)
        {
            // Popups run with null arguments, so only the popup's own data drives what it shows.
            using(TalviNia.Benchmark.Start("Execute Popup : {0}", popup.popupType))
                popup.Execute(null, null, null);
        }
	}

    public void OnStartCall(int index, object contextData)
    {
    }
    public void OnEndCall(int index, bool triggeredByStatus)
    {
    }

    /// <summary>
    /// Finds the RulesMixin for several kinds of target. A GameObject uses its RulesHandle, a
    /// LevelDataObject uses its player object, and any string uses the session's inventory player
    /// object. A GameObject without RulesHandle throws. A string with no inventory player, or any
    /// other type, returns null.
    /// </summary>
    public RulesMixin GetRulesMixin(object gameObject)
    {
        RulesMixin rulesMixin = null;

        if (gameObject is GameObject)
        {
			
            GameObject go = (GameObject)gameObject;
            
            if (go != null)
            {
                RulesHandle rulesHandle = go.GetComponent<RulesHandle>();

                if (rulesHandle != null)
                {
                    rulesMixin = rulesHandle.RulesMixin;
                }
                else
                {
                    throw new Exception(go.name + " GetRulesMixin : object pointer has no RulesHandle component");
                }
            }
            else
            {
                // A destroyed GameObject passes the is test above but compares equal to null under
                // Unity's overloaded equality, which routes it to this exception.
                throw new Exception("GetRulesMixin passed wrong object type");
            }
        }
        else
        {
            if (gameObject is SessionData.LevelDataObject)
            {
                // The LevelDataObject's player object must carry RulesHandle, because its mixin is
                // returned without a null test.
                return ((SessionData.LevelDataObject)gameObject).playerGameObject.GetComponent<RulesHandle>().RulesMixin;
            }

            string goString = gameObject as string;
            if(goString != null)
            {
                if(Singleton<GameManager>.Instance.SessionData.InventoryPlayerObject != null)
                {
                rulesMixin = Singleton<GameManager>.Instance.SessionData.InventoryPlayerObject.GetComponent<RulesHandle>().RulesMixin;
                }
            }
        }
        return rulesMixin;
    }
	
	void OnStatusChange(StatusInstance si)
	{
		

	}
	
	/// <summary>
	/// Presents a newly added status. When the target is a GameObject, each VFX trigger plays with
	/// the caster as source and the StatusInstance attached. Every animation variable also goes to
	/// the target's AnimationController, and each SFX trigger is queued. Camera policy, music
	/// trigger and global sound alteration apply whatever the target's type. OnStatusRemoved
	/// reverts the animation variables, removes the camera policy and music, and tells the audio
	/// and VFX managers that the status ended.
	/// </summary>
	public void OnStatusAdded(RulesMixin rm,StatusInstance si)
	{
		GameObject target = si.target as GameObject;
        GameObject creator = si.caster as GameObject;

		if (target != null)
		{
            for (int i = 0, iCount=si.status.vfxtriggers.Count; i<iCount; ++i)
            {
                PlayVFX(si.status.vfxtriggers[i], creator, target, Vector3.zero, si);
            }

            if (si.status.animationVars != null)
            {
                AnimationController animationController = target.GetComponent<AnimationController>();

                if (animationController != null)
                {
                    for (int i = 0, iCount=si.status.animationVars.Count; i<iCount; ++i)
                    {
                        // Status variables go through ProcessAnimationVar here and through
                        // RevertAnimationVar on removal. Rule variables in TriggerAffect are
                        // queued with QueueAnimatorInputs instead.
                        animationController.ProcessAnimationVar(si.status.animationVars[i]);
                    }
                }
            }

			for (int i = 0, iCount=si.status.sfxtriggers.Count; i<iCount; ++i)
			{
				var sfx = si.status.sfxtriggers[i];
				PlaySFXOnStatus(sfx, si, target);
			}
        }
        
        // Set the camera policy
        if (si.status.cameraPolicy != null && Singleton<LevelManager>.Exists)
        {
            // The StatusInstance itself is handed over, and OnStatusRemoved passes the same
            // instance to RemoveGameplayEventCameraPolicy. Without a LevelManager, no policy is
            // added.
            Singleton<LevelManager>.Instance.GameplayCamera.AddGameplayEventCameraPolicy( si );
        }
        
        if (si.status.musicTrigger != null)
            Singleton<AudioManager>.Instance.AddMusicTrigger(si.status.musicTrigger);

		if (si.status.sfxAlter != null) 
		{
			// The alteration is passed together with the StatusInstance, and OnStatusRemoved later
			// calls StatusExpired with that same instance.
			Singleton<AudioManager>.Instance.ApplyGlobalSoundAlter(si.status.sfxAlter, si);
		}
    }

    public void OnStatusRemoved(RulesMixin rm,StatusInstance si)
    {
        GameObject target = si.target as GameObject;

        if ( target != null && si.status.animationVars != null )
        {   
            foreach ( AnimationVar animationVar in si.status.animationVars )
            {
                AnimationController animationController = target.GetComponent<AnimationController>();

                if (animationController != null )
                { 
                    animationController.RevertAnimationVar( animationVar );
                }
            }
        }

        if ( si.status.cameraPolicy != null && Singleton<LevelManager>.Exists )
        {
            Singleton<LevelManager>.Instance.GameplayCamera.RemoveGameplayEventCameraPolicy( si );
        }

        // A music trigger flagged persistWithoutStatus keeps playing after its status ends; every
        // other trigger is removed here.
        if (si.status.musicTrigger != null && !si.status.musicTrigger.persistWithoutStatus)
            Singleton<AudioManager>.Instance.RemoveMusicTrigger(si.status.musicTrigger);
        
        // StatusExpired and StopVFX run for every removed status, whether or not it had sound or
        // visual triggers.
        Singleton<AudioManager>.Instance.StatusExpired(si);

        Singleton<VFXManager>.Instance.StopVFX(si);
    }
    
    public void OnStatusUpdated(RulesMixin rm, StatusInstance si)
    {
    }

    public string GetLocalizedStringByLocID(string locID)
    {
        string returnString = TalviNia.LocManager.Instance.GetLocString(locID);

        return returnString;
    }

    /// <summary>
    /// Queues a rules popup (its data under the PopupManager.POPUPINFO_ keys) with the popup manager.
    /// </summary>
    public void RequestPopup(System.Collections.Hashtable popupData)
    {
        TalviNia.PopupManager.Instance.RequestPopup(new TalviNia.PopupManager.PopupInfo(popupData));
    }

    /// <summary>
    /// Re-applies the lasting parts of a status: camera policy, music trigger and SFX triggers. The
    /// SFX go through PlaySFXOnRule with the caster as source, so they are queued without the
    /// StatusInstance. Unlike OnStatusAdded, the camera step does not check that a LevelManager
    /// exists, and no VFX or animation variables are replayed.
    /// </summary>
    public void OnStatusRestored(RulesMixin rm, StatusInstance si)
    {
        GameObject target = si.target as GameObject;
	        
        if ( si.status.cameraPolicy != null)
            Singleton<LevelManager>.Instance.GameplayCamera.AddGameplayEventCameraPolicy( si );

        if (si.status.musicTrigger != null)
            Singleton<AudioManager>.Instance.AddMusicTrigger(si.status.musicTrigger);
            
        for (int i = 0, iCount=si.status.sfxtriggers.Count; i<iCount; ++i)
        {
            var sfx = si.status.sfxtriggers[i];

            PlaySFXOnRule(sfx, target, si.caster);
        }

        OnStatusChange(si);
    }

    static public Rules.Object GetObject(GameObject gameObject)
    {
        Rules.Object ret = gameObject.GetComponent<ObjectDescription>().ObjectDefinitionReference;
        return ret; 
    }

    /// <summary>
    /// Returns the creator recorded on the target's ObjectDescription, such as the one SpawnObject
    /// sets for spawned characters. The target must be a GameObject. Without an ObjectDescription
    /// the result is null.
    /// </summary>
    public object GetCreator(object target)
    {
        GameObject go = target as GameObject;
        ObjectDescription od = go.GetComponent<ObjectDescription>();
        if (od != null)
        {
            GameObject creator = od.Creator;

            // A destroyed creator compares equal to null under Unity's equality, and this test
            // turns it into a plain null for callers.
            if (creator == null)
                return null;

            return creator;
        }
        
        return null;
    }
	
	/// <summary>
	/// Queues the trigger's sound when its conditions pass for the caster and target, then recurses
	/// into its child triggers under the same test. A failing parent skips its whole subtree. A
	/// parent with an empty sfx still lets its children play. Example: if the parent passes and
	/// child A fails, A's own children are never checked.
	/// </summary>
	public void PlaySFXOnStatus(Rules.SFXTrigger sourceTrigger, Rules.StatusInstance si, GameObject affected)
    {
        if (sourceTrigger.conditions.Evaluate("sfxtrigger", si.caster, si.target ))
        {
            if (string.IsNullOrEmpty(sourceTrigger.sfx) == false)
            {
                Singleton<AudioManager>.Instance.QueueSFX(sourceTrigger, affected.transform, si, sourceTrigger.sfxAlterList );
            }

            for (int i = 0, iCount=sourceTrigger.sfxTriggerList.Count; i<iCount; ++i)
            {
                PlaySFXOnStatus(sourceTrigger.sfxTriggerList[i], si, affected);
            }
        }
    }
    
	/// <summary>
	/// Walks the trigger tree like PlaySFXOnStatus, but evaluates conditions against the given
	/// source and affected object and passes no StatusInstance to QueueSFX. The affected object
	/// must be non-null whenever a sound is queued, because its transform is read.
	/// </summary>
	public void PlaySFXOnRule(Rules.SFXTrigger sourceTrigger, GameObject affected, object source)
    {
        if (sourceTrigger.conditions.Evaluate("sfxtrigger", source, affected))
        {
            if (string.IsNullOrEmpty(sourceTrigger.sfx) == false)
            {
                using (TalviNia.Benchmark.Start ("QUEUE SFX : {0}", sourceTrigger.sfx) )
                {
                    Singleton<AudioManager>.Instance.QueueSFX(sourceTrigger, affected.transform, null, sourceTrigger.sfxAlterList);
                }
            }
            for (int i = 0, iCount = sourceTrigger.sfxTriggerList.Count; i < iCount; ++i)
            {
                PlaySFXOnRule(sourceTrigger.sfxTriggerList[i], affected, source);
            }
        }
    }
    
    /// <summary>
    /// Walks a VFX trigger tree like the SFX versions. A trigger queues its effect when its
    /// conditions pass, and children are visited only under a passing parent. A null affected
    /// object is allowed and passes a null transform. The optional StatusInstance travels down to
    /// every child.
    /// </summary>
    public static void PlayVFX(Rules.VFXTrigger sourceTrigger, GameObject source, GameObject affected, Vector3 vector, Rules.StatusInstance si = null)
    {
        if (sourceTrigger.conditions.Evaluate("vfxtrigger", source, affected))
        {
            
            if (string.IsNullOrEmpty(sourceTrigger.vfx) == false)
            {
                using (TalviNia.Benchmark.Start ("QUEUE VFX : {0}", sourceTrigger.vfx) )
                {
                    Transform affectedTransform = null;
                    if(affected != null)
                    {
                        affectedTransform = affected.transform;
                    }

                    Singleton<VFXManager>.Instance.QueueVFX(sourceTrigger, affectedTransform, vector, si);
                }
            }

            for (int i = 0, iCount = sourceTrigger.vfxTriggerList.Count; i < iCount; ++i)
            {
                PlayVFX(sourceTrigger.vfxTriggerList[i], source, affected, vector, si);
            }
        }
    }
    
    /// <summary>
    /// Lower health percentages sort first, and equal health percentages compare as 0.
    /// </summary>
    public static int SortByMostHurt(object a, object b)
    {
        // Both arguments must be GameObjects with CombatData. The MostHurt search passes this
        // method to List.Sort as its comparison, e.g. 0.2 health sorts before 0.8.
        CombatData combatDataA = (a as GameObject).GetComponent<CombatData>();
        CombatData combatDataB = (b as GameObject).GetComponent<CombatData>();

        return combatDataA.CurrentHealthPercent.CompareTo(combatDataB.CurrentHealthPercent);
    }

    /// <summary>
    /// Groups the game's condition callbacks. Each nested class implements
    /// IConditionCallback.Evaluate, receiving the Condition under test with its value string and
    /// datas map, plus the condition target and self objects, and returns a float. Yes/no
    /// conditions return 1 or 0, and measuring conditions return the measurement itself.
    /// </summary>
    public class ConditionCallbacks
    {
        // add new callbacks here ----------------------------------
        public static IConditionCallback[] callbacks =
        {
            new RulesSystemCallbacks.ConditionCallbacks.LevelScore(),
            new RulesSystemCallbacks.ConditionCallbacks.LevelTime(),
            new RulesSystemCallbacks.ConditionCallbacks.LevelKills(),
            new RulesSystemCallbacks.ConditionCallbacks.LevelDamageDone(),
            new RulesSystemCallbacks.ConditionCallbacks.LevelDamageTaken(),
            new RulesSystemCallbacks.ConditionCallbacks.LevelMeleeDamage(),
            new RulesSystemCallbacks.ConditionCallbacks.LevelRangeDamage(),
            new RulesSystemCallbacks.ConditionCallbacks.LevelEnvironment(),
            new RulesSystemCallbacks.ConditionCallbacks.CurrentMissionLevel(),
            new RulesSystemCallbacks.ConditionCallbacks.Relationship(),
            new RulesSystemCallbacks.ConditionCallbacks.Level(),
            new RulesSystemCallbacks.ConditionCallbacks.IsPlayerControlled(),
            new RulesSystemCallbacks.ConditionCallbacks.secondaryRangeResource(),
            new RulesSystemCallbacks.ConditionCallbacks.secondaryMeleeResource(),
            new RulesSystemCallbacks.ConditionCallbacks.AIMoraleHealthSelf(),
            new RulesSystemCallbacks.ConditionCallbacks.AIMoraleHealthGroup(),
            new RulesSystemCallbacks.ConditionCallbacks.AIMoraleKillStreak(),
            new RulesSystemCallbacks.ConditionCallbacks.AIEnemySideLeft(),
			new RulesSystemCallbacks.ConditionCallbacks.AIEnemyDistance(),
			new RulesSystemCallbacks.ConditionCallbacks.AIEnemyDistanceHorizontal(),
            new RulesSystemCallbacks.ConditionCallbacks.Distance(),
			new RulesSystemCallbacks.ConditionCallbacks.DistanceInFront(),
			new RulesSystemCallbacks.ConditionCallbacks.DistanceBetweenBones(),
			new RulesSystemCallbacks.ConditionCallbacks.DistanceFromBone(),
			new RulesSystemCallbacks.ConditionCallbacks.HorizontalDistance(),
			new RulesSystemCallbacks.ConditionCallbacks.VerticalDistance(),
			new RulesSystemCallbacks.ConditionCallbacks.DistanceToTheGround(),
			new RulesSystemCallbacks.ConditionCallbacks.IsInFront(),
            new RulesSystemCallbacks.ConditionCallbacks.HealthPercent(),
            new RulesSystemCallbacks.ConditionCallbacks.IsAlive(),
            new RulesSystemCallbacks.ConditionCallbacks.ObjectTag(),
            new RulesSystemCallbacks.ConditionCallbacks.ObjectInHazard(),
            new RulesSystemCallbacks.ConditionCallbacks.ObjectAboveBreakablePlatform(),
            new RulesSystemCallbacks.ConditionCallbacks.IsBossLevel(),
            new RulesSystemCallbacks.ConditionCallbacks.WeaponHeat(),
            new RulesSystemCallbacks.ConditionCallbacks.IsDescent(),
            new RulesSystemCallbacks.ConditionCallbacks.IsOnScreen(),
			new RulesSystemCallbacks.ConditionCallbacks.IsGrounded(),
			new RulesSystemCallbacks.ConditionCallbacks.IsLedgeInFront(),
			new RulesSystemCallbacks.ConditionCallbacks.IsWallInFront(),
			new RulesSystemCallbacks.ConditionCallbacks.ClearPath(),
			new RulesSystemCallbacks.ConditionCallbacks.IsFacing(),
			new RulesSystemCallbacks.ConditionCallbacks.IsFacingMe(),
			new RulesSystemCallbacks.ConditionCallbacks.IsCreatorDead(),
			new RulesSystemCallbacks.ConditionCallbacks.CurrentPrefabGroupHasTag(),
			new RulesSystemCallbacks.ConditionCallbacks.OnboardingComplete(),
			new RulesSystemCallbacks.ConditionCallbacks.CurrentScene(),
			new RulesSystemCallbacks.ConditionCallbacks.LevelSceneName(),
			new RulesSystemCallbacks.ConditionCallbacks.SelectedMission(),
			new RulesSystemCallbacks.ConditionCallbacks.SelectedMissionIsCompleted(),
		    new RulesSystemCallbacks.ConditionCallbacks.HasWeaponArchetype(),
		   	new RulesSystemCallbacks.ConditionCallbacks.RewardUnlocked(),
			new RulesSystemCallbacks.ConditionCallbacks.IsRestrictedMovementByCamera (),
            new RulesSystemCallbacks.ConditionCallbacks.PremiumLevel (),
			new RulesSystemCallbacks.ConditionCallbacks.RandomFromObjectValue(),
			new RulesSystemCallbacks.ConditionCallbacks.InScreenFrame(),
			new RulesSystemCallbacks.ConditionCallbacks.TutorialFlowComplete(),
		};

        /// <summary>
        /// The common library callbacks come first, then this array in declaration order, and Init
        /// wraps the result in a CallbackableTable. A new list is built on each call, so the static
        /// arrays are left unchanged.
        /// </summary>
        public static List<IConditionCallback> Get()
        {
            List<IConditionCallback> list = new List<IConditionCallback>(Rules.CommonConditionCallbacks.callbacks);
            list.AddRange(callbacks);
            return list;
        }

        /// <summary>
        /// Normalizes the session's level score by the condition's LevelScale data and by mission
        /// level plus one. Example: score 1000, LevelScale "10" and missionLevel 4 give 1000 / 10 /
        /// 5 = 20. The damage conditions below use the same formula on their own statistic.
        /// </summary>
        public class LevelScore : IConditionCallback
        {
            float IConditionCallback.Evaluate(
                Condition condition,
                object conditionTarget,
                object self,
                ref List<StatusInstance> foundStatus,
                RuleContext context )
            {
                float result = Singleton<GameManager>.Instance.SessionData.levelResultsData.levelScore;
                float levelScaleAmount = 0f;
                
                float.TryParse(condition.datas.GetMaybe("LevelScale"), out levelScaleAmount);
                result = result/levelScaleAmount/(Singleton<GameManager>.Instance.SessionData.levelResultsData.missionLevel+1);
                return result;
            }
        }

        /// <summary>
        /// Raw session level time, with no scaling; the condition's data and objects are ignored.
        /// </summary>
        public class LevelTime : IConditionCallback
        {
            float IConditionCallback.Evaluate(
                Condition condition,
                object conditionTarget,
                object self,
                ref List<StatusInstance> foundStatus,
                RuleContext context )
            {
                float result = Singleton<GameManager>.Instance.SessionData.levelResultsData.levelTime;
                return result;
            }
        }

        /// <summary>
        /// Raw session kill count, read as a float; nothing is scaled or filtered.
        /// </summary>
        public class LevelKills : IConditionCallback
        {
            float IConditionCallback.Evaluate(
                Condition condition,
                object conditionTarget,
                object self,
                ref List<StatusInstance> foundStatus,
                RuleContext context )
            {
                float result = Singleton<GameManager>.Instance.SessionData.levelResultsData.levelKills;
                return result;
            }
        }

        /// <summary>
        /// Same scaling as LevelScore applied to damage done. Example: damage 600, LevelScale "2"
        /// and missionLevel 2 give 600 / 2 / 3 = 100.
        /// </summary>
        public class LevelDamageDone : IConditionCallback
        {
            float IConditionCallback.Evaluate(
                Condition condition,
                object conditionTarget,
                object self,
                ref List<StatusInstance> foundStatus,
                RuleContext context )
            {
                float result = Singleton<GameManager>.Instance.SessionData.levelResultsData.levelDamageDone;
                float levelScaleAmount = 0f;

                float.TryParse(condition.datas.GetMaybe("LevelScale"), out levelScaleAmount);
                result = result / levelScaleAmount / (Singleton<GameManager>.Instance.SessionData.levelResultsData.missionLevel+1);
                
                return result;
            }
        }

        /// <summary>
        /// Same scaling applied to damage taken, so a larger mission level shrinks the value for
        /// the same raw damage.
        /// </summary>
        public class LevelDamageTaken : IConditionCallback
        {
            float IConditionCallback.Evaluate(
                Condition condition,
                object conditionTarget,
                object self,
                ref List<StatusInstance> foundStatus,
                RuleContext context )
            {
                float result = Singleton<GameManager>.Instance.SessionData.levelResultsData.levelDamageTaken;
                float levelScaleAmount = 0f;

                float.TryParse(condition.datas.GetMaybe("LevelScale"), out levelScaleAmount);
                result = result / levelScaleAmount / (Singleton<GameManager>.Instance.SessionData.levelResultsData.missionLevel+1);
              
                return result;
            }
        }

        /// <summary>
        /// Same scaling applied to melee damage recorded for the level.
        /// </summary>
        public class LevelMeleeDamage : IConditionCallback
        {
            float IConditionCallback.Evaluate(
                Condition condition,
                object conditionTarget,
                object self,
                ref List<StatusInstance> foundStatus,
                RuleContext context )
            {
                float result = Singleton<GameManager>.Instance.SessionData.levelResultsData.levelMeleeDamage;
                float levelScaleAmount = 0f;

                float.TryParse(condition.datas.GetMaybe("LevelScale"), out levelScaleAmount);
                result = result / levelScaleAmount / (Singleton<GameManager>.Instance.SessionData.levelResultsData.missionLevel+1);

                return result;
            }
        }

        /// <summary>
        /// Same scaling applied to ranged damage recorded for the level.
        /// </summary>
        public class LevelRangeDamage : IConditionCallback
        {
            float IConditionCallback.Evaluate(
                Condition condition,
                object conditionTarget,
                object self,
                ref List<StatusInstance> foundStatus,
                RuleContext context )
            {
                float result = Singleton<GameManager>.Instance.SessionData.levelResultsData.levelRangeDamage;
                float levelScaleAmount = 0f;

                float.TryParse(condition.datas.GetMaybe("LevelScale"), out levelScaleAmount);
                result = result / levelScaleAmount / (Singleton<GameManager>.Instance.SessionData.levelResultsData.missionLevel+1);

                return result;
            }
        }

        /// <summary>
        /// Compares condition.value with the Environment entry of the current scene's data and
        /// returns 1 on an exact match.
        /// </summary>
        public class LevelEnvironment : IConditionCallback
        {
            float IConditionCallback.Evaluate(
              Condition condition,
              object conditionTarget,
              object self,
              ref List<StatusInstance> foundStatus,
              RuleContext context)
            {
                var scene = Singleton<GameManager>.Instance.SessionData.currentScene;

                if (condition.value.Equals(scene.data.GetMaybe("Environment")))
                    return 1f;
                else
                    return 0f;
            }
        }
        /// <summary>
        /// Reports the mission level on the scene's own scale. Outside a level, it reads the level
        /// of the scene definition named in the session. Inside one, it takes
        /// LevelManager.CurrentLevel minus 6, matching the +6 in GetCurrentMissionLevel. Example:
        /// CurrentLevel 10 gives 4.
        /// </summary>
        public class CurrentMissionLevel : IConditionCallback
        {
            float IConditionCallback.Evaluate(
                Condition condition,
                object conditionTarget,
                object self,
                ref List<StatusInstance> foundStatus,
                RuleContext context )
            {
                if ( Singleton<LevelManager>.Exists == false )
                {
                    Rules.Scene scene = RulesManager.Instance().GetByName<Rules.Scene>(Singleton<GameManager>.Instance.SessionData.sceneDefinitionName);
                    if ( scene != null)
                        return scene.level;
                }
                return Singleton<LevelManager>.Instance.CurrentLevel - 6;
            }
        }

        /// <summary>
        /// Returns 1 when condition.value equals "ALLY" or "ENEMY" as decided by shared Allegiance
        /// bits between self and the target, and 0 otherwise. When either object is null, the
        /// result is 0. Both objects must carry CombatData. Example: value "ENEMY" with allegiances
        /// 0b01 and 0b10, which share no bit, gives 1.
        /// </summary>
        public class Relationship : IConditionCallback
        {
            float IConditionCallback.Evaluate(
                Condition condition,
                object conditionTarget,
                object self,
                ref List<StatusInstance> foundStatus,
                RuleContext context )
            {
                if (self != null && conditionTarget != null)
                {
                    RelationshipType relationship = RelationshipType.NONE;
                    
                    GameObject controller_one = (self as GameObject);
                    GameObject controller_two = (conditionTarget as GameObject);

                    CombatData combatData_one = controller_one.GetComponent<CombatData>();
                    CombatData combatData_two = controller_two.GetComponent<CombatData>();

                    if (combatData_one == combatData_two)
                        relationship = RelationshipType.ALLY;

                    uint allyBit = combatData_one.Allegiance;
                    uint enemyBit = combatData_two.Allegiance;

                    uint result = allyBit & enemyBit;
                    if (result != 0)
                        relationship = RelationshipType.ALLY;
                    else
                        relationship = RelationshipType.ENEMY;

                    string relationshipString = relationship.ToString();

                    if ( condition.value.Equals(relationshipString) )
                        return 1f;
                }

                return 0f;
            }
        }

        /// <summary>
        /// Combat level minus 6, so a CombatData m_level of 11 gives 5. Non-GameObject targets give
        /// 0, and a GameObject must carry CombatData.
        /// </summary>
        public class Level : IConditionCallback
        {
            float IConditionCallback.Evaluate(
                Condition condition,
                object conditionTarget,
                object self,
                ref List<StatusInstance> foundStatus,
                RuleContext context )
            {
                if (conditionTarget is GameObject)
                {
                    int level = (conditionTarget as GameObject).GetComponent<CombatData>().m_level-6;
                    return level;
                }
                return 0;
            }
        }

        /// <summary>
        /// Returns 1 only for the object named "host", and SpawnObject tests the same name. The
        /// target must be a GameObject.
        /// </summary>
        public class IsPlayerControlled : IConditionCallback
        {
            float IConditionCallback.Evaluate(
                Condition condition,
                object conditionTarget,
                object self,
                ref List<StatusInstance> foundStatus,
                RuleContext context)
            {
                GameObject go = conditionTarget as GameObject;

                if (go.name.Equals("host"))
                    return 1f;
                else
                    return 0f;
            }
        }

        /// <summary>
        /// A null or non-GameObject target gives 0. A GameObject must carry CombatData, because
        /// IsAlive is read directly.
        /// </summary>
        public class IsAlive : IConditionCallback
        {
            float IConditionCallback.Evaluate(
                Condition condition,
                object conditionTarget,
                object self,
                ref List<StatusInstance> foundStatus,
                RuleContext context )
            {
                GameObject go = conditionTarget as GameObject;

                if ((go != null) && (go.GetComponent<CombatData>().IsAlive))
                    return 1f;
                else
                    return 0f;
            }
        }

        /// <summary>
        /// Returns 1 when the tags of the target's rules definition contain condition.value
        /// exactly. The target needs an ObjectDescription.
        /// </summary>
        public class ObjectTag : IConditionCallback
        {
            float IConditionCallback.Evaluate(
                Condition condition,
                object conditionTarget,
                object self,
                ref List<StatusInstance> foundStatus,
                RuleContext context )
            {
                GameObject go = conditionTarget as GameObject;

                ObjectDescription od = go.GetComponent <ObjectDescription>();

                if( od.ObjectDefinitionReference.tags.Contains(condition.value) )
                    return 1f;
                else
                    return 0f;
            }
        }

        /// <summary>
        /// secondaryRangeResource and secondaryMeleeResource both return the same CombatData field,
        /// secondaryResourceRemaining.
        /// </summary>
        public class secondaryRangeResource : IConditionCallback
        {
            float IConditionCallback.Evaluate(
                Condition condition,
                object conditionTarget,
                object self,
                ref List<StatusInstance> foundStatus,
                RuleContext context )
            {
                return (conditionTarget as GameObject).GetComponent<CombatData>().secondaryResourceRemaining;
            }
        }

        public class secondaryMeleeResource : IConditionCallback
        {
            float IConditionCallback.Evaluate(
                Condition condition,
                object conditionTarget,
                object self,
                ref List<StatusInstance> foundStatus,
                RuleContext context )
            {
                return (conditionTarget as GameObject).GetComponent<CombatData>().secondaryResourceRemaining;
            }
        }

        /// <summary>
        /// Returns the target's CurrentHealthPercent unchanged. The target must be a GameObject
        /// with CombatData.
        /// </summary>
        public class AIMoraleHealthSelf : IConditionCallback
        {
            float IConditionCallback.Evaluate(
                Condition condition,
                object conditionTarget,
                object self,
                ref List<StatusInstance> foundStatus,
                RuleContext context )
            {
                CombatData controller = (conditionTarget as GameObject).GetComponent<CombatData>();
                float result = controller.CurrentHealthPercent;
                return result;
            }
        }

        /// <summary>
        /// Averages CurrentHealthPercent over the live objects that share the target's tag, which
        /// includes the target itself while it is alive. Example: healths of 0.5 and 1.0 average to
        /// 0.75. With no live allies, the result is 0.
        /// </summary>
        public class AIMoraleHealthGroup : IConditionCallback
        {
            float IConditionCallback.Evaluate(
                Condition condition,
                object conditionTarget,
                object self,
                ref List<StatusInstance> foundStatus,
                RuleContext context )
            {
                GameObject searchingObject = conditionTarget as GameObject;

                string tag = SearchCallbacks.GetTagSearchString(searchingObject, "ALLY");
                List<object> friends = SearchCallbacks.GetAllegianceObjects(tag);

                float result = 0;


                foreach (object friend in friends)
                {
                    CombatData combatData = (friend as GameObject).GetComponent<CombatData>();
                    result += combatData.CurrentHealthPercent;
                }

                if (friends.Count > 0)
                    result /= friends.Count;

                return result;
            }
        }

        /// <summary>
        /// Returns the ComboStreakValue of the first live enemy in the tag search result that has
        /// CombatData, or 0 when there is none. Enemies after the first are not examined.
        /// </summary>
        public class AIMoraleKillStreak : IConditionCallback
        {
            float IConditionCallback.Evaluate(
                Condition condition,
                object conditionTarget,
                object self,
                ref List<StatusInstance> foundStatus,
                RuleContext context )
            {
                GameObject searchingObject = conditionTarget as GameObject;

                string tag = SearchCallbacks.GetTagSearchString(searchingObject, "ENEMY");
                List<object> enemies = SearchCallbacks.GetAllegianceObjects(tag);

                foreach (object enemy in enemies)
                {
                    GameObject go = enemy as GameObject;
                    ObjectDescription od = go.GetComponent<ObjectDescription>();
                    CombatData combatData = go.GetComponent<CombatData>();
                    
                    if (combatData != null)
                        return combatData.ComboStreakValue;
                }

                return 0;
            }
        }
        /// <summary>
        /// Returns 1 when any live enemy's center point has a lower x than the target's position,
        /// and 0 otherwise or when there are no enemies. Example: a target at x 5 with enemies at x
        /// 8 and 3 gives 1.
        /// </summary>
        public class AIEnemySideLeft : IConditionCallback
        {
            float IConditionCallback.Evaluate(
                Condition condition,
                object conditionTarget,
                object self,
                ref List<StatusInstance> foundStatus,
                RuleContext context )
            {
                GameObject searchingObject = conditionTarget as GameObject;

                string tag = SearchCallbacks.GetTagSearchString(searchingObject, "ENEMY");
                List<object> enemies = SearchCallbacks.GetAllegianceObjects(tag);

                Vector3 searchingPosition = searchingObject.transform.position;

                foreach (object enemy in enemies)
                {
                    GameObject go = enemy as GameObject;

                    CharacterManager characterManager = go.GetComponent<CharacterManager>();
                    Vector3 enemyCenterPoint = characterManager.GetCenterPoint();
                    
                    if (searchingPosition.x > enemyCenterPoint.x)
                        return 1f;
                }

                return 0;
            }
        }
		/// <summary>
		/// Straight-line distance between the target's center point and that of the first live
		/// enemy in the search result. When no enemy is alive, the result is Single.MaxValue.
		/// </summary>
		public class AIEnemyDistance : IConditionCallback
		{
			float IConditionCallback.Evaluate(
				Condition condition,
				object conditionTarget,
				object self,
                ref List<StatusInstance> foundStatus,
				RuleContext context )
			{
				GameObject searchingObject = conditionTarget as GameObject;

				string tag = SearchCallbacks.GetTagSearchString(searchingObject, "ENEMY");
				List<object> enemies = SearchCallbacks.GetAllegianceObjects(tag);

				CharacterManager characterManager = searchingObject.GetComponent<CharacterManager>();
				Vector3 searchingPosition = characterManager.GetCenterPoint();

				foreach (object enemy in enemies)
				{
					GameObject go = enemy as GameObject;
					
					CharacterManager cm = go.GetComponent<CharacterManager>();
					Vector3 enemyCenterPoint = cm.GetCenterPoint();
					
					Vector3 position = searchingPosition - enemyCenterPoint;

					return position.magnitude;
				}

				return Single.MaxValue;
			}
		}
		/// <summary>
		/// Signed x difference between the target's center and the first enemy's center, positive
		/// when the enemy has the smaller x. Example: target x 5 and enemy x 8 give -3. With no
		/// enemies the result is Single.MaxValue.
		/// </summary>
		public class AIEnemyDistanceHorizontal : IConditionCallback
		{
			float IConditionCallback.Evaluate(
				Condition condition,
				object conditionTarget,
				object self,
				ref List<StatusInstance> foundStatus,
				RuleContext context )
			{
				GameObject searchingObject = conditionTarget as GameObject;

				string tag = SearchCallbacks.GetTagSearchString(searchingObject, "ENEMY");
				List<object> enemies = SearchCallbacks.GetAllegianceObjects(tag);

				CharacterManager characterManager = searchingObject.GetComponent<CharacterManager>();
				Vector3 searchingPosition = characterManager.GetCenterPoint();

				foreach (object enemy in enemies)
				{
					GameObject go = enemy as GameObject;

					CharacterManager cm = go.GetComponent<CharacterManager>();
					Vector3 enemyCenterPoint = cm.GetCenterPoint();

					return searchingPosition.x - enemyCenterPoint.x;
				}

				return Single.MaxValue;
			}
		}
        /// <summary>
        /// Vector2.Distance uses the implicit Vector3-to-Vector2 conversion, which drops z, so only
        /// x and y count. Example: (0,0,5) and (3,4,-2) are 5 apart.
        /// </summary>
        public class Distance : IConditionCallback
        {
            float IConditionCallback.Evaluate(
                Condition condition,
                object conditionTarget,
                object self,
                ref List<StatusInstance> foundStatus,
                RuleContext context )
            {
                GameObject go = conditionTarget as GameObject;
                GameObject ourGO = self as GameObject;

                return Vector2.Distance(go.transform.position, ourGO.transform.position);
            }
        }

		/// <summary>
		/// Returns the x-y distance to the target when it lies within 60 degrees of self's forward,
		/// and 9999 otherwise.
		/// </summary>
		public class DistanceInFront : IConditionCallback
		{
			float IConditionCallback.Evaluate(
				Condition condition,
				object conditionTarget,
				object self,
                ref List<StatusInstance> foundStatus,
				RuleContext context )
			{
				Transform conditionTransform = (conditionTarget as GameObject).transform;
				Vector3 conditionPosition = conditionTransform.position;
				
				Transform selfTransform = (self as GameObject).transform;
				Vector3 selfPosition = selfTransform.position;

				// dot > 0.5 compares the unit direction to the target with self's forward: cos 60°
				// = 0.5, so a target 45° off forward (dot about 0.71) passes and one 90° off (dot
				// 0) fails.
				float dot = Vector3.Dot((conditionPosition - selfPosition).normalized, selfTransform.forward);

				if (dot > 0.5f)
				{
					return Vector2.Distance(conditionPosition, selfPosition);
				}
				else
				{
					return 9999f;
				}
			}
		}

		/// <summary>
		/// Distance in x and y between two named bones: self's bone from the "selfBone" data entry
		/// and the target's from "targetBone". Both objects need a CharacterManager, and both bones
		/// must be found.
		/// </summary>
		public class DistanceBetweenBones : IConditionCallback
		{
			float IConditionCallback.Evaluate(
				Condition condition,
				object conditionTarget,
				object self,
                ref List<StatusInstance> foundStatus,
				RuleContext context )
			{
				GameObject conditionObject = conditionTarget as GameObject;
				GameObject selfObject = self as GameObject;
				
				string selfBone = condition.datas.Get("selfBone");
				string targetBone = condition.datas.Get("targetBone");
				
				GameObject selfBoneGO = selfObject.GetComponent<CharacterManager>().FindBoneGameObject(selfBone);
				GameObject targetBoneGO = conditionObject.GetComponent<CharacterManager>().FindBoneGameObject(targetBone);
				
				return Vector2.Distance(targetBoneGO.transform.position, selfBoneGO.transform.position);
			}
		}

		/// <summary>
		/// Distance in x and y from self's "selfBone" bone to the target's root position. Only self
		/// needs a CharacterManager.
		/// </summary>
		public class DistanceFromBone : IConditionCallback
		{
			float IConditionCallback.Evaluate(
				Condition condition,
				object conditionTarget,
				object self,
                ref List<StatusInstance> foundStatus,
				RuleContext context )
			{
				GameObject conditionObject = conditionTarget as GameObject;
				GameObject selfObject = self as GameObject;
				
				string selfBone = condition.datas.Get("selfBone");
				
				GameObject selfBoneGO = selfObject.GetComponent<CharacterManager>().FindBoneGameObject(selfBone);
				
				return Vector2.Distance(conditionObject.transform.position, selfBoneGO.transform.position);
			}
		}

		/// <summary>
		/// Absolute x gap between the two objects' positions, so the sign of which side the target
		/// is on is lost.
		/// </summary>
		public class HorizontalDistance : IConditionCallback
		{
			float IConditionCallback.Evaluate(
				Condition condition,
				object conditionTarget,
				object self,
                ref List<StatusInstance> foundStatus,
				RuleContext context )
			{
				GameObject conditionGO = conditionTarget as GameObject;
				GameObject selfGO = self as GameObject;
				
				float distance = Math.Abs(conditionGO.transform.position.x - selfGO.transform.position.x);

				return distance;
			}
		}

		/// <summary>
		/// Signed y gap, positive when the target is above self. Example: target y 4 and self y 1
		/// give 3.
		/// </summary>
		public class VerticalDistance : IConditionCallback
		{
			float IConditionCallback.Evaluate(
				Condition condition,
				object conditionTarget,
				object self,
                ref List<StatusInstance> foundStatus,
				RuleContext context )
			{
				GameObject conditionGO = conditionTarget as GameObject;
				GameObject selfGO = self as GameObject;
				
				float distance = conditionGO.transform.position.y - selfGO.transform.position.y;

				return distance;
			}
		}

		/// <summary>
		/// Absolute height of the target above or below the MovementLob behaviour's originalHeight,
		/// measured at the controller's cached transform. The target must have a MovementController
		/// with a MovementLob.
		/// </summary>
		public class DistanceToTheGround : IConditionCallback
		{
			float IConditionCallback.Evaluate(
				Condition condition,
				object conditionTarget,
				object self,
                ref List<StatusInstance> foundStatus,
				RuleContext context )
			{
				GameObject conditionGO = conditionTarget as GameObject;

				MovementController mc = conditionGO.GetComponent<MovementController>();
				MovementLob modeLob = mc.GetMovementBehaviour<MovementLob>();

				float distance = Math.Abs(mc.cachedTransform.position.y - modeLob.originalHeight);

				float cachedRes = distance;

				return Math.Abs(mc.cachedTransform.position.y - modeLob.originalHeight);
			}
		}

		/// <summary>
		/// Uses the same 60 degree cone as DistanceInFront, answered as 1 or 0 instead of a
		/// distance.
		/// </summary>
		public class IsInFront : IConditionCallback
		{
			float IConditionCallback.Evaluate(
				Condition condition,
				object conditionTarget,
				object self,
                ref List<StatusInstance> foundStatus,
				RuleContext context )
			{
				Transform conditionTransform = (conditionTarget as GameObject).transform;
				Vector3 conditionPosition = conditionTransform.position;
				
				Transform selfTransform = (self as GameObject).transform;
				Vector3 selfPosition = selfTransform.position;
				
				float dot = Vector3.Dot((conditionPosition - selfPosition).normalized, selfTransform.forward);
				
				if (dot > 0.5f)
				{
					return 1;
				}
				
				return 0;
			}
		}

        /// <summary>
        /// Returns CurrentHealthPercent for a GameObject with CombatData; a non-GameObject gives 0.
        /// </summary>
        public class HealthPercent : IConditionCallback
        {
            float IConditionCallback.Evaluate(
                Condition condition,
                object conditionTarget,
                object self,
                ref List<StatusInstance> foundStatus,
                RuleContext context )
            {
                if (conditionTarget is GameObject)
                {
                    float result = (conditionTarget as GameObject).GetComponent<CombatData>().CurrentHealthPercent;

                    return result;
                }
                return 0;
            }
        }
        /// <summary>
        /// Self must carry the Hazard component, which decides whether the target is inside it. A
        /// null or non-GameObject on either side gives 0.
        /// </summary>
        public class ObjectInHazard : IConditionCallback
        {
            float IConditionCallback.Evaluate(
                Condition condition,
                object conditionTarget,
                object self,
                ref List<StatusInstance> foundStatus,
                RuleContext context )
            {
                GameObject targetGO = conditionTarget as GameObject;
                GameObject selfGO = self as GameObject;
                if (targetGO == null || selfGO == null)
                    return 0f;

                Hazard hazard = selfGO.GetComponent<Hazard>();

                if (hazard != null && hazard.ObjectInHazard(targetGO))
                {
                    return 1f;
                }

                return 0f;
            }
        }
        /// <summary>
        /// The roles are reversed from ObjectInHazard: the BreakablePlatform is on the target, and
        /// self is the object tested for being above it.
        /// </summary>
        public class ObjectAboveBreakablePlatform : IConditionCallback
        {
            float IConditionCallback.Evaluate(
                Condition condition,
                object conditionTarget,
                object self,
                ref List<StatusInstance> foundStatus,
                RuleContext context )
            {
                GameObject targetGO = conditionTarget as GameObject;
                GameObject selfGO = self as GameObject;
                if (targetGO == null || selfGO == null)
                    return 0f;

                BreakablePlatform bPlat = targetGO.GetComponent<BreakablePlatform>();

                if (bPlat != null && bPlat.ObjectAboveBreakablePlatform(selfGO))
                {
                    return 1f;
                }

                return 0f;
            }
        }
        /// <summary>
        /// Returns 1 when the running level reports IsChaseLevel. With no LevelManager the result
        /// is 0.
        /// </summary>
        public class IsBossLevel : IConditionCallback
        {
            float IConditionCallback.Evaluate(
                Condition condition,
                object conditionTarget,
                object self,
                ref List<StatusInstance> foundStatus,
                RuleContext context )
            {
                if (Singleton<LevelManager>.Exists == true)
                {
                    if (Singleton<LevelManager>.Instance.IsChaseLevel == true)
                    {
                        return 1.0f;
                    }
                }

                return 0f;
            }
        }
        /// <summary>
        /// Weapon heat from the target's CombatData, or 0 when the target is not a GameObject or
        /// lacks CombatData.
        /// </summary>
        public class WeaponHeat : IConditionCallback
        {
            float IConditionCallback.Evaluate(
                Condition condition,
                object conditionTarget,
                object self,
                ref List<StatusInstance> foundStatus,
                RuleContext context )
            {
                GameObject go = conditionTarget as GameObject;
                if (go != null)
                {
                    CombatData combatData = go.GetComponent<CombatData>();
                    if (combatData != null)
                        return combatData.weaponHeat;
                }

                return 0f;
            }
        }
        /// <summary>
        /// Returns 1 once the target's MovementLob has started its descent. The target needs both a
        /// MovementController and a MovementLob.
        /// </summary>
        public class IsDescent : IConditionCallback
        {
            float IConditionCallback.Evaluate(
                Condition condition,
                object conditionTarget,
                object self,
                ref List<StatusInstance> foundStatus,
                RuleContext context )
            {
                GameObject go = conditionTarget as GameObject;
                
                if(go != null)
                {
                    MovementController mc = go.GetComponent<MovementController>();

                    MovementLob modeLob = mc.GetMovementBehaviour<MovementLob>();

                    if (modeLob.startedDescent)
                    {
                        return 1f;
                    }
                }

                return 0;
            }
        }
        /// <summary>
        /// Tests the target's position with WorldObjectHelpers.IsObjectOnScreen. InScreenFrame
        /// below uses the screen-frame test instead.
        /// </summary>
        public class IsOnScreen : IConditionCallback
        {
            float IConditionCallback.Evaluate(
                Condition condition,
                object conditionTarget,
                object self,
                ref List<StatusInstance> foundStatus,
                RuleContext context )
            {
                GameObject go = conditionTarget as GameObject;

                if ( go != null && WorldObjectHelpers.IsObjectOnScreen(go.transform.position))
                {
                    return 1f;
                }

                return 0;
            }
        }
		/// <summary>
		/// Returns 1 when WorldObjectHelpers.IsObjectInScreenFrame accepts the target's position; a
		/// null or non-GameObject target gives 0.
		/// </summary>
		public class InScreenFrame : IConditionCallback
		{
			float IConditionCallback.Evaluate(
				Condition condition,
				object conditionTarget,
				object self,
                ref List<StatusInstance> foundStatus,
				RuleContext context )
			{
				GameObject go = conditionTarget as GameObject;
				
				if( go != null && WorldObjectHelpers.IsObjectInScreenFrame(go.transform.position))
				{
					return 1f;
				}
				
				return 0;
			}
		}

		/// <summary>
		/// Reads isGrounded from the Unity CharacterController held by the MovementController. A
		/// target without a MovementController gives 0.
		/// </summary>
		public class IsGrounded : IConditionCallback
		{
			float IConditionCallback.Evaluate(
				Condition condition,
				object conditionTarget,
				object self,
                ref List<StatusInstance> foundStatus,
				RuleContext context )
			{
				GameObject go = conditionTarget as GameObject;
				
				MovementController mc = go.GetComponent<MovementController>();
				if(mc != null && mc.TheCharacterController.isGrounded)
				{
					return 1f;
				}
				
				return 0;
			}
		}
		/// <summary>
		/// Casts down the target's negative up axis from a point 2 units ahead and 3 units up,
		/// reaching 10 units. It returns 1 when something is hit and 0 when nothing is below that
		/// point. The downward cast takes no layer mask, so any collider on the default raycast
		/// layers counts.
		/// </summary>
		public class IsLedgeInFront : IConditionCallback
		{
			float IConditionCallback.Evaluate(
				Condition condition,
				object conditionTarget,
				object self,
                ref List<StatusInstance> foundStatus,
				RuleContext context )
			{
				GameObject go = conditionTarget as GameObject;
				
				float returnValue = 1f;							
				
				// Example: at (0,0,0) facing +z, the ray starts at (0,3,2) and reaches down to y =
				// -7.
				Vector3 colliderStart = go.transform.position + go.transform.forward * 2;
				
				int layerMask = (1 << LayerMask.NameToLayer("Ground")) 
					| (1 << LayerMask.NameToLayer("PassThrough")) 
					| (1 << LayerMask.NameToLayer("Breakable")); 

				const float LEDGE_HEIGHT = 3f;
				Vector3 upHeight = new Vector3(0, LEDGE_HEIGHT, 0);
				RaycastHit hitInfo;
				
				const int distanceToCheck = 10;
				
				bool wallCheck = Physics.Raycast(colliderStart + upHeight, -go.transform.up, out hitInfo, distanceToCheck);
				
				if(!wallCheck)
				{
					returnValue = 0f;
				}
				
				return returnValue;
			}
		}
		/// <summary>
		/// Uses the same raised start point as IsLedgeInFront but casts forward, restricted to the
		/// three named layers.
		/// </summary>
		public class IsWallInFront : IConditionCallback
		{
			float IConditionCallback.Evaluate(
				Condition condition,
				object conditionTarget,
				object self,
                ref List<StatusInstance> foundStatus,
				RuleContext context )
			{
				GameObject go = conditionTarget as GameObject;
				
				// Starts at 1 and drops to 0 only when the forward cast finds nothing within 10
				// units.
				float returnValue = 1f;							
				
				Vector3 colliderStart = go.transform.position + go.transform.forward * 2;
				
				int layerMask = (1 << LayerMask.NameToLayer("Ground")) 
					| (1 << LayerMask.NameToLayer("PassThrough")) 
					| (1 << LayerMask.NameToLayer("Breakable"));
				
				const float LEDGE_HEIGHT = 3f;
				Vector3 upHeight = new Vector3(0, LEDGE_HEIGHT, 0);
				RaycastHit hitInfo;
				
				const int distanceToCheck = 10;
				
				// This casts forward from the same raised point, 2 units ahead and 3 units up, for
				// 10 units. A hit on the ground, pass-through or breakable layers counts as a wall.
				bool wallCheck = Physics.Raycast(colliderStart + upHeight, go.transform.forward, out hitInfo, distanceToCheck, layerMask);
				
				if(!wallCheck)
				{
					returnValue = 0f;
				}
				
				return returnValue;
			}
		}
		/// <summary>
		/// Returns 1 when a line between the CenterRoot_joint bones of self and the target crosses
		/// no collider on the Ground, PassThrough or Breakable layers. A missing CharacterManager
		/// or bone gives 0.
		/// </summary>
		public class ClearPath : IConditionCallback
		{
			float IConditionCallback.Evaluate(
				Condition condition,
				object conditionTarget,
				object self,
                ref List<StatusInstance> foundStatus,
				RuleContext context )
			{
				GameObject obj = self as GameObject;
				GameObject conditionObject = conditionTarget as GameObject;
				
				CharacterManager selfCharacterManager = obj.GetComponent<CharacterManager>();
				CharacterManager targetCharacterManager = conditionObject.GetComponent<CharacterManager>();
				
				if(selfCharacterManager != null && targetCharacterManager != null)
				{
					GameObject selfObject = selfCharacterManager.FindBoneGameObject("CenterRoot_joint");
					GameObject targetObject = targetCharacterManager.FindBoneGameObject("CenterRoot_joint");
					
					if(selfObject != null && targetObject != null)
					{
						int layerMask = (1 << LayerMask.NameToLayer("Ground")) 
							| (1 << LayerMask.NameToLayer("PassThrough")) 
								| (1 << LayerMask.NameToLayer("Breakable"));
				
						// Linecast returns true on a hit, so true here means the path is blocked.
						bool lineOfSight = Physics.Linecast(selfObject.transform.position, targetObject.transform.position, layerMask);
						
						if(!lineOfSight)
						{
							return 1f;	
						}
					}
					
					return 0f;
				}
				
				return 0f;
			}
		}
		/// <summary>
		/// Returns 1 when the target is ahead of self or exactly beside it (dot &gt;= 0 with self's
		/// forward), and 0 only when the target is behind. Example: a target directly behind gives
		/// dot -1, so 0.
		/// </summary>
		public class IsFacing : IConditionCallback
		{
			float IConditionCallback.Evaluate(
				Condition condition,
				object conditionTarget,
				object self,
                ref List<StatusInstance> foundStatus,
				RuleContext context )
			{
				GameObject obj = self as GameObject;
				GameObject conditionObject = conditionTarget as GameObject;
				
				Transform objectTransform = obj.transform;
				Transform otherTransform = conditionObject.transform;
				
				float dot = Vector3.Dot((otherTransform.position - objectTransform.position).normalized, objectTransform.forward);
				
				if(dot < 0)
				{
					return 0f;
				}
				
				return 1f;
			}
		}
		/// <summary>
		/// The same test with the roles swapped: 1 unless self lies behind the target's own facing.
		/// </summary>
		public class IsFacingMe : IConditionCallback
		{
			float IConditionCallback.Evaluate(
				Condition condition,
				object conditionTarget,
				object self,
                ref List<StatusInstance> foundStatus,
				RuleContext context )
			{
				GameObject obj = self as GameObject;
				GameObject conditionObject = conditionTarget as GameObject;
				
				Transform objectTransform = obj.transform;
				Transform otherTransform = conditionObject.transform;
				
				float dot = Vector3.Dot((objectTransform.position - otherTransform.position).normalized, otherTransform.forward);
				
				if(dot < 0)
				{
					return 0f;
				}
				
				return 1f;
			}
		}
		/// <summary>
		/// Starts at 1 and becomes 0 only when self has a creator that has CombatData and is alive.
		/// No ObjectDescription, no creator, a destroyed creator or a creator without CombatData
		/// all count as dead.
		/// </summary>
		public class IsCreatorDead : IConditionCallback
		{
			float IConditionCallback.Evaluate(
				Condition condition,
				object conditionTarget,
				object self,
                ref List<StatusInstance> foundStatus,
				RuleContext context )
			{
				float result = 1f;
				
				GameObject go = self as GameObject;
				
				ObjectDescription od = go.GetComponent<ObjectDescription>();
				
				if(od != null && od.Creator != null)
				{
					CombatData combatData = od.Creator.GetComponent<CombatData>();
					
					if(combatData != null)
					{
						if(combatData.IsAlive == true)
						{
							result = 0;
						}
					}
				}
				
				return result;
			}
		}
		/// <summary>
		/// Looks at the current scene node on the gameplay layer and returns 1 when its prefab
		/// group definition has condition.value as a tag. No level, no gameplay node or no group
		/// gives 0.
		/// </summary>
		public class CurrentPrefabGroupHasTag : IConditionCallback
		{
			float IConditionCallback.Evaluate(
				Condition condition,
				object conditionTarget,
				object self,
                ref List<StatusInstance> foundStatus,
				RuleContext context )
			{
				float result = 0;
				
				if (Singleton<LevelManager>.Exists && Singleton<LevelManager>.Instance.m_currentSceneNode.ContainsKey (Rules.PrefabGroupLayer.GAMEPLAY)) 
				{
					CommonSceneNode sceneNode = Singleton<LevelManager>.Instance.m_currentSceneNode [Rules.PrefabGroupLayer.GAMEPLAY];
					if (sceneNode != null) {
						Rules.PrefabGroup prefabGroup = sceneNode.prefabGroupDef;
						if (prefabGroup != null) {
							if (prefabGroup.tags.Contains (condition.value))
								result = 1f;
						}
					}
				}
				
				return result;
			}
		}
		/// <summary>
		/// condition.value lists onboarding names separated by commas, and every one must be
		/// completed. Example: "a,b" with only "a" done gives 0. Names are not trimmed, so "a, b"
		/// looks for " b".
		/// </summary>
		public class OnboardingComplete : IConditionCallback
		{
			float IConditionCallback.Evaluate(
				Condition condition,
				object conditionTarget,
				object self,
                ref List<StatusInstance> foundStatus,
				RuleContext context )
			{
				string[] onboardingValues = condition.value.Split(',');

				foreach(string onboardingValue in onboardingValues)
				{
					if(Singleton<OnboardingManager>.Instance.CompletedOnboardingNames.Contains(onboardingValue) == false)
					{
						return 0;
					}
				}
				
				return 1;
			}
		}
		/// <summary>
		/// Compares the session's current scene name with condition.value exactly.
		/// </summary>
		public class CurrentScene : IConditionCallback
		{
			float IConditionCallback.Evaluate(
				Condition condition,
				object conditionTarget,
				object self,
                ref List<StatusInstance> foundStatus,
				RuleContext context )
			{
				
				if(Singleton<GameManager>.Instance.SessionData.currentSceneName.Equals(condition.value))
				{
					return 1f;	
				}
				
				return 0f;
			}
		}
		
		/// <summary>
		/// Compares the session's scene definition name, not the scene name, with condition.value.
		/// </summary>
		public class LevelSceneName : IConditionCallback
		{
			float IConditionCallback.Evaluate(
				Condition condition,
				object conditionTarget,
				object self,
                ref List<StatusInstance> foundStatus,
				RuleContext context )
			{
				if(Singleton<GameManager>.Instance.SessionData.sceneDefinitionName.Equals(condition.value))
				{
					return 1f;	
				}
				
				return 0f;
			}
		}
		/// <summary>
		/// Compares the name of the session's current mission with condition.value; a current
		/// mission must be set.
		/// </summary>
		public class SelectedMission : IConditionCallback
		{
			float IConditionCallback.Evaluate(
				Condition condition,
				object conditionTarget,
				object self,
                ref List<StatusInstance> foundStatus,
				RuleContext context )
			{
				if(Singleton<GameManager>.Instance.SessionData.currentMission.name.Equals(condition.value))
				{
					return 1f;
				}
				
				return 0f;
			}
		}
		/// <summary>
		/// Routes through the registered callbacks' IsMissionComplete with the current mission's
		/// name and no target.
		/// </summary>
		public class SelectedMissionIsCompleted : IConditionCallback
		{
			float IConditionCallback.Evaluate(
				Condition condition,
				object conditionTarget,
				object self,
                ref List<StatusInstance> foundStatus,
				RuleContext context )
			{
				if(RulesManager.instance.callbacks.IsMissionComplete(null, Singleton<GameManager>.Instance.SessionData.currentMission.name))
				{
					return 1f;	
				}
				
				return 0f;
			}
		}
		/// <summary>
		/// Returns 1 when any equipped item's archetype equals condition.value exactly, and 0 for a
		/// missing GameObject or WargearManager.
		/// </summary>
		public class HasWeaponArchetype : IConditionCallback
		{
			float IConditionCallback.Evaluate(
				Condition condition,
				object conditionTarget,
				object self,
                ref List<StatusInstance> foundStatus,
				RuleContext context )
			{
				GameObject go = conditionTarget as GameObject;
				if(go != null)
				{
					WargearManager wm = go.GetComponent<WargearManager>();
					if(wm != null)
					{
						for(int i = 0; i < wm.equippedGear.Count; i++)
						{
							if(wm.equippedGear[i].desc.archetype.Equals(condition.value))
							{
								return 1f;
							}
						}
					}
				}
				
				
				return 0f;
			}
		}
		
		/// <summary>
		/// Delegates to HasReceivedStarReward, so condition.value must name an existing star
		/// reward.
		/// </summary>
		public class RewardUnlocked : IConditionCallback
		{
			float IConditionCallback.Evaluate(
				Condition condition,
				object conditionTarget,
				object self,
                ref List<StatusInstance> foundStatus,
				RuleContext context )
			{
				if(HasReceivedStarReward(condition.value))
				{
					return 1f;	
				}
				
				return 0f;
			}
		}
        // condition = "IsRestrictedMovementByCamera"
        public class IsRestrictedMovementByCamera : IConditionCallback
        {
            /// <summary>
            /// Returns 1 when the MovementController reports that CanMoveRelativeToCameraFraming is
            /// false. A GameObject target must have a MovementController.
            /// </summary>
            float IConditionCallback.Evaluate(
                Condition condition,
                object conditionTarget,
                object self,
                ref List<StatusInstance> foundStatus,
                RuleContext context )
            {                
                GameObject go = conditionTarget as GameObject;
                if( go != null )
                {                
                    MovementController mc = go.GetComponent<MovementController>();
                    
                    if( !mc.CanMoveRelativeToCameraFraming() )
                    {
                        return 1.0f;
                    }
                }
                                
                return 0.0f;
            }
        }
        
        /// <summary>
        /// Forwards GetPremiumLevel through RulesManager's callbacks, so the result is 1 or 0.
        /// </summary>
        public class PremiumLevel : IConditionCallback
        {
            float IConditionCallback.Evaluate(
                Condition condition,
                object conditionTarget,
                object self,
                ref List<StatusInstance> foundStatus,
                RuleContext context)
            {
                return RulesManager.Instance().callbacks.GetPremiumLevel();
            }
        }
        /// <summary>
        /// Divides the integer in condition.value by the target definition's value, truncated to
        /// int, and returns a random int from 0 up to but not including the quotient. Example:
        /// value "100" and object value 30 give 100 / 30 = 3, so 0, 1 or 2.
        /// </summary>
        public class RandomFromObjectValue : IConditionCallback
        {
			float IConditionCallback.Evaluate(
				Condition condition,
				object conditionTarget,
				object self,
				ref List<StatusInstance> foundStatus,
				RuleContext context )
			{
				Int32 maxValue = Int32.Parse(condition.value);
				
				GameObject go = conditionTarget as GameObject;

				Rules.Object obj = RulesSystemCallbacks.GetObject(go);

				Int32 roll = maxValue/(Int32)obj.value;
				
				return (UnityEngine.Random.Range(0, roll));
			}
        }
		/// <summary>
		/// Returns 0 only for the character named in the check, while the fixed mission named there
		/// is not complete. Every other character passes with 1.
		/// </summary>
		public class TutorialFlowComplete : IConditionCallback
		{	
			float IConditionCallback.Evaluate(
				Condition condition,
				object conditionTarget,
				object self,
				ref List<StatusInstance> foundStatus,
				RuleContext context )
			{
				if(IPlayerData.characterName == "ultraMarine")
				{
					if(!RulesManager.Instance().callbacks.IsMissionComplete(conditionTarget, "1-002"))
					{
						return 0f;
					}
				}
				return 1f;
			}
		}
	}

    /// <summary>
    /// Groups the search callbacks and their helpers. Each ISearchCallback.Evaluate gets the Search
    /// definition, the searching object, the list found so far and a first flag. A callback called
    /// with first builds its own candidate list. Otherwise it narrows found, usually through
    /// IntersectKeepFirstList, which edits that list in place.
    /// </summary>
    public class SearchCallbacks
    {
        public SearchCallbacks()
        {
        }
		
		private static Dictionary<string, List<object>> m_cachedTeamSearchData = new Dictionary<string, List<object>>();
		private static float m_lastTimeClearedTeamSearchCache = 0;
		private static float m_lastTimeClearedLaneDistanceSearchCache = 0;
        
        /// <summary>
        /// An internal reusable temporary buffer for the search callbacks.
        /// </summary>
        private static List<object> _searchFilteredObjects = new List<object>(FILTERED_OBJECTS_BUFFER);  

        // add new callbacks here ----------------------------------
        public static ISearchCallback[] callbacks =
        {
           new RulesSystemCallbacks.SearchCallbacks.MainPlayer(),
           new RulesSystemCallbacks.SearchCallbacks.Team(),
           new RulesSystemCallbacks.SearchCallbacks.GameObjectTag(),
           new RulesSystemCallbacks.SearchCallbacks.RayFirstEntityFromRightMuzzle(),
           new RulesSystemCallbacks.SearchCallbacks.RayAllEntitiesFromRightMuzzle(),
           new RulesSystemCallbacks.SearchCallbacks.RayAllEntityTopMiddleBottom(),
           new RulesSystemCallbacks.SearchCallbacks.SphereRightMuzzleJoint(),
           new RulesSystemCallbacks.SearchCallbacks.AllegianceDistanceDirection(),
           new RulesSystemCallbacks.SearchCallbacks.AllCharacters(),
           new RulesSystemCallbacks.SearchCallbacks.ClosestAllegianceDirection(),
           new RulesSystemCallbacks.SearchCallbacks.ClosestNumAllegianceDistanceDirection(),
           new RulesSystemCallbacks.SearchCallbacks.MostHurt(),
           new RulesSystemCallbacks.SearchCallbacks.Closest(),
        };

        /// <summary>
        /// Lists every object with the tag whose CombatData reports alive, so each tagged object
        /// must carry CombatData.
        /// </summary>
        public static List<object> GetAllegianceObjects(string tagName)
        {
            List<object> targetList = new List<object>();
            object[] searchTargetList = GameObject.FindGameObjectsWithTag(tagName);
            if (searchTargetList != null)
            {
                targetList = searchTargetList.ToList<object>();
            }

            // Walking backwards keeps the remaining indices valid as RemoveAt shifts later
            // elements down.
            for (int i = targetList.Count - 1; i >= 0; i--)
            {
                GameObject target = targetList[i] as GameObject;
                if (!target.GetComponent<CombatData>().IsAlive)
                {
                    targetList.RemoveAt(i);
                }
            }

            return targetList;
        }
        /// <summary>
        /// Sets enemyInFront when a live enemy closer than cutOffDistance is visible from the
        /// caller's head and lies in front, stopping at the first such enemy. Enemies seen behind
        /// set enemyInBack, and the search continues. Visibility uses a ray toward the enemy's head
        /// and, when that hits something else, a second ray toward the enemy's root. The enemy must
        /// be the first thing each ray hits. Enemies nearer than 0.1 units are skipped.
        /// </summary>
        public static void RayAllEnemiesInFront(object searchTarget, float cutOffDistance, out bool enemyInFront, out bool enemyInBack)
        {            
            GameObject go = (searchTarget as GameObject);

            string tag = SearchCallbacks.GetTagSearchString(go, "ENEMY");
            List<object> allEnemies = SearchCallbacks.GetAllegianceObjects(tag);

            Vector3 goHeadPosition =  go.GetComponent<CharacterManager>().FindBoneGameObject("Head_joint").transform.position;

            enemyInFront = false;
            enemyInBack = false;

            foreach (object searchedObj in allEnemies)
            {
                GameObject enemy = searchedObj as GameObject;
                if (enemy == null || enemy.GetComponent<CombatData>().IsAlive == false)
                    continue;

                GameObject enemyHeadBone = enemy.GetComponent<CharacterManager>().FindBoneGameObject("Head_joint");

                if (enemyHeadBone == null)
                    continue;

                Vector3 enemyHeadPosition = enemyHeadBone.transform.position;
                Vector3 enemyTransformPosition = enemy.transform.position;
                
                Vector3 directionToEnemy = enemyHeadPosition - goHeadPosition;
                float distance = directionToEnemy.magnitude;
                if (distance > 0.1f)
                {
                    if (distance < cutOffDistance)
                    {
                        RaycastHit hit = new RaycastHit();

                        Vector3 direction = directionToEnemy.normalized;
                        // Rays start 0.7 units along the direction from the caller's head. The hit
                        // must be on the enemy's own GameObject, so a hit on a child collider does
                        // not count.
                        if (Physics.Raycast(goHeadPosition + (0.7f * direction), direction, out hit, distance) == true)
                        {
                            if (hit.collider.gameObject == enemy)
                            {
                                // The sign of the dot product with the caller's forward decides
                                // front versus back, and exactly sideways counts as back.
                                if (Vector3.Dot(go.transform.forward, directionToEnemy) > 0)
                                {
                                    enemyInFront = true;
                                    break;
                                }
                                else
                                {
                                    enemyInBack = true;
                                    continue;
                                }
                            }
                            else 
                            {
                                Vector3 directionToEnemy2 = enemyTransformPosition - goHeadPosition;
                                distance = directionToEnemy2.magnitude;

                                if (distance > 0)
                                {
                                    Vector3 direction2 = directionToEnemy2.normalized;

                                    if (Physics.Raycast(goHeadPosition + (0.7f * direction2), direction2, out hit, distance) == true)
                                    {
                                        if (hit.collider.gameObject == enemy)
                                        {
                                            if (Vector3.Dot(go.transform.forward, directionToEnemy2) > 0)
                                            {
                                                enemyInFront = true;
                                                break;
                                            }
                                            else
                                            {
                                                enemyInBack = true;
                                                continue;
                                            }									
                                        }
                                    }
                                }


                            }
                        }
                    }
                }


               
            }
        }
        
        /// <summary>
        /// Scales the unit direction by directionOffset. Callers subtract this vector from a ray's
        /// start point, so the offset sets how far behind the searcher the ray begins. Example:
        /// FRONT with offset 0.5 starts the ray 0.5 units behind.
        /// </summary>
        public static Vector3 SearchGetDirection(Search search, object searchTarget)
        {
            Vector3 direction = GetDirection(search.direction, searchTarget);

            direction = direction * search.directionOffset;
            
            return direction;
        }

        /// <summary>
        /// Returns a unit vector along the object's forward or up axis, negated for BACK and BELOW.
        /// Any other direction leaves a zero vector, which Normalize keeps at zero.
        /// </summary>
        public static Vector3 GetDirection(Rules.Direction eDirection, object searchTarget)
        {
            Vector3 direction = Vector3.zero;
            GameObject go = (searchTarget as GameObject);
            CharacterManager characterManager = go.GetComponent<CharacterManager>();
            Vector3 centerPoint = characterManager == null ? go.transform.position : characterManager.GetCenterPoint();

            switch (eDirection)
            {
                case Rules.Direction.FRONT :
                    direction += go.transform.forward;	
                    break;

                case Rules.Direction.BACK :
                    direction += -go.transform.forward;	
                    break;
					
                case Rules.Direction.ABOVE :
                    direction += go.transform.up;	
                    break;
                case Rules.Direction.BELOW :
                    direction += -go.transform.up;	
                    break;

            }

            direction.Normalize();

            return direction;
        }

        /// <summary>
        /// ALLY returns the searcher's own tag. ENEMY, ALL and the empty value all return the other
        /// team's tag, so Team1 gives Team2 and Team2 gives Team1. A searcher with another tag, or
        /// any other Allegiance value, gets an empty string.
        /// </summary>
        public static string GetTagSearchString(GameObject searchingObject, string Allegiance)
        {
            string searchString = string.Empty;
            switch (Allegiance)
            {
                case "ALLY":
                    searchString = searchingObject.tag;
                    break;
                case "ENEMY":
                case "ALL":
                case "":
                    if (searchingObject.tag == "Team1")
                    {
                        searchString = "Team2";
                    }
                    else if (searchingObject.tag == "Team2")
                    {
                        searchString = "Team1";
                    }
                    break;
            }

            return searchString;
        }

        static private RaycastHit[] GetRaycastHitForSearch(Search search, GameObject searchingObject)
        {
            Vector3 direction = SearchCallbacks.SearchGetDirection(search, searchingObject);

            CharacterManager characterManager = searchingObject.GetComponent<CharacterManager>();
            Vector3 centerPoint = characterManager == null ? searchingObject.transform.position : characterManager.GetCenterPoint();
                
            RaycastHit[] res = Physics.RaycastAll(centerPoint - direction, direction, search.length);

            return res;
        }

		/// <summary>
		/// Moves every live object with the tag onto the searcher's z plane, keeping their x and y.
		/// </summary>
		public static void FlattenAllTargets(GameObject searchingObject, string tagName)
		{
			List<object> targets = SearchCallbacks.GetAllegianceObjects(tagName);
			foreach (GameObject go in targets)
			{
				if (go != null)
				{
				    go.transform.position = new Vector3(go.transform.position.x, go.transform.position.y, searchingObject.transform.position.z);
				}
			}
		}

		//----------------------------------------------------------

		static public List<object> SearchGetDefaultList()
		{
            // Use the _searchFilteredObjects buffer instead of allocating a new
			// list for each call to minimize GC occurrences.
			_searchFilteredObjects.Clear();
			GameObject[] team1 = GameObject.FindGameObjectsWithTag("Team1");
			if (team1 != null)
				_searchFilteredObjects.AddRange( team1 );

			GameObject[] team2 = GameObject.FindGameObjectsWithTag("Team2");
			if (team2 != null)
				_searchFilteredObjects.AddRange( team2 );
			
			// The caller receives the shared buffer itself, holding both teams whether alive or
			// not. The next call clears it, so results that must outlive that call need copying.
			return _searchFilteredObjects;
		}
		
		//----------------------------------------------------------------

		static public List<object> IntersectKeepFirstList(List<object> listToFilter, List<object> intersectionList)
		{
			// Build a HashSet of the intersectionList for faster lookups.
			var lookupHash = new HashSet<object>(intersectionList);
			// i advances only when the element is kept, so whatever SwapDelete leaves at index i
			// is examined next. Duplicates in listToFilter survive when their value is in the
			// intersection.
			for(int i=0; i<listToFilter.Count; )
			{
				if ( lookupHash.Contains(listToFilter[i]) == false ) 
				{
					//using this since its much faster than lists. Order might not be important 
					ListHelpers.SwapDelete(listToFilter,i);
				}
				else
				{
					i++;
				}
			}
			return listToFilter;
		}

		/// <summary>
		/// Returns the objects from the list whose center, the CharacterManager center point or
		/// else the transform position, lies within search.radius of position. Squared lengths are
		/// compared, so radius 3 accepts centers up to 9 squared units away. The direction only
		/// places the yellow debug lines.
		/// </summary>
		static private List<object> SphereSearch(Search search, Vector3 position, Vector3 direction, List<object> objects) 
		{ 
			List<object> result = new List<object>(); 
			Debug.DrawLine(position + direction * (search.radius), position + direction * search.radius + (direction * search.radius), Color.yellow);
			Debug.DrawLine(position + direction * (search.radius), position + direction * search.radius + (-direction * search.radius), Color.yellow);

			float radiusSquared = (float)search.radius * search.radius;

			foreach (GameObject obj in objects) 
			{ 
				if (obj != null) 
				{ 
					CharacterManager characterManager = obj.GetComponent<CharacterManager>();

                    Vector3 characterCenter = characterManager == null ? obj.transform.position : characterManager.GetCenterPoint();

					if ((characterCenter - position).sqrMagnitude <= radiusSquared) 
					{ 
						result.Add (obj); 
					} 
				} 
			} 
			return result; 
		}

        /// <summary>
        /// Common library search callbacks come first, then this file's array, in a new list on
        /// each call.
        /// </summary>
        public static List<ISearchCallback> Get()
        {
            List<ISearchCallback> list = new List<ISearchCallback>(Rules.CommonSearchCallbacks.callbacks);
            list.AddRange(callbacks);
            return list;
        }

        /// <summary>
        /// Appends the level's main player to found whatever the first flag says, and returns found
        /// unchanged outside a level.
        /// </summary>
        public class MainPlayer : ISearchCallback
        {
            List<object> ISearchCallback.Evaluate(
                Search search,
                object searchTarget,
                List<object> found,
                bool first)
            {
                if (Singleton<LevelManager>.Exists)
                {
                    found.Add(Singleton<LevelManager>.Instance.MainPlayer);
                }

                return found;
            }
        }

        /// <summary>
        /// SearchManager does the range, allegiance and direction filtering. Later steps intersect
        /// its result with the list already found.
        /// </summary>
        public class AllegianceDistanceDirection : ISearchCallback
        {
            List<object> ISearchCallback.Evaluate(
                Search search,
                object searchTarget,
                List<object> found,
                bool first)
            {
                if (first == false)
                {
                    return IntersectKeepFirstList(found, Singleton<SearchManager>.Instance.FindObjectsFilterRangeAllegianceDirection(searchTarget, search.length, search.value, search.direction));
                }
                else
                {
                    return Singleton<SearchManager>.Instance.FindObjectsFilterRangeAllegianceDirection(searchTarget, search.length, search.value, search.direction);
                }
            }
        }

        /// <summary>
        /// The number of closest objects comes from the searcher's SearchClosestAffected modifier,
        /// truncated, so 2.7 allows 2. The searcher needs a RulesMixin.
        /// </summary>
        public class ClosestNumAllegianceDistanceDirection : ISearchCallback
        {
            List<object> ISearchCallback.Evaluate(
                Search search,
                object searchTarget,
                List<object> found,
                bool first)
            {
                RulesMixin rm = RulesManager.Instance().callbacks.GetRulesMixin(searchTarget);
                int num = (int)rm.GetModifier(ModifierType.SearchClosestAffected);

                if (first == false)
                {
                    return IntersectKeepFirstList(found, Singleton<SearchManager>.Instance.FindClosestNumObjectsFilterRangeAllegianceDirection(searchTarget, num, search.length, search.value, search.direction));
                }
                else
                {
                    return Singleton<SearchManager>.Instance.FindClosestNumObjectsFilterRangeAllegianceDirection(searchTarget, num, search.length, search.value, search.direction);
                }
            }
        }

        /// <summary>
        /// Wraps the single closest match in a new list, then intersects it with found unless this
        /// is the first step.
        /// </summary>
        public class ClosestAllegianceDirection : ISearchCallback
        {
            List<object> ISearchCallback.Evaluate(
                Search search,
                object searchTarget,
                List<object> found,
                bool first)
            {
                object result = Singleton<SearchManager>.Instance.FindClosestObjectFilterAllegianceDirection(searchTarget, search.value, search.direction);

                List<object> list = new List<object>();
                list.Add(result);

                if (first == false)
                {
                    return IntersectKeepFirstList(found, list);
                }
                else
                {
                    return list;
                }
            }                
        }

        /// <summary>
        /// Sorts found by squared distance to the searcher, nearest first, then trims it to
        /// search.length items, truncated, so a length of 2.9 keeps 2. The shared sorter's target
        /// is set before each sort.
        /// </summary>
        public class Closest : ISearchCallback
        {
            private SortByClosestToTarget sorter = new SortByClosestToTarget();

            List<object> ISearchCallback.Evaluate(
                Search search,
                object searchTarget,
                List<object> found,
                bool first)
            {
                sorter.target = searchTarget as GameObject;

                found.Sort(sorter);

                while (found.Count > (int)search.length)
                {
                    found.RemoveAt(found.Count - 1);
                }

                return found;
            }
        }

        /// <summary>
        /// Orders found by lowest health percentage, then trims it the same way as Closest. Every
        /// entry must be a GameObject with CombatData.
        /// </summary>
        public class MostHurt : ISearchCallback
        {
            List<object> ISearchCallback.Evaluate(
                Search search,
                object searchTarget,
                List<object> found,
                bool first)
            {
                found.Sort(SortByMostHurt);

                while (found.Count > (int)search.length)
                {
                    found.RemoveAt(found.Count - 1);
                }

                return found;
            }
        }

        /// <summary>
        /// Treats search.value as an allegiance for the tag search, and only live objects are kept.
        /// It returns a fresh list when first and an intersection otherwise.
        /// </summary>
        public class Team : ISearchCallback
        {
            List<object> ISearchCallback.Evaluate(
                Search search,
                object searchTarget,
                List<object> found,
                bool first)
            {
                GameObject searchingObject = searchTarget as GameObject;
                
                string tag = SearchCallbacks.GetTagSearchString(searchingObject, search.value);
                List<object> searchedObjects = SearchCallbacks.GetAllegianceObjects(tag);

                if(first == true)
                {
                    return searchedObjects;
                }
                else
                {
                    return IntersectKeepFirstList(found, searchedObjects);
                }
			}
		}
		
		
		/// <summary>
		/// Collects both teams whether alive or not, unlike Team, which drops objects that are not
		/// alive.
		/// </summary>
		public class AllCharacters : ISearchCallback
		{
			List<object> ISearchCallback.Evaluate(
				Search search,
				object searchTarget,
				List<object> found,
				bool first)
			{
				object[] searchedObjects = GameObject.FindGameObjectsWithTag("Team1");
				object[] searchedObjects2 = GameObject.FindGameObjectsWithTag("Team2");
				
				List<object> tempList = new List<object>();
				
				for(int i = 0; i < searchedObjects.Length; i++)
				{
					tempList.Add(searchedObjects[i]);
				}
				for(int i = 0; i < searchedObjects2.Length; i++)
				{
					tempList.Add(searchedObjects2[i]);
				}
				
				if(first == true)
				{
					return tempList;
				}
				else
				{
					return IntersectKeepFirstList(found, tempList);
				}
			}
		}

        /// <summary>
        /// Uses the GameObjects of the ObjectTag components whose tag matches search.value as the
        /// candidates.
        /// </summary>
        public class GameObjectTag : ISearchCallback
        {
            List<object> ISearchCallback.Evaluate(
                Search search,
                object searchTarget,
                List<object> found,
                bool first)
            {
                List<ObjectTag> tags = ObjectTag.GetAllFromTag(search.value);

                List<object> searchedObjects = new List<object>();

                foreach (ObjectTag tag in tags)
                {
                    searchedObjects.Add(tag.gameObject);
                }

                if (first == true) 
				{
                    return searchedObjects;
                }
                else 
				{
                    return IntersectKeepFirstList(found, searchedObjects);
                }
            }
        }

        /// <summary>
        /// Returns at most one object: the nearest ray hit that is also a candidate. The candidates
        /// are the live objects of search.value's allegiance when first, and the list passed in
        /// otherwise. The ray starts at the searcher's root with its y raised to the
        /// RightMuzzle_joint bone, pulled back by SearchGetDirection. It runs along that direction
        /// turned by angleOffset about the searcher's right axis, for search.length.
        /// </summary>
        public class RayFirstEntityFromRightMuzzle : ISearchCallback
        {
            List<object> ISearchCallback.Evaluate(
                Search search,
                object searchTarget,
                List<object> found,
                bool first)
            {
                GameObject searchingObject = searchTarget as GameObject;

                string tag = SearchCallbacks.GetTagSearchString(searchingObject, search.value);

                if (first == true)
                {
                    found = SearchCallbacks.GetAllegianceObjects(tag);
                }

                Vector3 direction = SearchCallbacks.SearchGetDirection(search, searchingObject);
                
                //add in angle offset
                Vector3 finalDirection = Quaternion.AngleAxis(search.angleOffset, searchingObject.transform.right) * direction;

                /// <summary>
				/// Add more vertical space to the raycast for detecting enemies. 
				/// The Search function expects all enemies to be inbetween the ground and the weapon launch point. 
				/// When it's not detected, things just move on along without targeting the intented target.
				/// </summary>
				GameObject rightMuzzleObject = searchingObject.GetComponent<CharacterManager>().FindBoneGameObject("RightMuzzle_joint");

                Vector3 beginPosition = searchingObject.transform.position;
                beginPosition.y = rightMuzzleObject.transform.position.y;
                                
				RaycastHit[] raycast = Physics.RaycastAll(beginPosition - direction, finalDirection, search.length);
                List<object> results = new List<object>();

                if (raycast.Length > 0)
                {
                    // RaycastAll returns hits in no set order, so the loop keeps the nearest
                    // candidate hit. A candidate replaces the current choice when it is nearer, or
                    // when the current choice is not a candidate.
                    RaycastHit closestRaycast = raycast[0];

                    foreach (RaycastHit rayCastResult in raycast)
                    {
                        if (rayCastResult.distance < closestRaycast.distance || !found.Contains(closestRaycast.transform.gameObject))
                        {
                            if (found.Contains(rayCastResult.transform.gameObject))
                            {
                                closestRaycast = rayCastResult;
                            }
                        }
                    }

                    if (found.Contains(closestRaycast.transform.gameObject))
                    {
                        results.Add(closestRaycast.transform.gameObject);
                    }
                }

                return results;
            }
        }

        /// <summary>
        /// Returns every candidate that a ray hits, excluding the searcher. It uses the same
        /// muzzle-height start as the search above, but without the angle offset.
        /// </summary>
        public class RayAllEntitiesFromRightMuzzle : ISearchCallback
        {
            List<object> ISearchCallback.Evaluate(
                Search search,
                object searchTarget,
                List<object> found,
                bool first)
            {
                GameObject go = searchTarget as GameObject;

                if (first == true)
                {
                    string tag = SearchCallbacks.GetTagSearchString(go, search.value);
                    found = SearchCallbacks.GetAllegianceObjects(tag);
                }
                Vector3 direction = SearchCallbacks.SearchGetDirection(search, go);

				GameObject rightMuzzleObject = go.GetComponent<CharacterManager>().FindBoneGameObject("RightMuzzle_joint");

                Vector3 beginPosition = go.transform.position;
                beginPosition.y = rightMuzzleObject.transform.position.y;
                RaycastHit[] raycast = Physics.RaycastAll(beginPosition - direction, direction, search.length);

                List<object> results = new List<object>();

                if (raycast.Length > 0)
                {
                    foreach (RaycastHit rayCastResult in raycast)
                    {
                        if (go != rayCastResult.transform.gameObject)
                        {
                            if (found.Contains(rayCastResult.transform.gameObject))
                            {
                                results.Add(rayCastResult.transform.gameObject);
                            }
                        }
                    }
                }

                return results;
            }
        }
		
		/// <summary>
		/// Casts three rays along the search direction, from the head bone, the center point and
		/// the root, and returns each candidate hit by any of them once. A null searcher returns an
		/// empty list.
		/// </summary>
		public class RayAllEntityTopMiddleBottom : ISearchCallback
		{
			List<object> ISearchCallback.Evaluate(
				Search search,
				object searchTarget,
				List<object> found,
				bool first)
			{
                GameObject go = searchTarget as GameObject;
                List<object> results = new List<object>();

                if (go != null)
                {
                    string tag = SearchCallbacks.GetTagSearchString(go, search.value);

                    if (first == true)
                    {
                        found = SearchCallbacks.GetAllegianceObjects(tag);
                    }

                    Vector3 direction = SearchCallbacks.SearchGetDirection(search, go);
                    Vector3 topHit = go.GetComponent<CharacterManager>().FindBoneGameObject("Head_joint").transform.position; 

                    Vector3 centerHit = go.GetComponent<CharacterManager>().GetCenterPoint();
                    Vector3 bottomHit = go.transform.position;

                    List<RaycastHit> raycast = new List<RaycastHit>();

                    RaycastHit[] topRaycast = Physics.RaycastAll(topHit - direction, direction, search.length);
                    raycast.AddRange(topRaycast.ToList<RaycastHit>());

                    RaycastHit[] centerRaycast = Physics.RaycastAll(centerHit - direction, direction, search.length);
                    raycast.AddRange(centerRaycast.ToList<RaycastHit>());

                    RaycastHit[] bottomRaycast = Physics.RaycastAll(bottomHit - direction, direction, search.length);
                    raycast.AddRange(bottomRaycast.ToList<RaycastHit>());

                    foreach (RaycastHit rayCastResult in raycast)
                    {
                        if (found.Contains(rayCastResult.transform.gameObject) &&
                            !results.Contains(rayCastResult.transform.gameObject))
                        {
                            results.Add(rayCastResult.transform.gameObject);
                        }
                    }
                }

				return results;
			}
		}

        /// <summary>
        /// Keeps the candidates whose centers lie within search.radius of the RightMuzzle_joint
        /// bone. When first, the candidates are both teams from the shared buffer, and that
        /// filtered buffer is what gets returned.
        /// </summary>
        public class SphereRightMuzzleJoint : ISearchCallback
        {
            List<object> ISearchCallback.Evaluate(
                Search search,
                object searchTarget,
                List<object> found,
                bool first)
            {
                if (first == true)
                {
                    found = SearchCallbacks.SearchGetDefaultList();
                }

                GameObject searchingObject = searchTarget as GameObject;

                Vector3 direction = SearchCallbacks.SearchGetDirection(search, searchingObject);

				CharacterManager characterManager = searchingObject.GetComponent<CharacterManager>();
				GameObject rightMuzzleObject = characterManager.FindBoneGameObject("RightMuzzle_joint");

                Vector3 searchingObjectPosition = rightMuzzleObject.transform.position;

                found = SearchCallbacks.IntersectKeepFirstList(found, SearchCallbacks.SphereSearch(search, searchingObjectPosition, direction, found));
                return found;
            }
        }

    }

	/// <summary>
	/// Orders objects by squared distance to target, nearest first. target must be set before
	/// sorting, and every element must be a GameObject.
	/// </summary>
	public class SortByClosestToTarget : IComparer<object>
	{
		public GameObject target;
		public int Compare(object x, object y)
        {
			GameObject first = x as GameObject;
			GameObject second = y as GameObject;
			return (target.transform.position - first.transform.position).sqrMagnitude.CompareTo((target.transform.position - second.transform.position).sqrMagnitude);
        }
	}
}
