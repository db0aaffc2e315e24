/*
 * Receives animation callbacks, which are private methods taking no argument or one string, and
 * forwards them to the RulesHandle and AnimationController on the grandparent object. Most methods
 * send a fixed event name through CallRuleEvent. CallRuleEvent first lets AnimationController run
 * any rules registered for that event, and fires the general rules event only when none ran. The
 * AnimVar methods set animator parameters through ForceInput, which holds them until an animator
 * exists.
 */
using UnityEngine;

public class MechAnimEvents : MonoBehaviour
{

    private GameObject m_go;
    private RulesHandle m_rulesHandle;
    private AnimationController m_ac;

    public void Start()
    {
        // Both components are looked up on the grandparent. Either may stay null, and each later
        // call then does nothing.
        m_go = gameObject.transform.parent.parent.gameObject;
        if (m_go != null)
        {
            m_rulesHandle = m_go.GetComponent<RulesHandle>();

            m_ac = m_go.GetComponent<AnimationController>();
        }
    }

    private void CallRuleEvent(string name)
    {
        if (m_rulesHandle != null && m_ac != null)
        {
            // This returns true only if rules were registered for the name and a RulesHandle was
            // found; those rules are then removed. For example, the first "onDamage" after a
            // registration runs the registered list, and a second "onDamage" falls through to
            // FireEvent.
            if (!m_ac.TriggerRegisteredRulesCallback(name))
            {
                m_rulesHandle.FireEvent(name, m_go, m_go);
            }
        }
    }

    /// <summary>
    /// The string argument is ignored; only the fixed name is sent.
    /// </summary>
    private void vfx_generic(string param)
    {
        CallRuleEvent("vfx_generic");
    }

    private void OnLeftFootGrounded()
    {
        CallRuleEvent("onLeftFootGrounded");
    }

    private void OnSliding()
    {
        CallRuleEvent("onSliding");
    }

    private void OnRightFootGrounded()
    {
        CallRuleEvent("onRightFootGrounded");
    }

    private void OnJumpLanding()
    {
        CallRuleEvent("onJumpLanding");
    }

    private void OnJumpStart()
    {
        CallRuleEvent("onJumpStart");
    }

    private void OnRangedFire()
    {
        CallRuleEvent("onRangedFire");
    }

    private void OnRangedBackFire()
    {
        CallRuleEvent("onRangedBackFire");
    }

    private void OnRangedSecondaryFire()
    {
        CallRuleEvent("onRangedSecondaryFire");
    }

    private void OnDamage()
    {
        CallRuleEvent("onDamage");
    }

    /// <summary>
    /// Event names are the literal strings written here and are not derived from method names; this
    /// one sends "comboDamage".
    /// </summary>
    private void OnComboDamage()
    {
        CallRuleEvent("comboDamage");
    }

    private void OnProjectile()
    {
        CallRuleEvent("onProjectile");
    }

    private void OnMeleeFire()
    {
        CallRuleEvent("onMeleeFire");
    }

    private void OffMeleeFire()
    {
        CallRuleEvent("offMeleeFire");
    }

    private void OffHitReaction()
    {
        CallRuleEvent("offHitReaction");
    }

    private void OffReaction()
    {
        CallRuleEvent("offReaction");
    }

    private void OffSecondary()
    {
        CallRuleEvent("offSecondary");
    }

    private void OnImpact()
    {
        CallRuleEvent("onImpact");
    }

    private void OnWeaponCharging()
    {
        CallRuleEvent("onWeaponCharging");
    }

    private void GrenadeOffHand()
    {
        CallRuleEvent("grenadeOffHand");
    }

    private void Grunt()
    {
        CallRuleEvent("grunt");
    }

    private void WeaponFree()
    {
        CallRuleEvent("weaponFree");
    }

    private void VFX_DeathSpray()
    {
        CallRuleEvent("vfx_deathSpray");
    }

    private void VFX_BloodPool()
    {
        CallRuleEvent("vfx_bloodPool");
    }


    /// <summary>
    /// The string goes straight to RulesHandle.TriggerRule, bypassing AnimationController's
    /// registered callbacks.
    /// </summary>
    private void TriggerRule(string param)
    {
        if(m_rulesHandle != null)
		{
        	m_rulesHandle.TriggerRule(param);
		}
    }

    private void AnimVarOn(string param)
    {
        if(m_ac != null)
		{
			// If no animator is found, the value is stored by parameter name. A later call for the
			// same name overwrites it, and Update applies it once an animator appears.
			m_ac.ForceInput<bool>(param, true);
		}
    }

    private void AnimVarOff(string param)
    {
        if(m_ac != null)
		{
        	m_ac.ForceInput<bool>(param, false);
		}
    }

    /// <summary>
    /// Sets a float parameter to 1. AnimVarZero sets it to 0 the same way.
    /// </summary>
    private void AnimVarOne(string param)
    {
        if(m_ac != null)
		{
        	m_ac.ForceInput<float>(param, 1.0f);
		}
    }

    private void AnimVarZero(string param)
    {
        if(m_ac != null)
		{
        	m_ac.ForceInput<float>(param, 0.0f);
		}
    }
}
