/*
 * Holds the game's own table of rule affect callbacks, each a nested class whose Execute(source,
 * target, value, context, rule) turns a fired rule into an action: damage and healing,
 * movement-behaviour changes, spawning, impact effects, music, level flow, popups, onboarding,
 * guild requests and rewards. Get() gives the rules system the shared common callbacks followed by
 * this table, in a fresh list. Each callback reads its parameters from the rule itself: valueStr
 * (a name, a layer, or a comma list), affectValue, radius, or keyed strings in rule.data,
 * sometimes with defaults. Most callbacks cast source or target to GameObject and fetch components
 * directly, so a rule must point them at objects that carry the components they use. GetLayer and
 * DoEndMission are static helpers shared by the level-flow callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rules;
using Audio;
using Utilities;

/// <summary>
/// Used only as a container: every member is static or a nested type, so nothing here needs an
/// instance.
/// </summary>
public class RulesAffectCallbacks
{
	/// <summary>
	/// One shared instance per callback class. None of the listed classes keeps instance fields, so
	/// the same object can serve every rule that fires. Get() returns these entries after the
	/// common ones, in this order.
	/// </summary>
	public static IAffectCallback[] callbacks = new IAffectCallback[] 
	{
		new DEBUG_LOG(),
		new Damage(),
		new DamageIgnoreArmor(),
		new DamageIgnoreArmorAndBlock(),
		new MeleeDamage(),
		new RangedDamage(),
		new InstantKill(),
		new DamageCreator(),
		new Heal(),
        new HealPercent(),
		new MoveTo(),
		new HazardRepositionDamagedTarget(),
		new KnockBack(),
		new BoostForward(),
		new BoostForceStop(),
		new BoostBackward(),
		new ActivateNextLevelPrefab(),
		new DeactivateLastLevelPrefab(),
		new PlayNextMusicOnPlaylist(),
		new InvokeSpawnPolicy(),
		new AddMovementLobTuning(),
		new RemoveMovementLobTuning(),
		new ForceMovementLob(),
		new StartFlyingMovementBehavior(),
		new StartSplineMovementBehaviour(),
		new EndHoverMovementBehavior(),
		new CancelChargeWeapon(),
		new ChargeWeapon(),
		new SetProjectileAllegianceToTarget(),
		new ReverseDirection(),
		new AIJUmp(),
		new UpdateSecondaryResource(),
		new ForceFly(),
		new StopMusic(),
		new ClearMusicOnPlaylist(),
		new SetAnimationRandom(),
		new SetAnimationInt(),
		new Tether(),
		new MovementFollowPlayerBehavior(),
		new OnRecycle(),
		new SetInstantRecycle(),
		new SetAdvancedMovementBehavior(),
		new CLOSE_GAMEPLAY_POPUP(),
		new CLOSE_POPUP(),
		new CLEAR_POPUP_REQUESTS(),
		new AngledShootAtPlayer(),
		new AngledAimAtPlayer(),
		new AngledShoot(),
		new SpawnRelativeToTarget(),
		new SpawnBelowTarget(),
		new EnableCollider(),
		new GameSpeed(),
		new GameSpeedEvent(),
		new MegaBossDestruction(),
		new AddWeaponHeat(),
		new ResetWeaponHeat(),
		new SetMovementParabola(),
		new InstantHitImpactVFX(),
		new WorldPosImpactVFX(),
		new SetRenderObjectLayer(),
		new DisplayCodex(),
		new UseBigHealthBar(),
		new EndMission(),
		new DisbandGuild(),
		new EjectMemberFromGuild(),
		new LeaveGuild(),
		new Promote(),
		new DemoteSergeant(),
		new CompleteOnboarding(),
		new SetOnboardingComplete(),
		new SetOnboardingIncomplete(),
		new SparkleUI(),
		new UnSparkleUI(),
		new LockUI(),
		new UnlockUI(),
		new ACTIVATE_POPUP(),
		new OnboardingEvent(),
		new UnlockCharacter(),
		new SetGoToCharacterSelectFromResults(),
		new UpdateCharacterGroundSlope(),
                new GrantBoostIgnoreLimits(),
		new CameraVFX(),
		new LevelUp(),
		new ReverseMovement(),
		new FacePlayer(),
		new Face(),
		new EndArenaCamera(),
		new DisableChildObject (),
		new ApplyStatusToMainPlayer(),
		new DropLootForPlayer(),
		new GrantPlayerSilver(),
		new CameraTransition(),
		new ScaleObject(),
		new ScaleObjectRevert(),
		new Teleport(),
		new TeleportToCreator()

	};

    static public List<IAffectCallback> Get()
    {
        // The list starts as a copy of the common callbacks and this table is appended after them.
        // Each call builds a new list, so a caller can change the list without touching either
        // static array, although the callback objects themselves are shared.
        List<IAffectCallback> allCallbacks = new List<IAffectCallback>(Rules.CommonRulesAffectCallbacks.callbacks);
        allCallbacks.AddRange(callbacks);
        return allCallbacks;
    }

    public class DEBUG_LOG : IAffectCallback
    {
        public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
        }
    }

	/// <summary>
	/// Turns a layer name into a PrefabGroupLayer by comparing it with each enum member's name,
	/// stopping at the first match. The match is exact and case-sensitive. A null, empty or unknown
	/// name matches nothing and gives NONE.
	/// </summary>
	static public PrefabGroupLayer GetLayer(string layerName)
	{
		PrefabGroupLayer layer = PrefabGroupLayer.NONE;
		foreach(PrefabGroupLayer l in Enum.GetValues(typeof(PrefabGroupLayer)) as PrefabGroupLayer[])
		{
			if (l.ToString() == layerName)
			{
				layer = l;
				break;
			}
		}
		return layer;
	}

    /// <summary>
    /// Deals value as plain damage to the target's CombatData, with false for the ranged flag and
    /// context.origin as the origin. The rule's death animation is set before TakeDamage so it is
    /// already in place while TakeDamage runs.
    /// </summary>
    public class Damage : IAffectCallback
    {
        public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            GameObject s = source as GameObject;
            GameObject t = target as GameObject;
            GameObject o = context.origin as GameObject;
            CombatData combat = t.GetComponent<CombatData>();
			combat.SetDeathAnimationVar(rule.deathAnimation);
            combat.TakeDamage(value, s, rule.tags, false, o);

            // generate a random index value to allow the animation controller to select a random damage animation from blendtree
            Animator animator = t.GetComponentInChildren<Animator>();
            if (animator != null)
            {
                // The integer overload of Random.Range leaves out the upper bound, so the index is
                // 0, 1 or 2.
                int index = UnityEngine.Random.Range(0, 3);
                animator.SetInteger("Random Damage", index);
            }
        }
    }

	/// <summary>
	/// Same as Damage except for the extra argument to TakeDamage.
	/// </summary>
	public class DamageIgnoreArmor : IAffectCallback
	{
		public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
		{
			GameObject s = source as GameObject;
			GameObject t = target as GameObject;
			GameObject o = context.origin as GameObject;
			CombatData combat = t.GetComponent<CombatData>();
			combat.SetDeathAnimationVar(rule.deathAnimation);
			// Single.MaxValue goes into the argument that MeleeDamage and RangedDamage fill with
			// the attacker's armor-piercing modifier.
			combat.TakeDamage(value, s, rule.tags, false, o, Single.MaxValue);

            // generate a random index value to allow the animation controller to select a random damage animation from blendtree
            Animator animator = t.GetComponentInChildren<Animator>();
            if (animator != null)
            {
                int index = UnityEngine.Random.Range(0, 3);
                animator.SetInteger("Random Damage", index);
            }
		}
	}

	/// <summary>
	/// Applies value through DirectDamage instead of TakeDamage. It passes no origin and no
	/// piercing amount, and it sets no random damage animation.
	/// </summary>
	public class DamageIgnoreArmorAndBlock : IAffectCallback
	{
	    public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
	    {
	        GameObject s = source as GameObject;
	        GameObject t = target as GameObject;
	        CombatData combat = t.GetComponent<CombatData>();
	        combat.SetDeathAnimationVar(rule.deathAnimation);
	        combat.DirectDamage(value, s, false, rule.tags);
	    }
	}

    /// <summary>
    /// Melee hit with the attacker's modifiers. The source's MeleeDamage modifier is added to
    /// value, and its MeleeArmorPiercing modifier goes to TakeDamage. A share of the damage
    /// actually dealt is reflected back to the attacker, and the dealt amount is credited to the
    /// first stat tracker found up the creator chain. Example: value 20 and a +5 modifier ask for
    /// 25. If TakeDamage reports 18 dealt and the target's reflect modifier is 50, the attacker
    /// takes 0.5 × 18 = 9 as direct damage.
    /// </summary>
    public class MeleeDamage : IAffectCallback
    {
        public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            GameObject s = source as GameObject;
            GameObject t = target as GameObject;
            GameObject o = context.origin as GameObject;

            // handle modifiers
            RulesMixin mixin = RulesManager.Instance().callbacks.GetRulesMixin(source);
            float meleeDamageMod = mixin.GetModifier(ModifierType.MeleeDamage);

            CombatData combat = t.GetComponent<CombatData>();
            CombatData srcCombat = s.GetComponent<CombatData>();
            // The reflect modifier is a whole-number percent, so 50 becomes 0.5.
            float reflectDamagePercent = combat.rulesMixin.GetModifier(ModifierType.MeleeReflectPercent) * 0.01f;
			combat.SetDeathAnimationVar(rule.deathAnimation);
            float damageDealt = combat.TakeDamage(value + meleeDamageMod, s, rule.tags, false, o, mixin.GetModifier(ModifierType.MeleeArmorPiercing));
            // Damage is reflected only when the target has a nonzero reflect modifier and the
            // attacker currently has a status tagged "live". Reflection must happen before the
            // loop below, because that loop reassigns s.
            if (reflectDamagePercent != 0 && srcCombat.rulesMixin.HasStatusWithTag("live"))
			{
				// The reflected hit names the original target as its source.
				srcCombat.DirectDamage(reflectDamagePercent * damageDealt, t, false, null, true);
			}
            GameplayStatTracker stats = s.GetComponent<GameplayStatTracker>();
			
 			// The loop walks up the creator chain, for example from a projectile to its shooter,
 			// until it finds an object that has a stat tracker. The loop stops at the first link
 			// with no ObjectDescription or no creator (a spawn marker is an enemy's creator).
 			while ( stats == null && s.GetComponent<ObjectDescription>() != null && s.GetComponent<ObjectDescription>().Creator != null )
 			{
 				s = s.GetComponent<ObjectDescription>().Creator;
 				stats = s.GetComponent<GameplayStatTracker>();				
 			}
 			
            // If no object up the chain has a tracker, the damage is simply not recorded.
            if (stats != null)
            {
                stats.LevelMeleeDamage += damageDealt;
            }
        }
    }

    /// <summary>
    /// Ranged counterpart of MeleeDamage. It reads the RangedDamage, RangedArmorPiercing and
    /// RangeReflectPercent modifiers, passes true as the ranged flag, and credits LevelRangeDamage.
    /// </summary>
    public class RangedDamage : IAffectCallback
    {
		public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            GameObject s = source as GameObject;
            GameObject t = target as GameObject;
            GameObject o = context.origin as GameObject;

            // handle modifiers
            RulesMixin mixin = RulesManager.Instance().callbacks.GetRulesMixin(source);
            float rangDamageMod = mixin.GetModifier(ModifierType.RangedDamage);

            CombatData combat = t.GetComponent<CombatData>();
            CombatData srcCombat = s.GetComponent<CombatData>();
            float reflectDamagePercent = combat.rulesMixin.GetModifier(ModifierType.RangeReflectPercent) * 0.01f;
			combat.SetDeathAnimationVar(rule.deathAnimation);
            float damageDealt = combat.TakeDamage(value + rangDamageMod, s, rule.tags, true, o, mixin.GetModifier(ModifierType.RangedArmorPiercing));
            if (reflectDamagePercent != 0 && srcCombat.rulesMixin.HasStatusWithTag("live"))
            {
                srcCombat.DirectDamage(reflectDamagePercent * damageDealt, t, true, null, true);
            }

            GameplayStatTracker stats = s.GetComponent<GameplayStatTracker>();
 			
			// Same creator-chain walk as in MeleeDamage, from a projectile up to whatever owns a
			// stat tracker.
			while ( stats == null && s.GetComponent<ObjectDescription>() != null && s.GetComponent<ObjectDescription>().Creator != null )
 			{
 				s = s.GetComponent<ObjectDescription>().Creator;
 				stats = s.GetComponent<GameplayStatTracker>();				
 			}	
            if (stats != null)
            {
                stats.LevelRangeDamage += damageDealt;
            }
        }
    }


    /// <summary>
    /// Kills the target outright through Die, without TakeDamage. The value argument is not used.
    /// </summary>
    public class InstantKill : IAffectCallback
    {
        public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            GameObject s = source as GameObject;
            GameObject t = target as GameObject;
            CombatData combat = t.GetComponent<CombatData>();
			combat.SetDeathAnimationVar(rule.deathAnimation);
            combat.Die(s, false);
        }
    }

    /// <summary>
    /// Turns the hit back on the source's creator: the creator takes value as damage, with the
    /// target named as the damage source. It does nothing when the source has no ObjectDescription
    /// or no creator, and the creator must carry a CombatData.
    /// </summary>
    public class DamageCreator : IAffectCallback
    {
        public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            GameObject s = source as GameObject;
            GameObject t = target as GameObject;
            GameObject o = context.origin as GameObject;
            ObjectDescription desc = s.GetComponent<ObjectDescription>();
            if (desc != null && desc.Creator != null)
            {
                CombatData combat = desc.Creator.GetComponent<CombatData>();
                combat.TakeDamage(value, t, rule.tags, false, o);
            }
        }
    }

    /// <summary>
    /// Heals the target by the flat value, crediting the source.
    /// </summary>
    public class Heal : IAffectCallback
    {
        public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            GameObject s = source as GameObject;
            GameObject t = target as GameObject;

            CombatData combat = t.GetComponent<CombatData>();
            combat.Heal(value, s);
        }
    }

    /// <summary>
    /// value is a percent of the target's maximum health. Example: value 25 with m_maxHealthPoints
    /// 400 heals 100.
    /// </summary>
    public class HealPercent : IAffectCallback
    {
        public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            GameObject s = source as GameObject;
            GameObject t = target as GameObject;

            CombatData combat = t.GetComponent<CombatData>();
            float valuePercent = (value * 0.01f);
            combat.Heal(combat.m_maxHealthPoints * valuePercent, s);
        }
    }

    /// <summary>
    /// Makes the source chase the target. MovementTarget is configured before SetMovementBehaviour
    /// switches to it, so the behaviour starts with the new target and a stopping distance equal to
    /// value.
    /// </summary>
    public class MoveTo : IAffectCallback
    {
        public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            GameObject s = source as GameObject;
            GameObject t = target as GameObject;

            CommonMovementController movement = s.GetComponent<CommonMovementController>();
            MovementTarget movementTarget = movement.GetMovementBehaviour<MovementTarget>();
            movementTarget.m_closingDistance = value;
            movementTarget.m_target = t.transform;
            movement.SetMovementBehaviour<MovementTarget>();
        }
    }

    /// <summary>
    /// Only player characters are repositioned, and only when the source has a Hazard component.
    /// Other targets pass through untouched.
    /// </summary>
    public class HazardRepositionDamagedTarget : IAffectCallback
    {
        public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            GameObject s = source as GameObject;
            GameObject t = target as GameObject;
            CombatData combat = t.GetComponent<CombatData>();
            if (combat.IsPlayerCharacter) // only reposition player characters
            {
                Hazard hazard = s.GetComponent<Hazard>();
                if (hazard != null)
                {
                    hazard.RepositionDamagedTarget(t);
                }
            }
        }
    }

    /// <summary>
    /// Pushes the target directly away from the source. valueStr holds "speed,duration", for
    /// example "12,0.3". An entry that is left out keeps the mover's previous setting. Nothing
    /// happens when the target has no MovementController or has a nonzero Invulnerable modifier.
    /// </summary>
    public class KnockBack : IAffectCallback
    {
        public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            GameObject s = source as GameObject;
            GameObject t = target as GameObject;
            MovementController movecontroller = t.GetComponent<MovementController>();
            RulesMixin mixin = RulesManager.Instance().callbacks.GetRulesMixin(t);
            if (movecontroller != null && mixin.GetModifier(ModifierType.Invulnerable) == 0) // !invul
            {
                MovementForce mover = movecontroller.GetMovementBehaviour<MovementForce>();
                // z is zeroed after normalizing, so any depth component shortens the push.
                // Example: source at (0,0,0) and target at (3,0,4) normalize to (0.6,0,0.8), which
                // becomes (0.6,0,0).
                mover.direction = ((t.transform.position) - (s.transform.position)).normalized;
                mover.direction.z = 0;
                // Split always returns at least one element, so the first entry is always parsed.
                // valueStr must therefore hold a number, because an empty string cannot be
                // converted.
                string[] values = rule.valueStr.Split(',');
                if (values.Length > 0)
                    mover.speed = (float)Convert.ToDouble(values[0]);
                if (values.Length > 1)
                    mover.duration = (float)Convert.ToDouble(values[1]);
                movecontroller.SetMovementBehaviour<MovementForce>();
            }
        }
    }

    /// <summary>
    /// Pushes the target along its own facing with no z, using the same "speed,duration" valueStr
    /// as KnockBack. The target must have a MovementController.
    /// </summary>
    public class BoostForward : IAffectCallback
    {
        public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            GameObject t = target as GameObject;

            MovementController movecontroller = t.GetComponent<MovementController>();
            MovementForce mover = movecontroller.GetMovementBehaviour<MovementForce>();
            mover.direction = t.transform.forward;
            mover.direction.z = 0;
            string[] values = rule.valueStr.Split(',');
            if (values.Length > 0)
                mover.speed = (float)Convert.ToDouble(values[0]);
            if (values.Length > 1)
                mover.duration = (float)Convert.ToDouble(values[1]);
            movecontroller.SetMovementBehaviour<MovementForce>();
        }
    }

    /// <summary>
    /// Halts a force push by making MovementForce active with speed 0. The duration keeps its old
    /// value, and targets without a MovementController are skipped.
    /// </summary>
    public class BoostForceStop : IAffectCallback
    {
        public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            GameObject t = target as GameObject;

            MovementController movecontroller = t.GetComponent<MovementController>();
            if (movecontroller != null)
            {
                MovementForce mover = movecontroller.GetMovementBehaviour<MovementForce>();
                mover.direction = t.transform.forward;
                mover.direction.z = 0;
                mover.speed = 0;
                movecontroller.SetMovementBehaviour<MovementForce>();
            }
        }
    }

    /// <summary>
    /// Pushes the target opposite its facing, reading "speed,duration" from valueStr.
    /// </summary>
    public class BoostBackward : IAffectCallback
    {
        public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            GameObject t = target as GameObject;
            MovementController movecontroller = t.GetComponent<MovementController>();
            MovementForce mover = movecontroller.GetMovementBehaviour<MovementForce>();
            mover.direction = -t.transform.forward;
            mover.direction.z = 0;

            // The check holds only when the target faces exactly +x, giving direction (-1,0,0),
            // and stands on the left screen edge. A facing of (0.98,0,0.2) gives x = -0.98, so the
            // push still goes ahead. On return the direction has already been written, but speed,
            // duration and the active behaviour are left unchanged.
            if (mover.direction.x == -1 && WorldObjectHelpers.IsOnLeftEdgeOfScreen(t.transform.position))
            {
                return;
            }

            string[] values = rule.valueStr.Split(',');
            if (values.Length > 0)
                mover.speed = (float)Convert.ToDouble(values[0]);
            if (values.Length > 1)
                mover.duration = (float)Convert.ToDouble(values[1]);
            movecontroller.SetMovementBehaviour<MovementForce>();
        }
    }

    /// <summary>
    /// Switches the target to MovementAdvance with whatever settings that behaviour already holds.
    /// </summary>
    public class SetAdvancedMovementBehavior : IAffectCallback
    {
        public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            GameObject t = target as GameObject;
            MovementController movecontroller = t.GetComponent<MovementController>();
            movecontroller.SetMovementBehaviour<MovementAdvance>();
        }
    }

    /// <summary>
    /// Closes the gameplay popup whose name is in valueStr.
    /// </summary>
    public class CLOSE_GAMEPLAY_POPUP : IAffectCallback
    {
        public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            SceneController.Instance.CloseGameplayPopup(rule.valueStr);
        }
    }

    /// <summary>
    /// Every registered popup UI manager is asked to close the dialog named in valueStr. After
    /// that, the overlay and the popup with that name are removed from the central popup manager.
    /// </summary>
    public class CLOSE_POPUP : IAffectCallback
    {
        public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
			TalviNia.PopupUIManager popupManager = null;
			
			for ( int index = 0, end = TalviNia.PopupUIManager.GlobalUIPopupManagers.Count; index < end; ++index )
			{
				popupManager = TalviNia.PopupUIManager.GlobalUIPopupManagers[index];
				popupManager.ClosePopupDialog(rule.valueStr);
			}
			
            TalviNia.PopupManager.Instance.RemoveOverlay(rule.valueStr);
			TalviNia.PopupManager.Instance.RemovePopup(rule.valueStr);
        }
    }

    /// <summary>
    /// Drops every pending popup request held by the popup manager.
    /// </summary>
    public class CLEAR_POPUP_REQUESTS : IAffectCallback
    {
        public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            TalviNia.PopupManager.Instance.ClearAllRequests();
        }
    }
    
    /// <summary>
    /// Activates the next scene node on the layer named in valueStr. An unknown name maps to NONE.
    /// When activation reports failure, the mission is ended with this rule's own source and
    /// target.
    /// </summary>
    public class ActivateNextLevelPrefab : IAffectCallback
    {
        public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
			bool success = LevelManager.Instance.ActivateNextNode(GetLayer(rule.valueStr));
			if ( !success )
			{
		        DoEndMission(source, target, value, context, rule);		        
			}
        }
    }
	
    /// <summary>
    /// Ends the mission with the main player as the target, whatever target the rule supplied.
    /// </summary>
    public class EndMission : IAffectCallback
    {
        public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
			System.Object levelSpawnObj = LevelManager.Instance.MainPlayer;
					        
            DoEndMission(source, levelSpawnObj, value, context, rule);
        }
    }


    /// <summary>
    /// Applies the "playerEndGameStatus" status to the target, marks looping music to stop, and
    /// then reports level completion with a table whose "missionName" entry is missionName. Both
    /// callers here leave missionName at null. The target must have a rules mixin, and the status
    /// is added before OnLevelComplete runs.
    /// </summary>
    static public void DoEndMission(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule, string missionName=null )
    {
        LevelManager levelManager = LevelManager.Instance;
        
		Status playerEndGameStatus = RulesManager.Instance().GetByName<Status>("playerEndGameStatus");

		RulesManager.GetRulesMixin(target).AddStatus(playerEndGameStatus, source, target);
		
		Hashtable data = new Hashtable();
		data.Add("missionName", missionName);
		
		
		Audio.AudioManager.Instance.stopLoopingMusic = true;

        levelManager.GetCallbacks<CommonLevelManagerCallbacks>().OnLevelComplete(data);
	
	}

    /// <summary>
    /// Deactivates a node on the layer named in valueStr, except while the main player's current
    /// scene node is the first active node of that layer. Nothing happens without a level manager
    /// or a main player.
    /// </summary>
    public class DeactivateLastLevelPrefab : IAffectCallback
    {
		public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
			if (LevelManager.Instance != null && LevelManager.Instance.MainPlayer != null)
			{
				MovementController mc = LevelManager.Instance.MainPlayer.GetComponent<MovementController>();
				if (mc.m_sceneNode != LevelManager.Instance.GetFirstActiveSceneNode(GetLayer(rule.valueStr)))
				{
					LevelManager.Instance.DeactivateNode(GetLayer(rule.valueStr));
				}
			}
        }
    }
	
    /// <summary>
    /// Advances the music playlist, but only when the AudioController singleton exists.
    /// </summary>
    public class PlayNextMusicOnPlaylist : IAffectCallback
    {
        public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            if (SingletonMonoBehaviour<AudioController>.DoesInstanceExist())
            {
                AudioManager.Instance.PlayNextMusicOnPlaylist();
            }
        }
    }

	/// <summary>
	/// Clears the playlist under the same AudioController check.
	/// </summary>
	public class ClearMusicOnPlaylist : IAffectCallback
	{
		public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
		{
			if (SingletonMonoBehaviour<AudioController>.DoesInstanceExist())
			{
				AudioController.ClearPlaylist();
			}
		}
	}
	
    /// <summary>
    /// Runs the spawn policy named in valueStr from the source's event node. The source must have
    /// an EventNode whose SceneNode lists the policies, and the target must have a
    /// MovementController, whose total distance travelled is fed to the policy.
    /// </summary>
    public class InvokeSpawnPolicy : IAffectCallback
    {

        // helper function for spawning a particular object from the spawn policy structure
        private static GameObject SpawnObject(EventNode node, SpawnPolicy spawnPolicy, Rules.Object objectDefinition, List<string> loot)
        {
            GameObject obj = null;
            // apply offset to spawn
            Vector3 position = node.transform.position;
            position += (UnityEngine.Random.Range(-spawnPolicy.height, spawnPolicy.height) * node.transform.up);
            position += (UnityEngine.Random.Range(-spawnPolicy.length, spawnPolicy.length) * node.transform.right);
            position += (UnityEngine.Random.Range(-spawnPolicy.depth, spawnPolicy.depth) * node.transform.forward);
            // spawn object
            obj = WorldObjectHelpers.SpawnObject (node.gameObject, objectDefinition.gameObjectName, objectDefinition, position, node.transform.rotation);
            // handle allegiance
            CombatData combat = obj.GetComponent<CombatData>();
            uint mask = (uint)0;
            mask |= spawnPolicy.GetAllegianceMask();
            combat.SetAllegiance(mask);
            // handle Level
            int levelSpawn = (int)(LevelManager.Instance.CurrentLevel + ( LevelManager.Instance.CurrentLevel * spawnPolicy.levelModifier ) );
            combat.LevelSet(levelSpawn);
            // handle gamemode status
            combat.ApplyGameModeStatus();
            // handle spawning over-ride loot on spawn
            List<int> loot_levels = new List<int>(loot.Count);
            for (int i=0; i < loot.Count; i++)
            {
                loot_levels.Add(levelSpawn);
            }
            obj.GetComponent<WargearManager>().EquipWargear(loot,loot_levels);

            return obj;
        }

        public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            GameObject s = source as GameObject;
            GameObject t = target as GameObject;
            MovementController movecontroller = t.GetComponent<MovementController>();
            if (movecontroller != null)
            {           
                EventNode node = s.GetComponent<EventNode>();
                CommonSceneNode sceneNode = node.SceneNode;
                LevelManager manager = LevelManager.Instance;
                float distance = t.GetComponent<MovementController>().TotalDistanceTravelled;
                string error = string.Empty;
                foreach (SpawnPolicy sp in node.SceneNode.SpawnPolicies)
                {
                    error = "<<SPAWNING>> " + sceneNode.name + " spawner = " + sp.spawner.ToString() + "\n";
                    // The first policy whose spawner equals valueStr is executed with the scene
                    // definition, the distance and the current level.
                    if (sp.spawner.Equals(rule.valueStr))
                    {
                        List<SpawnPolicy.SpawnResult> spawnObjects = sp.Execute(LevelManager.Instance.SceneDefinition, distance, manager.CurrentLevel);
                        if (spawnObjects != null)
                        {
                            foreach (SpawnPolicy.SpawnResult spawnResult in spawnObjects)
                            {
                                error += "<<SPAWN>>  spawnResult.obj = " + spawnResult.obj.name.ToString() + "\n";
                                SpawnObject(node, sp, spawnResult.obj, spawnResult.loot);
                            }
                            // The search stops after the first matching policy that returns a
                            // list. A match that returns null lets later policies with the same
                            // spawner be tried.
                            break;
                        }
                    }
                }
            }
        }
		
    }
	
    /// <summary>
    /// Adds the lob tuning named in valueStr to the target's MovementLob settings. The Contains
    /// check keeps a tuning from being listed twice, and an unknown name does nothing.
    /// </summary>
    public class AddMovementLobTuning : IAffectCallback
    {
        public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            MovementLobTuning lobTuning = RulesManager.Instance().GetByName<MovementLobTuning>(rule.valueStr);
            if (lobTuning != null)
            {
                GameObject t = target as GameObject;
                MovementController movecontroller = t.GetComponent<MovementController>();
                MovementLob mover = movecontroller.GetMovementBehaviour<MovementLob>();
                if (!mover.m_lobSettings.Contains(lobTuning))
                {
                    mover.m_lobSettings.Add(lobTuning);
                }
            }
        }
    }

    /// <summary>
    /// Removes the named tuning from the target's lob settings. List.Remove takes out only the
    /// first occurrence and does nothing if the tuning is absent. Targets without a
    /// MovementController are skipped.
    /// </summary>
    public class RemoveMovementLobTuning : IAffectCallback
    {
        public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            MovementLobTuning lobTuning = RulesManager.Instance().GetByName<MovementLobTuning>(rule.valueStr);
            if (lobTuning != null)
            {
                GameObject t = target as GameObject;
                MovementController movecontroller = t.GetComponent<MovementController>();
                if (movecontroller != null)
                {
                    MovementLob mover = movecontroller.GetMovementBehaviour<MovementLob>();
                    mover.m_lobSettings.Remove(lobTuning);
                }
            }
        }
    }

    /// <summary>
    /// Forces lob movement using the rule's affectValue rather than the value argument.
    /// </summary>
    public class ForceMovementLob : IAffectCallback
    {
        public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            GameObject t = target as GameObject;
            MovementController movecontroller = t.GetComponent<MovementController>();
            movecontroller.ForceMovementLobBehavior(rule.affectValue);
        }
    }

    /// <summary>
    /// The source or one of its children must carry a Spline. Its GameObject is handed to the
    /// target's spline movement.
    /// </summary>
    public class StartSplineMovementBehaviour : IAffectCallback
    {
        public void Execute (object source, object target, float value, RuleContext context, Rule rule)
        {
            MovementController movecontroller = (target as GameObject).GetComponent<MovementController> ();
            GameObject splineObject = (source as GameObject).GetComponentInChildren <Spline> ().gameObject;
            movecontroller.StartMovementSplineBehaviour (splineObject);
        }
    }

    /// <summary>
    /// Looks up the MovementHover named in valueStr and assigns it before switching the target to
    /// MovementFlying. An unknown name leaves movement unchanged.
    /// </summary>
    public class StartFlyingMovementBehavior : IAffectCallback
    {
        public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            MovementHover hoverInfo = RulesManager.Instance().GetByName<MovementHover>(rule.valueStr);
            if (hoverInfo != null)
            {
                GameObject t = target as GameObject;
                MovementController movecontroller = t.GetComponent<MovementController>();
                MovementFlying mover = movecontroller.GetMovementBehaviour<MovementFlying>();
                mover.hoverBehavior = hoverInfo;
                movecontroller.SetMovementBehaviour<MovementFlying>();
            }
        }
    }

    /// <summary>
    /// Finishes the target's flying behaviour and then clears its hover settings. It does not
    /// select another movement behaviour.
    /// </summary>
    public class EndHoverMovementBehavior : IAffectCallback
    {
        public void Execute (object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            MovementController movecontroller = (target as GameObject).GetComponent<MovementController>();
            MovementFlying mover = movecontroller.GetMovementBehaviour<MovementFlying>();
            mover.OnBehaviourFinish();
            mover.hoverBehavior = null;
        }
    }

    /// <summary>
    /// Switches the target to MovementFollowPlayer.
    /// </summary>
    public class MovementFollowPlayerBehavior : IAffectCallback
    {
        public void Execute (object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            MovementController movecontroller = (target as GameObject).GetComponent <MovementController> ();
            movecontroller.SetMovementBehaviour <MovementFollowPlayer> ();
        }
    }

    /// <summary>
    /// Passes value to the charge of the source's own secondary attack. The target is not used.
    /// </summary>
    public class ChargeWeapon : IAffectCallback
    {
        public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            GameObject s = source as GameObject;
            CombatData combat = s.GetComponent<CombatData>();
			combat.SecondaryAttackCharge(value);
        }
    }

    /// <summary>
    /// Clears the source's secondary-attack charge.
    /// </summary>
    public class CancelChargeWeapon : IAffectCallback
    {
        public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            GameObject s = source as GameObject;
            CombatData combat = s.GetComponent<CombatData>();
            combat.SecondaryAttackChargeClear();
        }
    }

    /// <summary>
    /// Treats the source as a projectile and hands it to the target's side. Allegiance is copied
    /// only when both have CombatData. The collision messenger's creator is overridden with the
    /// target in every case, so the projectile must have a CollisionMessenger.
    /// </summary>
    public class SetProjectileAllegianceToTarget : IAffectCallback
    {
        public void Execute (object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            GameObject proj = source as GameObject;
            GameObject t = target as GameObject;
            CombatData projectileCombat = proj.GetComponent <CombatData> ();
            CombatData targetCombat = t.GetComponent<CombatData>();

            if (projectileCombat != null && targetCombat != null)
            {
                projectileCombat.SetAllegiance(targetCombat.Allegiance);
            }

            CollisionMessenger messenger = proj.GetComponent <CollisionMessenger> ();
            messenger.OverrideCreator (t);
        }
    }

    /// <summary>
    /// Turns the target around by negating its forward vector.
    /// </summary>
    public class ReverseDirection : IAffectCallback
    {
        public void Execute (object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            GameObject s = target as GameObject;

            s.transform.forward = -s.transform.forward; 
        }
    }

    /// <summary>
    /// Turns the target to face the main player around the vertical axis only. Example: target at
    /// (0,0,0) and player at (5,3,0) give a look point of (5,0,0), so the target does not tilt up.
    /// </summary>
    public class FacePlayer : IAffectCallback
    {
        public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            if (LevelManager.Exists)
            {
                GameObject s = target as GameObject;
                Transform t = s.transform;
                Transform p = LevelManager.Instance.MainPlayer.transform;

                Vector3 dirToLook = (p.position - t.position);
                dirToLook.y = 0;

                t.LookAt(t.position + dirToLook);
            }
        }
    }

	/// <summary>
	/// Same as FacePlayer, except the source turns toward the target.
	/// </summary>
	public class Face : IAffectCallback
	{
		public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
		{
			if(LevelManager.Exists)
			{
				GameObject s = source as GameObject;
				Transform t = s.transform;
				Transform o = (target as GameObject).transform;
				
				Vector3 dirToLook = (o.position - t.position);
				dirToLook.y = 0;
				
				t.LookAt(t.position + dirToLook);
			}
		}
	}

    /// <summary>
    /// Moves the target up a rail by the rule's affectValue.
    /// </summary>
    public class AIJUmp : IAffectCallback
    {
        public void Execute (object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            MovementController movecontroller = (target as GameObject).GetComponent<MovementController> ();
	        movecontroller.MoveUpRail (rule.affectValue, true);
        }
    }

    /// <summary>
    /// Adds affectValue, truncated toward zero, to the target's secondary resource and clamps the
    /// result to the range from 0 to secondaryResourceMax in the "GlobalTuningData" tuning.
    /// Example: 3 remaining with affectValue -5.7 adds -5 and clamps -2 to 0. With a max of 10, 8 +
    /// 4 clamps to 10.
    /// </summary>
    public class UpdateSecondaryResource : IAffectCallback
    {
        public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            CombatData combat = (target as GameObject).GetComponent<CombatData>();
            GameTuningData gameTunings = RulesManager.Instance().GetByName<GameTuningData>("GlobalTuningData");

            combat.secondaryResourceRemaining += (int)rule.affectValue;
            if(combat.secondaryResourceRemaining < 0)
            {
                combat.secondaryResourceRemaining = 0;
            }
            else if(combat.secondaryResourceRemaining > gameTunings.secondaryResourceMax)
            {
                combat.secondaryResourceRemaining = gameTunings.secondaryResourceMax;
            }
        }
    }

    /// <summary>
    /// Launches the source along its forward vector, tilted by an angle about its own right axis,
    /// using MovementFlyForce.
    /// </summary>
    public class ForceFly : IAffectCallback
    {
        public void Execute (object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            GameObject s = source as GameObject;
            MovementController movecontroller = s.GetComponent<MovementController> ();
            MovementFlyForce mover = movecontroller.GetMovementBehaviour<MovementFlyForce>();

            // GET THE ANGLE
            float angle = UnityEngine.Random.Range (0, 359);

            // An "angle" entry in rule.data replaces the random angle. Because TryParse writes 0
            // when parsing fails, an unparsable entry gives 0 rather than the random value.
            float.TryParse(rule.data.GetMaybe("angle", angle.ToString()), out angle );

            mover.direction = Quaternion.AngleAxis (angle,  -s.transform.right) * s.transform.forward;
			
			// A "speed" entry replaces the mover's speed in the same way. An unparsable one sets
			// the speed to 0.
			float.TryParse(rule.data.GetMaybe("speed", mover.speed.ToString()), out mover.speed);
            movecontroller.SetMovementBehaviour<MovementFlyForce>();
        }
    }

    /// <summary>
    /// Recycles the source through its CombatData.
    /// </summary>
    public class OnRecycle : IAffectCallback
    {
        public void Execute (object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            GameObject s = source as GameObject;
            CombatData combat = s.GetComponent<CombatData>();
            combat.DoRecycle();
        }
    }

    /// <summary>
    /// Zeroes both the target's recycle delay and its running recycle timer.
    /// </summary>
    public class SetInstantRecycle : IAffectCallback
    {
        public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            GameObject t = target as GameObject;
            CombatData combat = t.GetComponent<CombatData>();
            combat.m_recycleDelay = 0;
            combat.recycleTimer = 0;
        }
    }
    
    /// <summary>
    /// Stops the music playlist.
    /// </summary>
    public class StopMusic : IAffectCallback
    {
        public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            AudioManager.Instance.StopMusicPlaylist();
        }
    }

    /// <summary>
    /// Sets the source's "Random Number" animator integer to a value from 0 up to, but not
    /// including, affectValue truncated. Example: affectValue 4 gives 0 to 3. A value of 0 or 1
    /// always gives 0. Sources without an Animator are skipped.
    /// </summary>
    public class SetAnimationRandom : IAffectCallback
    {
        public void Execute (object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            GameObject s = source as GameObject;

            Animator animator = s.GetComponentInChildren <Animator> ();
            if (animator != null)
            {
                int index = UnityEngine.Random.Range(0, (int)rule.affectValue);
                animator.SetInteger ("Random Number", index);
            }
        }
    }

    /// <summary>
    /// Sets the animator integer named in valueStr on the source to value truncated toward zero.
    /// </summary>
    public class SetAnimationInt : IAffectCallback
    {
        public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            GameObject s = source as GameObject;

            Animator animator = s.GetComponentInChildren<Animator>();
            if (animator != null)
            {
                animator.SetInteger(rule.valueStr, (int) value);
            }
        }
    }

    /// <summary>
    /// Tethers the main player between the two tether points of the boss battle under the player's
    /// current scene node. This happens only when the player is not already tethered, the node is a
    /// SceneNode with a BossBattleManager beneath it, and both points exist. Source and target are
    /// not used.
    /// </summary>
    public class Tether : IAffectCallback
    {
        public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            if (LevelManager.Instance.MainPlayer != null)
            {
                MovementController movementController = LevelManager.Instance.MainPlayer.GetComponent<MovementController>();

                if (movementController.IsTetherActive() == false)
                {
                    SceneNode node = movementController.m_sceneNode as SceneNode;
                    // Check to see if we have a boss battle on this scene node
                    if (node != null)
                    {
                        BossBattleManager bossBattleManager = node.gameObject.GetComponentInChildren<BossBattleManager>();
                        if (bossBattleManager != null)
                        {
                            GameObject tetherStartObject = bossBattleManager.GetTetherStartPosition();
                            GameObject tetherEndObject = bossBattleManager.GetTetherEndPosition();
                            if (tetherStartObject != null && tetherEndObject != null)
                            {
                                Vector3 startPos = tetherStartObject.transform.position;
                                Vector3 endPos = tetherEndObject.transform.position;
                                movementController.ActivateTether(startPos, endPos);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Turns the main player's tether off when one is active.
    /// </summary>
    public class Untether : IAffectCallback
    {
        public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            if (LevelManager.Instance.MainPlayer != null)
            {
                MovementController movementController = LevelManager.Instance.MainPlayer.GetComponent<MovementController>();
                if (movementController.IsTetherActive() == true)
                {
                    movementController.TetherMode(false);
                }
            }
        }
    }

    /// <summary>
    /// Fires the projectile named in rule.data "projectile", angled up or down according to where
    /// the main player is relative to the source. It adds random aim and height noise and passes
    /// the final angle to the source's animation. The defaults are ±35 degrees and no noise, and
    /// rule.data can override each one.
    /// </summary>
    public class AngledShootAtPlayer : IAffectCallback
    {
		const float MAX_SHOOT_ANGLE = 35.0f;
		const float MIN_SHOOT_ANGLE = -35.0f;
        public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
			float shootUp = MAX_SHOOT_ANGLE;
			float shootDown = MIN_SHOOT_ANGLE;
			float heightNoise = 0.0f;
			float innacurracyAngle = 0.0f;
			shootUp = (float)Convert.ToDouble(rule.data.GetMaybe("shootUpAngle", shootUp.ToString()));
			shootDown = (float)Convert.ToDouble(rule.data.GetMaybe("shootDownAngle", shootDown.ToString()));
			heightNoise = (float)Convert.ToDouble(rule.data.GetMaybe("heightNoise", heightNoise.ToString()));
			innacurracyAngle = (float)Convert.ToDouble(rule.data.GetMaybe("innacuracyAngle", innacurracyAngle.ToString()));

			
			string projectileStr = rule.data.Get("projectile");
			
			Rules.Object projectile = RulesManager.Instance().GetByName<Rules.Object>(projectileStr);
			
			// The definition's angleOffset is saved here and written back at the end, so after the
			// call the definition holds the value it had before.
			float oldAngle = projectile.angleOffset;
			
			// determine where to shoot at
			Rules.Direction direction = Rules.Direction.CENTER;
			// Without both managers the direction stays CENTER. CENTER and any direction the
			// switch does not list keep the definition's own angle.
			if ( LevelManager.Exists && SearchManager.Exists )
			{
				direction = SearchManager.Instance.GetDirectionBetweenObjects(source as GameObject, LevelManager.Instance.MainPlayer);
			}
			
			switch (direction)
			{
				case Rules.Direction.ABOVE:
					projectile.angleOffset = shootUp;
					break;
				case Rules.Direction.BELOW:
					projectile.angleOffset = shootDown;
					break;
				case Rules.Direction.FRONT:
					projectile.angleOffset = 0.0f;
					break;
			}
			
			// Inaccuracy is added on top of the chosen angle. Example: player above with
			// innacuracyAngle 5 gives an angle between 30 and 40.
			projectile.angleOffset += UnityEngine.Random.RandomRange(-innacurracyAngle,innacurracyAngle);
			
			// The spawned object must be a GameObject, because its position is nudged vertically
			// by the height noise right after spawning.
			GameObject proj = RulesManager.Instance().callbacks.SpawnObject(source, target, value, context, rule, projectile) as GameObject;
			float hNoise = UnityEngine.Random.RandomRange(-heightNoise, heightNoise);
			
			Vector3 pos = proj.transform.position;
			pos.y += hNoise;
			proj.transform.position = pos;
			
			AnimationController anim = (source as GameObject).GetComponent<AnimationController>();
			
			if (anim != null)
			{
				// The animation receives the final angle, noise included, before the definition is
				// restored.
				anim.ForceInput<float>("ShotAngle",projectile.angleOffset);
			}
			projectile.angleOffset = oldAngle;
        }
    }

    /// <summary>
    /// Chooses the same up, down or level angle as AngledShootAtPlayer but only drives the
    /// "ShotAngle" animation input. It spawns nothing. Any direction other than ABOVE or BELOW
    /// gives 0.
    /// </summary>
    public class AngledAimAtPlayer : IAffectCallback
    {
		const float MAX_SHOOT_ANGLE = 35.0f;
		const float MIN_SHOOT_ANGLE = -35.0f;
        public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
			float shootUp = MAX_SHOOT_ANGLE;
			float shootDown = MIN_SHOOT_ANGLE;
			shootUp = (float)Convert.ToDouble(rule.data.GetMaybe("shootUpAngle", shootUp.ToString()));
			shootDown = (float)Convert.ToDouble(rule.data.GetMaybe("shootDownAngle", shootDown.ToString()));
			
			
			// determine where to shoot at
			Rules.Direction direction = Rules.Direction.CENTER;
			if ( LevelManager.Exists && SearchManager.Exists )
			{
				direction = SearchManager.Instance.GetDirectionBetweenObjects(source as GameObject, LevelManager.Instance.MainPlayer);
			}
			
			float angle = 0;
			switch (direction)
			{
				case Rules.Direction.ABOVE:
					angle = shootUp;
					break;
				case Rules.Direction.BELOW:
					angle = shootDown;
					break;
				case Rules.Direction.FRONT:
				default:
					angle = 0.0f;
					break;
			}
			
			AnimationController anim = (source as GameObject).GetComponent<AnimationController>();
			
			if (anim != null)
			{
				anim.ForceInput<float>("ShotAngle",angle);
			}
        }
    }

    /// <summary>
    /// Fires the named projectile at the fixed "angle" from rule.data (default 35) plus noise,
    /// without checking where the player is. The definition's angle is restored afterwards.
    /// </summary>
    public class AngledShoot : IAffectCallback
    {
		const float MAX_SHOOT_ANGLE = 35.0f;
		const float MIN_SHOOT_ANGLE = -35.0f;
        public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
			float angle = MAX_SHOOT_ANGLE;
			float heightNoise = 0.0f;
			float innacurracyAngle = 0.0f;
			angle = (float)Convert.ToDouble(rule.data.GetMaybe("angle", angle.ToString()));
			heightNoise = (float)Convert.ToDouble(rule.data.GetMaybe("heightNoise", heightNoise.ToString()));
			innacurracyAngle = (float)Convert.ToDouble(rule.data.GetMaybe("innacuracyAngle", innacurracyAngle.ToString()));

			
			string projectileStr = rule.data.Get("projectile");
			
			Rules.Object projectile = RulesManager.Instance().GetByName<Rules.Object>(projectileStr);
			
			float oldAngle = projectile.angleOffset;
			
			// determine where to shoot at
			projectile.angleOffset = angle;
			projectile.angleOffset += UnityEngine.Random.RandomRange(-innacurracyAngle,innacurracyAngle);
			
			GameObject proj = RulesManager.Instance().callbacks.SpawnObject(source, target, value, context, rule, projectile) as GameObject;
			float hNoise = UnityEngine.Random.RandomRange(-heightNoise, heightNoise);
			
			Vector3 pos = proj.transform.position;
			pos.y += hNoise;
			proj.transform.position = pos;
			
			AnimationController anim = (source as GameObject).GetComponent<AnimationController>();
			
			if (anim != null)
			{
				anim.ForceInput<float>("ShotAngle",projectile.angleOffset);
			}
			projectile.angleOffset = oldAngle;
        }
    }


    /// <summary>
    /// Spawns the named projectile and then moves it to the target's position, offset along world x
    /// and y by random amounts. rule.data must hold all four offset keys. Example: target at
    /// (10,2,0), ahead range 3 to 5 and above range 1 to 1 place it at x between 13 and 15, y = 3.
    /// </summary>
    public class SpawnRelativeToTarget : IAffectCallback
    {
     	public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
			
			float aheadOffsetMin = (float)Convert.ToDouble(rule.data.Get("aheadOffsetMin"));
			float aboveOffsetMin = (float)Convert.ToDouble(rule.data.Get("aboveOffsetMin"));
			float aheadOffsetMax = (float)Convert.ToDouble(rule.data.Get("aheadOffsetMax"));
			float aboveOffsetMax = (float)Convert.ToDouble(rule.data.Get("aboveOffsetMax"));

			float aheadAmount = UnityEngine.Random.Range(aheadOffsetMin,aheadOffsetMax);
			float aboveAmount = UnityEngine.Random.Range(aboveOffsetMin,aboveOffsetMax);
			
			string projectileStr = rule.data.Get("projectile");
			Rules.Object projectile = RulesManager.Instance().GetByName<Rules.Object>(projectileStr);

			GameObject s = source as GameObject;
            GameObject t = target as GameObject;

			GameObject proj = RulesManager.Instance().callbacks.SpawnObject(source, target, value, context, rule, projectile) as GameObject;
			
			Vector3 pos = t.transform.position;
			pos.x += aheadAmount;
			pos.y += aboveAmount;
			
			proj.transform.position = pos;
        }
    }

     /// <summary>
     /// Spawns the object named in valueStr and drops it onto the first ground-like surface below
     /// the target, raised by "aboveOffset". If the downward ray hits nothing, the object stays
     /// where SpawnObject placed it.
     /// </summary>
     public class SpawnBelowTarget : IAffectCallback
    {
     	public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
			
			float aboveOffset = (float)Convert.ToDouble(rule.data.Get("aboveOffset"));
			
			Rules.Object projectile = RulesManager.Instance().GetByName<Rules.Object>(rule.valueStr);

			GameObject s = source as GameObject;
            GameObject t = target as GameObject;

			GameObject proj = RulesManager.Instance().callbacks.SpawnObject(source, target, value, context, rule, projectile) as GameObject;
			
			// Shift binds tighter than OR, so this combines one bit for each of the three named
			// layers.
			int mask = 1 << LayerMask.NameToLayer("Ground") | 1 << LayerMask.NameToLayer("PassThrough") | 1 << LayerMask.NameToLayer("Breakable");
			RaycastHit hit;
			// The ray runs 100 units straight down from the target.
			if (Physics.Raycast(t.transform.position, Vector3.down, out hit, 100, mask))
			{
			    Vector3 pos = hit.point;
		        pos.y += aboveOffset;
		        proj.transform.position = pos;
			}
        }
    }

    /// <summary>
    /// Starts a timed game-speed event with rule.data "speed" (default 1), "duration" (default 0)
    /// and "postSpeed" (default -1). It does nothing without a GameManager.
    /// </summary>
    public class GameSpeedEvent : IAffectCallback
    {
    	public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
			float speed = 1.0f;
			float postSpeed = -1.0f;
			float length = 0.0f;
			
			speed = (float)Convert.ToDouble(rule.data.GetMaybe("speed",speed.ToString()));
			postSpeed = (float)Convert.ToDouble(rule.data.GetMaybe("postSpeed",postSpeed.ToString()));
			length = (float)Convert.ToDouble(rule.data.GetMaybe("duration",length.ToString()));
			
			if ( GameManager.Exists )
				GameManager.Instance.ExecuteGameSpeedEvent(speed, length, postSpeed);
        }
    }
    
     /// <summary>
     /// Sets the game speed directly from rule.data "speed", defaulting to 1, when a GameManager
     /// exists.
     /// </summary>
     public class GameSpeed : IAffectCallback
    {
    	public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
			float speed = 1.0f;

			speed = (float)Convert.ToDouble(rule.data.GetMaybe("speed",speed.ToString()));
			
			if ( GameManager.Exists )
				GameManager.Instance.GameSpeed = speed;
        }
    }

    public class EnableCollider : IAffectCallback
    {
        public void Execute (object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            GameObject s = source as GameObject;
            // Convert.ToBoolean accepts only "true" or "false" in any letter case. The string is
            // parsed before the source is checked.
            bool value_set = System.Convert.ToBoolean (rule.valueStr);
            if (s != null && s.collider != null)
            {
                s.collider.enabled = value_set;
            }
        }
    }

    /// <summary>
    /// Destroys mega-boss destructibles within a horizontal distance of value from the source. When
    /// valueStr names a bone, that bone on the source's CharacterManager is the centre instead. A
    /// bone name that is not found leaves nothing destroyed.
    /// </summary>
    public class MegaBossDestruction : IAffectCallback
    {
        public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            GameObject s = source as GameObject;
            // set specific bone start position
            if (!string.IsNullOrEmpty(rule.valueStr))
            {
                GameObject bone = s.GetComponent<CharacterManager>().FindBoneGameObject(rule.valueStr);
                s = bone;
            }
			// enable the MegaBossDestructibles
			if (s != null)
			{
                MegaBossDestructible.DestroyWithinHorizDistance(s, value);
			}
			
        }
    }

    /// <summary>
    /// Adds value as weapon heat to the target's CombatData, if it has one.
    /// </summary>
    public class AddWeaponHeat : IAffectCallback
    {
        public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            GameObject t = target as GameObject;
            CombatData combat = t.GetComponent<CombatData>();
            if (combat != null)
            {
                combat.AddWeaponHeat(value);
            }
        }
    }

    /// <summary>
    /// Resets the weapon heat of the source, unlike AddWeaponHeat, which acts on the target.
    /// </summary>
    public class ResetWeaponHeat : IAffectCallback
    {
        public void Execute (object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            GameObject s = source as GameObject;
            CombatData combat = s.GetComponent<CombatData>();
            if (combat != null)
            {
                combat.ResetWeaponHeat();
            }
        }
    }

    /// <summary>
    /// Puts the target on a parabola: "aheadOffset" becomes the distance, "aboveOffset" the height
    /// and "duration" the end time. All three keys must be in rule.data, and they are written
    /// before the behaviour is switched on.
    /// </summary>
    public class SetMovementParabola : IAffectCallback
    {
        public void Execute (object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            float aheadOffset = (float)Convert.ToDouble(rule.data.Get("aheadOffset"));
            float aboveOffset = (float)Convert.ToDouble(rule.data.Get("aboveOffset"));
            float duration = (float)Convert.ToDouble(rule.data.Get("duration"));

            GameObject t = target as GameObject;

            MovementController mc = t.GetComponent<MovementController>();
            MovementParabola mp = mc.GetMovementBehaviour<MovementParabola>();
            mp.distance = aheadOffset;
            mp.durationEnd = duration;
            mp.Height = aboveOffset;

            mc.SetMovementBehaviour<MovementParabola>();
        }
    }

    /// <summary>
    /// Finds what a straight shot from the source would hit and plays the VFXTrigger named in
    /// valueStr at that point. No projectile is spawned.
    /// </summary>
    public class InstantHitImpactVFX : IAffectCallback
    {
        public void Execute (object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            GameObject s = source as GameObject;

			float degreesInRads = 0;

			// This value goes to Quaternion.AngleAxis below, which takes degrees.
			degreesInRads = (float)Convert.ToDouble(rule.data.GetMaybe("angle", degreesInRads.ToString()));
			
			string direction = "FRONT";
			direction = rule.data.GetMaybe("direction", direction);
			
			// Enum.Parse is case-sensitive and throws on a name outside Rules.Direction.
			Rules.Direction eDir = (Rules.Direction)Enum.Parse(typeof(Rules.Direction), direction);
			
	        Vector3 vDir = RulesSystemCallbacks.SearchCallbacks.GetDirection(eDir, s);
			// The base direction is tilted about the source's right axis by the angle.
			Vector3 rotatedDir = Quaternion.AngleAxis(degreesInRads, s.transform.right) * vDir;
			
			string boneStr = "RightMuzzle_joint";
			boneStr = rule.data.GetMaybe("bone",boneStr);
			
			GameObject muzzle = s.GetComponent<CharacterManager>().FindBoneGameObject(boneStr);

			Vector3 startPos = s.transform.position;
			// The ray starts at the source's position, raised or lowered to the height of the
			// muzzle bone (default "RightMuzzle_joint"). The source must have a CharacterManager
			// that finds that bone.
			startPos.y = muzzle.transform.position.y;

			// The ray starts one base-direction step back and runs 50 units along the tilted
			// direction. RaycastAll returns hits in no set order, so the loop looks for the
			// nearest one itself.
			RaycastHit[] hitInfo = Physics.RaycastAll(startPos - vDir, rotatedDir, 50);
			List<System.Object> toLookAt = new List<System.Object>();

			if (hitInfo.Length > 0)
			{
				// The first hit starts as the pick. A later hit replaces it when it is closer, or
				// whenever the pick is the source itself. Only hits that are not the source and
				// have no CombatData, or a living one, can replace it.
				RaycastHit hit = hitInfo[0];
				foreach (RaycastHit info in hitInfo)
				{
					if (info.distance < hit.distance || hit.transform == s.transform)
					{
						if (info.transform != s.transform)
						{
                            CombatData combat = info.transform.gameObject.GetComponent<CombatData>();
                            if (combat == null || combat.IsAlive)
                            {
							    hit=info;
                            }
						}
					}
				}
				
				// The effect plays only if the final pick is not the source. An unknown VFX name
				// plays nothing.
				if (hit.transform != s.transform)
				{
					Vector3 hitPoint = hit.point;
					VFXTrigger vtrigger = RulesManager.Instance().GetByName<VFXTrigger>(rule.valueStr);

		            if (vtrigger != null)
		            {
		                RulesSystemCallbacks.PlayVFX(vtrigger, null, null, hitPoint);
		            }
				}
			}
        }
    }

    /// <summary>
    /// Plays the VFXTrigger named in valueStr at the source's position.
    /// </summary>
    public class WorldPosImpactVFX : IAffectCallback
    {
        public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
			GameObject s = source as GameObject;
			
			Vector3 hitPoint = s.transform.position;
			VFXTrigger vtrigger = RulesManager.Instance().GetByName<VFXTrigger>(rule.valueStr);

            if (vtrigger != null)
            {
                RulesSystemCallbacks.PlayVFX(vtrigger, null, null, hitPoint);
            }
        }
    }

    /// <summary>
    /// Sets the source's render-object layer to value truncated, when it has a CharacterManager.
    /// </summary>
    public class SetRenderObjectLayer : IAffectCallback
    {
        public void Execute (object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            GameObject s = source as GameObject;
            CharacterManager cm = s.GetComponent <CharacterManager>();
            if (cm != null)
            {
                cm.SetRenderObjectLayer ((int)value);
            }
        }
    }

    /// <summary>
    /// Adds the codex entries named in valueStr, passing the source's object definition.
    /// </summary>
    public class DisplayCodex : IAffectCallback
    {
        public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            Rules.Object userObj = RulesSystemCallbacks.Instance.GetObjectDefinition(source);
            CodexManager.Instance.AddCodexEntries(rule.valueStr, userObj);
        }
    }
    
    /// <summary>
    /// Shows the big health bar for the source.
    /// </summary>
    public class UseBigHealthBar : IAffectCallback
    {
    	public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
			GameObject s = source as GameObject;
			GameplayScreenContext.Instance.ActivateBigHealthBar(s);
        }
    }
    
    /// <summary>
    /// Requests removal of the guild whose id is held statically by the guild manager popup, with
    /// the response going to GuildManager's callback. The disband flag is set right after the
    /// request is issued.
    /// </summary>
    public class DisbandGuild : IAffectCallback
    {
    	public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
			// remove the guild
		    CarnageOnlineManager.FRSInstance._RemoveGuild(GuildManagerPopupScript.guid, new WWWCallHelper.CallResponse(GuildManager.Instance.Callback));
		    GuildManager.Instance.disbandCommandMade = true;
        }
    }
    
    /// <summary>
    /// Removes the member whose guild id and social id are held statically by the member popup.
    /// </summary>
    public class EjectMemberFromGuild : IAffectCallback
    {
    	public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
		    // eject the member
		    CarnageOnlineManager.FRSInstance._LeaveGuild(GuildMemberPopupScript.guid, GuildMemberPopupScript.socialID, new WWWCallHelper.CallResponse(GuildManager.Instance.Callback));
        }
    }
    
    /// <summary>
    /// Removes the current user from the guild shown in the guild manager popup.
    /// </summary>
    public class LeaveGuild : IAffectCallback
    {
    	public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
		    CarnageOnlineManager.FRSInstance._LeaveGuild(GuildManagerPopupScript.guid, CarnageOnlineManager.FRSInstance.User.socialID, new WWWCallHelper.CallResponse(GuildManager.Instance.Callback));
        }
    }
    
    /// <summary>
    /// The member popup's static status is raised before the request, and the new value is the rank
    /// sent. Example: status 1 becomes 2, and 2 is sent.
    /// </summary>
    public class Promote : IAffectCallback
    {
    	public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
		    GuildMemberPopupScript.status += 1;
		    CarnageOnlineManager.FRSInstance._PromoteMember(GuildMemberPopupScript.guid, GuildMemberPopupScript.socialID, GuildMemberPopupScript.status, new WWWCallHelper.CallResponse(GuildManager.Instance.Callback));
        }
    }
    
    /// <summary>
    /// Same request as Promote, with the status lowered by one first.
    /// </summary>
    public class DemoteSergeant : IAffectCallback
    {
    	public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
		    GuildMemberPopupScript.status -= 1;
		    CarnageOnlineManager.FRSInstance._PromoteMember(GuildMemberPopupScript.guid, GuildMemberPopupScript.socialID, GuildMemberPopupScript.status, new WWWCallHelper.CallResponse(GuildManager.Instance.Callback));
        }
    }

    /// <summary>
    /// Acts only when the target is an OnboardingInstance rather than a GameObject.
    /// </summary>
    public class CompleteOnboarding : IAffectCallback
    {
    	public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
			if ( target is OnboardingInstance )
			{
            	OnboardingManager.Instance.CompleteOnboarding((OnboardingInstance)target);
			}
        }
    }
    
    public class SetOnboardingComplete : IAffectCallback
    {
    	public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
			// valueStr is a comma list of onboarding ids. Spaces are not trimmed, so "a, b" yields
			// "a" and " b".
			string[] onboardingIDs = rule.valueStr.Split(',');
			foreach (string onboardingID in onboardingIDs)
			{
				OnboardingManager.Instance.CompleteOnboarding(onboardingID);
			}
        }
    }
    
    /// <summary>
    /// Resets each onboarding id in the comma list in valueStr.
    /// </summary>
    public class SetOnboardingIncomplete : IAffectCallback
    {
    	public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
			string[] onboardingIDs = rule.valueStr.Split(',');
			foreach (string onboardingID in onboardingIDs)
			{
				OnboardingManager.Instance.ResetOnboarding(onboardingID);
			}
        }
    }
    
    /// <summary>
    /// Turns sparkle on for each id in the comma list, passing value truncated to an int.
    /// </summary>
    public class SparkleUI : IAffectCallback
    {
    	public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
			string[] onboardingIDs = rule.valueStr.Split(',');
			foreach (string onboardingID in onboardingIDs)
			{
				OnboardingManager.Instance.SparkleUI(onboardingID, true, (int)value);
			}
        }
    }
    
    /// <summary>
    /// Turns sparkle off for each listed id, with the same truncated value.
    /// </summary>
    public class UnSparkleUI : IAffectCallback
    {
    	public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
			string[] onboardingIDs = rule.valueStr.Split(',');
			foreach (string onboardingID in onboardingIDs)
			{
				OnboardingManager.Instance.SparkleUI(onboardingID, false, (int)value);
			}
        }
    }
    
    /// <summary>
    /// Locks the UI for each id in the comma list.
    /// </summary>
    public class LockUI : IAffectCallback
    {
    	public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
			string[] onboardingIDs = rule.valueStr.Split(',');
			foreach (string onboardingID in onboardingIDs)
			{
				OnboardingManager.Instance.LockUI(onboardingID);
			}
        }
    }
    
    /// <summary>
    /// Unlocks the UI for each id in the comma list.
    /// </summary>
    public class UnlockUI : IAffectCallback
    {
    	public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
			string[] onboardingIDs = rule.valueStr.Split(',');
			foreach (string onboardingID in onboardingIDs)
			{
				OnboardingManager.Instance.UnlockUI(onboardingID);
			}
        }
    }

    /// <summary>
    /// Executes the Popup named in valueStr with null arguments. An unknown name does nothing.
    /// </summary>
    public class ACTIVATE_POPUP : IAffectCallback
    {
        public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            Popup popup = RulesManager.Instance().GetByName<Popup>(rule.valueStr);
			if (popup != null)
			{
            	popup.Execute(null, null, null);
			}
        }
    }
    
    /// <summary>
    /// Passes valueStr as an event to the onboarding challenges, unless it is empty.
    /// </summary>
    public class OnboardingEvent : IAffectCallback
    {
    	public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
			if(!string.IsNullOrEmpty(rule.valueStr))
			{
				OnboardingManager.Instance.RunRuleEventOnChallenges(rule.valueStr);
			}
        }
    }
    
    /// <summary>
    /// Adds the character named in valueStr and makes it current. The session inventory is switched
    /// to the new current name, so that call must follow SwitchCurrentCharacter. It then generates
    /// store and armory items and unlocks the codex "&lt;name&gt;_codex", for example "scout_codex"
    /// for "scout".
    /// </summary>
    public class UnlockCharacter : IAffectCallback
    {
    	public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
			if(!string.IsNullOrEmpty(rule.valueStr))
			{
				PlayerData playerData = GameManager.Instance.SavedData.PersistentPlayerData;
				playerData.AddNewCharacter(rule.valueStr);
				playerData.SwitchCurrentCharacter(rule.valueStr);
				GameManager.Instance.SessionData.SwitchInventoryPlayer (playerData.currentCharacterName);
				playerData.GenerateStoreItems(rule.valueStr, SupplyCache.SupplyCacheType.mission);
				playerData.GenerateArmoryItems();
				OnboardingManager.Instance.UnlockCodex(rule.valueStr + "_codex");
			}
        }
    }
    
    /// <summary>
    /// Sets the session flag that sends the flow from results to character select.
    /// </summary>
    public class SetGoToCharacterSelectFromResults : IAffectCallback
    {
    	public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
			GameManager.Instance.SessionData.GoToCharaterScreenFromResultsScreen = true;
        }
    }

    /// <summary>
    /// Sets the target's "Slope" animation input from the last surface its character collider hit:
    /// -1 or 1 on a slope steeper than the global sliding angle, 0 otherwise. It needs a
    /// MovementController, an AnimationController and a recorded hit.
    /// </summary>
    public class UpdateCharacterGroundSlope : IAffectCallback
    {
        public void Execute(object source, object target, float value, RuleContext context, Rule rule)
        {
            GameObject character = target as GameObject;
            if (character != null)
            {
                MovementController movementController = character.GetComponent<MovementController>();
                AnimationController animationController = character.GetComponent<AnimationController>();
                if (movementController != null 
                    && animationController != null
                    && movementController.m_characterColliderLastHit != null)
                {
                    Vector3 surfaceNormal = movementController.m_characterColliderLastHit.normal;

                    GameTuningData globalTuningData = RulesManager.Instance().GetByName<GameTuningData>("GlobalTuningData");
                    float slopleAngleToSlideMax = globalTuningData.movementData.slidingBeginAngle;
                    float slopleAngleToSlideMin = -globalTuningData.movementData.slidingBeginAngle;

                    // The tuning angle is in degrees and is converted to radians for Mathf.Cos.
                    float cosMaxOfAminSlope = Mathf.Cos(slopleAngleToSlideMax / 180f * Mathf.PI);
                    float onSlopeAlignment = Vector3.Dot(surfaceNormal, Vector3.up);
                    float slopeSideSiding = Vector3.Dot(Vector3.right, surfaceNormal);
                   
                    // A normal leans further from vertical than the threshold when its dot product
                    // with up is below the threshold's cosine. Example: at 30 degrees the cosine
                    // is about 0.866. A 45-degree slope gives about 0.707, so it counts as steep.
                    if (onSlopeAlignment < cosMaxOfAminSlope)
                    {
                        // The sign of the normal's x picks the side. A steep normal with x exactly
                        // 0 gives 1.
                        if (slopeSideSiding < 0)
                        {
                            animationController.ForceInput<float>("Slope", -1);
                        }
                        else
                        {
                            animationController.ForceInput<float>("Slope", 1);
                        }
                    }
                    else
                    {
                        animationController.ForceInput<float>("Slope", 0);    
                    }
                }
            }
        }
    }

	/// <summary>
	/// Maps valueStr through boostLookup to a boost name and adds affectValue, truncated, to that
	/// boost in the saved player data. No cap is applied here. A key that is missing or maps to an
	/// empty name is reported through the callbacks' Error, and nothing is granted.
	/// </summary>
	public class GrantBoostIgnoreLimits : IAffectCallback
    {
        public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            string boostName = string.Empty;
            RulesSystemCallbacks.boostLookup.TryGetValue(rule.valueStr, out boostName);
            if ( string.IsNullOrEmpty(boostName) )
            {
                RulesManager.Instance().callbacks.Error("GrantBoost Affect got passed in a bad boost: " + rule.valueStr);
                return;
            }
            GameManager.Instance.SavedData.PersistentPlayerData.boosts[boostName] += (int)rule.affectValue;
        }
    }
    /// <summary>
    /// Loads the effect named in valueStr from "VFX/env/" and attaches it to the gameplay camera. A
    /// name that is not found does nothing.
    /// </summary>
    public class CameraVFX : IAffectCallback
    {
    	public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
			UnityEngine.Object vfxPrefab = AssetManager.Instance.GetAsset(rule.valueStr, "VFX/env/");
			if ( vfxPrefab != null )
			{
				GameObject vfxInstance = UnityEngine.Object.Instantiate(vfxPrefab) as GameObject;
				vfxInstance.transform.parent = LevelManager.Instance.GameplayCamera.gameObject.transform;
				// Setting parent keeps the effect's world position, so the local position is
				// zeroed afterwards to centre it on the camera.
				vfxInstance.transform.localPosition = new Vector3(0,0,0);
			}
        }
    }

    /// <summary>
    /// Raises the target's level by value truncated, if it has a CombatData.
    /// </summary>
    public class LevelUp : IAffectCallback
    {
        public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            CombatData attackee = (target as GameObject).GetComponent<CombatData>();
            if (attackee != null)
            {
                attackee.LevelUp((int)value);
            }
        }
    }

    /// <summary>
    /// Asks the target's MovementController to reverse its direction. ReverseDirection, by
    /// contrast, only flips the transform.
    /// </summary>
    public class ReverseMovement : IAffectCallback
    {
        public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            GameObject s = target as GameObject;
            if (s != null)
            {
                MovementController mc = s.GetComponent<MovementController>();
                if (mc != null)
                {
                    mc.ReverseDirection();
                }
            }
        }
    }

    public class EndArenaCamera : IAffectCallback
    {
		public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
		{
			// Only a current camera policy of type FIXED is left. The previous policy is restored
			// with the current policy's target.
			if(LevelManager.Exists 
    			&& LevelManager.Instance.GameplayCamera.GetCurrentCameraPolicy().CameraPolicy.policyType == Rules.CameraPolicyType.FIXED)
			{
				LevelManager.Instance.GameplayCamera.SwitchToPreviousCameraPolicy( LevelManager.Instance.GameplayCamera.GetCurrentCameraPolicy().Target);
			}
		}
    }

    /// <summary>
    /// Switches the gameplay camera to the policy named in valueStr, aimed at the main player.
    /// Nothing happens outside a level or for an unknown name.
    /// </summary>
    public class CameraTransition : IAffectCallback
    {
		public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
		{
            if (LevelManager.Exists)
            {
                Rules.CameraPolicy newCamera = RulesManager.Instance().GetByName<Rules.CameraPolicy>(rule.valueStr);
                if (newCamera != null)
                {
                    CameraController cam = LevelManager.Instance.GameplayCamera;
			        cam.SwitchToCameraPolicy(newCamera, LevelManager.Instance.MainPlayer, true);
                }
			}
		}
    }
    /// <summary>
    /// Deactivates the target's child whose name is in valueStr, if it is found.
    /// </summary>
    public class DisableChildObject : IAffectCallback
    {
        public void Execute (object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            GameObject t = target as GameObject;

            if (t != null)
            {
                GameObject childObject = GameObjectHelpers.FindChildWithName(t, rule.valueStr);
                if (childObject != null)
                {
                    childObject.SetActive(false);
                }
            }
        }
    }

	/// <summary>
	/// Adds the status named in valueStr to the main player, with the player as both source and
	/// target. The rule's own source and target are not used.
	/// </summary>
	public class ApplyStatusToMainPlayer : IAffectCallback
	{
		public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
		{
            Rules.Status tempStatus = Rules.RulesManager.Instance().GetByName<Rules.Status>(rule.valueStr);
            if (tempStatus != null)
            {
                GameObject mainPlayer = LevelManager.Instance.MainPlayer;
                if (mainPlayer != null)
                {
                    Rules.RulesMixin mainPlayerMixin = Rules.RulesManager.Instance().callbacks.GetRulesMixin(mainPlayer);
                    if (mainPlayerMixin != null)
                    {
                        mainPlayerMixin.AddStatus(tempStatus, mainPlayer, mainPlayer);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rolls a loot table and adds each resulting item to the session's wargear rewards. The table
    /// is the one named in valueStr, or the target's lootOnDeath when valueStr is empty. The main
    /// player receives the roll inside a level, and the session's inventory player object receives
    /// it outside one. The level used for rolling and for item levels comes from the target.
    /// </summary>
    public class DropLootForPlayer : IAffectCallback
    {
        public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            Loot loot;
            if (!string.IsNullOrEmpty(rule.valueStr))
            {
                loot = RulesManager.Instance().GetByName<Loot>(rule.valueStr);
            }
            else
            {
                loot = RulesSystemCallbacks.GetObject(target as GameObject).lootOnDeath;
            }

            GameObject mainPlayer;

            if (LevelManager.Exists)
            {
                mainPlayer = LevelManager.Instance.MainPlayer;
            }
            else
            {
                mainPlayer = GameManager.Instance.SessionData.InventoryPlayerObject;
            }

            int level = RulesManager.Instance().callbacks.GetLevel(target);
            List<string> items = loot.Execute(level, mainPlayer, null, 0);

            for (int i = 0, end = items.Count; i < end; i++)
            {
                Rules.Wargear itemDef = RulesManager.Instance().GetByName<Rules.Wargear>(items[i]);
                int newItemLevel = GameLogicFunctions.GenerateItemLevel(level);
                // The item's maximum level depends on its rolled level and its rarity.
                int newItemMaxLevel = GameLogicFunctions.GenerateItemMaxLevel(level, newItemLevel, itemDef.rarity);
				int newitemCanUpgrade = 0;

                // The store item starts with upgrade flag 0, and its rolled level is passed twice.
                GameManager.Instance.SessionData.wargearRewards.Add(new PlayerData.StoreItem(items[i], newItemLevel, newItemLevel, newItemMaxLevel, 0, newitemCanUpgrade));

                if (LevelManager.Exists)
                {
                    // Rarity is used one-based here: rarity 1 reads colour entry 0.
                    Color color = GameManager.Instance.SessionData.rarityColors.nameColorEntries[itemDef.rarity - 1].color;
                    Vector3 screenLoc = WorldObjectHelpers.ConvertWorldPosToUIPos(LevelManager.Instance.MainPlayer.transform.position);
                    // Inside a level, the item's localized name pops up over the player's screen
                    // position in its rarity colour, with 1.25 as the kicker's second argument.
                    TextKickerGroup.Instance.AddKicker(screenLoc, 1.25f, TalviNia.LocManager.Instance.GetLocString(itemDef.locName.id), color, null);
                }
            }
        }
    }

    /// <summary>
    /// Adds value, truncated, to the main player's currency gained this level. It does nothing
    /// outside a level.
    /// </summary>
    public class GrantPlayerSilver : IAffectCallback
    {
        public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
        {
            if (LevelManager.Exists)
            {
                GameplayStatTracker stats = LevelManager.Instance.MainPlayer.GetComponent<GameplayStatTracker>();
                stats.LevelGainedCurrency += (int)value;
            }
        }
    }

  	/// <summary>
  	/// Scales the target through its CombatData, passing the rule's radius together with value.
  	/// </summary>
  	public class ScaleObject : IAffectCallback
	{
		public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
		{
			GameObject t = target as GameObject;

			if (t != null)
			{
				CombatData cd = t.GetComponent<CombatData>();
				if (cd != null)
				{
					cd.Scale(rule.radius, value);
				}
			}
		}
	}

	/// <summary>
	/// Reverts the target's scaling, passing value.
	/// </summary>
	public class ScaleObjectRevert : IAffectCallback
	{
		public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
		{
			GameObject t = target as GameObject;

			if (t != null)
			{
				CombatData cd = t.GetComponent<CombatData>();
				if (cd != null)
				{
					cd.ScaleRevert(value);
				}
			}
		}
	}

	/// <summary>
	/// Moves the source onto the target's position. The target itself does not move, and nothing
	/// happens if either one is not a GameObject.
	/// </summary>
	public class Teleport : IAffectCallback
	{
		public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
		{
			GameObject s = source as GameObject;
            GameObject t = target as GameObject;

			if (t != null && s != null)
			{
				Transform transformTarget = s.transform;
				Transform movedTransform = t.transform;

				transformTarget.position = movedTransform.position;
			}
		}
	}

	/// <summary>
	/// Moves the target to its creator's position and then raises the "spawn" event on the target's
	/// rules mixin, with the target as both arguments. Nothing happens when there is no creator
	/// GameObject.
	/// </summary>
	public class TeleportToCreator : IAffectCallback
	{
		public void Execute(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
		{
            GameObject t = target as GameObject;

			GameObject creator = RulesManager.Instance().callbacks.GetCreator(target) as GameObject;
			if(creator != null)
			{
				Transform transformTarget = creator.transform;
				Transform movedTransform = t.transform;

				movedTransform.position = transformTarget.position;
			
				CombatData combat = t.GetComponent<CombatData>();

				if(combat != null)
				{
					combat.rulesMixin.OnEvent("spawn", target, target);
				}
			}
		}
	}
}
