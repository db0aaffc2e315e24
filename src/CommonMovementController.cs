/*
 * Keeps one movement behaviour per type, created by reflection when the entity is initialized, and
 * switches between them by leaving the current behaviour before entering the next. Each frame,
 * Update casts a ray along gravity for ground and one against gravity for a ceiling on the Ground
 * layer, and tells the entity controller only when the state changes. For objects in the level's
 * player list, it also checks event nodes by distance travelled. Reuse reloads speed and distance
 * limits from the object definition and clears per-life state. Recycle exits the current behaviour
 * and cleans up every behaviour, so those instances survive pooling. Move applies a velocity for
 * one frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rules;

/// <summary>
/// Base of every character mover: keeps the movement behaviours by type, switches between them,
/// moves the character by the current behaviour's velocity and tracks ground, ceiling, lane and
/// distance travelled.
/// </summary>
public class CommonMovementController : EntityComponent
{
    /// <summary>
    /// Rules event raised on each event node this character reaches along the track.
    /// </summary>
    public const string EVENT_NODE_REACHED = "event_node_reached";

    public float m_gravity = 30.0f;
    /// <summary>
    /// Direction the ground ray points; the ceiling ray goes the opposite way, so changing this
    /// flips both checks.
    /// </summary>
    public Vector3 m_gravityDirection = Vector3.down;
    public float m_constantForwardSpeed = 0.0f;
    public float m_accelerationFactor = 1.0f;
    public int m_raycastIntervals = 3;

    public CommonSceneNode m_sceneNode = null;
    public int m_currentLaneID = 0;

    public ControllerColliderHit m_characterColliderLastHit = null;
    public Vector3 m_lastCollisionNormal = Vector3.up;
    /// <summary>
    /// Hit point of the latest ground ray, or null when it found nothing within reach.
    /// </summary>
    public Vector3? m_groundCast = null;

    protected Dictionary<Type, MovementBehaviour> m_movementBehavioursByType = new Dictionary<Type, MovementBehaviour>();
    protected MovementBehaviour m_currentMovementBehaviour = null;

    protected bool m_isGrounded = false;
    protected UnityEngine.Collider m_groundCollider = null;
    protected PlatformCollider m_platformCollider = null;
    protected Vector3? m_ceilingCast = null;
    protected bool m_hitCeiling = false;
    protected int m_ceilingRaycastIntervalCounter = 0;

    protected Vector3 m_lastPosition = Vector3.zero;
    protected Vector3 m_originPosition = Vector3.zero;
    protected Vector3 m_desiredPosition = Vector3.zero;
    /// <summary>
    /// Squared, so it can be compared with squared distances without a square root.
    /// </summary>
    protected float m_maxDistanceSqr = float.PositiveInfinity;
    protected float m_totalDistanceTravelled = 0.0f;

    private CharacterController m_body = null;
    private SpeedModel m_speedModel = null;
    /// <summary>
    /// Where the level's event node search resumes next frame; reuse sets it back to 0.
    /// </summary>
    private int m_eventNodeSearchIndex = 0;

    public bool IsGrounded
    {
        get { return m_isGrounded; }
    }

    public float TotalDistanceTravelled
    {
        get { return m_totalDistanceTravelled; }
        set { m_totalDistanceTravelled = value; }
    }

    public SpeedModel SpeedModel
    {
        get
        {
            // Cached on first success; while the object has no SpeedModel, each get searches again
            // and returns null.
            if (m_speedModel == null) { m_speedModel = GetComponent<SpeedModel>(); }
            return m_speedModel;
        }
    }

    #region Entity Events

    protected override void entityEvent_OnInitialize(Hashtable data)
    {
        base.entityEvent_OnInitialize(data);

        // Behaviours marked with [MovementBehaviour] are available on every controller.
        foreach (Type type in typeof(MovementBehaviour).Assembly.GetTypes())
        {
            // Only concrete subclasses that carry the attribute themselves are made, one instance
            // per type, and each needs a parameterless constructor for CreateInstance.
            if (!type.IsAbstract && type.IsSubclassOf(typeof(MovementBehaviour))
                && type.IsDefined(typeof(MovementBehaviourAttribute), false)
                && !m_movementBehavioursByType.ContainsKey(type))
            {
                m_movementBehavioursByType.Add(type, (MovementBehaviour)Activator.CreateInstance(type));
            }
        }
    }

    protected override void entityEvent_OnReuse(Hashtable data)
    {
        base.entityEvent_OnReuse(data);

        // Values come from the object definition each time the object comes back from the pool.
        m_constantForwardSpeed = m_objectDefinition.speed;
        // A maxDistance of 10 stores 100; zero or less means no limit.
        m_maxDistanceSqr = m_objectDefinition.maxDistance > 0.0f ? m_objectDefinition.maxDistance * m_objectDefinition.maxDistance : float.PositiveInfinity;
        m_originPosition = Vector3.zero;
        m_desiredPosition = Vector3.zero;
        m_lastPosition = Vector3.zero;
        m_isGrounded = false;
        m_hitCeiling = false;
        m_groundCast = null;
        m_ceilingCast = null;
        m_characterColliderLastHit = null;
        m_eventNodeSearchIndex = 0;
    }

    protected override void entityEvent_OnRecycle(Hashtable data)
    {
        base.entityEvent_OnRecycle(data);

        // The current behaviour exits first so it can undo its own setup; then every registered
        // behaviour is cleaned up, current or not.
        if (m_currentMovementBehaviour != null)
        {
            m_currentMovementBehaviour.OnExitBehaviour();
            m_currentMovementBehaviour = null;
        }

        foreach (MovementBehaviour behaviour in m_movementBehavioursByType.Values)
        {
            behaviour.CleanUp();
        }

        m_sceneNode = null;
    }

    #endregion

    #region Behaviours

    public T GetMovementBehaviour<T>() where T : MovementBehaviour
    {
        MovementBehaviour behaviour;
        // The lookup is by exact type, and an unregistered type leaves null instead of throwing.
        m_movementBehavioursByType.TryGetValue(typeof(T), out behaviour);
        return behaviour as T;
    }

    /// <summary>
    /// Switches to the behaviour of type T; does nothing while it is already the current one.
    /// </summary>
    public void SetMovementBehaviour<T>() where T : MovementBehaviour
    {
        // Exact type comparison only, so a current subclass of T does not count as already set.
        if (m_currentMovementBehaviour != null && m_currentMovementBehaviour.GetType() == typeof(T))
        {
            return;
        }

        // If T is not registered this passes null, which exits the current behaviour and leaves
        // none active.
        SetMovementBehaviour(GetMovementBehaviour<T>());
    }

    /// <summary>
    /// Leaves the current behaviour and enters the given one, even when it is the same.
    /// </summary>
    public void SetMovementBehaviour(MovementBehaviour behaviour)
    {
        if (m_currentMovementBehaviour != null)
        {
            m_currentMovementBehaviour.OnExitBehaviour();
        }

        m_currentMovementBehaviour = behaviour;

        if (m_currentMovementBehaviour != null)
        {
            m_currentMovementBehaviour.OnEnterBehaviour(this);
        }
    }

    public bool IsCurrentMovementBehaviour<T>() where T : MovementBehaviour
    {
        // Unlike the check in SetMovementBehaviour<T>, this also matches subclasses of T, and is
        // false when no behaviour is set.
        return m_currentMovementBehaviour is T;
    }

    #endregion

    /// <summary>
    /// Forward speed from the definition, the Speed and SpeedPercent modifiers and the
    /// acceleration factor. A SpeedPercent of 0 means no percent status applies.
    /// </summary>
    public static float GetForwardSpeed(CommonMovementController controller)
    {
        // Example: speed 10, Speed modifier +2 and SpeedPercent 150 give (10 + 2) × 1.5 = 18, then
        // times the acceleration factor.
        float speed = controller.m_constantForwardSpeed;

        RulesMixin mixin = RulesManager.GetRulesMixin(controller.gameObject);
        if (mixin != null)
        {
            speed += mixin.GetModifier(ModifierType.Speed);
            float percent = mixin.GetModifier(ModifierType.SpeedPercent);
            // Only an exact 0 skips the scaling; 50 halves the speed.
            if (percent != 0.0f)
            {
                speed *= percent * 0.01f;
            }
        }

        return speed * controller.m_accelerationFactor;
    }

    public virtual void Update()
    {
        GroundRaycastUpdate();
        CeilingRaycastUpdate();
        EventNodeUpdate();
    }

    /// <summary>
    /// Moves by velocity for this frame, through the CharacterController when there is one.
    /// </summary>
    protected void Move(Vector3 velocity)
    {
        if (m_body == null)
        {
            m_body = GetComponent<CharacterController>();
        }

        if (m_body != null && m_body.enabled)
        {
            // CharacterController.Move takes a displacement, so velocity is scaled by frame time;
            // the fallback moves the transform with no collision.
            m_body.Move(velocity * Time.deltaTime);
        }
        else
        {
            transform.position += velocity * Time.deltaTime;
        }
    }

    public void OnControllerColliderHit(ControllerColliderHit hit)
    {
        m_characterColliderLastHit = hit;
        m_lastCollisionNormal = hit.normal;
    }

    protected virtual void GroundRaycastUpdate()
    {
        int layerMask = 1 << LayerMask.NameToLayer("Ground");
        // The ray starts half a unit against gravity and reaches 0.6, so it finds ground up to
        // about 0.1 past the position.
        Vector3 offset = -m_gravityDirection * 0.5f;

        RaycastHit hit;
        bool grounded = Physics.Raycast(transform.position + offset, m_gravityDirection, out hit, 0.6f, layerMask);
        m_groundCast = grounded ? hit.point : (Vector3?)null;

        // OnGrounded and OnFalling fire only on a change of state, not on every frame.
        if (grounded && !m_isGrounded)
        {
            m_entityController.OnGrounded(null);
        }
        else if (!grounded && m_isGrounded)
        {
            m_entityController.OnFalling(null);
        }

        m_isGrounded = grounded;
    }

    protected virtual void CeilingRaycastUpdate()
    {
        int layerMask = 1 << LayerMask.NameToLayer("Ground");

        RaycastHit hit;
        // Casts up to 3 units against gravity from the position itself.
        if (Physics.Raycast(transform.position, -m_gravityDirection, out hit, 3.0f, layerMask))
        {
            m_ceilingCast = hit.point;
            // OnHitCeiling fires once per contact; losing the ceiling clears the flag without an
            // event.
            if (!m_hitCeiling)
            {
                m_entityController.OnHitCeiling(null);
            }
            m_hitCeiling = true;
        }
        else
        {
            m_ceilingCast = null;
            m_hitCeiling = false;
        }
    }

    /// <summary>
    /// Players raise EVENT_NODE_REACHED on every event node they pass, once each.
    /// </summary>
    private void EventNodeUpdate()
    {
        // Objects outside the level's player list never check event nodes.
        if (!LevelManager.Exists || !LevelManager.Instance.Players.Contains(gameObject))
        {
            return;
        }

        List<EventNode> reached;
        // The search resumes at the stored index with the distance so far, returns the nodes
        // reached, and the returned index is kept for next frame.
        m_eventNodeSearchIndex = LevelManager.Instance.EventNodeDistanceCheck(gameObject, EVENT_NODE_REACHED, m_totalDistanceTravelled, m_eventNodeSearchIndex, out reached);
        for (int i = 0; i < reached.Count; ++i)
        {
            reached[i].TriggerEvent(gameObject, EVENT_NODE_REACHED);
        }
    }

    /// <summary>
    /// Called once the character's scene node and spline path are set: the main player takes the
    /// node's first camera policy and music.
    /// </summary>
    public virtual void SceneNodeSet()
    {
        // Only the main player changes camera and music; other characters on the node return here.
        if (m_sceneNode == null || !LevelManager.Exists || LevelManager.Instance.MainPlayer != gameObject)
        {
            return;
        }

        if (m_sceneNode.CameraPolicies.Count > 0 && LevelManager.Instance.GameplayCamera != null)
        {
            LevelManager.Instance.GameplayCamera.SwitchToCameraPolicy(m_sceneNode.CameraPolicies[0], gameObject, false);
        }

        if (m_sceneNode.musicTrigger != null)
        {
            Audio.AudioManager.Instance.AddMusicTrigger(m_sceneNode.musicTrigger);
        }
    }

    /// <summary>
    /// Turns movement back on after it was stopped, e.g. on a restored checkpoint.
    /// </summary>
    public void EnableMovementController()
    {
        enabled = true;

        UnityEngine.Collider collider = GetComponent<UnityEngine.Collider>();
        if (collider != null)
        {
            collider.enabled = true;
        }

        // With m_isGrounded false, the next ground ray that hits raises OnGrounded again.
        m_lastPosition = Vector3.zero;
        m_isGrounded = false;
    }
}
