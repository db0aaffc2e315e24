/*
 * Runs an encounter that, once started, spawns characters in timed waves until a total spawn value
 * is reached, then runs completion actions. Start links each Spawner to this generator, sets its
 * team and builds its candidate list. StartGenerating is called from OnTriggerEnter or from
 * another generator's completion actions; it sets the camera policy and player statuses, then runs
 * onStart. Update opens a wave only when no tracked character is left alive, then spawns one
 * character at a time from random Spawners until the wave's value is met. Each spawned character
 * adds to a shared active value and subtracts it again on death through a death action, so that
 * counter decides both when the next wave starts and when the encounter completes.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Rules;

//This is a spawner designed to populate an area with characters
public class SpawnGenerator : MonoBehaviour {

	/// <summary>
	/// Actions run when a generator starts or ends, in a fixed order: named rules, deactivations,
	/// activations, further generators, then immediate marker spawns.
	/// </summary>
	[System.Serializable]
	public class SpawnGeneratorOnComplete
	{
		public string[] rulesToRun;
		public GameObject[] turnOffGameObjects;
		public GameObject[] turnOnGameObjects;
		public SpawnGenerator[] generatorsToTurnOn;
		/// <summary>
		/// Characters spawned from these markers count toward the owning generator's active value,
		/// so that generator also waits until they die.
		/// </summary>
		public SpawnMarker[] spawnMarkersTriggered;

		//run by the class that uses this object
		private SpawnGenerator generator = null;
		/// <summary>
		/// Must be called before Run whenever spawnMarkersTriggered is not empty, since Run reads
		/// the generator's counters and active status; the generator's Start does this for both
		/// onStart and onComplete.
		/// </summary>
		public void SetSpawnGenerator(SpawnGenerator gen)
		{
			generator = gen;
		}

		public void Run()
		{
			// Each rule is looked up by name and executed with the main player as both source and
			// target.
			for(int i = 0, iEnd = rulesToRun.Length; i < iEnd; ++i)
			{
				Rules.Rule rule = Rules.RulesManager.Instance().GetByName<Rules.Rule>(rulesToRun[i]);
				rule.Execute(Singleton<LevelManager>.Instance.MainPlayer, Singleton<LevelManager>.Instance.MainPlayer);
			}
		
			//turn off game objects
			for(int i = 0, iEnd = turnOffGameObjects.Length; i < iEnd; ++i)
			{
				turnOffGameObjects[i].SetActive(false);
			}

			//turn on turn on objects
			for(int i = 0, iEnd = turnOnGameObjects.Length; i < iEnd; ++i)
			{
				turnOnGameObjects[i].SetActive(true);
			}

			for(int i = 0, iEnd = generatorsToTurnOn.Length; i < iEnd; ++i)
			{
				generatorsToTurnOn[i].StartGenerating(Singleton<LevelManager>.Instance.MainPlayer);
			}

			for(int i = 0, iEnd = spawnMarkersTriggered.Length; i < iEnd; ++i)
			{
				// Passing true makes the marker return its characters already active instead of
				// waiting for a player to come near.
				List<GameObject> spawned = spawnMarkersTriggered[i].Spawn(true);

				for(int s = 0, sEnd = spawned.Count; s < sEnd; ++s)
				{
					CombatData cd = spawned[s].GetComponent<CombatData>();
					Rules.Object objectDef = cd.objectDescription.ObjectDefinitionReference;
					// Uses the same scaling as Spawner.Spawn, so SpawnedObjectKilled subtracts
					// exactly what is added here; currentSpawnValue is not raised, so these
					// characters do not count toward totalSpawnValue.
					generator.currentActiveValue += (int)(objectDef.value * SpawnGenerator.ActiveScoreToValueUnits);
					cd.deathActions.Add(()=>generator.SpawnedObjectKilled(objectDef));
					cd.rulesMixin.AddStatus(generator.activeStatus, cd.gameObject, cd.gameObject);
				}
			}
		}
	}

	//very much like the Allegiance team, don't reorder or add with out careful consideration
	public enum TeamAffected
	{
		/// <summary>
		/// Each team is one bit, so a Spawner's team field can hold several teams at once, and the
		/// combined bits become the spawned characters' allegiance.
		/// </summary>
		Team1 = 1 << 0,
		Team2 = 1 << 1,
		Team3 = 1 << 2,
		Team4 = 1 << 3,
		Team5 = 1 << 4,
		Team6 = 1 << 5,
		Team7 = 1 << 6,
		Team8 = 1 << 7
	}
	
	/// <summary>
	/// One spawn point with its pool of candidate characters, taken either from a name list
	/// filtered by conditions or from a loot table.
	/// </summary>
	[System.Serializable]
	public class Spawner
	{
		[EnumMask]
		public TeamAffected team;
		public GameObject location;
		public string spawnProbabilityReference = null;//If set, will use the probability set in the loot object
		private Rules.Loot spawnLoot = null;//If spawnProbabilityReference is set, will pull the loot and spawn as though a loot drop happened. This bypasses any condition check on whether or not something can be spawned.
		public string[] characters;
		public bool spawnInOrder;//As it implies, spawnInOrder == false means is random
		public int levelModifier;
		public float levelPercentModifier;

		List<Rules.Object> spawnDescriptions = new List<Rules.Object>();
		private int spawnIndex = 0;

		/// <summary>
		/// Set by the owning generator's Start; Spawn reads the generator's level and updates its
		/// counters, so Spawn must not run before then.
		/// </summary>
		[HideInInspector]
		public SpawnGenerator generator;//here for convenience

		private uint allegiance = 0;
		/// <summary>
		/// Called once from the generator's Start. With a loot reference the name list is ignored;
		/// otherwise each character's conditions are evaluated now, so a character that fails them
		/// at startup is never spawned by this spawner.
		/// </summary>
		public void Populate()
		{
			// The mask is static and shared by all spawners, holding only the Character layer's
			// bit for the wall check in Spawn.
			mask = 1 << LayerMask.NameToLayer("Character");
			if(string.IsNullOrEmpty(spawnProbabilityReference) == false)
			{
				spawnLoot = Rules.RulesManager.Instance().GetByName<Rules.Loot>(spawnProbabilityReference);
			}
			else
			{
				for(int i = 0, iEnd = characters.Length; i < iEnd; ++i)
				{
					Rules.Object objectDesc = Rules.RulesManager.Instance().GetByName<Rules.Object>(characters[i]);
					Rules.ConditionList conditions = objectDesc.conditions;
					if(conditions.Evaluate("SpawnGenerator", Singleton<LevelManager>.Instance.MainPlayer, Singleton<LevelManager>.Instance.MainPlayer) )
					{
						spawnDescriptions.Add(objectDesc );		
					}
				}
			}

		}

		public void SetAllegiance(uint allegiance)
		{
			this.allegiance = allegiance;
		}

		static int mask = 0;

		public Rules.Object Spawn()
		{
			string charName;
			// Applies percentage and flat modifiers to the generator's current level, e.g. level
			// 10 with levelPercentModifier 50 and levelModifier 2 gives (int)(10 + 5) + 2 = 17.
			int level = (int)(generator.characterLevelValue + generator.characterLevelValue * levelPercentModifier * 0.01f) + levelModifier;
			if( spawnLoot == null )
			{
				if( !spawnInOrder )
				{
					// The upper bound of Next is exclusive, so any entry of spawnDescriptions
					// can be picked at random.
					spawnIndex = Rules.RulesManager.random.Next(0, spawnDescriptions.Count);
				}

				// The index counts over the filtered spawnDescriptions, so the name is read from
				// the description it picks.
				charName = spawnDescriptions[spawnIndex].name;
				// In order mode the index wraps, e.g. with 3 descriptions it runs 0, 1, 2, 0; in
				// random mode the next call overwrites it.
				spawnIndex = spawnIndex + 1 < spawnDescriptions.Count ? spawnIndex + 1 : 0;
			}
			else
			{
				// The first name returned by the loot roll is the character spawned.
				charName = spawnLoot.Execute(level-6, Singleton<LevelManager>.Instance.MainPlayer, Rules.RulesManager.random, 0)[0];
			}
			Rules.Object objectDef = Rules.RulesManager.instance.GetByName<Rules.Object>(charName);

			GameObject character = Utilities.WorldObjectHelpers.SpawnCharacter(location, 
			                                                                   objectDef, 
			                                                                   location, 
			                                                                   allegiance, 
			                                                                   level, 
			                                                                   level );

			Transform objectTransform = character.transform;
			//check if in a wall
			Ray ray = new Ray(objectTransform.position, objectTransform.forward);
			// Casts a sphere of radius 1 for 1 unit along the character's forward direction,
			// against the Character layer only.
			bool hitSomething = Physics.SphereCast(ray, 1f, 1f, SpawnGenerator.Spawner.mask);
			float moveDitanceAmount = 0;
			// When nothing is ahead, the character is shifted sideways by 0.5 to 1.5 units;
			// Range(0,2) on ints yields 0 or 1, so either direction is equally likely.
			if(!hitSomething)
			{
				moveDitanceAmount = UnityEngine.Random.Range(0.5f, 1.5f);
				if( UnityEngine.Random.Range(0,2) == 0)
				{
					moveDitanceAmount = moveDitanceAmount * -1;
				}
			}

			Vector3 newPosition = objectTransform.localPosition;
			newPosition.x = objectTransform.localPosition.x + moveDitanceAmount;
			// Local z is flattened to 0 whether or not the shift happened.
			newPosition.z = 0.0f;
			objectTransform.localPosition = newPosition;

			// currentSpawnValue tracks progress toward totalSpawnValue, while the scaled int
			// active value tracks who is still alive, e.g. a value of 2.5 adds 25.
			generator.currentSpawnValue += objectDef.value;
			generator.currentActiveValue += (int)(objectDef.value * SpawnGenerator.ActiveScoreToValueUnits);
			var combatData = character.GetComponent<CombatData>();
			// The death action subtracts the same scaled amount, so the active value returns to 0
			// only after every counted character has died.
			combatData.deathActions.Add(()=>generator.SpawnedObjectKilled(objectDef));
			combatData.rulesMixin.AddStatus(generator.activeStatus, character, character);
			return objectDef;
		}
	}

	/// <summary>
	/// Total of character values this generator spawns before it can complete.
	/// </summary>
	public float totalSpawnValue = 40;
	public float waveValueVariance;
	/// <summary>
	/// Base value per wave; waveValueVariance adds a random extra to it for each wave.
	/// </summary>
	public float waveValue = 8;
	private float waveValueInstance;
	public float waveStartDelay;
	public float spawnDelay = 0.4f;
	/// <summary>
	/// A fraction, not a percentage: each wave after the first scales the level by a random factor
	/// within plus or minus this amount.
	/// </summary>
	public float characterLevelPercentIncreasePerWave;

	private float characterLevelValue;
	public Spawner[] spawners = new Spawner[0];
	public SpawnGeneratorOnComplete onComplete = new SpawnGeneratorOnComplete();
	public SpawnGeneratorOnComplete onStart = new SpawnGeneratorOnComplete();

	public string cameraPolicyName;
	public bool attachSpawnerWhenTriggered;
	public GameObject objectToAttach;

	public string[] playerStatuses;
	List<Rules.StatusInstance> playerStatusInstances = new List<StatusInstance>();
	private bool active = false;
	private bool beenActivated = false;
	/// <summary>
	/// Sum of the values spawned by the Spawners, compared against totalSpawnValue.
	/// </summary>
	private float currentSpawnValue = 0;
	/// <summary>
	/// Values of the tracked living characters times ActiveScoreToValueUnits, kept as an int so
	/// that additions and subtractions cancel exactly.
	/// </summary>
	private int currentActiveValue = 0;
	//Pixie = 20*10
	//Gorgon = 10*10 (they're a pretty easy target)
	const int ActiveScoreToValueUnits = 10;
	private Rules.Status activeStatus;
	/// <summary>
	/// Set false when a wave is set up and true after each spawn, so a new wave opens only after at
	/// least one spawn and once the active value is back to 0.
	/// </summary>
	private bool waveNeedsSpawning = true;
	private bool firstSpawn = true;
	private float currentWaveSpawnValue = 0;//the current amount that's been spawned in this wave
	private float nextSpawnTime = 0;
	private int waveNumber = 0;

	// Use this for initialization
	public void Start ()
	{
		// A spawner with no team bits gets allegiance 2, which is the Team2 bit.
		for(int i = 0, iEnd = spawners.Length; i < iEnd; ++i)
		{
			Spawner spawned = spawners[i];
			uint allegiance = (uint)spawned.team;
			if( allegiance == 0 )
			{
				// if no allegiance is set default to team 2 (unowned )
				allegiance = 2;
			}
			spawned.SetAllegiance(allegiance);
			spawned.generator = this;
			spawned.Populate();
		}
		onComplete.SetSpawnGenerator(this);
		onStart.SetSpawnGenerator(this);
		activeStatus = Rules.RulesManager.Instance().GetByName<Rules.Status>("active");
		// Starting level for the first wave; later waves shift it randomly in Update.
		characterLevelValue = Singleton<LevelManager>.Instance.CurrentLevel;
	}

	public void SpawnedObjectKilled(Rules.Object objectDef)
	{
		currentActiveValue -= (int)(objectDef.value * ActiveScoreToValueUnits);
	}

	// Update is called once per frame
	public void Update ()
	{
		if(active && Singleton<LevelManager>.Exists)
		{
			//Pass in the player's data ref because
			//spawning really has nothing to do with the character location
			//so just pass in a data ref the boss is gonna use
			if(currentSpawnValue < totalSpawnValue)
			{
				// A wave can also open early: if everything spawned so far in the current wave
				// dies before the wave's value is reached, the next wave starts.
				if(currentActiveValue == 0 && waveNeedsSpawning)
				{
					currentWaveSpawnValue = 0;
					waveValueInstance = waveValue;
					if(this.waveValueVariance > 0)
					{
						waveValueInstance += Rules.RulesManager.random.Range( waveValueVariance * 0, waveValueVariance );
					}
					if(waveNumber > 0 && characterLevelPercentIncreasePerWave > 0)
					{
						// e.g. level 10 with 0.1 moves to somewhere around 9 to 11, and the change
						// builds from wave to wave.
						characterLevelValue += characterLevelValue * Rules.RulesManager.random.Range( characterLevelPercentIncreasePerWave * -1, characterLevelPercentIncreasePerWave );
					}

					waveNumber++;
					// The first spawn of a wave waits waveStartDelay; later spawns are spaced by
					// spawnDelay.
					nextSpawnTime = Time.time + waveStartDelay;
					waveNeedsSpawning = false;
				}
				if(Time.time >= nextSpawnTime && currentWaveSpawnValue < waveValueInstance)
				{
					nextSpawnTime = Time.time + spawnDelay;
					// The spawner is picked at random. The wave total grows by the spawned
					// character's value until it reaches waveValueInstance, so the last spawn can
					// go past it.
					Spawner spawner = spawners[ Rules.RulesManager.random.Next(0, spawners.Length) ];
					currentWaveSpawnValue += spawner.Spawn().value;
					waveNeedsSpawning = true;
				}
			}
			else if( currentActiveValue == 0 )
			{
				//switch camera back
				if( Singleton<LevelManager>.Instance.GameplayCamera.GetCurrentCameraPolicy().CameraPolicy.policyType == CameraPolicyType.FIXED
				    && string.IsNullOrEmpty(cameraPolicyName) == false )
				{
					// Returns to the previous camera policy only if this generator names one and
					// the current policy is still fixed.
					Singleton<LevelManager>.Instance.GameplayCamera.SwitchToPreviousCameraPolicy(Singleton<LevelManager>.Instance.GameplayCamera.GetCurrentCameraPolicy().Target);
				}
				active = false;
				RulesMixin mixin = Rules.RulesManager.Instance().callbacks.GetRulesMixin(Singleton<LevelManager>.Instance.MainPlayer);

				// Completion actions run before the statuses added in StartGenerating are removed
				// from the player.
				onComplete.Run();

				for(int i = 0, iEnd = playerStatusInstances.Count; i < iEnd; ++i)
				{
					mixin.RemoveStatus(playerStatusInstances[i]);
				}
				active = false;
			}
			Vector3 point = Camera.main.WorldToViewportPoint(Singleton<LevelManager>.Instance.MainPlayer.transform.position);
			// While active, a player who leaves the view to the left, right or bottom is moved
			// back to the generator's position with a teleport effect.
			if(point.x < 0 || point.y < 0 || point.x > 1)
			{
				Singleton<LevelManager>.Instance.MainPlayer.transform.position = transform.position;
				Rules.VFXTrigger teleport =  Rules.RulesManager.Instance().GetByName<VFXTrigger>("spaceMarinesTeleport");
				RulesSystemCallbacks.PlayVFX( teleport, Singleton<LevelManager>.Instance.MainPlayer, Singleton<LevelManager>.Instance.MainPlayer, Vector3.zero, null);
			}
		}
	}

	public void OnTriggerEnter(UnityEngine.Collider other)
	{
		if(!beenActivated)
		{
			CombatData data = other.GetComponent<CombatData>();
			// Only the main player, and only if it has CombatData, starts the generator, and only
			// once.
			if(data != null && other.gameObject == Singleton<LevelManager>.Instance.MainPlayer && !beenActivated)
			{
				StartGenerating(other.gameObject);
			}
		}
	}

	/// <summary>
	/// Also reachable from another generator's onComplete, which does not check beenActivated.
	/// </summary>
	public void StartGenerating(GameObject trigger)
	{
		if( string.IsNullOrEmpty(cameraPolicyName) == false )
		{
			var newPolicy = RulesManager.Instance().GetByName<CameraPolicy>(cameraPolicyName);
			if( newPolicy != null )
			{
				CameraController camera = Singleton<LevelManager>.Instance.GameplayCamera;
				camera.SwitchToCameraPolicy( newPolicy, Singleton<LevelManager>.Instance.MainPlayer, true );
				// This generator's object becomes the region of the newly set camera policy.
				camera.GetCurrentCameraPolicy().m_cameraRegion = gameObject;
			}
		}

		for(int i = 0, iEnd = playerStatuses.Length; i < iEnd; ++i)
		{
			Rules.Status status = Rules.RulesManager.Instance().GetByName<Rules.Status>(playerStatuses[i]);
			
			Rules.RulesMixin mixin = Rules.RulesManager.Instance().callbacks.GetRulesMixin(Singleton<LevelManager>.Instance.MainPlayer);
			// The instances are kept so that Update can remove exactly these statuses on
			// completion.
			playerStatusInstances.Add(mixin.AddStatus(status, Singleton<LevelManager>.Instance.MainPlayer, Singleton<LevelManager>.Instance.MainPlayer));
		}

		if(attachSpawnerWhenTriggered)
		{
			// Defaults to this generator's own object, which then follows the triggering object.
			if(objectToAttach == null)
			{
				objectToAttach = this.gameObject;
			}
			objectToAttach.transform.parent = trigger.transform;
		}
		// onStart runs before active is set, so its marker spawns are already counted when Update
		// first checks for a wave.
		onStart.Run();
		active = true;
		beenActivated = true;
	}

	public void OnDrawGizmo()
	{
	}
}
