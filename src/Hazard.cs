/*
 * Runs a repeating Idle, Warning, Active cycle for an area hazard on a single countdown. Start
 * seeds the countdown with m_initialDelay. When rules data named m_rulesName exists, Start also
 * attaches a rules handle, description, entity controller and combat data, then adds the object's
 * listed statuses. Update counts down and, on each expiry, moves to the next state, adding the
 * warning or active status through the rules handle. ObjectInHazard and RepositionDamagedTarget
 * serve callers, testing an area raised by m_yOffset.
 */
using UnityEngine;

using Rules;

//=============================================================================
public class Hazard : MonoBehaviour
{
    //-------------------------------------------------------------------------
    public enum CollisionType
    {
        Cube = 0,
        Sphere,
    }

    //-------------------------------------------------------------------------
    public enum State
    {
        /// <summary>
        /// Update moves Idle to Warning to Active and back to Idle; the starting m_state sets where
        /// the cycle begins.
        /// </summary>
        Warning = 0,
        Active,
        Idle,
    }

    //-------------------------------------------------------------------------
    public     float m_initialDelay;

    /// <summary>
    /// Seconds left in the current state.
    /// </summary>
    private    float m_currentTimer;

    /// <summary>
    /// Added to the level's current level when setting the combat level.
    /// </summary>
    public     int   m_levelModifier;

    /// <summary>
    /// Destination for moved targets; when null, RepositionDamagedTarget does nothing.
    /// </summary>
    public     GameObject RepositionMarker;
     
    /// <summary>
    /// Also used as the warning status duration.
    /// </summary>
    private    float   m_warningTimer    = 0.5f;
    public     float   m_idleTimer       = 2.0f;
    public     float   m_activeTimer     = 1.5f;

    public     float   m_radius          = 5.0f;
    public     Vector3 m_cubeSize        = new Vector3(5.0f,5.0f,5.0f);

    public     float   m_yOffset = 0;

    /// <summary>
    /// With the defaults, the first expiry enters Warning, and a full cycle lasts 0.5 + 1.5 + 2.0 =
    /// 4 seconds.
    /// </summary>
    public     State   m_state = State.Idle;

    public     CollisionType m_collisionType;
    
    public     string  m_rulesName            = "TestHazard";    

    public     string  m_activeStatus         = "TestHazard_activeStatus";  
    public     string  m_warningStatus        = "TestHazard_warningStatus";

    //-------------------------------------------------------------------------
    RulesHandle m_rulesHandle;

    //-------------------------------------------------------------------------
    void Start()
    {
        m_currentTimer = m_initialDelay;

        // When this yields null, m_rulesHandle stays null and Update adds no statuses.
        Rules.Object hazardObject = RulesManager.Instance().GetByName<Rules.Object>(m_rulesName);

        // attempt to instantiate rules data, for hazards which are targetable.
        if( hazardObject != null )
        {
            m_rulesHandle = gameObject.AddComponent<GameRulesHandle>();
            
            ObjectDescription newDescription = gameObject.AddComponent<ObjectDescription>();
            newDescription.ObjectDefinitionReference = hazardObject;
            newDescription.Creator = null;

            gameObject.AddComponent<EntityController>();
            CombatData combatData = gameObject.AddComponent<CombatData>();

            combatData.LevelSet(Singleton<LevelManager>.Instance.CurrentLevel + m_levelModifier );

            // Each listed status is added with the hazard as both source and target.
            for( int i = 0; i < hazardObject.statusList.Count; ++i )
            {
                Rules.Status statusData = hazardObject.statusList[i];
                
                m_rulesHandle.RulesMixin.AddStatus( statusData, gameObject, gameObject );
            }
        }
    }

    //-------------------------------------------------------------------------
    void Update()
    {
        m_currentTimer -= Time.deltaTime;

	    // The next state's timer is assigned rather than added, so the overshoot below zero is
	    // dropped.
	    if( m_currentTimer > 0.0f )
        {
            return;
        }

        switch( m_state )
        {
            case State.Warning:
            {
                m_state = State.Active;
                m_currentTimer = m_activeTimer;

                // The returned instance's duration is set so the status lasts exactly the active
                // phase.
                if( m_rulesHandle != null && (string.IsNullOrEmpty(m_activeStatus) == false) )
                {
                    Rules.Status statusData = Rules.RulesManager.instance.GetByName<Rules.Status>(m_activeStatus);
                  
                    StatusInstance statusInstance = m_rulesHandle.RulesMixin.AddStatus( statusData, gameObject, gameObject );
                    statusInstance.durationRemaining = m_activeTimer;
                }
            } 
            break;

            case State.Active:
            {
                m_state = State.Idle;
                // Leaving Active adds no status.
                m_currentTimer = m_idleTimer;
            } 
            break;

            case State.Idle:
            {
                m_state = State.Warning;
                m_currentTimer = m_warningTimer;

                if( m_rulesHandle != null && (string.IsNullOrEmpty(m_warningStatus) == false) )
                {
                    Rules.Status statusData = Rules.RulesManager.instance.GetByName<Rules.Status>(m_warningStatus);
                    // The duration is written onto the looked-up status data before it is added,
                    // matching the warning phase.
                    statusData.duration = m_warningTimer;
                    m_rulesHandle.RulesMixin.AddStatus( statusData, gameObject, gameObject );
                }
            } 
            break;
        }      
    }

    //-------------------------------------------------------------------------
    public bool ObjectInHazard(GameObject testObject)
    {         
               
        if( testObject == null )
        {
            return false;
        }
        
        // The test centre is raised by m_yOffset.
        Vector3 pos = new Vector3( transform.position.x, transform.position.y + m_yOffset, transform.position.z);
        

        var dirToTest = pos-testObject.transform.position;
        
        if( m_collisionType == CollisionType.Sphere )
        {
            
            
            if( dirToTest.magnitude <= m_radius )
            {
                return true;
            }
        }
        else
        {
            // The cube is centred on the raised point, while the gizmo draws it shifted up by half
            // its height.
            if( Mathf.Abs(dirToTest.x) <= m_cubeSize.x/2 &&
               Mathf.Abs(dirToTest.y) <= m_cubeSize.y/2 &&
               Mathf.Abs(dirToTest.z) <= m_cubeSize.z/2 )
            {
                return true;
            }
        }
        
        return false;
    }
    
    //-------------------------------------------------------------------------
    public void RepositionDamagedTarget(GameObject target)
    {
        if(RepositionMarker != null)
        {
            // The target is moved first, then its animation and the platforms are reset.
            target.transform.position = RepositionMarker.transform.position;

            AnimationController animationController = target.GetComponentInChildren<AnimationController>();

            if( animationController != null )
            {
                // Clears the Falling input so the moved target does not keep playing a fall.
                animationController.ForceInput<bool>("Falling", false);
            }

            PlatformCollider.ResetPlatforms();
        }
    }

    //-------------------------------------------------------------------------
    public void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawSphere( transform.position, 0.5f );

        Gizmos.color = Color.red;
                
        if( m_collisionType == CollisionType.Sphere )
        {
            Gizmos.DrawWireSphere( new Vector3(transform.position.x, transform.position.y + m_yOffset, transform.position.z),  m_radius );
        }
        else
        {
            Gizmos.DrawWireCube( new Vector3(transform.position.x, transform.position.y + m_yOffset + m_cubeSize.y/2, transform.position.z), m_cubeSize );
        }
    }
}
