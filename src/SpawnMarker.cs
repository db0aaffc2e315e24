/*
 * Places a fixed set of characters, plus any whose conditions pass, at this object, and keeps them
 * hidden until a player comes within range. Spawn creates them, inactive unless told otherwise,
 * and with randomCharacterSpawn keeps just one entry from each of the two lists. Update checks
 * player distance only every few frames. When the first player comes in range, it activates the
 * characters, gives them the listed statuses, unlocks codex entries and disables itself. With
 * automaticSpawn on, spawning happens at Start and again on each later enable.
 */
using UnityEngine;
using System.Collections.Generic;
using Rules;

public class SpawnMarker : MonoBehaviour
{
    public float distance = 40;
    public int levelModifier;
    public int levelPercentModifier;
    public bool automaticSpawn = true;
    public bool randomCharacterSpawn = false;

    float distanceSqr;
    
    bool started = false;
    int count;
    /// <summary>
    /// [Advanced/Legacy Function]
    /// </summary>
    public string allegiance = "Team2";
    List<GameObject> charactersSpawned = new List<GameObject>();
    /// <summary>
    /// Number of frames between distance checks; each Spawn sets it again to 6 to 10, since int
    /// Range excludes the upper bound.
    /// </summary>
    private int randomFrame = 8;
	
	public string[] characters = new string[0];
	public List<ConditionalSpawn> conditionalSpawns = new List<ConditionalSpawn>();
	public string[] statusNames = new string[0];

	// Use this for initialization
	public void Start ()
    {
		started = true;
		OnEnable();
	}
	public void OnEnable()
	{
		if(started && automaticSpawn)
			Spawn(false);
	}

	public void OnDestroy()
	{
	}

	public List<GameObject> Spawn(bool instantSpawn)
	{
		charactersSpawned.Clear();
		randomFrame = Random.Range(6,11);
		// Update compares squared distances, so no square root is needed for each player.
		distanceSqr = distance * distance;
		// Picks one index among characters when randomCharacterSpawn is on; conditionalSpawns gets
		// its own pick below, so up to two characters can result.
		int randomCharacter = Random.Range (0,characters.Length);
		for(int i = 0; i < characters.Length; ++i)
		{
            if (randomCharacterSpawn && i != randomCharacter)
            {
                continue;
            }

            Rules.Object objectDesc = Rules.RulesManager.instance.GetByName<Rules.Object>(characters[i]);

            // Enum.Parse throws if allegiance is not an AllegianceTeam name.
            AllegianceTeam team = (AllegianceTeam)System.Enum.Parse(typeof(AllegianceTeam), allegiance);

            // levelPercentModifier is an int percentage, e.g. level 10 with 20 and levelModifier 1
            // gives (int)12 + 1 = 13.
            int level = (int)(Singleton<LevelManager>.Instance.CurrentLevel + Singleton<LevelManager>.Instance.CurrentLevel * levelPercentModifier * 0.01f) + levelModifier;
            GameObject character = Utilities.WorldObjectHelpers.SpawnCharacter(gameObject, (Rules.Object)objectDesc, gameObject, (uint)team, level, level);

            Transform characterTransform = character.transform;

            Vector3 newPosition = characterTransform.localPosition;
            newPosition.z = 0.0f;
            characterTransform.localPosition = newPosition;

            // Inactive characters wait for Update to activate them once a player is near.
            character.SetActive(instantSpawn);
            charactersSpawned.Add(character);
        }

		randomCharacter = Random.Range (0,conditionalSpawns.Count);
		for(int a = 0, aEnd = conditionalSpawns.Count; a < aEnd; ++a)
		{
			if(randomCharacterSpawn && a != randomCharacter)
				continue;
				
			ConditionalSpawn prop = conditionalSpawns[a];
			
			ConditionList conditions = Rules.RulesManager.Instance().GetByName<ConditionList>(prop.condition);
			
			GameObject player = Singleton<LevelManager>.Instance.MainPlayer;
			
			// Conditions are evaluated on every Spawn call, with the main player as both source
			// and target.
			if(conditions.Evaluate("SpawnMarker", player, player) )
			{
				Rules.Object objectDesc = Rules.RulesManager.Instance().GetByName<Rules.Object>(prop.character);

                AllegianceTeam team = (AllegianceTeam)System.Enum.Parse(typeof(AllegianceTeam), allegiance);
                int level = (int)(Singleton<LevelManager>.Instance.CurrentLevel + Singleton<LevelManager>.Instance.CurrentLevel * levelPercentModifier * 0.01f) + levelModifier;
                GameObject character = Utilities.WorldObjectHelpers.SpawnCharacter(gameObject, objectDesc, gameObject, (uint)team, level, level);
				
				Transform characterTransform = character.transform;

				Vector3 newPosition =  characterTransform.localPosition;
				newPosition.z = 0.0f;
				characterTransform.localPosition = newPosition;
				
				character.SetActive(instantSpawn);
				charactersSpawned.Add(character);
			}
		}
		return charactersSpawned;
	}

	void AddStatuses(GameObject spawned)
	{
		for(int i = 0; i < statusNames.Length; ++i)
		{
			Rules.Status desc = Rules.RulesManager.instance.GetByName<Rules.Status>(statusNames[i]);
			Rules.RulesManager.GetRulesMixin(spawned).AddStatus(desc, spawned, spawned);
		}
	}

	public void Update()
	{
		// count runs down each frame; at 0 one check is made and the countdown restarts from
		// randomFrame.
		if(count == 0 && Singleton<LevelManager>.Exists && automaticSpawn)
		{
			for(int i = 0; i < Singleton<LevelManager>.Instance.Players.Count; ++i)
			{
				float distanceProspective = (Singleton<LevelManager>.Instance.Players[i].transform.position - transform.position).sqrMagnitude;
				if(distanceProspective<=distanceSqr)
				{
					for(int j = 0; j < charactersSpawned.Count; ++j)
					{
						charactersSpawned[j].SetActive(true);
						AddStatuses(charactersSpawned[j]);
					}
					for (int k =0; k< characters.Length; k++)
						Singleton<OnboardingManager>.Instance.UnlockCodex(characters[k]+"_codex");

					// Disabling the component stops Update, so activation and codex unlocks happen
					// only once.
					this.enabled = false;
					break;
				}
			}
			count = randomFrame;
		}
		else if(count > 0)
			count--;
	}
}

[System.Serializable]
public class ConditionalSpawn
{
	public string character = string.Empty;
	public string condition = string.Empty;
	
	/// <summary>
	/// Pairs a character name with the name of a ConditionList that must pass when Spawn runs.
	/// </summary>
	public ConditionalSpawn(string characterParam, string conditionParam)
	{
		character = characterParam;
		condition = conditionParam;
	}
	
}
