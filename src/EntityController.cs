using System.Collections;
using UnityEngine;

/// <summary>
/// Event hub of an entity: its parts subscribe to these hooks and raise them. Every hook starts
/// with an empty handler, so raising one nobody listens to does nothing.
/// </summary>
public class EntityController : MonoBehaviour
{
    public delegate void EntityEventHandler(Hashtable data);

    // Lifecycle
    public EntityEventHandler OnInitialize = delegate { };
    public EntityEventHandler OnReuse = delegate { };
    public EntityEventHandler OnRecycle = delegate { };
    public EntityEventHandler OnEquipmentLoad = delegate { };
    public EntityEventHandler OnPlayerSpawned = delegate { };

    // Combat
    public EntityEventHandler OnMeleeAttack = delegate { };
    public EntityEventHandler OnMeleeSecondaryAttack = delegate { };
    public EntityEventHandler OnRangedAttack = delegate { };
    public EntityEventHandler OnRangedSecondaryAttack = delegate { };
    public EntityEventHandler OnRangedSelectedAttack = delegate { };
    public EntityEventHandler OnWeaponCharge = delegate { };
    public EntityEventHandler OnWeaponChargeClear = delegate { };
    public EntityEventHandler OnDeath = delegate { };
    public EntityEventHandler OnHeal = delegate { };
    public EntityEventHandler OnLevelUp = delegate { };
    public EntityEventHandler OnExpEarned = delegate { };

    // Collision
    public EntityEventHandler OnEnterCollision = delegate { };
    public EntityEventHandler OnStayCollision = delegate { };
    public EntityEventHandler OnExitCollision = delegate { };

    // Movement
    public EntityEventHandler OnMoveUp = delegate { };
    public EntityEventHandler OnMoveDown = delegate { };
    public EntityEventHandler OnHover = delegate { };
    public EntityEventHandler OnGrounded = delegate { };
    public EntityEventHandler OnFalling = delegate { };
    public EntityEventHandler OnHitCeiling = delegate { };

    /// <summary>
    /// Raises one of the hooks above with the given data.
    /// </summary>
    public void OnEvent(EntityEventHandler handler, Hashtable data)
    {
        if (handler != null)
        {
            handler(data);
        }
    }
}
