/*
 * Subscribes to the EntityController on the same GameObject and turns its Hashtable-based combat
 * and movement callbacks into named rule events sent through RulesMixin.OnEvent or OnEventArg.
 * Movement handlers pass this object as both self and selected. Attack and charge handlers read a
 * target from the data table, and most fall back to this object when none is given. Ranged
 * handlers also compute a signed shot angle. The collision handler decides whether a hit raises an
 * impact event and how much penetration it uses up.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Handles the routing of game events through the Rules System so 
/// rule actions can be executed in response to events during the game.
/// </summary>
public class RulesGameEvents : GameRulesHandle 
{

	/// <summary>
	/// Subscriptions are made only when an EntityController is present. Without one, none of the
	/// Hashtable handlers below are wired, while the handlers that take self and selected are not
	/// subscribed here at all.
	/// </summary>
	public void Start()
	{
		EntityController combat = gameObject.GetComponent<EntityController>();

		if( combat != null )
		{
			combat.OnRangedAttack += OnRangedAttack;
			combat.OnRangedSecondaryAttack += OnRangedSecondaryAttack;
			combat.OnRangedSelectedAttack += OnRangedSelectedAttack;
			combat.OnMeleeAttack += OnMeleeAttack;
			combat.OnMeleeSecondaryAttack += OnMeleeSecondaryAttack;
			combat.OnEnterCollision += OnEnterCollision;
			combat.OnWeaponCharge += OnWeaponCharge;
			combat.OnWeaponChargeClear += OnWeaponChargeClear;
			combat.OnMoveUp += OnMoveUp;
			combat.OnHover += OnHover;
			combat.OnGrounded += OnGrounded;
			combat.OnFalling += OnFall;
		}
	}

	public void OnLevelUp(GameObject self, GameObject selected)
	{
		RulesMixin.OnEvent("level_up", self, selected, null);
	}

	/// <summary>
	/// Called when a ranged attack request goes to a specified target.
	/// </summary>
	/// <param name="self">The "self" object of the event.</param>
	/// <param name="selected">The "selected" object of the event.</param>
	/// <param name="shotAngle">The angle projectile is intended to shoot at.</param>
	public void OnRangedAttackTarget(GameObject self, GameObject selected, float shotAngle)
	{
		// The angle travels as the SHOT_ANGLE argument of the rule event.
		RulesMixin.OnEventArg("ranged_attack_target", self, selected, "SHOT_ANGLE", shotAngle);
	}

	public void OnHover(Hashtable ht)
	{
		// The Hashtable payload is ignored, and this object stands in for both self and selected.
		RulesMixin.OnEvent("hover", gameObject, gameObject, null);
	}

	public void OnHitCeiling(GameObject self, GameObject selected)
	{
		RulesMixin.OnEvent("hit_ceiling", self, selected, null);
	}
	
	public void OnFall(Hashtable ht)
	{
		RulesMixin.OnEvent("fall", gameObject, gameObject, null);
	}
	
	public void OnGrounded(Hashtable ht)
	{
		RulesMixin.OnEvent("grounded", gameObject, gameObject, null);
	}

	public void OnMoveUp(Hashtable ht)
	{
		RulesMixin.OnEvent("move_up", gameObject, gameObject, null);
	}

	public void OnMoveDown(GameObject self, GameObject selected)
	{
		RulesMixin.OnEvent("move_down", self, selected, null);
	}

	public void OnMeleeSecondaryAttack(Hashtable ht)
	{
		RulesMixin.OnEvent("melee_secondary_attack", gameObject, gameObject, null);
	}

	private void OnEnterCollision(Hashtable data)
	{
		// The handler expects a CollisionMessageData stored under the collision message key.
		CollisionMessenger.CollisionMessageData collisionMessageData = data[EntityEventData.ENTITY_DATA_COLLISION_MESSAGE] as CollisionMessenger.CollisionMessageData;
		// Colliders without CombatData count as alive, so ground and scenery still reach the
		// checks below.
		bool itemAlive = true;
		CombatData itemCombatData = collisionMessageData.collider.GetComponent<CombatData>();
		CombatData combatData = gameObject.GetComponent<CombatData>();
		// check if projectile hits anything
		if(itemCombatData != null)
		{
			itemAlive = itemCombatData.IsAlive;
		}
		if( combatData != null && itemAlive)
		{
			if( itemCombatData != null )
			{
				Rules.RelationshipType relationship = combatData.GetRelationship( itemCombatData );
				// An impact is raised only when the relationship's name is listed in this object's
				// collisionRelationships. For a target without the "live" status tag, penetration
				// is still consumed but no impact event fires.
				if( combatData.objectDescription.ObjectDefinitionReference.collisionRelationships.Contains( relationship.ToString() ) )
				{
					RulesMixin.OnEvent( "impact", gameObject, collisionMessageData.collider, null );
					combatData.InvokePenetration( null );

					if( combatData.rulesMixin.GetModifier( Rules.ModifierType.MultiHitPenetration ) > 0 )
					{
						// The loop ends only when the target dies or the sum falls below zero, so
						// each pass must change one of them. The modifier is truncated by the int
						// cast, so 0.9 adds 0. For example, m_penetration 1 with modifier 0 gives
						// 1 > -1, and another impact follows.
						while( itemCombatData.IsAlive && combatData.m_penetration + (int) ( combatData.rulesMixin.GetModifier( Rules.ModifierType.ProjectilePenetration ) ) > -1 )
						{
							RulesMixin.OnEvent( "impact", gameObject, collisionMessageData.collider, null );
							combatData.InvokePenetration( null );
						}
					}
				}
				else if( !itemCombatData.rulesMixin.HasStatusWithTag("live") )
				{
					combatData.InvokePenetration( null );
				}
			}
			else if( collisionMessageData.collider.gameObject.layer == LayerMask.NameToLayer( "Ground" ) )
			{
				RulesMixin.OnEvent( "groundImpact", gameObject, gameObject, null );
				combatData.InvokePenetration( null );
			}
		}


	}

	public void OnMeleeAttack( Hashtable data )
	{
		GameObject target = null;
		if( data != null )
		{
			target = (GameObject)data[EntityEventData.ENTITY_DATA_TARGET];
		}
		RulesMixin.OnEvent( "melee_attack_request", gameObject, target, null );
	}

	public void OnRangedAttack( Hashtable data )
	{
		GameObject target = null;
		if( data != null )
		{
			target = (GameObject)data[EntityEventData.ENTITY_DATA_TARGET];
		}

		float angle = 0;
		if( target != null )
		{
			// Vector3.Angle is unsigned (0 to 180), so the sign comes from the z of the cross
			// product. With forward (1,0,0), a target at (0,1,0) gives z = 1 and +90, while a
			// target at (0,-1,0) gives -90.
			Vector3 targetVec = target.transform.position - transform.position;
			angle = Vector3.Angle( transform.forward, targetVec );
			Vector3 cross = Vector3.Cross( transform.forward, targetVec );

			if( cross.z < 0 )
			{
				angle = -angle;
			}
		}
		else if(data != null)
		{
			// With no target, a preset angle is used. The stored value must be a boxed float to
			// unbox, and a missing entry gives 0.
			object angleValue = data[EntityEventData.ENTITY_DATA_ANGLE];
			angle = angleValue != null ? (float) angleValue : 0;
		}
		if(target == null)
		{
			target = gameObject;
		}

		// Cutoff distances come from the first registered GameTuningData, so an empty list throws
		// here.
		List<Rules.GameTuningData> list = Rules.RulesManager.Instance().GetAllOfType<Rules.GameTuningData>();
		float forwardAttackCutOffDist = list[0].rangedAttackData.forwardAttackCutOffDistance;
		float rearAttackCutOffDist = list[0].rangedAttackData.rearAttackCutOffDistance;
		// Outside a chase level, or when no LevelManager exists, a ranged request carries the
		// angle. In a chase level a back attack is raised instead, with this object as target and
		// no angle.
		if(!LevelManager.Exists ||
		   !LevelManager.Instance.IsChaseLevel)
		{
			RulesMixin.OnEventArg( "ranged_attack_request", gameObject, target, "SHOT_ANGLE", angle );
		}
		else 
		{
			RulesMixin.OnEvent( "back_attack_request", gameObject, gameObject, null);
		}
	}

	private void OnRangedSecondaryAttack( Hashtable data )
	{
		GameObject target = null;
		if( data != null )
		{
			target = (GameObject)data[EntityEventData.ENTITY_DATA_TARGET];
		}
		float angle = 0;
		if( target != null )
		{
			Vector3 targetVec = target.transform.position - transform.position;
			angle = Vector3.Angle( transform.forward, targetVec );
			Vector3 cross = Vector3.Cross( transform.forward, targetVec );

			if( cross.z < 0 )
			{
				angle = -angle;
			}
		}
		else if(data != null)
		{
			object angleValue = data[EntityEventData.ENTITY_DATA_ANGLE];
			angle = angleValue != null ? (float) angleValue : 0;
		}
		if(target == null)
		{
			target = gameObject;
		}
		// Uses the same target and angle derivation as OnRangedAttack, but always raises the same
		// event regardless of level type.
		RulesMixin.OnEventArg( "ranged_secondary_attack", gameObject, target, "SHOT_ANGLE", angle );
	}
	
	private void OnWeaponCharge( Hashtable data )
	{
		GameObject target = null;
		if( data != null )
		{
			target = (GameObject)data[EntityEventData.ENTITY_DATA_TARGET];
		}
		if(target == null)
		{
			target = gameObject;
		}
		bool isRangeWeapon = false;
		// Without the "RangeWeaponCharge" flag, the charge is treated as melee. When the flag is
		// present, it must hold a boxed bool.
		if((data != null) && (data.ContainsKey("RangeWeaponCharge")))
		{
			isRangeWeapon = (bool)data["RangeWeaponCharge"];
		}

		if(isRangeWeapon)
		{
			RulesMixin.OnEvent( "rangeWeaponCharge", gameObject, target, null );
		}
		else
		{
			RulesMixin.OnEvent( "meleeWeaponCharge", gameObject, target, null );
		}
	}

	private void OnWeaponChargeClear( Hashtable data )
	{
		GameObject target = null;
		if( data != null )
		{
			target = (GameObject)data[EntityEventData.ENTITY_DATA_TARGET];
		}
		if(target == null)
		{
			target = gameObject;
		}
		// This object becomes the target when no target is supplied.
		RulesMixin.OnEvent( "weapon_charge_clear", gameObject, target, null );



	}

	private void OnRangedSelectedAttack( Hashtable data )
	{
		GameObject target = null;
		if( data != null )
		{
			target = (GameObject)data[EntityEventData.ENTITY_DATA_TARGET];
		}
		
		// Unlike the other ranged handlers, there is no fallback here, so data must carry a
		// non-null target or this line throws.
		Vector3 targetVec = target.transform.position - transform.position;
		float angle = Vector3.Angle( transform.forward, targetVec );
		Vector3 cross = Vector3.Cross( transform.forward, targetVec );
		
		if( cross.z < 0 )
		{
			angle = -angle;
		}

		RulesMixin.OnEventArg( "ranged_attack_target", gameObject, target, "SHOT_ANGLE", angle );
	}
}
