/*
 * Drives a character along a side-on, lane-based level by running one pluggable movement behaviour
 * per frame, and adds slope pushback, an optional tether, z-locking, animation feeds and spline
 * progress tracking. On initialization it registers one instance of each behaviour type and wires
 * their finish events so a finished behaviour hands control back to MovementAdvance, MovementDying
 * or path following. Ground and ceiling raycast overrides keep grounded, falling, landing and
 * slide state, and falling triggers a drop to a lower lane. Lane changes are lobs whose height
 * comes from tuning and swipe speed. The nested Tether and MovementAccelerator classes shape the
 * player's velocity and acceleration factor.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Rules;
using Rules.Objects;
using Utilities;
using Engine.Utilities;

public class MovementController : CommonMovementController
{
	public bool m_debug = false;

    public MovementController.Tether m_tether;
    /// <summary>
    /// Created only for the "host" player in initialization and on reuse; members that dereference
    /// it, or m_tether, expect that player.
    /// </summary>
    public MovementController.MovementAccelerator m_movementAccelerator = null;

    /// <summary>
    /// True when facing along forwardHeading; the turn methods flip it and rotate the transform one
    /// frame later.
    /// </summary>
    public bool movingForward = true;

    /// <summary>
    /// Surfaces whose normal lies more than this many degrees from world up get a sideways push in
    /// Update; at 60 the cosine threshold is 0.5.
    /// </summary>
    public float m_minVerticalAngle = 60.0f;
    /// <summary>
    /// Scales that push: velocity gains normal * deltaTime * this, so at 0.02 s per frame and 50 a
    /// wall adds one unit along its normal.
    /// </summary>
    public float m_collisionResponseFactor = 50.0f;

    private Animator m_animator = null;
    public Spline m_splinePath = null;
    /// <summary>
    /// Search hint passed to GetClosestPointOnPath each frame and reset to 0 whenever the spline
    /// changes.
    /// </summary>
    private int m_splinePathIndex;
    /// <summary>
    /// Points ahead of the character sampled from the current spline; AttachToPath copies them into
    /// MovementFollowPath.
    /// </summary>
    private List<Vector3> m_pathPoints;

    /// <summary>
    /// Facing captured on reuse; turning sets the transform's forward to this vector or its
    /// negation.
    /// </summary>
    private Vector3 forwardHeading;
    public Transform cachedTransform;
    private bool m_Paused;
    /// <summary>
    /// Debug trail of recent positions, capped at 1000 entries by dropping the oldest.
    /// </summary>
    private List<Vector3> m_positionStamps = new List<Vector3>();

    /// <summary>
    /// Contact point under the character on frames the character controller reports grounded,
    /// otherwise null.
    /// </summary>
    public Vector3? GroundHit;

    public bool m_endOfLevel = false;

    public bool jumpPressed = false;

    #region publicproperties

    public Spline SplinePath
    {
        get { return m_splinePath; }
    }

    /// <summary>
    /// Searches child objects for an Animator and caches it; while none exists the search repeats
    /// on each access.
    /// </summary>
    public Animator TheAnimator
    {
        get
        {
            if (m_animator == null) { m_animator = gameObject.GetComponentInChildren<Animator>(); }
            return m_animator;
        }
    }

    public CombatData CombatDataRef
    {
        get
        {
            if (m_cd == null) { m_cd = gameObject.GetComponent<CombatData>(); }
            return m_cd;
        }
    }

    CombatData m_cd = null;

    public AnimationController AnimationControllerRef
    {
        get
        {
            if (m_ac == null) { m_ac = gameObject.GetComponent<AnimationController>(); }
            return m_ac;
        }
    }
    #endregion

    AnimationController m_ac = null;

    CharacterController m_characterController;
    public CharacterController TheCharacterController
    {
        get
        {
            if (m_characterController == null) { m_characterController = GetComponent<CharacterController>(); }
            return m_characterController; 
        }
    }

    /// <summary>
    /// Starts at -1 so the first frame's velocity.x of 0 gives a difference of 1 and pushes an
    /// initial Speed value to the animator.
    /// </summary>
    private float m_prevVelocityX = -1.0f;

    /// <summary>
    /// True only while a MovementAccelerator exists and reports sliding, so non-player characters
    /// never slide.
    /// </summary>
    public bool IsSliding
    {
        get {
            if (m_movementAccelerator != null && m_movementAccelerator.sliding) {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// The player and the inventory preview character are told apart from other entities purely by
    /// their GameObject names.
    /// </summary>
    public bool IsPlayer()
    {
        return name == "host";
    }

    public bool IsInventoryPlayer()
    {
        return name == "InventoryPlayer";
    }

	/// <summary>
	/// Subscribes to entity events, then registers exactly one behaviour instance per type; the
	/// finish subscriptions below fetch those instances, so they must come after registration. Lob,
	/// path, target and spline finishes go to dedicated handlers, the rest to
	/// FinishBehavior_SwitchToDefault.
	/// </summary>
	protected override void entityEvent_OnInitialize(Hashtable data)
	{
		base.entityEvent_OnInitialize(data);

		m_entityController.OnDeath += entityEvent_OnDeath;
		m_entityController.OnFalling += entityEvent_OnFalling;
		m_entityController.OnHitCeiling += entityEvent_OnHitCeiling;
		m_entityController.OnPlayerSpawned += entityEvent_OnPlayerSpawned;

		cachedTransform = transform;

        m_movementBehavioursByType.Add(typeof(MovementAdvance), new MovementAdvance());
        m_movementBehavioursByType.Add(typeof(MovementLob), new MovementLob());
        m_movementBehavioursByType.Add(typeof(MovementGravity), new MovementGravity());
        m_movementBehavioursByType.Add(typeof(MovementTarget), new MovementTarget());
        m_movementBehavioursByType.Add(typeof(MovementFollowPath), new MovementFollowPath());
        m_movementBehavioursByType.Add(typeof(MovementFlying), new MovementFlying());
        m_movementBehavioursByType.Add(typeof(MovementForce), new MovementForce());
        m_movementBehavioursByType.Add(typeof(MovementFlyForce), new MovementFlyForce());
        m_movementBehavioursByType.Add(typeof(MovementFollowPlayer), new MovementFollowPlayer());
        m_movementBehavioursByType.Add(typeof(MovementDying), new MovementDying());
        m_movementBehavioursByType.Add(typeof(MovementSpline), new MovementSpline());
        m_movementBehavioursByType.Add(typeof(MovementParabola), new MovementParabola());

        GetMovementBehaviour<MovementLob>().OnBehaviourFinish += lobBehaviourEvent_OnBehaviourFinish;
        GetMovementBehaviour<MovementFollowPath>().OnBehaviourFinish += followPathBehaviourEvent_OnBehaviourFinish;
        GetMovementBehaviour<MovementTarget>().OnBehaviourFinish += targetBehaviourEvent_OnBehaviourFinish;
        GetMovementBehaviour<MovementFlying>().OnBehaviourFinish += FinishBehavior_SwitchToDefault;
        GetMovementBehaviour<MovementForce>().OnBehaviourFinish += FinishBehavior_SwitchToDefault;
        GetMovementBehaviour<MovementFlyForce>().OnBehaviourFinish += FinishBehavior_SwitchToDefault;
        GetMovementBehaviour<MovementFollowPlayer>().OnBehaviourFinish += FinishBehavior_SwitchToDefault;
        GetMovementBehaviour<MovementDying>().OnBehaviourFinish += FinishBehavior_SwitchToDefault;
        GetMovementBehaviour<MovementSpline>().OnBehaviourFinish += splineBehaviourEvent_OnBehaviourFinish;
        GetMovementBehaviour<MovementParabola>().OnBehaviourFinish += FinishBehavior_SwitchToDefault;

        // Only the player gets acceleration control and a tether; other characters move at
        // whatever speed their behaviours produce.
        if (IsPlayer()) {
            m_movementAccelerator = new MovementAccelerator(this);
            m_tether = new Tether(this);
        }
    }
	
	/// <summary>
	/// A fresh accelerator re-reads tuning and resets the acceleration factor for the player; other
	/// pooled entities, except the inventory preview, restart in MovementAdvance. Spline, distance
	/// totals and facing are then reset so progress from the previous life does not carry over.
	/// </summary>
	protected override void entityEvent_OnReuse(Hashtable data)
	{
        if (IsPlayer()) {
            m_movementAccelerator = new MovementAccelerator(this);
        }
        else if(!IsInventoryPlayer())
        {
            SetMovementBehaviour<MovementAdvance>();
            m_currentMovementBehaviour.OnEnterBehaviour(this);
        }

		m_splinePath = null;
		base.entityEvent_OnReuse(data);
		m_totalDistanceTravelled = 0.0f;
        m_totalPreviousScenesDist = 0.0f;

		// Stores the facing after the base reuse has run; every later turn rotates relative to
		// this vector.
		forwardHeading = cachedTransform.forward;

        movingForward = true;
        if (AnimationControllerRef != null && LevelManager.Exists)
        {
            // Makes the animator's Turn input match the freshly reset forward direction.
            AnimationControllerRef.ForceInput("Turn", movingForward);
        }
	}

	/// <summary>
	/// Hands MovementFollowPath its own copy of the sampled points, so the behaviour can consume
	/// its list without altering m_pathPoints; new List throws if m_pathPoints is still null.
	/// </summary>
	private void AttachToPath()
	{
        MovementFollowPath mfp = GetMovementBehaviour<MovementFollowPath>();
        mfp.m_pathPosition = new List<Vector3>(m_pathPoints);
        SetMovementBehaviour<MovementFollowPath>();
	}

	/// <summary>
	/// Holds the character in MovementSetup, attaches it to its scene node, then switches to path
	/// following and snaps it to the spline's first control point; m_splinePath and m_pathPoints
	/// must be set by the time AttachToPath runs.
	/// </summary>
	protected void entityEvent_OnPlayerSpawned(Hashtable data)
	{
		SetMovementBehaviour<MovementSetup>();

		m_sceneNode.AttachCharacter(gameObject);

        AttachToPath();

        cachedTransform.position = m_splinePath.m_controlPoints[0].transform.position;
	}

    /// <summary>
    /// Sum of the PathLength of every spline left behind, added to progress along the current one.
    /// </summary>
    float m_totalPreviousScenesDist = 0;

	/// <summary>
	/// Per-frame order: accelerator, base update, distance and target checks, then the behaviour's
	/// velocity, slope push, tether clamp and Move, followed by z-lock, animation, spline progress,
	/// despawn checks and the height parameter.
	/// </summary>
	public override void Update()
	{
        if (m_movementAccelerator != null)
        {
            m_movementAccelerator.Update();
        }

		base.Update();

		// Seeds the last position on the first frame so later comparisons do not start from the
		// origin.
		if(m_lastPosition == Vector3.zero)
		{
			m_lastPosition = cachedTransform.position;
		}

        CheckDesiredPosition();
        CheckDistanceTravelled();

        if (m_debug)
        {
            // Draws the last thousand positions as a magenta trail while m_debug is on.
            m_positionStamps.Add(m_lastPosition);
            if (m_positionStamps.Count > 1000)
            {
                m_positionStamps.RemoveAt(0);
            }

            float speedDebug = 0;
            for (int i = 1; i < m_positionStamps.Count; ++i)
            {
                Debug.DrawLine(m_positionStamps[i], m_positionStamps[i - 1], Color.magenta);
                speedDebug += Mathf.Abs((m_positionStamps[i] - cachedTransform.position).x);
            }
            speedDebug /= 1000.0f;
        }

		// Restore last position and update it
		m_lastPosition = cachedTransform.position;
		
		// Defaults passed by ref; the behaviour overwrites whichever of these it controls.
		Vector3 velocity = Vector3.zero;
		Vector3 heading = cachedTransform.forward;
		
		if(m_currentMovementBehaviour != null)
		{
			m_currentMovementBehaviour.UpdateBehaviour();
			m_currentMovementBehaviour.CalculateVelocityAndHeading(ref velocity, ref heading);

            //--- advance sideways when we hit slopey colliders
            //slope/wall response
            if (m_characterColliderLastHit != null) {
                Vector3 normal = m_characterColliderLastHit.normal;
                // Compares the normal's up component with cos(m_minVerticalAngle); a wall normal
                // (1,0,0) gives 0, below 0.5, so it is pushed away from the wall.
                float dotUp = Vector3.Dot(normal, Vector3.up);
                float deg90 = Mathf.Cos(Mathf.Deg2Rad * m_minVerticalAngle);
                if (dotUp < deg90) {
                    velocity += normal * Time.deltaTime * m_collisionResponseFactor;
                }
            }

            // The tether may override or clamp velocity.x, so it runs after the slope push and
            // before Move.
            if (m_tether != null) {
                m_tether.Update(ref velocity, cachedTransform.position);
            }

			Move(velocity);
			
			// Ensure that the object is on the 2D floor plane to what it was before
			Vector3 newPosition = cachedTransform.position;
			// Keeps the character on the z of the previous frame so movement stays on the 2D
			// plane.
			newPosition.z = m_lastPosition.z;
			cachedTransform.position = newPosition;
			
			// Set heading
			heading = cachedTransform.forward;
			cachedTransform.LookAt(cachedTransform.position + heading);
		
			// Set animation
            float diff = Mathf.Abs(velocity.x - m_prevVelocityX);
            // Updates the animator when velocity.x changes by at least 1, or when it falls below 1
            // while the stored value is non-zero; Speed is |velocity.x| / 12, so 6 gives 0.5.
            if (diff >= 1.0f || ((velocity.x < 1.0f) && m_prevVelocityX != 0))
            {
                m_prevVelocityX = velocity.x;
                //anim
                if (TheAnimator != null)
                {
                    TheAnimator.SetFloat("Speed", Mathf.Abs(velocity.x / 12.0f));
                }
            }
        }
		
		// Is this our guy and a spline?
		if(m_sceneNode != null && m_splinePath != null && IsPlayer())
		{
			Vector3 onSpline;
            float percent;
			// Only the player on a scene node tracks spline progress; percent is the fraction of
			// the current spline covered.
			m_splinePathIndex = m_splinePath.GetClosestPointOnPath(cachedTransform.position, m_splinePathIndex, out onSpline, out percent);
			
			if(m_lastPosition == Vector3.zero)
			{
				m_lastPosition = onSpline;
			}

            // At the end of the spline the character is passed to the next scene node, and
            // progress for this frame counts from the start of the next one.
            if (percent == 1.0f)
            {
                ReachedEndOfPath();
                percent = 0.0f;
            }

            // Example: 200 units of earlier splines, a 100-unit path and percent 0.4 give 240.
            TotalDistanceTravelled = m_totalPreviousScenesDist + percent * m_splinePath.PathLength;
		}

        // A non-player character whose scene node has been deactivated fires a "death" rules event
        // and goes back to the pool, except on chase levels.
        if (m_sceneNode != null && !m_sceneNode.gameObject.activeSelf 
            && !CombatDataRef.IsPlayerCharacter 
            && LevelManager.Exists && !LevelManager.Instance.IsChaseLevel)
        {
            RulesMixin mixin = RulesSystemCallbacks.Instance.GetRulesMixin(gameObject);
            mixin.OnEvent("death", gameObject, gameObject, null);

            EntityObjectManager.Instance.Recycle(gameObject);
        }

        // this can be used for sybolic shadow control--set distance to floor to make shadow transparent
        float heightAboveGround = 0.0f;
        if (m_groundCast != null)
        {
            // Height is the vertical gap to the last ground cast, floored at zero, and stays zero
            // when nothing was found below.
            heightAboveGround = cachedTransform.position.y - m_groundCast.Value.y;
            if (heightAboveGround < 0.0f) heightAboveGround = 0.0f;
        }
        if (TheAnimator != null)
        {
            TheAnimator.SetFloat("HeightAboveGround", heightAboveGround);
        }
	}

    /// <summary>
    /// Moves the character onto the following scene node when one exists; with no next node the
    /// character stays where it is.
    /// </summary>
    public virtual void ReachedEndOfPath()
    {
		// Should always be fine, but we should double check first.
		if(m_sceneNode.m_next != null)
		{
           	m_sceneNode.m_next.AttachCharacter(gameObject);
        }
    }

    /// <summary>
    /// Only the main player with an accelerator can slide. A slide begins when grounded on a
    /// surface whose normal does not face left and whose up component is below
    /// cos(slidingBeginAngle); it ends when any of those stops holding.
    /// </summary>
    void UpdateSlide(Vector3 hitNormal)
    {
        if (m_movementAccelerator == null || !LevelManager.Exists || LevelManager.Instance.MainPlayer != gameObject) {
            return;
        }

        bool beginSlide = false;
        bool endSlide = false;

        // With a begin angle of 30 the threshold is about 0.866, so a 40-degree slope, with an up
        // component of about 0.766, starts a slide; at the default 90 the threshold is 0.
        float maxPlayValue = Mathf.Cos(Mathf.Deg2Rad * m_movementAccelerator.slidingBeginAngle);
        float dotHitNormalUp = Vector3.Dot(hitNormal, Vector3.up);
        float dotHitNormalRight = Vector3.Dot(Vector3.right, hitNormal);
        // A normal with a negative x component belongs to a surface facing left, which neither
        // starts nor sustains a slide.
        bool isLeftCollision = dotHitNormalRight < 0 ? true : false;

        if (!m_movementAccelerator.sliding) {
            if (IsGrounded && !isLeftCollision && dotHitNormalUp < maxPlayValue) {
                beginSlide = true;
            }
        }
        else {
            if (!IsGrounded || isLeftCollision || dotHitNormalUp >= maxPlayValue) {
                endSlide = true;
            }
        }

        if (beginSlide) {
            m_movementAccelerator.sliding = true;
            RulesManager.GetRulesMixin(gameObject).OnEvent("begin_slide", gameObject, gameObject, null);
            // Starting a slide also turns the character forward, since SetDirectionBackwards
            // refuses to turn while sliding.
            SetDirectionForward();
        }

        if (endSlide) {
            m_movementAccelerator.sliding = false;
            RulesManager.GetRulesMixin(gameObject).OnEvent("end_slide", gameObject, gameObject, null);
        }
    }

    /// <summary>
    /// Tracks grounded transitions to fire OnFalling and OnGrounded, notifies PlatformCollider
    /// components when the ground collider changes or the character lands, updates the slide state
    /// and refreshes m_groundCast.
    /// </summary>
    protected override void GroundRaycastUpdate()
    {
        bool isGrounded = TheCharacterController.isGrounded;

        UnityEngine.Collider hitCollider = (m_characterColliderLastHit != null) ? m_characterColliderLastHit.collider : null;

        GroundHit = null;

        // Marks a pause when time stops; the first airborne frame after time resumes only clears
        // the flag instead of firing OnFalling.
        if (!m_Paused && Time.timeScale <= 0.0f)
        {
            m_Paused = true;
        }

        bool prevGrounded = m_isGrounded;

        if (!isGrounded)
        {
            if (Time.timeScale > 0.0f)
            {
                if (!m_Paused)
                {
                    // Leaving the ground fires OnFalling once, unless the character is in a lob.
                    if (m_isGrounded && !IsCurrentMovementBehaviour<MovementLob>())
                    {
                        m_entityController.OnFalling(null);
                    }

                    m_isGrounded = false;
                }
                else
                {
                    //last thing we did was unpause
                    m_Paused = false;
                }
            }
        }
        else
        {
            // Takes the point from the last controller hit, so that hit must be set whenever the
            // controller reports grounded.
            GroundHit = m_characterColliderLastHit.point;
			
			if (isGrounded || IsCurrentMovementBehaviour<MovementFlying>())
            {
				// Looks up the PlatformCollider only when the ground collider changes, rather than
				// every grounded frame.
				if (m_groundCollider != hitCollider)
				{
					m_groundCollider = hitCollider;
					m_platformCollider = m_groundCollider.GetComponent<PlatformCollider>();
					if(m_platformCollider != null)
					{
						m_platformCollider.OnChangedPlatform(gameObject);
					}
				}
			}
			
			// Fires the landing notifications only on the frame the character goes from airborne
			// to grounded.
			if(isGrounded && !prevGrounded)
			{
				// Notify when we hit the ground...
				m_entityController.OnGrounded(null);

				if(m_platformCollider != null)
				{
					m_platformCollider.OnCharacterLand(gameObject);
				}
			}
			
			if(m_isGrounded && !isGrounded && !IsCurrentMovementBehaviour<MovementLob>())
			{
				m_entityController.OnFalling(null);
			}
			
			m_isGrounded = isGrounded;
        }

        if (m_characterColliderLastHit != null)
        {
            UpdateSlide(m_characterColliderLastHit.normal);
        }

        // Get just down ground cast
        if (m_isGrounded)
        {
            m_groundCast = GroundHit;
        }
        else
        {
            Vector3 position = cachedTransform.position;

            // Each layer index becomes one bit of the mask, so the ray only hits those three
            // layers.
            int layerMask = (1 << LayerMask.NameToLayer("Ground")) | (1 << LayerMask.NameToLayer("PassThrough")) | (1 << LayerMask.NameToLayer("Breakable"));

            float maxDistance = 30.0f;

            Vector3 offset = new Vector3(0, 3f, 0);
            RaycastHit hit;
            if (Physics.Raycast(position + offset, m_gravityDirection, out hit, maxDistance, layerMask))
            {
                m_groundCast = hit.point;
            }
            else
            {
                m_groundCast = null;
            }
        }
    }

	/// <summary>
	/// Runs the ceiling check once every m_raycastIntervals calls; with 3 it runs on every third
	/// call. The ray starts 2.5 units up the character's local axis and reaches 3 units against
	/// gravity on the Ground layer.
	/// </summary>
	protected override void CeilingRaycastUpdate()
	{
		m_ceilingRaycastIntervalCounter++;
		if(m_ceilingRaycastIntervalCounter >= m_raycastIntervals)
		{
			m_ceilingRaycastIntervalCounter = 0;
			
			// Ray start position
			Vector3 localUpOffset = cachedTransform.up * 2.5f; // Adjust up by 2.5 to be at our head... ish
			Vector3 localPosition = cachedTransform.position + localUpOffset;
			
			Debug.DrawLine(localPosition, localPosition + (-(Vector3)m_gravityDirection * 3.0f), Color.blue);

			int layerMask = 1 << LayerMask.NameToLayer("Ground");

            RaycastHit hit;
			if(Physics.Raycast(localPosition, -m_gravityDirection, out hit, 3.0f, layerMask))
			{
				Debug.DrawLine(localPosition, localPosition + (-(Vector3)m_gravityDirection * 3.0f), Color.green);

				m_ceilingCast = hit.point;

				Debug.DrawLine(localPosition, hit.point, Color.red);
			}
			else
			{
				m_ceilingCast = null;
			}
			
			// Expensive to invoke a delegate each frame, so check if we've changed state
			if(m_ceilingCast.HasValue)
			{
				if(m_hitCeiling == false)
				{
					m_entityController.OnHitCeiling(null);
				}
				
				m_hitCeiling = true;
			}
			else
			{
				m_hitCeiling = false;
			}
		}
	}

    /// <summary>
    /// Measures the distance from the main player, or from the origin captured on the first call
    /// when there is no player. Beyond the limit it fires the definition's distance-expired events
    /// and recycles the object.
    /// </summary>
    private void CheckDistanceTravelled()
    {
        if (m_originPosition == Vector3.zero)
        {
            m_originPosition = cachedTransform.position;
        }

        Vector3 distCheckPos = m_originPosition;

        if (LevelManager.Exists && LevelManager.Instance.MainPlayer != null)
        {
            distCheckPos = LevelManager.Instance.MainPlayer.transform.position;
        }

        // Possible special case: 0
        if (m_maxDistanceSqr != float.PositiveInfinity && m_maxDistanceSqr != 0.0f)
        {
            // Check our distance to our starting point...
            if ((cachedTransform.position - distCheckPos).sqrMagnitude > m_maxDistanceSqr)
            {
                RulesMixin mixin = RulesSystemCallbacks.Instance.GetRulesMixin(gameObject);
                for (int i = 0, iEnd = m_objectDefinition.distanceExpiredEvents.Count; i < iEnd; ++i)
                {
                    mixin.OnEvent(m_objectDefinition.distanceExpiredEvents[i], gameObject, gameObject, null);
                }

                EntityObjectManager.Instance.Recycle(gameObject);
            }
        }
    }

    /// <summary>
    /// Clears the desired position once the character is within one unit of it; a zero vector means
    /// no target.
    /// </summary>
    private void CheckDesiredPosition()
    {
        if (m_desiredPosition != Vector3.zero)
        {
            if ((cachedTransform.position - m_desiredPosition).sqrMagnitude <= 1)
            {
                m_desiredPosition = Vector3.zero;
            }
        }
    }

    /// <summary>
    /// Every turn is ignored while a Stun modifier is active. The animator's Turn input changes at
    /// once, and the transform is rotated by DelaySetDirection on the next frame.
    /// </summary>
    public void SetDirectionForward()
    {
        RulesMixin rulesMixin = CombatDataRef.rulesMixin;
        if (rulesMixin.GetModifier(ModifierType.Stun) > 0.0f)
        {
            return;
        }

        if (!movingForward)
        {
            movingForward = true;
            AnimationControllerRef.ForceInput("Turn", movingForward);
            StartCoroutine(DelaySetDirection());
        }
    }

    /// <summary>
    /// Refused while sliding; the accelerator is dereferenced, so the character must be the player.
    /// </summary>
    public void SetDirectionBackwards()
    {
        RulesMixin rulesMixin = CombatDataRef.rulesMixin;
        if (rulesMixin.GetModifier(ModifierType.Stun) > 0.0f)
        {
            return;
        }

        if (movingForward && !m_movementAccelerator.sliding)
        {
            movingForward = false;
            AnimationControllerRef.ForceInput("Turn", movingForward);
            StartCoroutine(DelaySetDirection());
        }
    }

    /// <summary>
    /// Flips the facing unconditionally apart from the stun check, with the same one-frame-delayed
    /// rotation.
    /// </summary>
    public void ReverseDirection()
    {
        RulesMixin rulesMixin = CombatDataRef.rulesMixin;
        if (rulesMixin.GetModifier(ModifierType.Stun) > 0.0f)
        {
            return;
        }

        movingForward = !movingForward;
        AnimationControllerRef.ForceInput("Turn", movingForward);
        StartCoroutine(DelaySetDirection());
    }

    /// <summary>
    /// Waits one frame before rotating the transform. For the player the acceleration factor drops
    /// to 0, so speed builds up again after each turn.
    /// </summary>
    IEnumerator DelaySetDirection()
    {
        yield return null;
        
        if (movingForward)
        {
            cachedTransform.forward = forwardHeading;
        }
        else
        {
            cachedTransform.forward = -forwardHeading;
        }

        if(m_movementAccelerator != null)
        {
            m_accelerationFactor = 0;
        }
    }

    /// <summary>
    /// Applies the facing to the transform immediately, without the one-frame delay or the
    /// acceleration reset.
    /// </summary>
    public void ForceDirectionVector() {
        if (movingForward) {
            cachedTransform.forward = forwardHeading;
        }
        else {
            cachedTransform.forward = -forwardHeading;
        }
    }

    /// <summary>
    /// With a fixed camera policy, movement is blocked at the screen edge in the direction of
    /// travel; with any other policy only backward movement at the left edge is blocked.
    /// </summary>
    public bool CanMoveRelativeToCameraFraming()
    {
        if (LevelManager.Exists && LevelManager.Instance.GameplayCamera.GetCurrentCameraPolicy().CameraPolicy.policyType == Rules.CameraPolicyType.FIXED)
        {
            if (movingForward)
            {
                if (!WorldObjectHelpers.IsOnRightEdgeOfScreen(cachedTransform.position))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                if (!WorldObjectHelpers.IsOnLeftEdgeOfScreen(cachedTransform.position))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        return movingForward || !WorldObjectHelpers.IsOnLeftEdgeOfScreen(cachedTransform.position);
    }

    /// <summary>
    /// Practical method to re-build a path along a spline based on arbitrary points.
    /// Mimicing previous bug where if we didn't start it at idx 0, we'd start at more or less of
    /// a random place.
    /// </summary>
    private List<Vector3> CalculatePathPointsFromSpline(Transform[] splineControlPoints, int direction,
        Vector3 offset)
    {
        // Samples 0%, 10% … 90% of the spline forward, or 100% … 10% in reverse, then adds the far
        // end (100% or 0%), giving up to 11 points. The nearest point ahead of the facing is then
        // found, falling back to the last point, and everything before it is dropped.
        int NUM_POINTS = 10;

        List<Vector3> pathPoints = new List<Vector3>();
        for (int i = 0; i < NUM_POINTS; ++i)
        {
            float percent = 0;
            if (direction == 1)
            {
                percent = 10 * i;
            }
            else
            {
                percent = 100 - 10 * i;
            }

            percent *= 0.01f;
            // iTween.PointOnPath takes the path fraction in the 0 to 1 range, hence the 0.01
            // scaling of the percentage.
            Vector3 p = iTween.PointOnPath(splineControlPoints, percent);
            if (!pathPoints.Contains(p))
            {
                pathPoints.Add(p + offset);
            }
        }

        float lastPercent = 0;
        if (direction == 1)
        {
            lastPercent = 100;
        }

        lastPercent *= 0.01f;
        Vector3 lastP = iTween.PointOnPath(splineControlPoints, lastPercent);
        if (!pathPoints.Contains(lastP))
        {
            pathPoints.Add(lastP + offset);
        }

        // question is, is the start of the list behind us
        float minSqrMag = (pathPoints[pathPoints.Count - 1] - cachedTransform.position).sqrMagnitude;
        int bestIdx = pathPoints.Count - 1;
        for (int i = 0; i < pathPoints.Count; ++i)
        {
            Vector3 deltaPos = (pathPoints[i] - cachedTransform.position);
            // Only points with a positive dot product against the facing, that is in front of the
            // character, can become the new start.
            float dot = Vector3.Dot(deltaPos.normalized, cachedTransform.forward);
            if (dot > 0)
            {
                float mag = (pathPoints[i] - cachedTransform.position).sqrMagnitude;
                if (mag < minSqrMag)
                {
                    minSqrMag = mag;
                    bestIdx = i;
                }
            }
        }

        // remove behind element, everything should now be ahead of us
        if (bestIdx != 0 && pathPoints.Count > bestIdx)
        {
            // For example, a best index of 3 removes points 0 to 2, so the list starts at the
            // nearest point ahead.
            pathPoints.RemoveRange(0, bestIdx);
        }

        for (int i = 1; i < pathPoints.Count; ++i)
        {
            Debug.DrawLine(pathPoints[i], pathPoints[i - 1], Color.white);
        }
        return pathPoints;
    }

    /// <summary>
    /// Acts only when the spline changes. The old spline's length goes into the distance total, the
    /// search index resets, and points are sampled backwards when the facing's dot product with the
    /// reversed path direction exceeds 0.5.
    /// </summary>
    public virtual void SetSplinePath(Spline spline, Transform[] compiledSplinePath)
    {
        if (m_splinePath != spline)
        {
            if (m_splinePath != null)
            {
                m_totalPreviousScenesDist += m_splinePath.PathLength;
            }

            m_splinePath = spline;
            m_splinePathIndex = 0;

            int direction = 1;
            if (Vector3.Dot(cachedTransform.forward, -spline.PathDirection) > 0.5f)
            {
                direction = -1;
            }

            m_pathPoints = CalculatePathPointsFromSpline(spline.m_controlPoints, direction, Vector3.zero);
        }
    }

    /// <summary>
    /// Moves the plane along its normal by distance, then tests each segment between consecutive
    /// control points of each spline and returns at the first intersection
    /// MathHelper.LinePlaneIntersection reports.
    /// </summary>
    private Vector3? SplinePlaneContactPoint(Vector3 planePoint, Vector3 planeNormal, float distance, List<Spline> splines)
    {
        planePoint += planeNormal * distance;

        Vector3? contactPoint = null;

        foreach (Spline spline in splines)
        {
            for (int i = 1; i < spline.m_controlPoints.Length; ++i)
            {
                Transform p0 = spline.m_controlPoints[i - 1];
                Transform p1 = spline.m_controlPoints[i];

                Vector3 rayDirection = (p1.position - p0.position);
                Debug.DrawLine(p0.position, p1.position);
                if (MathHelper.LinePlaneIntersection(out contactPoint, p0.position, rayDirection, planeNormal, planePoint))
                {
                    return contactPoint;
                }
            }
        }

        return contactPoint;
    }

    /// <summary>
    /// Returns false without a scene node or while already lobbing. Otherwise looks for desiredLane
    /// in the previous, current and next nodes, and if any has that lane, configures and starts a
    /// lob toward it.
    /// </summary>
    private bool MoveByRail(int desiredLane, float swipeSpeed, bool useVelocity = true) {
        if (m_sceneNode == null) {
            // move left right top bottom section of board
            return false;
        }

        if (IsCurrentMovementBehaviour<MovementLob>()) {
            return false;
        }

        CommonSceneNode sceneNode = m_sceneNode;
        if (m_sceneNode.m_prev != null) {
            sceneNode = m_sceneNode.m_prev;
        }

        // The collected splines serve as a check that the lane exists in a nearby node; an empty
        // list ends the attempt.
        List<Spline> desiredSplines = new List<Spline>();
        for (int i = 0; i < 3; ++i) {
            if (sceneNode == null) {
                break;
            }

            if (desiredLane < 0) {
                break;
            }

            CommonSceneNode.LaneData laneData = sceneNode.GetLaneData(desiredLane);
            if (laneData == null) {
                sceneNode = sceneNode.m_next;
            }
            else {
                desiredSplines.Add(laneData.splinePath);
                sceneNode = sceneNode.m_next;
            }
        }

        if (desiredSplines.Count <= 0) {
            return false;
        }

        Rules.MovementLobTuning movementLob = GetMovementBehaviour<MovementLob>().GetBestLobSettings();
        string context = "up";
        // Lob tuning is chosen by context: "down" when the target lane is below the current one,
        // otherwise "up", which also covers a hop within the same lane.
        if (m_currentLaneID > desiredLane) {
            context = "down";
        }

        MovementLobTuning.MovementLob lob = null;

        foreach (MovementLobTuning.MovementLob l in movementLob.movementLobList) {
            if (l.context == context) {
                lob = l;
                break;
            }
        }

        float jumpHeightPercent = swipeSpeed;

        float jumpHeight = lob.height;

        // With useVelocity the swipe speed is scaled to the tuning's maximum: height 10, max 20
        // and swipe 15 give 0.75 and a 7.5 jump; without it swipeSpeed is used directly as the
        // fraction.
        if (useVelocity) {
            float clampedMax = lob.maxSwipeSpeed;
            jumpHeightPercent = Mathf.Clamp01(swipeSpeed / clampedMax);
        }

        // Fixed-height lobs always use the full tuned height, whatever the swipe.
        if (lob.fixedHeight) {
            jumpHeightPercent = 1.0f;
        }

        float desiredHeight = jumpHeight * jumpHeightPercent;

        MovementLob ml = GetMovementBehaviour<MovementLob>();

        ml.m_jumpHeight = desiredHeight;
        ml.m_tuningContext = context;

        SetMovementBehaviour(ml); // bypasses spam checks
        return true;
    }

    /// <summary>
    /// Starts an "up" lob whose height fraction is the given force, or the full height when the
    /// tuning is fixed.
    /// </summary>
    public void ForceMovementLobBehavior(float force)
    {
        // Should be the same settings - the spawnPosition is already offset between both.
        Rules.MovementLobTuning currentLaneLobTuning = GetMovementBehaviour<MovementLob>().GetBestLobSettings();

        string context = "up";

        MovementLobTuning.MovementLob lob = null;

        foreach (MovementLobTuning.MovementLob l in currentLaneLobTuning.movementLobList)
        {
            if (l.context == context)
            {
                lob = l;
                break;
            }
        }

        float jumpHeightPercent = force;

        if (lob != null && lob.fixedHeight)
        {
            jumpHeightPercent = 1.0f;
        }

        float jumpHeight = lob.height;
        float desiredHeight = jumpHeight * jumpHeightPercent;

        MovementLob ml = GetMovementBehaviour<MovementLob>();
        ml.m_jumpHeight = desiredHeight;
        ml.m_tuningContext = context;

        SetMovementBehaviour(ml); // bypasses spam checks
    }

    /// <summary>
    /// Points MovementSpline at the given object and switches to it.
    /// </summary>
    public void StartMovementSplineBehaviour(GameObject spline)
    {
        MovementSpline ms = GetMovementBehaviour<MovementSpline>();
        ms.SetSpline(spline);

        SetMovementBehaviour(ms); // bypasses spam checks
    }

    /// <summary>
    /// Needs the character grounded, alive and without a JumpDisable modifier. Lanes run from 0 to
    /// 2; from lane 1 it tries lane 2, and if no lane above accepts, it lobs within lane 1 using
    /// swipe velocity.
    /// </summary>
    public void MoveUpRail(float swipeSpeed, bool useVelocity = true)
    {
        if (!m_isGrounded || !CombatDataRef.IsAlive)
        {
            return;
        }

        RulesMixin rulesMixin = RulesSystemCallbacks.Instance.GetRulesMixin(gameObject);
        if (rulesMixin.GetModifier(ModifierType.JumpDisable) > 0.0f)
        {
            return;
        }

        bool movedOnAnyRailUp = false;
        for (int i = m_currentLaneID + 1; i < 3; ++i)
        {
            if (MoveByRail(i, swipeSpeed, useVelocity))
            {
                m_entityController.OnEvent(m_entityController.OnMoveUp, null);
                movedOnAnyRailUp = true;
                break;
            }
        }

        if (!movedOnAnyRailUp)
        {
            if (MoveByRail(m_currentLaneID, swipeSpeed, true))
            {
                m_entityController.OnEvent(m_entityController.OnMoveUp, null);
            }
        }
    }

    /// <summary>
    /// Tries each lower lane, nearest first, with a full-height swipe, firing OnMoveDown for each
    /// successful lob; OnFalling calls this.
    /// </summary>
    public void MoveDownRail()
    {
        for (int i = m_currentLaneID - 1; i >= 0; --i)
        {
            if (MoveByRail(i, 1.0f))
            {
                m_entityController.OnEvent(m_entityController.OnMoveDown, null);
            }
        }
    }

    /// <summary>
    /// Forwards the input to the accelerator; non-player characters have none and ignore it.
    /// </summary>
    public void Accelerate(bool enable)
    {
        if (m_movementAccelerator != null)
        {
            m_movementAccelerator.Accerate(enable);
        }
    }

    /// <summary>
    /// Anchors the tether at the current position; the maximum length stays as last set.
    /// </summary>
    public void TetherMode(bool enable) {
        m_tether.active = enable;
        m_tether.startPosition = cachedTransform.position;
    }

    public bool IsTetherActive() {
        return m_tether.active;
    }

    /// <summary>
    /// Sets both anchors and derives the maximum length from their distance, so points 10 units
    /// apart allow 10 units of travel from startPosition.
    /// </summary>
    public void ActivateTether(Vector3 startPosition, Vector3 endPosition) {
        m_tether.active = true;
        m_tether.startPosition = startPosition;
        m_tether.endPosition = endPosition;
        m_tether.SetDistance();
    }

	void entityEvent_OnDeath(Hashtable data)
	{
	}
	
	void entityEvent_OnFalling(Hashtable data)
	{
        MoveDownRail();
	}
	
	void entityEvent_OnHitCeiling(Hashtable data)
	{
	}
	
	void followPathBehaviourEvent_OnBehaviourFinish()
	{
		SetMovementBehaviour<MovementAdvance>();
	}

    void splineBehaviourEvent_OnBehaviourFinish()
    {
        SetMovementBehaviour<MovementAdvance>();
    }

	void targetBehaviourEvent_OnBehaviourFinish()
	{
        SetMovementBehaviour<MovementAdvance>();
    }
	
	/// <summary>
	/// After a lob the main player goes back to following its sampled path; every other character
	/// resumes MovementAdvance.
	/// </summary>
	void lobBehaviourEvent_OnBehaviourFinish()
    {
        if (LevelManager.Exists && LevelManager.Instance.MainPlayer == gameObject)
        {
            AttachToPath();
        }
        else
        {
            SetMovementBehaviour<MovementAdvance>();
        }
	}

    /// <summary>
    /// Living characters, or ones without CombatData, resume MovementAdvance; dead ones switch to
    /// MovementDying.
    /// </summary>
    void FinishBehavior_SwitchToDefault()
    {
        if (CombatDataRef == null || CombatDataRef.IsAlive)
        {
            SetMovementBehaviour<MovementAdvance>();
        }
        else
        {
            SetMovementBehaviour<MovementDying>();
        }
    }

    /// <summary>
    /// Marks a point with three axis-aligned lines, each two units long.
    /// </summary>
    public void DebugDrawLocator(Vector3 p, Color lineColor)
    {
        float size = 1;
        Debug.DrawLine(p - Vector3.left * size, p + Vector3.left * size, lineColor);
        Debug.DrawLine(p - Vector3.up * size, p + Vector3.up * size, lineColor);
        Debug.DrawLine(p - Vector3.forward * size, p + Vector3.forward * size, lineColor);
    }

    /// <summary>
    /// Shows the main player's total distance, with two decimals, six units above it in the scene
    /// view.
    /// </summary>
    void OnDrawGizmos()
    {
        if (LevelManager.Exists && LevelManager.Instance.MainPlayer == gameObject) {
            Vector3 drawTextPos = cachedTransform.position;
            drawTextPos.y += 6;
            string distText = string.Format("{0:0.00}", TotalDistanceTravelled);
            TextGizmo.Draw(drawTextPos, distText);
        }
    }

    /// <summary>
    /// Applies the combo-streak speed bonus to the base forward speed; the controller must be a
    /// MovementController or the cast throws.
    /// </summary>
    public static float GetForwardSpeed(CommonMovementController controller) {
        float speed = CommonMovementController.GetForwardSpeed(controller);
        speed *= ((MovementController)controller).CombatDataRef.GetCurrentComboStreakMovementSpeedBonus();
        return speed;
    }

    #region helper class

    /// <summary>
    /// Limits how far the player may move from startPosition along x. While the acceleration factor
    /// is zero it also pulls the player back toward the anchor.
    /// </summary>
    public class Tether {
        public bool active;
        private CommonMovementController mc;
        private float maxDistance = 30.0f;

        public Vector3 startPosition = Vector3.zero;
        public Vector3 endPosition = Vector3.zero;

        public Tether(CommonMovementController movementController) {
            mc = movementController;
        }

        public void SetDistance() {
            Vector3 dist = endPosition - startPosition;
            maxDistance = dist.magnitude;
        }

        /// <summary>
        /// When the player is ahead of the anchor along its facing and not accelerating, velocity.x
        /// becomes -m_constantForwardSpeed. The remaining length then caps |velocity.x|: with a
        /// maximum of 30 and 25 already covered, an x velocity of 12 becomes 5; at or past the
        /// limit, positive x velocity is zeroed.
        /// </summary>
        public void Update(ref Vector3 velocity, Vector3 position) {
            if (!active) {
                return;
            }

            Vector3 deltaPos = position - startPosition;
            float relativeDist = deltaPos.magnitude;
            if (Mathf.Abs(mc.m_accelerationFactor) <= float.Epsilon) {
                if (relativeDist > 0 && Vector3.Dot(deltaPos, mc.transform.forward) > 0) {
                    velocity.x = -mc.m_constantForwardSpeed;
                }
            }

            float distToEnd = maxDistance - relativeDist;
            if (distToEnd <= 0) {
                if (velocity.x > 0) {
                    velocity.x = 0;
                }
            }
            else if (Mathf.Abs(velocity.x) > distToEnd) {
                if (velocity.x < 0) {
                    velocity.x = -distToEnd;
                }
                else {
                    velocity.x = distToEnd;
                }
            }
        }
    }

    /// <summary>
    /// Eases the controller's m_accelerationFactor toward a target set by Accerate and tracks the
    /// sliding flag; in press-to-accelerate mode the factor starts at 0, otherwise at 1.
    /// </summary>
    public class MovementAccelerator {
        public bool pressAccelerate;
        public bool sliding;

        private MovementController mc;
        private float accelerationRate = 0.1f;
        private float decelerationRate = 0.1f;
        public float slidingSpeedFactor = 1.0f;

        public float slidingBeginAngle = 90f;
        public float slidingEndAngle;

        float finalAccelerationFactor = 1.0f;

        public MovementAccelerator(MovementController movementController) {
            mc = movementController;
            // Tuning comes from the first GameTuningData entry, so at least one must exist.
            List<Rules.GameTuningData> tuningData = Rules.RulesManager.Instance().GetAllOfType<Rules.GameTuningData>();

            accelerationRate = tuningData[0].movementData.accelerationRate;
            decelerationRate = tuningData[0].movementData.decelerationRate;
            pressAccelerate = tuningData[0].movementData.pressAccelerate;
            slidingSpeedFactor = tuningData[0].movementData.slidingSpeedFactor;
            slidingBeginAngle = tuningData[0].movementData.slidingBeginAngle;
            slidingEndAngle = tuningData[0].movementData.slidingBeginAngle *
                (1 - tuningData[0].movementData.slidingAngleMarginProportion);

            float initialAcc = 1.0f;
            if (pressAccelerate) {
                initialAcc = 0.0f;
            }

            mc.m_accelerationFactor = initialAcc;
            finalAccelerationFactor = initialAcc;
        }

        /// <summary>
        /// Input counts when it matches the mode (pressing in press-to-accelerate mode, releasing
        /// otherwise) or the player is sliding, and the camera framing allows movement. The target
        /// is then 1, times slidingSpeedFactor while sliding. Otherwise the target drops to 0,
        /// except during a lob, which keeps the target it had.
        /// </summary>
        public void Accerate(bool enable)
        {
            bool valid = false;
            if (pressAccelerate == enable || sliding) {
                if (mc.CanMoveRelativeToCameraFraming()) {
                    valid = true;
                }
            }

            if (valid)
            {
                finalAccelerationFactor = 1.0f;
                if (sliding) {
                    finalAccelerationFactor *= slidingSpeedFactor;
                }
            }
            else if(!mc.IsCurrentMovementBehaviour<MovementLob>())
            {
                finalAccelerationFactor = 0.0f;
            }
        }

        /// <summary>
        /// The tuning rates act as seconds per unit of change: with 0.5 and a 0.02 s frame the
        /// factor moves by 0.04, reaching 1 in half a second. The result is clamped between 0 and
        /// the current target.
        /// </summary>
        public void Update()
        {
            float rate = accelerationRate;
            if (finalAccelerationFactor < mc.m_accelerationFactor)
            {
                rate = -decelerationRate;
            }

            if (Mathf.Abs(rate) > 0)
            {
                rate = Time.deltaTime / rate;
                mc.m_accelerationFactor += rate;
                mc.m_accelerationFactor = Mathf.Clamp(mc.m_accelerationFactor, 0, finalAccelerationFactor);
            }
        }
    }
    #endregion
}
