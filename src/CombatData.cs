/*
 * Holds an entity's health, level, experience, team mask and combat counters, and runs its damage,
 * healing, death and reward rules. TakeDamage and DirectDamage lower health and call Die at zero.
 * Die works out experience, score and currency and passes them to the killer through the Award
 * methods, which also forward to the entity's creator when it has a CombatData, so a projectile's
 * rewards reach whoever made it. Modifiers come from the entity's rules mixin and are read at the
 * moment of use. Update polls them every frame to resync max health, level and gravity, runs the
 * charge, heat, block and combo timers, and recycles dead entities after their delay. Heals are
 * summed into queuedHeal and shown once per frame by LateUpdate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TalviNia;
using JsonFx.Json;
using Rules;
using UnityEngine;
using Utilities;
using UI.Helpers.Tweening;

/// <summary>
/// Keeps track of the health of its entity. Deals the killing blow. Tracks kill
/// count and score.
/// </summary>
public class CombatData : EntityComponent
{
    /// <summary>
    /// Seconds a combo streak survives without a new hit. AwardHit resets ComboStreakTimer to this
    /// value, and Update clears the streak when the timer runs out.
    /// </summary>
    private const float ComboStreakDuration = 60f;
    /// <summary>
    /// Copied from the object definition on reuse. While it is false, DoRecycle does nothing, so a
    /// dead entity is never handed back to EntityObjectManager.
    /// </summary>
    bool m_resetOnDeath = false;
    /// <summary>
    /// Guards TakeDamage and Die so an entity dies only once. Respawn and reuse set it back to
    /// true.
    /// </summary>
    bool m_isAlive = true;
    /// <summary>
    /// Set once the object has been handed to EntityObjectManager. Update calls DoRecycle on every
    /// frame an entity is dead, and this flag keeps those calls from recycling it twice.
    /// </summary>
    bool m_isRecycling = false;
    /// <summary>
    /// Copy of the definition's per-level health factor. The max health formulas in LevelSet and
    /// Update read the definition directly, not this field.
    /// </summary>
    public float m_healthLevel = 0.0f;
    public float m_healthPoints = 0.0f;
    /// <summary>
    /// Recomputed from the definition, the level and the Health and HealthPercent modifiers by
    /// LevelSet and Update. The default of 100 only holds until the first reuse.
    /// </summary>
    public float m_maxHealthPoints = 100.0f;
    /// <summary>
    /// Values that Update compares the live Health and HealthPercent modifiers against. When they
    /// differ, max health is rebuilt and the current health percentage is kept.
    /// </summary>
    private float currentHealthModifier = 0f;
    private float currentHealthPercentModifier = 0f;
    /// <summary>
    /// Level modifier already applied to m_level. Update shifts the level by the difference when
    /// the modifier changes, so a bonus can be added and later taken away.
    /// </summary>
    private int currentLevelModifier = 0;
    /// <summary>
    /// Gravity modifier already added to the MovementController. Update applies only the change, so
    /// its own earlier contribution is not counted twice.
    /// </summary>
    private float currentAdditionalGravity = 0f;
    /// <summary>
    /// Tag a victim must carry to give kill rewards in Die and any hit credit in AwardHit.
    /// </summary>
    private string validObjectTypeForAwards = "character";

    // Whenever a projectile hits, this value should count down until it is destroyed.
    public int m_penetration = -1;

    /// <summary>
    /// Team bitmask. GetRelationship treats two entities as allies when their masks share any bit.
    /// </summary>
    uint m_allegience = 0;
    /// <summary>
    /// Binary text of the mask, written by SetAllegiance for inspection.
    /// </summary>
    string m_allegienceDebug;

    /// <summary>
    /// Current level, including any Level modifier applied by Update. It feeds max health,
    /// expRequired and armor reduction.
    /// </summary>
    public int m_level = 0;
    /// <summary>
    /// Cached base experience for the next level. A negative value means it is not computed yet,
    /// and expRequired fills it on first read.
    /// </summary>
    public float expToLevel = -1f;
    /// <summary>
    /// Experience gathered toward the next level. The loop in AwardExp spends it on level-ups.
    /// </summary>
    public float m_exp = 0;

    public GameObject healthBar = null;

    // Player Related Stuff
    // Each kind of enemy contributes to a different leader board. 
    public StatTracker m_rangeStats = new StatTracker();
    /// <summary>
    /// Kills and damage are split between this tracker and m_rangeStats, depending on whether the
    /// hit came from a ranged weapon.
    /// </summary>
    public StatTracker m_meleeStats = new StatTracker();

    /// <summary>
    /// Running totals credited by AwardKill, AwardScore and AwardHit. A projectile adds to its own
    /// totals as well as forwarding the credit to its creator.
    /// </summary>
    public int kills;
    public float score;
    public float damageDone;
    public float damageTaken;
    public float damageBlocked;
    public float blockRecoveryTime;
    /// <summary>
    /// Holds the Time.time of the last accepted hit, not an elapsed time. Update waits
    /// BlockRegenDelay seconds past it before draining the block meter.
    /// </summary>
    public float timeSinceLastHit = 0f;
    /// <summary>
    /// Heal total collected during the frame, already trimmed of any overflow past max health.
    /// LateUpdate shows it as one green kicker and then zeroes it.
    /// </summary>
    public float queuedHeal;
    /// <summary>
    /// Added to the position of each damage kicker this frame. It grows by
    /// damageKickerOffsetIteration after every hit so several kickers in one frame are staggered,
    /// and LateUpdate resets it.
    /// </summary>
    public Vector3 damageKickerOffset = Vector3.zero;
    public Vector3 damageKickerOffsetIteration = new Vector3(0.01f, -0.01f, 0.00f);
    /// <summary>
    /// These defaults are overwritten from GlobalTuningData in Start.
    /// </summary>
    public float killScoreMultiplier = 1.0f;
    public float killSlowSpeed = 0.2f;
    public float killSlowDuration = 0.01f;
    /// <summary>
    /// Fraction of a kill's total value turned into currency for the main player. It is shared by
    /// every instance.
    /// </summary>
    public static float currencyMultiplier = 0.1f;
    /// <summary>
    /// Per-level growth factor for combo score bonuses. It is loaded from tuning together with
    /// comboTuningData.
    /// </summary>
    public static float comboStreakScoreLevel = 0.8f;

    // charge meter for melee attacks
    public float secondaryAttackCharge = 0;

    // charging cancel attack
    float chargeRate = 0;

    /// <summary>
    /// Cleared by SecondaryAttackChargeClear. Nothing in this class sets it to true.
    /// </summary>
    public bool IsMeleeAttackCharge = false;

    // RANGE WEAPON HEAT
    public float weaponHeat = 0;

    // SECONDARY ATTACK 
    private int m_secondaryResourceRemaining;

    /// <summary>
    /// The player's count lives in persistent save data so it outlasts the entity. Every other
    /// entity uses the private field, which LevelSet fills from the definition's power.
    /// </summary>
    public int secondaryResourceRemaining
    {
        get
        {
            if (IsPlayerCharacter)
                return Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.numSecondaryAttackResources;
            else
                return m_secondaryResourceRemaining;
        }
        set
        {
            if (IsPlayerCharacter)
                Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.numSecondaryAttackResources = value;
            else
                m_secondaryResourceRemaining = value;
        }
    }
    public int secondaryResourceMax = 5;

	#region NEW BOOST SYSTEM
	/// <summary>
	/// Boost counts keyed by short ids. SetupBoosts rebuilds both maps with the same three keys.
	/// </summary>
	public Dictionary<string, int> pickedUpBoosts = new Dictionary<string, int>();
	public Dictionary<string, int> inventoryBoostsRemaining = new Dictionary<string, int>();
	#endregion

    /// <summary>
    /// Damage absorbed by the current block. Once it reaches BlockValue the next hit breaks the
    /// block, and Update drains it over time.
    /// </summary>
    public float m_damageWhileBlocking = 0;

    /// <summary>
    /// Animator inputs queued on death. SetDeathAnimationVar ignores null, so the last non-null
    /// value stays in place.
    /// </summary>
    public AnimationVar m_deathAnimationVar = null;

    // REST XP BOOST
    public float restedXPMultiplier = 2.0f;
    public float normalXPMultiplier = 1.0f;
	public bool usingRestXPBoost = false;
    
    // How much variance there apply to each base damage (var = damage * variance)
    public float damageVariance = 0.05f;

    /// <summary>
    /// Scratch options reused for every text kicker. Each use clears it first so settings from one
    /// kicker don't carry over to the next.
    /// </summary>
    private Hashtable kickerData = new Hashtable();

    // in seconds
    public float m_recycleDelay = 5f;
	/// <summary>
	/// A value of zero means no countdown is pending. Once the entity is dead, Update then calls
	/// DoRecycle on every frame.
	/// </summary>
	public float recycleTimer = 0f; //counts down from m_recycleDelay
    /// <summary>
    /// Callbacks run by Die and then cleared, so each one must be added again before the next
    /// death.
    /// </summary>
    public List<Action> deathActions = new List<Action>();
    
    //combo streaks
    public float ComboStreakValue = 0f;
    public float ComboStreakTimer = 0f;
    /// <summary>
    /// Shared by all instances and filled only by the first Start that finds it null. The streak
    /// lookups treat it as ordered by maxRange.
    /// </summary>
    public static List<ComboStreakData> comboTuningData;

    // Saved Reference
    public Transform cachedTransform;
    /// <summary>
    /// Local scale captured in Start and restored by ScaleRevert.
    /// </summary>
    private Vector3 originalScale;

    // cached components
    private RulesMixin m_rulesMixin;
    private GameplayStatTracker m_gameplayStatTracker;
    private CharacterManager m_characterManager;
    private ObjectDescription m_objectDescription;

    // check if we've already charged up the fist
    bool bCharged;

    /// <summary>
    /// Looked up through RulesSystemCallbacks on first use and cached after that.
    /// </summary>
    public Rules.RulesMixin rulesMixin
    {
        get
        {
            if (this.m_rulesMixin == null)
                this.m_rulesMixin = RulesSystemCallbacks.Instance.GetRulesMixin(this.gameObject);
            return this.m_rulesMixin;
        }
    }

    /// <summary>
    /// Always the main player's tracker, whichever entity reads it.
    /// </summary>
    public GameplayStatTracker gameplayStatTracker
    {
        get
        {
            if (this.m_gameplayStatTracker == null)
                this.m_gameplayStatTracker = Singleton<LevelManager>.Instance.MainPlayer.GetComponent<GameplayStatTracker>();
            return this.m_gameplayStatTracker;
        }
    }

    public CharacterManager characterManager
    {
        get
        {
            if (this.m_characterManager == null)
                this.m_characterManager = this.gameObject.GetComponent<CharacterManager>();
            return this.m_characterManager;
        }
    }

    public ObjectDescription objectDescription
    {
        get
        {
            if (this.m_objectDescription == null)
                this.m_objectDescription = this.gameObject.GetComponent<ObjectDescription>();
            return this.m_objectDescription;
        }
    }

    /// <summary>
    /// Counters keyed by the creature name that CompanyChallengeManager derives from a victim's
    /// tags.
    /// </summary>
    public class StatTracker
    {
        public Dictionary<string, int> killsByCreatureType = new Dictionary<string, int>();
        public Dictionary<string, int> damageByCreatureType = new Dictionary<string, int>();
    }




    public uint Allegiance
    {
        get { return m_allegience; }
    }

    public bool IsAlive
    {
        get
        {
            return m_isAlive;
        }
    }

    public float MaxHitpoints
    {
        get
        {
            return (m_maxHealthPoints);
        }
    }

    /// <summary>
    /// Evaluates the level graph once and caches the result, falling back to the definition's flat
    /// expForLevel when there is no graph. The result scales by expLevelModifier per level. For
    /// example, a cached 100 with a modifier of 0.1 at level 3 gives 100 + 100 × 0.1 × 3 = 130.
    /// </summary>
    public float expRequired
    {
        get {
            if (expToLevel < 0f) {
                if (m_objectDefinition.expLevelGraph != null)
                {
                    expToLevel = m_objectDefinition.expLevelGraph.Evaluate(m_level - 6, this);
                }
                else
                {
                    expToLevel = m_objectDefinition.expForLevel;
                }
            }
            return expToLevel + (expToLevel * m_objectDefinition.expLevelModifier * m_level);
        }
    }

    /// <summary>
    /// When a LevelManager with a main player exists, only that object counts as the player.
    /// Otherwise any object carrying a GameplayInputHandler does.
    /// </summary>
    public bool IsPlayerCharacter
    {
        get
        {
            if (Singleton<LevelManager>.Exists && Singleton<LevelManager>.Instance.MainPlayer != null)
            {
                return Singleton<LevelManager>.Instance.MainPlayer.gameObject == gameObject;
            }
            else
            {
                var input = gameObject.GetComponent<GameplayInputHandler>();
                return input != null;
            }
        }
    }

    /// <summary>
    /// True whenever the PlayerTeam bit is set in the mask, even if other team bits are set too.
    /// </summary>
    public bool IsPlayerTeam
    {
        get
        {
            return ((m_allegience & (uint)AllegianceTeam.PlayerTeam) != 0u);
        }
    }

    /// <summary>
    /// Returns a value from 0 to 100, not a fraction. For example, 25 of 200 health gives 12.5.
    /// </summary>
    public float CurrentHealthPercent
    {
        get
        {
            return m_healthPoints / m_maxHealthPoints * 100;
        }
    }

    /// <summary>
    /// Kicker colors: blockColor for dodge and block text, armorColor for hits that armor mostly
    /// absorbed.
    /// </summary>
    private static Color blockColor = new Color(0.537f, 0.694f, 1f);
    private static Color armorColor = new Color(0.8f, 0.78f, 0.67f);

    /// <summary>
    /// Vertical offsets for the three kinds of damage kicker.
    /// </summary>
    private static Vector3 kickerOffsetTakeDamage = new Vector3(0, 0.35f, 0);
    private static Vector3 kickerOffsetComboDamage = new Vector3(0, 0.28f, 0);
    private static Vector3 kickerOffsetDirectDamage = new Vector3(0, 0.28f, 0);

    /// <summary>
    /// Copies kill slow-motion, score, secondary resource and rest-XP values from GlobalTuningData,
    /// and records the starting scale.
    /// </summary>
    public void Start()
    {
        var tuning = RulesManager.Instance().GetByName<GameTuningData>("GlobalTuningData");
        killSlowSpeed = tuning.gameplayData.killSlowSpeed;
        killSlowDuration = tuning.gameplayData.killSlowDuration;
        killScoreMultiplier = tuning.scoreData.killMultiplier;
        secondaryResourceMax = tuning.secondaryResourceMax;

        restedXPMultiplier = tuning.restXPTuningData.restXPmultiplier;
        normalXPMultiplier = tuning.restXPTuningData.normalXPmultiplier;


        originalScale = this.transform.localScale;

		// The combo table is static, so only the first instance loads it and sorts it. Later
		// instances reuse the same list.
		if(comboTuningData == null)
		{
			comboTuningData = tuning.comboStreakList;
            //order is important, also can't assume tuning is in proper order
            comboTuningData.Sort(PlayerHUDKillStreak.SortByRange);
			comboStreakScoreLevel = tuning.comboStreakScoreLevel;
		}

    }

    /// <summary>
    /// Caches the transform so Update can pin its local z every frame.
    /// </summary>
    public void OnEnable()
    {
        cachedTransform = transform;
    }

    /// <summary>
    /// Subscribes the collision handler once, at initialization rather than on each reuse.
    /// </summary>
    protected override void entityEvent_OnInitialize(System.Collections.Hashtable data)
    {
        base.entityEvent_OnInitialize(data);

        m_entityController.OnEnterCollision += this.entityEvent_OnEnterCollision;
    }

    /// <summary>
    /// Resets the entity from its object definition each time it is pulled from the pool.
    /// </summary>
    protected override void entityEvent_OnReuse(System.Collections.Hashtable data)
    {
        m_maxHealthPoints = m_objectDefinition.health;
        m_healthLevel = m_objectDefinition.healthLevel;
        m_resetOnDeath = m_objectDefinition.resetOnDeath;

        m_penetration = m_objectDefinition.penetration;
        m_recycleDelay = m_objectDefinition.recycleDelay;

        // LevelSet rebuilds max health from the base value just copied and fills health. The lines
        // below then reset health and life flags again for the reused object.
        LevelSet(m_objectDefinition.level);

		LayerHelpers.SetLayersRecursively(this.gameObject, objectDescription.ObjectDefinitionReference.layer);

        m_healthPoints = m_maxHealthPoints;
        m_isAlive = true;
        m_isRecycling = false;

        var mover = GetComponent<MovementController>();
        // Restores the advancing movement behaviour for every reused mover except the object named
        // InventoryPlayer.
        if (mover != null && this.gameObject.name != "InventoryPlayer")
            mover.SetMovementBehaviour<MovementAdvance>();

        // A subscription is added on every reuse. entityEvent_OnRecycle removes it, so handlers
        // don't pile up across pool cycles.
        objectDescription.OnSetupComplete += ObjectDescriptionSetupComplete;
    }

    protected override void entityEvent_OnRecycle(Hashtable data)
    {
        objectDescription.OnSetupComplete -= ObjectDescriptionSetupComplete;
    }

	public void ObjectDescriptionSetupComplete(GameObject obj)
	{
	}

    /// <summary>
    /// Resets picked-up boosts to zero and limits each carried boost to the lower of its container
    /// modifier and the saved count. For example, a container of 3 and 5 saved grenades give 3.
    /// </summary>
    public void SetupBoosts()
    {
        pickedUpBoosts.Clear();
        // Clear runs first because Dictionary.Add throws on a key that already exists.
        pickedUpBoosts.Add("g", 0);
        pickedUpBoosts.Add("r", 0);
        pickedUpBoosts.Add("hp", 0);

        int persistentRageBoosts;
        // A key missing from the saved boosts leaves its count at 0.
        Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.boosts.TryGetValue("r", out persistentRageBoosts);
        int persistentGrenadeBoosts;
        Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.boosts.TryGetValue("g", out persistentGrenadeBoosts);
        int persistentHealthPackBoosts;
        Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.boosts.TryGetValue("hp", out persistentHealthPackBoosts);

        inventoryBoostsRemaining.Clear();
        inventoryBoostsRemaining.Add("g", Math.Min((int)rulesMixin.GetModifier(ModifierType.GrenadeContainer), persistentGrenadeBoosts));
        inventoryBoostsRemaining.Add("r", Math.Min((int)rulesMixin.GetModifier(ModifierType.RageContainer), persistentRageBoosts));
        inventoryBoostsRemaining.Add("hp", Math.Min((int)rulesMixin.GetModifier(ModifierType.HealthPackContainer), persistentHealthPackBoosts));
	}

    /// <summary>
    /// Called after the player has died if the retry option was selected, re-initializes
    /// the player to full health and alive status. The recycle string name can't be passed in
    /// here as it is saved by the level manager in the LevelResultChoices method.
    /// </summary>
    public void Respawn() {
        // Refills health and life flags and cancels any pending recycle. Max health is not
        // recomputed; it keeps the value from the last LevelSet or Update.
        m_healthPoints = m_maxHealthPoints;
        m_isAlive = true;
        m_isRecycling = false;

        recycleTimer = 0f;

        // Reapplies challenge statuses, since the rules that gave them may have cleared them on
        // death.
        ApplyGameModeStatus();
    }

	#region COMBO STREAKS
	/// <summary>
	/// True only on the hit where the streak count equals some tier's maxRange exactly.
	/// </summary>
	public bool HasReachedNextComboStreak()
	{
        // Projectiles and other created objects answer with their creator's streak, because the
        // streak is kept on the creator.
        GameObject creator = objectDescription.Creator;
        if (creator != null && creator.GetComponent<CombatData>())
        {
            return creator.GetComponent<CombatData>().HasReachedNextComboStreak();
        }

		bool comboStreak = false;
		
		if(comboTuningData != null && comboTuningData.Count > 0)
		{
			for(int i = 0; i < comboTuningData.Count; i++)
			{
				// Exact equality works because AwardHit raises the value by exactly one per hit,
				// so every threshold is landed on once.
				if(this.ComboStreakValue == comboTuningData[i].maxRange)
				{
					comboStreak = true;
					break;
				}
			}
		}
		
		return comboStreak;
	}
	
	/// <summary>
	/// Returns the tier for the current streak, or null below the first maxRange. With maxRanges 5,
	/// 10 and 20, a streak of 12 selects the 10 tier, 25 selects the 20 tier, and 3 returns null.
	/// </summary>
	public ComboStreakData GetCurrentComboStreakTuningData()
	{
        GameObject creator = objectDescription.Creator;
        if (creator != null && creator.GetComponent<CombatData>())
        {
            return creator.GetComponent<CombatData>().GetCurrentComboStreakTuningData();
        }

		ComboStreakData comboStreakData = null;
		
		if(comboTuningData != null && comboTuningData.Count > 0)
		{
			// Past the first threshold the last entry is the default. The loop below replaces it
			// when the value falls between two consecutive maxRanges.
			if(this.ComboStreakValue >= comboTuningData[0].maxRange)
			{
                // Assume last tuning entry is the highest combo
                comboStreakData = comboTuningData[comboTuningData.Count - 1];
				
                // Try to get valid combo streak data in the loop, then break once we reach the highest valid one
				for(int i = 0; i < comboTuningData.Count - 1; i++)
				{
                    // This catches tier i when maxRange[i] <= value < maxRange[i+1]. A value at or
                    // above the last maxRange never matches, so the last entry stays.
                    if (this.ComboStreakValue >= comboTuningData[i].maxRange && this.ComboStreakValue < comboTuningData[i+1].maxRange)
					{
						comboStreakData = comboTuningData[i];
						break;
					}
				}
			}
		}
		
		return comboStreakData;
	}
	
	/// <summary>
	/// Returns a damage multiplier, so 1 means no change when no tier applies.
	/// </summary>
	public float GetCurrentComboStreakDamageBonus()
	{
		float damageBonus = 1f;
		
		ComboStreakData comboStreakData = GetCurrentComboStreakTuningData();
		
		if(comboStreakData != null)
		{
			damageBonus = comboStreakData.damageBonus;
		}
		
		return damageBonus;
	}
	
	public float GetCurrentComboStreakMovementSpeedBonus()
	{
		float speedBonus = 1f;
		
		ComboStreakData comboStreakData = GetCurrentComboStreakTuningData();
		
		if(comboStreakData != null)
		{
			speedBonus = comboStreakData.speedBonus;
		}
		
		return speedBonus;
	}

	/// <summary>
	/// Returns 0 without a tier or without a LevelManager. The bonus grows with the current level
	/// and then with ScoreEarnedPercent.
	/// </summary>
	public float GetCurrentComboStreakScoreBonus()
	{
		float scoreBonus = 0f;
		
		ComboStreakData comboStreakData = GetCurrentComboStreakTuningData();
		
		if(comboStreakData != null && LevelManager.Exists)
		{
            // For example, scoreBonus 100 at level 5 with comboStreakScoreLevel 0.8 gives 100 +
            // 100 × 5 × 0.8 = 500. A 10% ScoreEarnedPercent then makes it 550.
            scoreBonus = comboStreakData.scoreBonus + (comboStreakData.scoreBonus * LevelManager.Instance.CurrentLevel * comboStreakScoreLevel);
            scoreBonus += scoreBonus * rulesMixin.GetModifier(ModifierType.ScoreEarnedPercent) * .01f;
		}
		
		return scoreBonus;
	}

    /// <summary>
    /// Returns 0 when no tier applies. AwardHit passes the result as the popup scale.
    /// </summary>
    public float GetCurrentComboStreakPopupScale()
    {
        float scale = 0f;
        ComboStreakData comboStreakData = GetCurrentComboStreakTuningData();
        if (comboStreakData != null)
        {
            scale = comboStreakData.popupScale;
        }

        return scale;
    }
	#endregion

    /// <summary>
    /// Randomises damage by ±damageVariance of itself, with a spread of at least 1. For example, 10
    /// damage has a spread of 0.5, raised to 1, so the result lies in [9, 11]; 100 damage ranges
    /// over [95, 105].
    /// </summary>
    private float SetDamageVariance(float damage) {
        float variance = damage * damageVariance;
        if(variance < 1) {
            variance = 1;
        }
        float newDamageValue = damage + RulesManager.random.Range(-variance, variance);

        return newDamageValue;
    }

    /// <summary>
    /// For ranged hits, compares the projectile's heading with this entity's facing. For melee
    /// hits, compares the direction to the attacker with the facing. A dot product of 0.5
    /// corresponds to 60 degrees.
    /// </summary>
    private bool DamagedFromBehind(GameObject origin, bool byRangedWeapon)
    {
        bool damaged = true;
        if (byRangedWeapon)
        {
            // A projectile travelling the same way this entity faces (dot at least 0.5) reaches
            // its back. Anything else counts as frontal.
            float weaponFacingCharacter = Vector3.Dot(origin.transform.forward, transform.forward);
            //the player is facing the projectile, said projectile is facing the player
            //then this is a front attack
            if (weaponFacingCharacter < 0.5f)
                damaged = false;
        }
        else
        {
            // An attacker within 60 degrees of this entity's forward is in front. For example, an
            // attacker directly behind gives -1, which counts as behind.
            float characterFacingWeapon = Vector3.Dot((origin.transform.position - transform.position).normalized, transform.forward);
            //if the player is facing away from the enemy, then this is a back attack
            if (characterFacingWeapon > 0.5f)
                damaged = false;
        }
        return damaged;
    }


    /// <summary>
    /// Applies damage to entity by reducing currentHealth.
    /// </summary>
    /// <param name="damage">Amount of damage to be dealt</param>
    /// <param name="damageSource">GameObject that is inflicting the damage</param>
    public float TakeDamage(float damage, GameObject damageSource, HashSet<string> damageTypes, bool byRangedWeapon, GameObject origin, float specialArmorPierce = 0)
    {
        // Order matters here: variance, tag check, dodge, attacker's combo bonus, deflect or
        // invulnerability, damage multiplier, huge hit, block, armor, then health loss, rewards,
        // kicker, life steal and death. Returns the health actually removed, or 0 when nothing
        // landed.
        if (m_isAlive && LevelManager.Exists)
        {
            damage = SetDamageVariance(damage);

            bool isHugeHit = false;
            using (Benchmark.Start("TakeDamage"))
            {
                bool canDamage = true;
                // RequiresDamageTag holds comma-separated tags, and the hit must carry every one
                // of them. Otherwise nothing happens and 0 is returned.
                string requiredTags = objectDescription.ObjectDefinitionReference.data.GetMaybe("RequiresDamageTag");
                if (!string.IsNullOrEmpty(requiredTags))
                {
                    var reqs = requiredTags.Split(',');
                    for (int i = 0; i < reqs.Length; i++)
                        if (!damageTypes.Contains(reqs[i]))
                        {
                            canDamage = false;
                            break;
                        }
                }

                if (canDamage)
                {
                    // Marks the hit time before any dodge or block, so even absorbed hits delay
                    // block regeneration.
                    timeSinceLastHit = UnityEngine.Time.time;

                    // The damage source is expected to carry a CombatData, because its modifiers,
                    // combo bonus and rewards are read from it below.
                    CombatData damagerCombat = damageSource.GetComponent<CombatData>();
                    float thisDodgeChance = rulesMixin.GetModifier(ModifierType.DodgeChance);
                    // The attacker's DodgeHit lowers the dodge chance, and the remainder is rolled
                    // as an integer percent. For example, DodgeChance 30 minus DodgeHit 10 dodges
                    // when the roll is below 20.
                    if (thisDodgeChance > 0)
                    {
                        float thisDodgeChanceReduction = damagerCombat.rulesMixin.GetModifier(ModifierType.DodgeHit);
                        thisDodgeChance -= thisDodgeChanceReduction;
                        if (thisDodgeChance > 0f && RulesManager.random.Next(0, 100) < (int)thisDodgeChance)
                        {
                            kickerData.Clear();
                            kickerData.Add(TextKickerGroup.Key.OFFSET_POSITION, kickerOffsetTakeDamage);

                            var pos = WorldObjectHelpers.ConvertWorldPosToUIPos(transform.position);
                            TextKickerGroup.Instance.AddKicker(pos, 1.07f, LocManager.Instance.GetLocString("dodge"), blockColor, kickerData);

                            return 0f;
                        }
                    }

                    //comboStreakDamageBonus gets added as straight damage bonus with no area under the curve caveat
                    float comboStreakDamageBonus = damagerCombat.GetCurrentComboStreakDamageBonus();
                    // The attacker's streak tier multiplies the damage before any other modifier.
                    damage *= comboStreakDamageBonus;

                    var color = Color.white;
                    RulesMixin damagerRulesMixin = RulesSystemCallbacks.Instance.GetRulesMixin(damageSource);
				
				    // Deflect, Reflect and Invulnerable all end the hit with 0 before the damage
				    // events fire. Only an invulnerable entity with a live status briefly changes
				    // layer.
				    if(rulesMixin.GetModifier(ModifierType.Deflect) > 0 || rulesMixin.GetModifier(ModifierType.Reflect) > 0)
				    {
					    return 0f;
				    }
				    else if (rulesMixin.GetModifier(ModifierType.Invulnerable) > 0) {
					    if (rulesMixin.HasStatusWithTag("live")) {
						    StartCoroutine(characterManager.SetAndRevertObjectLayer(10, 24, .1f));
					    }
					    return 0f;
				    }

                    // A DamageMultiplier of 0 means unset, so damage is left alone rather than
                    // zeroed.
                    float rulesMixinDamageMultiplier = damagerRulesMixin.GetModifier(ModifierType.DamageMultiplier);
                    if (rulesMixinDamageMultiplier != 0)
                    {
                        damage *= rulesMixinDamageMultiplier;
                    }

                    float hugeHitChance = damagerRulesMixin.GetModifier(ModifierType.HugeHitChance);
                    // Do Huge Hit Damage if rules says so, or if attacked from behind outside chase levels.
                    if ((RulesManager.random.Range(0.0f, 100.0f) <= hugeHitChance) ||
                        (LevelManager.Exists && !LevelManager.Instance.IsChaseLevel && DamagedFromBehind(origin, byRangedWeapon)))
                    {
                        // Adds HugeHitDamageDonePercent of the damage. For example, 40 damage at
                        // 50% becomes 60. A hit from behind is huge in every level that isn't a
                        // chase level.
                        damage += (damage * (damagerRulesMixin.GetModifier(ModifierType.HugeHitDamageDonePercent) * .01f));
                        isHugeHit = true;
                    }

                    // Blocking only stops frontal hits. Any hit taken while the meter is still
                    // below BlockValue is absorbed whole, even if it pushes the meter past the
                    // limit.
                    float blockAmount = rulesMixin.GetModifier(ModifierType.BlockValue);
                    if (blockAmount > 0 && rulesMixin.GetModifier(ModifierType.Block) > 0 &&
                        !DamagedFromBehind(origin, byRangedWeapon))
                    {
                        // With BlockValue 50, hits of 30 and 30 are both absorbed, since the meter
                        // reads 0 and then 30. A third hit finds 60 and breaks the block, and its
                        // damage goes through.
                        if (m_damageWhileBlocking < blockAmount)
                        {
                            m_damageWhileBlocking += damage;
                            // keep metrics
                            damageBlocked += damage;
                            damage = 0f;
                            this.rulesMixin.OnEvent("damage_blocked", this.gameObject, damageSource, null);
                        }
                        else
                        {
                            this.rulesMixin.OnEvent("block_break", this.gameObject, damageSource, null);
                            this.rulesMixin.OnEvent("end_block_request", this.gameObject, this.gameObject, null);
                        }
                    }

                    float armor = rulesMixin.GetModifier(ModifierType.Armor);
                    // Any positive armor piercing, including specialArmorPierce, skips the armor
                    // reduction entirely rather than lowering it.
                    float armorPierce = damagerRulesMixin.GetModifier(ModifierType.ArmorPiercing) + specialArmorPierce;
                    if (armor < 0)
                    {
                        armor = 0;
                    }

                    float damageTakenAfterArmor = damage;
                    // Fully absorbed damage shows block text built from "0" and the negated
                    // damage. Health is untouched, and the method ends at the final return 0.
                    if (damageTakenAfterArmor <= 0) {
                        kickerData.Clear();
                        kickerData.Add(TextKickerGroup.Key.OFFSET_POSITION, kickerOffsetTakeDamage);
                        var pos = WorldObjectHelpers.ConvertWorldPosToUIPos(transform.position);

                        int blockedDamage = (int) damage;
                        TextKickerGroup.Instance.AddKicker(pos, 1.07f, string.Format(TalviNia.LocManager.Instance.GetLocString("block"), "0", ((blockedDamage) * -1).ToString()), blockColor, kickerData);
                    } else if (armorPierce <= 0 ) {
                        // Reduction is armor / (50 × level + armor), capped at 80%. For example,
                        // armor 100 at level 2 gives 100 / 200 = 50%, so 40 damage becomes 20.
                        float damageReductionPerc = Mathf.Min((armor / ((50 * this.m_level) + armor)), .8f);
                        damageTakenAfterArmor -= (damageTakenAfterArmor * damageReductionPerc);
                    }

                    // Both damage events fire for every hit that reaches this point, including
                    // fully blocked ones.
                    rulesMixin.OnEvent("damage_taken", this.gameObject, damageSource, null);
                    damagerRulesMixin.OnEvent("damage_dealt", damageSource, this.gameObject, null);

                    if (damageTakenAfterArmor > 0)
                    {
                        damageTaken += damageTakenAfterArmor;
                        m_healthPoints -= damageTakenAfterArmor;

                        // adjust negative health effects
                        if (m_healthPoints < 0)
                        {
                            m_healthPoints = 0;
                        }

                        // reset combo streak on current player if they received damage
                        if (rulesMixin.GetModifier(ModifierType.Block) <= 0)
                        {
                            // A blocking entity keeps its own combo streak when it is hit.
                            ClearComboStreak();
                        }

                        // Credits the attacker with the post-armor damage, which feeds its stats
                        // and combo streak.
                        damagerCombat.AwardHit(damageTakenAfterArmor, objectDescription.ObjectDefinitionReference, byRangedWeapon);

                        kickerData.Clear();
                        kickerData.Add(TextKickerGroup.Key.OFFSET_POSITION, kickerOffsetComboDamage);

                        var pos = WorldObjectHelpers.ConvertWorldPosToUIPos(transform.position);

                        string dmgDisplay = string.Empty;
                        float kickScale = 1.2f;
                        // minimum damage that uses the damage kicker, so it doesn't spam
                        if (damageTakenAfterArmor < 1)
                        {
                            // Damage under 1 still shows as 1. It gets an asterisk and the smaller
                            // armor style whenever armor is positive.
                            dmgDisplay = (1).ToString();
                            int armorInt = (int)armor;
                            if (armorInt > 0)
                            {
                                dmgDisplay = string.Format("{0}*", dmgDisplay);
                                kickScale = 1f;
                                color = armorColor;
                            }
                        }
                        else
                        {
                            // An asterisk marks armor that reduced this hit. The armor color is
                            // used only when armor cut the damage below a quarter of what arrived.
                            dmgDisplay = RulesManager.Instance().callbacks.GetDisplayNumber((int)damageTakenAfterArmor);
                            int armorInt = (int)armor;
                            if (armorInt > 0 && armorPierce <= 0)
                            {
                                dmgDisplay = string.Format("{0}*", dmgDisplay);
                                if (damageTakenAfterArmor < damage * .25f)
                                {
                                    kickScale = 1.1f;
                                    color = armorColor;
                                }
                                else
                                {
                                    kickScale = 1.20f;
                                    color = Color.white;
                                }
                            }
                        }

                        // A huge hit overrides the color and scale chosen above.
                        if (isHugeHit == true)
                        {
                            color = Color.yellow;
                            kickScale = 1.7f;
                        }

                        TextKickerGroup.Instance.AddKicker(pos + damageKickerOffset, kickScale, dmgDisplay, color, kickerData);

                        // Moves the next kicker this frame so stacked hits stay readable.
                        damageKickerOffset += damageKickerOffsetIteration;

                        // Life steal heals the attacker by a percent of the damage dealt, but only
                        // when the victim has a status tagged live.
                        float lifeStealPercent = damagerRulesMixin.GetModifier(ModifierType.LifeStealPercent) * .01f;
                        if (lifeStealPercent > 0f && rulesMixin.HasStatusWithTag("live"))
                        {
                            damagerCombat.Heal((damageTakenAfterArmor * lifeStealPercent), damagerCombat.gameObject);
                        }

                        // Health is clamped at 0 above, so an exact comparison with 0 detects the
                        // killing blow.
                        if (m_healthPoints == 0.0f)
                        {
                            Die(damageSource, byRangedWeapon);
                        }
                        else if(characterManager != null)
                        {
                            if (IsPlayerTeam)
                            {
                                // Surviving entities briefly swap layers through the
                                // CharacterManager coroutine, using different arguments for the
                                // player team and for everyone else.
                                StartCoroutine(characterManager.SetAndRevertObjectLayer(10, 23, .1f));
                            }
                            else
                            {
                                StartCoroutine(characterManager.SetAndRevertObjectLayer(10, 22, .1f));
                            }
                        }

                        return damageTakenAfterArmor;
                    }
                }
            }//using Benchmark
        }//isAlive
        return 0;
    }

    /// <summary>
    /// Says an entity takes damage
    /// </summary>
    /// <param name="damage"></param>
    /// <param name="damageSource"></param>
    /// <param name="byRangedWeapon"></param>
    /// <returns></returns>
    public float DirectDamage(float damage, GameObject damageSource, bool byRangedWeapon, HashSet<string> damageTypes, bool ignoreType = false)
    {
        // Lowers health by the given amount directly, with no variance, dodge, combo, block, armor
        // or rewards. ignoreType skips the RequiresDamageTag check. Returns the damage applied, or
        // 0.
        if (LevelManager.Exists)
        {
            if (!ignoreType)
            {
                bool canDamage = true;
                string requiredTags = objectDescription.ObjectDefinitionReference.data.GetMaybe("RequiresDamageTag");
                if (!string.IsNullOrEmpty(requiredTags))
                {
                    var reqs = requiredTags.Split(',');
                    for (int i = 0; i < reqs.Length; i++)
                        if (!damageTypes.Contains(reqs[i]))
                        {
                            canDamage = false;
                            break;
                        }
                }

                if (!canDamage)
                    return 0;
            }

            // Only invulnerability stops direct damage; deflect and reflect are not checked.
            if (m_isAlive && rulesMixin.GetModifier(ModifierType.Invulnerable) <= 0)
            {
                var color = Color.red;

                rulesMixin.OnEvent("damage_taken", this.gameObject, damageSource, null);
                m_healthPoints -= damage;

                // adjust negative health effects
                if (m_healthPoints < 0)
                {
                    m_healthPoints = 0;
                }

                kickerData.Clear();
                kickerData.Add(TextKickerGroup.Key.OFFSET_POSITION, kickerOffsetDirectDamage);

                var pos = WorldObjectHelpers.ConvertWorldPosToUIPos(transform.position);

                string dmgDisplay = string.Empty;
                const float kickScale = 1.35f;

                // The kicker shows the damage truncated to an int.
                dmgDisplay = RulesManager.Instance().callbacks.GetDisplayNumber((int)damage);
                TextKickerGroup.Instance.AddKicker(pos, kickScale, dmgDisplay, color, kickerData);

                if (m_healthPoints == 0.0f)
                {
                    Die(damageSource, byRangedWeapon);
                }
                else if (characterManager != null)
                {
                    if (IsPlayerTeam)
                    {
                        StartCoroutine(characterManager.SetAndRevertObjectLayer(10, 23, .1f));
                    }
                    else
                    {
                        StartCoroutine(characterManager.SetAndRevertObjectLayer(10, 22, .1f));
                    }
                }

                return damage;
            }
            else
            {
                return 0f;
            }
        }

        return 0f;
    }

    public void SetDeathAnimationVar(AnimationVar av)
    {
        if (av != null)
        {
            m_deathAnimationVar = av;
        }
    }

    /// <summary>
    /// Runs once per life. It marks the entity dead, hands out rewards to an enemy killer, plays
    /// the death movement and animation, fires events and death actions, and starts the recycle
    /// countdown.
    /// </summary>
    public void Die(GameObject killer, bool byRangedWeapon)
    {
        if (m_isAlive)
        {
            using (Benchmark.Start("CombatData:Die"))
            {
                m_isAlive = false;
                m_healthPoints = 0f;

                Audio.AudioManager.Instance.KillOnDeath(this.gameObject);

                // Dead non-player characters move to the CharacterIgnoreRail layer.
                if (m_objectDefinition.layer != null && m_objectDefinition.layer.Equals("Character") && !IsPlayerCharacter)
                {
                    LayerHelpers.SetLayersRecursively(this.gameObject, "CharacterIgnoreRail");
                }
                
                // clean up the bones to prevent insta-death
                CharacterManager charManager = this.GetComponent<CharacterManager>();
                if (charManager != null)
                {
                    charManager.m_boneCache.Clear();
                }

                // A killer is required. This check runs after the flags, audio, layers and bone
                // cache have already changed.
                if (killer == null)
                {
                    throw new Exception(name + " Died without a killer - this should be impossible");
                }

                Rules.Object myObject = objectDescription.ObjectDefinitionReference;
                RulesMixin myMixin = RulesSystemCallbacks.Instance.GetRulesMixin(gameObject);

                RulesMixin killerMixin = RulesSystemCallbacks.Instance.GetRulesMixin(killer);

                // Rewards go only to an enemy. A hazard's kill is credited to the main player
                // instead.
                if (RulesSystemCallbacks.GetRelationship(killer, gameObject) == RelationshipType.ENEMY)
                {
                    if (killer.GetComponent("Hazard") as Hazard != null && LevelManager.Exists)
                    {
                        // award to player's kill count, not the hazard's
                        killer = LevelManager.Instance.MainPlayer;
                    }

                    CombatData killerCombat = killer.GetComponent<CombatData>();

                    // When you score a kill you get points based on the total value.
                    float totalValue = RulesSystemCallbacks.Instance.GetTotalValueFromTarget(this.gameObject);

                    //all exp from a kill
                    float expEarned = totalValue * m_objectDefinition.expRewardValueRatio;
                    // Experience is totalValue × expRewardValueRatio, raised by the victim's own
                    // XPPercent. For example, 200 × 0.5 with 20% gives 120.
                    expEarned += expEarned * myMixin.GetModifier(ModifierType.XPPercent) * .01f;

                    Rules.Object killerRulesObject = killerCombat.objectDescription.ObjectDefinitionReference;
					// Victims without the character tag give no kill, score, experience or
					// currency.
					if(myObject.tags.Contains(validObjectTypeForAwards))
					{
	                    // Only reward score for valid enemies - this check will be changed
	                    killerCombat.AwardKill(1, myObject, killerRulesObject, byRangedWeapon);
	                    killerCombat.AwardScore((int)totalValue);
	                    killerCombat.AwardExp(expEarned);
	                    killerCombat.AwardCurrency(totalValue);
					}
                }

                MovementController movController = this.GetComponent<MovementController>();
                if (movController != null)
                {
                    // Non-players are pushed away from the killer in the XY plane at speed 8 for
                    // 0.73 seconds. The player gets the dying behaviour instead.
                    if (!IsPlayerCharacter)
                    {
                        MovementForce force = movController.GetMovementBehaviour<MovementForce>();
                        force.direction = (gameObject.transform.position - killer.transform.position).normalized;
                        force.direction.z = 0f;
                        force.speed = 8.0f;
                        force.duration = 0.73f;
                        movController.SetMovementBehaviour<MovementForce>();
                    }
                    else
                    {
                        movController.SetMovementBehaviour<MovementDying>();
                    }
                }

                AnimationController animController = this.GetComponentInChildren<AnimationController>();
                if (animController != null)
                {
                    if (m_deathAnimationVar != null)
                    {
                        // A random value from Next(0, 2) goes to the animator before the death
                        // inputs are queued.
                        var randomNumber = RulesManager.random.Next(0, 2);
                        animController.ForceInput<int>("Random Number", randomNumber);
                        animController.QueueAnimatorInputs(m_deathAnimationVar);
                    }
                    animController.ForceInput<bool>("Ascend", false);
                    animController.ForceInput<bool>("Falling", false);
                }

                // A player death by a Team2-tagged killer counts as an enemy death. Any other
                // killer counts as an environment death.
                if (IsPlayerCharacter)
                {
                    GameplayStatTracker statTracker = LevelManager.Instance.MainPlayer.GetComponent<GameplayStatTracker>();
                    if (statTracker != null)
                    {
                        statTracker.LevelDeaths++;
                    }

                    if (killer != null)
                    {
                        if (killer.tag.Equals("Team2"))
                        {
                            Singleton<GameManager>.Instance.SessionData.levelResultsData.enemyDeathCount++;
                        }
                        else
                        {
                            Singleton<GameManager>.Instance.SessionData.levelResultsData.envDeathCount++;
                        }
                    }
                }

                myMixin.OnEvent("death", this.gameObject, killer, null);
                killerMixin.OnEvent("kill", killer, this.gameObject, null);

                // The count is read once, so actions added while the loop runs are not executed;
                // they are cleared by the Clear that follows.
                for (int i = 0, l = deathActions.Count; i < l; i++)
                {
                    var action = deathActions[i];
                    if (action != null)
                        action();
                }
                deathActions.Clear();

                m_entityController.OnDeath(null);

                // A delay of 0 or less recycles at once. Otherwise Update counts the timer down.
                recycleTimer = m_recycleDelay;

                if (recycleTimer <= 0f)
				{
                    DoRecycle();
				}
            }
        }
    }

    /// <summary>
    /// Cancels the countdown and recycles at most once, and only for entities whose definition sets
    /// resetOnDeath.
    /// </summary>
    public void DoRecycle()
    {
        recycleTimer = 0f;

        if ((m_resetOnDeath) && !m_isRecycling)
        {
            using (Benchmark.Start("CombatData:DoRecycle"))
            {
                m_isRecycling = true;
                EntityObjectManager.Instance.Recycle(gameObject);
            }
        }
    }

    /// <summary>
    /// Heals by the amount plus the healer's Healing modifier, with a chance of a percent bonus.
    /// Health is clamped to max, and the heal is added to queuedHeal.
    /// </summary>
    public void Heal(float heal, GameObject healSource)
    {
        if (LevelManager.Exists)
        {
            CombatData healSourceCombat = healSource.GetComponent<CombatData>();

            // healSource is expected to carry a CombatData; its modifiers shape the heal.
            float healRulesModified = heal + healSourceCombat.rulesMixin.GetModifier(ModifierType.Healing);

            float healCritChance = healSourceCombat.rulesMixin.GetModifier(ModifierType.HealCritChance);
            if (RulesManager.random.Range(0.0f, 100.0f) <= healCritChance)
            {
                healRulesModified += healRulesModified * healSourceCombat.rulesMixin.GetModifier(ModifierType.HealCritBonusPercent) * .01f;
            }

            m_healthPoints += healRulesModified;

            queuedHeal += healRulesModified;

            // The overflow is taken back out of queuedHeal so the kicker shows the real gain. For
            // example, health 90 of 100 healed by 20 queues 10.
            if (m_healthPoints > m_maxHealthPoints)
            {
                queuedHeal -= (m_healthPoints - m_maxHealthPoints);
                m_healthPoints = m_maxHealthPoints;
            }

            m_entityController.OnHeal(null);
        }
    }

    /// <summary>
    /// Stores the mask and its binary text. For definitions whose unityTag is "Team", the Unity tag
    /// becomes the AllegianceTeam name parsed from the number.
    /// </summary>
    public void SetAllegiance(uint allegiance)
    {
        m_allegience = allegiance;
        m_allegienceDebug = Convert.ToString(allegiance, 2);
        if (m_objectDefinition.unityTag.Equals("Team"))
        {
            object team = Enum.Parse(typeof(AllegianceTeam), allegiance.ToString());
            gameObject.tag = team.ToString();
        }
    }

    /// <summary>
    /// logic to handle penetration of projectiles - must be called from somewhere that wants to penetrate (bullets for now)
    /// </summary>
    public void InvokePenetration(GameObject target)
    {
        // The ProjectilePenetration modifier adds to the count. For example, m_penetration 1 with
        // no modifier survives the first hit (count 1, then 0) and dies on the second (0 − 1 < 0).
        // A combined value of exactly -1 skips the countdown.
        int penetration = m_penetration + (int)rulesMixin.GetModifier(ModifierType.ProjectilePenetration);
        if (penetration != -1)
        {
            m_penetration--;
            if (penetration - 1 < 0)
            {
                Die(this.gameObject, true);
            }
        }
    }

    /// <summary>
    /// Sets the level and rebuilds max health as health × (1 + level × healthLevel), plus Health,
    /// then plus HealthPercent. For example, 100 at level 2 with 0.1 gives 120, +10 gives 130, +20%
    /// gives 156. Health is then filled to max.
    /// </summary>
    public void LevelSet(int level)
    {
        m_level = level;

        if (m_healthPoints == 0)
        {
            m_healthPoints = m_maxHealthPoints;
        }

        float percent = m_healthPoints / m_maxHealthPoints;

        // calculate due to a level change
        m_maxHealthPoints = m_objectDefinition.health + (m_objectDefinition.health * m_level * m_objectDefinition.healthLevel);
        m_maxHealthPoints += RulesSystemCallbacks.Instance.GetRulesMixin(gameObject).GetModifier(ModifierType.Health);
        m_maxHealthPoints += m_maxHealthPoints * rulesMixin.GetModifier(ModifierType.HealthPercent) * .01f;

        m_healthPoints = m_maxHealthPoints;

        // Non-player entities refill their secondary resource from the definition's power on every
        // level change.
        if (!IsPlayerCharacter)
        {
            m_secondaryResourceRemaining = (int)m_objectDefinition.power;
        }

        // Statuses are reapplied after the change, so level-dependent statuses match the new
        // level.
        if (this.objectDescription != null)
        {
            this.objectDescription.ReApplyStatuses();
        }

        // Refreshes the cached base that expRequired uses.
        if (m_objectDefinition.expLevelGraph != null)
        {
            expToLevel = m_objectDefinition.expLevelGraph.Evaluate(m_level - 6, this);
        }
    }

    public void LevelUp(int levelChange)
    {
        RulesMixin ownerRulesMixin = RulesSystemCallbacks.Instance.GetRulesMixin(gameObject);

        // Goes through LevelSet, so every level-up also refills health.
        LevelSet(m_level + levelChange);

        m_entityController.OnLevelUp(null);
        ownerRulesMixin.OnEvent("level_up", this.gameObject, this.gameObject, null);

        if(IsPlayerCharacter)
        {
            // Unlocks a codex entry whose key is built from the saved character name and the new
            // level.
            string characterkeyword = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.currentCharacterName +
                "_" + (m_level - 6 + 1).ToString() + "_codex";
            Singleton<OnboardingManager>.Instance.UnlockCodex(characterkeyword);
        }
    }

    /// <summary>
    /// Adds experience and levels up while enough has been gathered. For the player it first
    /// applies the rest or normal multiplier and shows a kicker. It also forwards the original
    /// amount to the creator.
    /// </summary>
    internal void AwardExp(float expEarned)
    {
        GameObject creatorGO = objectDescription.Creator;
        if (creatorGO != null && creatorGO.GetComponent<CombatData>())
        {
            creatorGO.GetComponent<CombatData>().AwardExp(expEarned);
        }

        if (IsPlayerCharacter)
        {
            if (m_level >= 55)
            {
                return;	//people have figured out how to lvl up past cap. this fixes that fairly well
            }
                

            float bonusXP = 0f;
            string bonusXPText = string.Empty;
            // Each branch records the extra experience from its multiplier as bonusXP. For
            // example, 100 experience with a rested multiplier of 2 gives bonusXP 100 and a total
            // of 200.
            if (usingRestXPBoost)
            {
                bonusXP += restedXPMultiplier * expEarned - expEarned;
                expEarned *= restedXPMultiplier;
            }
            //multiply if player isn't resting, but will use rest xp next level
            else if (Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.accumulatedRestXP > 0)
            {
                // Without the boost but with stored rest experience, the rested multiplier still
                // applies. The multiplied amount is then taken from the store, which is clamped at
                // 0.
                bonusXP += restedXPMultiplier * expEarned - expEarned;

                expEarned *= restedXPMultiplier;
                Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.accumulatedRestXP -= expEarned;

                if (Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.accumulatedRestXP < 0)
                {
                    Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.accumulatedRestXP = 0;
                }
            }
            else
            {
                bonusXP += normalXPMultiplier * expEarned - expEarned;
                
                expEarned *= normalXPMultiplier;
            }

            if (bonusXP > 0)
            {
                bonusXPText = " (+" + ((int)bonusXP).ToString() + " " + TalviNia.LocManager.Instance.GetLocString("bonusEXP") + ")";
            }

            kickerData.Clear();
            kickerData.Add(TextKickerGroup.Key.SCROLL_SPEED, 0.0f);

            // Experience kickers appear at the second preset position and don't scroll.
            var pos = TextKickerGroup.Instance.presetPositions[1].transform.position;
            string kickText = string.Format("+{0}{1}", expEarned, bonusXPText);
            TextKickerGroup.Instance.AddKicker(pos, 1.07f, kickText, Color.yellow, kickerData);
        }

        this.m_exp += expEarned;
        // A requirement of 0 or less would make the loop below run forever, so it throws instead.
        if (expRequired <= 0)
        {
            throw new Exception("GameObject = " + creatorGO.name + " has invalid expRequired = " + expRequired);
        }
        // expRequired is read again after each LevelUp, because the requirement changes with the
        // level. For example, 250 experience against a flat 100 levels twice and leaves 50.
        while (this.m_exp >= expRequired)
        {
            this.m_exp -= expRequired;
            this.LevelUp(1);
        }

        m_entityController.OnExpEarned(null);
    }

    /// <summary>
    /// Forwards to the creator, then gives the main player int(totalValue × currencyMultiplier)
    /// plus LootValuePercent. For example, a value of 55 gives 5, and 20% more adds 1, for 6.
    /// </summary>
    private void AwardCurrency(float totalValue)
    {
        GameObject creatorGO = objectDescription.Creator;
        if (creatorGO != null && creatorGO.GetComponent<CombatData>())
        {
            creatorGO.GetComponent<CombatData>().AwardCurrency(totalValue);
        }

        if (LevelManager.Exists && gameObject == LevelManager.Instance.MainPlayer)
        {
            int currencyEarned = (int)(totalValue * currencyMultiplier);
            if (currencyEarned > 0)
            {
                currencyEarned += (int)(currencyEarned * rulesMixin.GetModifier(ModifierType.LootValuePercent) * .01f);
                gameplayStatTracker.LevelGainedCurrency += currencyEarned;
            }
        }
    }

    /// <summary>
    /// Adds to the kill count and forwards the kill to the creator. The player also triggers the
    /// kill slow-motion event.
    /// </summary>
    internal void AwardKill(int killValue, Rules.Object victim, Rules.Object killer, bool byRangeWeapon)
    {
        GameObject creator = objectDescription.Creator;

        // Award to original creator instead of this projectile
        if (IsPlayerCharacter)
        {
            Singleton<GameManager>.Instance.ExecuteGameSpeedEvent(killSlowSpeed, killSlowDuration, -1f);
            // Per-creature kill stats are kept only for kills the player made directly, not for
            // kills forwarded from its projectiles.
            if (creator == null)
            {
                string creatureType = CompanyChallengeManager.GetVictimName(victim.tags);
                StatTracker stats = m_meleeStats;
                if (byRangeWeapon) stats = m_rangeStats;

                if (stats.killsByCreatureType.ContainsKey(creatureType))
                {
                    stats.killsByCreatureType[creatureType] += killValue;
                }
                else
                {
                    stats.killsByCreatureType.Add(creatureType, killValue);
                }
            }
        }

        if (creator != null && creator.GetComponent<CombatData>())
        {
            creator.GetComponent<CombatData>().AwardKill(killValue, victim, killer, byRangeWeapon);
        }

        kills += killValue;
    }

    /// <summary>
    /// Counts damage only against character-tagged victims. The per-creature split is kept for the
    /// player, and the hit is forwarded to the creator.
    /// </summary>
    internal void AwardHit(float Damage, Rules.Object victim, bool byRangeWeapon) 
    {
        if (victim.tags.Contains(validObjectTypeForAwards))
        {
            damageDone += Damage;
            if (IsPlayerCharacter)
            {
                string creatureType = CompanyChallengeManager.GetVictimName(victim.tags);
                StatTracker stats = m_meleeStats;
                if (byRangeWeapon) stats = m_rangeStats;

                if (stats.damageByCreatureType.ContainsKey(creatureType))
                {
                    stats.damageByCreatureType[creatureType] += (int)Damage;
                }
                else
                {
                    stats.damageByCreatureType.Add(creatureType, (int)Damage);
                }
            }

            GameObject creator = objectDescription.Creator;
            // Read straight from the cached field, not through the rulesMixin property.
            float blockAmount = m_rulesMixin.GetModifier(ModifierType.Block);

            if (creator != null && creator.GetComponent<CombatData>())
            {
                creator.GetComponent<CombatData>().AwardHit(Damage, victim, byRangeWeapon);
            }
            else if (LevelManager.Exists && gameObject == LevelManager.Instance.MainPlayer && blockAmount <= 0)
            {
                // The main player's streak grows only from its own unforwarded hits, and only
                // while it isn't blocking. Each hit restarts the 60-second timer.
                ComboStreakValue++;
                Singleton<Scores>.Instance.comboStreakValueForDisplay = (int)ComboStreakValue;
                ComboStreakTimer = ComboStreakDuration;

				// On each tier threshold, shows the kill-streak popup with that tier's sound and
				// scale, and adds the tier's score bonus to ComboScore.
				if(HasReachedNextComboStreak())
				{
                    Hashtable initData = new Hashtable();
                    initData.Add("pi_name", "Kill_Streak");
					initData.Add("pi_isOverlay", true);
					initData.Add("pi_lifetime", -1f);
					initData.Add("pi_sfxName", AudioHelper.GetKillStreakSFX(ComboStreakValue));
					initData.Add("pi_scale", GetCurrentComboStreakPopupScale());

					PopupManager.PopupInfo comboPopup = new PopupManager.PopupInfo(initData);
					PopupManager.Instance.RequestPopup(comboPopup);

                    GameplayStatTracker statTracker = LevelManager.Instance.MainPlayer.GetComponent<GameplayStatTracker>();
                    if (statTracker != null)
                    {
                        statTracker.ComboScore += GetCurrentComboStreakScoreBonus();
                        Singleton<Scores>.Instance.comboScoreForDisplay = (int)statTracker.ComboScore;
                    }
				}
            }
        }
    }

	/// <summary>
	/// Zeroes the streak and its timer. For the player it also closes every Kill_Streak popup and
	/// overlay.
	/// </summary>
	internal void ClearComboStreak()
	{
		this.ComboStreakValue = 0f;
		this.ComboStreakTimer = 0f;

        if(IsPlayerCharacter)
        {
            var uiPopups = TalviNia.PopupUIManager.GlobalUIPopupManagers;
            for (int i = 0, l = uiPopups.Count; i < l; i++)
            {
                uiPopups[i].ClosePopupDialog("Kill_Streak");
            }
            TalviNia.PopupManager.Instance.RemoveOverlay("Kill_Streak");
        }
	}

    /// <summary>
    /// Forwards the score to the creator and adds it to the main player's Scores. It also keeps a
    /// local total scaled by killScoreMultiplier and ScoreEarnedPercent.
    /// </summary>
    internal void AwardScore (int score)
    {
        GameObject creator = objectDescription.Creator;

        // Award to original creator instead of this projectile
        if (creator != null && creator.GetComponent<CombatData> ())
        {
            creator.GetComponent<CombatData> ().AwardScore (score);
        }


        if (LevelManager.Exists && gameObject == LevelManager.Instance.MainPlayer && Singleton<Scores>.Exists)
        {
            Singleton<Scores>.Instance.AddScorePoints(score);
        }


        // For example, 50 points with a multiplier of 1.5 and 20% ScoreEarnedPercent add 75 + 15 =
        // 90.
        float addScore = score * killScoreMultiplier;
        addScore += addScore * rulesMixin.GetModifier(ModifierType.ScoreEarnedPercent) * .01f;
        this.score += addScore;
    }

    private void entityEvent_OnEnterCollision(Hashtable data)
    {
    }

    /// <summary>
    /// Stores the full-charge time in seconds, scaled by WeaponChargeTimePercent. A modifier of 0
    /// leaves the rate at 0, and Update then never charges.
    /// </summary>
    public void SecondaryAttackCharge(float chargeRate)
    {
        this.chargeRate = chargeRate * (rulesMixin.GetModifier(ModifierType.WeaponChargeTimePercent) * .01f);
    }

    /// <summary>
    /// Stops charging, empties the meter and fires chargeCancel.
    /// </summary>
    public void SecondaryAttackChargeClear()
    {
        chargeRate = 0;
        secondaryAttackCharge = 0;
        bCharged = false;
        IsMeleeAttackCharge = false;
        rulesMixin.OnEvent("chargeCancel", this.gameObject, this.gameObject, null);
    }

    /// <summary>
    /// Adds heat raised by WeaponAddHeatPercentBonus. It fires overheat on every add that reaches
    /// WeaponOverHeat, not just the first.
    /// </summary>
    public void AddWeaponHeat(float heatfloat)
    {
        float maxHeat = rulesMixin.GetModifier(ModifierType.WeaponOverHeat);
        heatfloat += heatfloat * rulesMixin.GetModifier(ModifierType.WeaponAddHeatPercentBonus) * .01f;

        if (weaponHeat + heatfloat >= maxHeat)
        {
            rulesMixin.OnEvent("overheat", this.gameObject, this.gameObject, null);
        }
        weaponHeat += heatfloat;
    }

    public void ResetWeaponHeat()
    {
        weaponHeat = 0;
    }

    //to the extent we need it, this should probably go in the rulesmixin
    public RelationshipType GetRelationship(CombatData targetCD)
    {
        // An entity is always its own ally. Overlapping masks are allies; a null target or one
        // with no shared bit is an enemy.
        if (this == targetCD)
        {
            return RelationshipType.ALLY;
        }
        else if (targetCD != null)
        {
            uint myAllegiance = this.Allegiance;
            uint targetAlleg = targetCD.Allegiance;
            if ((myAllegiance & targetAlleg) != 0)
            {
                return RelationshipType.ALLY;
            }
        }
        return RelationshipType.ENEMY;
    }
	
    public delegate void CombatDataEvent();

    /// <summary>
    /// Per-frame upkeep: charge, cooling, recycling, the combo timer, resyncing modifiers, block
    /// regeneration and pinning z to 0.
    /// </summary>
    public void Update()
    {
        if(chargeRate > 0)
        {
            // Adds 100 / chargeRate percent per second, so the meter fills in chargeRate seconds.
            // For example, 2 seconds fills at 50 per second.
            float rate = (1f / chargeRate) * 100.0f * UnityEngine.Time.deltaTime;
            secondaryAttackCharge += rate;
            if (secondaryAttackCharge > 100)
            {
                secondaryAttackCharge = 100;
                // The fully-charged event fires only on the frame the meter first passes 100. The
                // meter is clamped to 100 and then passes it again on each later frame, so
                // bCharged stays set.
                if(!bCharged)
                {
                    rulesMixin.OnEvent("secondaryFullyCharged", this.gameObject, this.gameObject, null);
                    Singleton<OnboardingManager>.Instance.RunMeleeWeaponChargedEvent();
                }
                bCharged = true;
            }
			else
			{
				bCharged = false;	
			}
        }

        if(weaponHeat > 0)
        {
            float coolRate = rulesMixin.GetModifier(ModifierType.WeaponCoolRate);
            // Cooling per second is WeaponCoolRate × WeaponCoolRatePercent / 100. weaponCooled
            // fires on the frame heat would reach zero.
            float coolRatePercent = coolRate * rulesMixin.GetModifier(ModifierType.WeaponCoolRatePercent) * .01f * UnityEngine.Time.deltaTime;
            if (weaponHeat - coolRatePercent <= 0)
            {
                rulesMixin.OnEvent("weaponCooled", this.gameObject, this.gameObject, null);
                weaponHeat = 0;
            }
            else
            {
                weaponHeat -= coolRatePercent;
            }
        }

        // recycle delayed recycling
        if (recycleTimer > 0)
        {
            // Recycles once the delay from Die has run out.
            recycleTimer -= Time.deltaTime;
            if (recycleTimer <= 0)
            {
                DoRecycle();
            }
        }
        else if (!m_isAlive)
        {
            // A dead entity with no pending timer is recycled on every frame until DoRecycle's
            // guard stops it.
            DoRecycle();
        }

        // Clears the streak once 60 seconds pass without a new hit.
        if (ComboStreakTimer > 0)
        {
            ComboStreakTimer -= UnityEngine.Time.deltaTime;
            if (ComboStreakTimer <= 0)
            {
                ClearComboStreak();
            }
        }

        if(IsAlive)
        {
            float healthModifier = rulesMixin.GetModifier(ModifierType.Health);
            float healthPercentModifier = rulesMixin.GetModifier(ModifierType.HealthPercent);
            
            // Rebuilds max health with LevelSet's formula but keeps the health percentage. For
            // example, 50 of 100 becomes 75 of 150.
            if (currentHealthModifier != healthModifier ||
                currentHealthPercentModifier != healthPercentModifier)
            {
                float percent = m_healthPoints / m_maxHealthPoints;
                m_maxHealthPoints = m_objectDefinition.health + (m_objectDefinition.health * m_level * m_objectDefinition.healthLevel);
                m_maxHealthPoints += healthModifier;
                m_maxHealthPoints += m_maxHealthPoints * healthPercentModifier * .01f;

                m_healthPoints = m_maxHealthPoints * percent;
            }
        }

        // Applies only the change in the Level modifier. For example, going from 0 to 2 calls
        // LevelSet(level + 2), and dropping back to 1 calls LevelSet(level − 1).
        int newLevelModifier = (int) rulesMixin.GetModifier(ModifierType.Level);
        if(currentLevelModifier != newLevelModifier)
        {
            LevelSet(m_level + newLevelModifier - currentLevelModifier);
            currentLevelModifier = newLevelModifier;
        }

        // Adds only the change in the Gravity modifier to the mover.
        float additionalGravity = rulesMixin.GetModifier(ModifierType.Gravity);
        if (currentAdditionalGravity != additionalGravity)
        {
            MovementController movController = this.GetComponent<MovementController>();
            movController.m_gravity = movController.m_gravity + additionalGravity - currentAdditionalGravity;
            currentAdditionalGravity = additionalGravity;
        }

        // Drains the block meter at BlockRegen per second once BlockRegenDelay seconds have passed
        // since the last hit.
        if (m_damageWhileBlocking > 0 &&
            UnityEngine.Time.time >= timeSinceLastHit + rulesMixin.GetModifier(ModifierType.BlockRegenDelay))
        {
            m_damageWhileBlocking -= UnityEngine.Time.deltaTime * rulesMixin.GetModifier(ModifierType.BlockRegen);
        }

		// Holds the entity on the z = 0 plane while a level is loaded.
		if(Singleton<LevelManager>.Exists && cachedTransform.localPosition.z != 0)
        {
			cachedTransform.localPosition = new Vector3(cachedTransform.localPosition.x, cachedTransform.localPosition.y, 0);
        }
    }
	
	/// <summary>
	/// Runs after every Update, so heals from the whole frame show as a single kicker, and the
	/// damage kicker offset restarts for the next frame.
	/// </summary>
	public void LateUpdate()
	{
        if (queuedHeal > 0)
        {
            if (TextKickerGroup.Instance)
            {
                var pos = WorldObjectHelpers.ConvertWorldPosToUIPos(transform.position);
                string healDisplay = RulesManager.Instance().callbacks.GetDisplayNumber((int)queuedHeal);
                TextKickerGroup.Instance.AddKicker(pos, 1.35f, healDisplay, Color.green, null);
            }
            queuedHeal = 0;
        }
		
        damageKickerOffset = Vector3.zero;
	}

    /// <summary>
    /// Checks the current challenge gameplay values and adds the proper statuses.
    /// </summary>
    public void ApplyGameModeStatus()
    {
        // Adds each active challenge's statuses at the mission level. Player-team characters get
        // playerStatuses; any other entity with a live status gets enemyStatuses.
        var challengeGameplay = Singleton<GameManager>.Instance.SessionData.currentChallengeGameplay;
        if (challengeGameplay != null && Singleton<GameManager>.Instance.SessionData.currentMission != null)
        {
            Rules.Mission currentMission = Singleton<GameManager>.Instance.SessionData.currentMission;
            Rules.Scene sceneData = RulesManager.Instance().GetByName<Rules.Scene>(currentMission.content);
            float missionDifficultyMulti = Singleton<GameManager>.Instance.SessionData.missionDifficultyMultiplier;
            // For example, a scene level of 4 with a difficulty multiplier of 1.5 gives (4 + 6) ×
            // 1.5 = 15.
            int missionLevel = (int) ((sceneData.level + 6) * missionDifficultyMulti);
            for(int i = 0, l = challengeGameplay.Count; i < l; i++)
            {
                Rules.ChallengeGameplay cg = challengeGameplay[i];
                if (IsPlayerTeam && 
                    m_objectDefinition.tags.Contains("character"))
                {
                    for(int j = 0, k = cg.playerStatuses.Count; j < k; j++)
                    {
                        Rules.Status status = cg.playerStatuses[j];
                        rulesMixin.AddStatus(status, this.gameObject, this.gameObject, missionLevel);
                    }
                }
                else if (rulesMixin.HasStatusWithTag("live") == true)
                {
                    for(int j = 0, k = cg.enemyStatuses.Count; j < k; j++)
                    {
                        Rules.Status status = cg.enemyStatuses[j];
                        rulesMixin.AddStatus(status, this.gameObject, this.gameObject, missionLevel);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Multiplies the current scale, not the original. Two calls with 2 give four times the size,
    /// and ScaleRevert returns to the scale recorded in Start.
    /// </summary>
    public void Scale(float scale, float time)
    {
        var t = this.transform;
        var scaleTo = new Vector3(t.localScale.x * scale, t.localScale.y * scale, t.localScale.z * scale);
        iTween.ScaleTo(this.gameObject, scaleTo, time);
    }

    public void ScaleRevert(float time)
    {
        iTween.ScaleTo(this.gameObject, originalScale, time);
    }
}
