/*
 * Switches the gameplay camera to a named camera policy when the level's main player enters a cube
 * or sphere region. Depending on the trigger mode, it later switches back or drops the region from
 * the camera's history. Each frame Update passes the player to ProcessObject, which compares
 * ObjectInRegion's result with the m_objectsInRegion list to find enter and leave edges. A started
 * policy is tagged with this region's GameObject, so a later leave, timer expiry or child
 * StopPolicy trigger can tell whether to step back to the previous policy or remove the buried
 * entry. A trigger count can cap how often the region acts before it deactivates itself.
 */
using UnityEngine;
using System.Collections.Generic;

//=============================================================================
public class CameraTrigger : MonoBehaviour
{
    //-------------------------------------------------------------------------
    public enum CollisionType
    {
        /// <summary>
        /// Cube tests each axis against half of m_cubeSize; Sphere tests distance against m_radius.
        /// </summary>
        Cube = 0,
        Sphere,
    }
                 
    //-------------------------------------------------------------------------
    public enum TriggerMode
    {
        /// <summary>
        /// Default starts the policy on enter and undoes it on leave. Timed starts it on enter and
        /// undoes it after m_timer seconds. StartPolicy starts it on enter and counts a trigger,
        /// but never undoes it here. StopPolicy starts nothing and undoes the policy of a parent
        /// CameraTrigger on enter.
        /// </summary>
        Default = 0,
        Timed,
        StartPolicy,
        StopPolicy,
    }
    
    //-------------------------------------------------------------------------                           
    public float              m_radius             = 5.0f;
    /// <summary>
    /// Full edge lengths centred on the position, so (5,5,5) reaches 2.5 units each way on every
    /// axis.
    /// </summary>
    public Vector3            m_cubeSize           = new Vector3(5.0f,5.0f,5.0f);
    public CollisionType      m_collisionType;
    public TriggerMode        m_triggerMode;
    public Color              m_color              = Color.red;
    /// <summary>
    /// Alpha for the filled gizmo only; the wire outline uses m_color unchanged.
    /// </summary>
    public float              m_transparency       = 0.5f;
    /// <summary>
    /// When null or empty, entering switches no policy, and in Default mode leaving undoes nothing.
    /// </summary>
    public string             m_cameraPolicyName   = string.Empty;

    /// <summary>
    /// At zero or below, as with the default -1, a Timed trigger arms but never expires.
    /// </summary>
    public float              m_timer              = -1.0f;
    private float             m_currentTime        = 0.0f;
    private bool              m_timerActive        = false;
    
    /// <summary>
    /// Target handed to the new camera policy; when null the player is used.
    /// </summary>
    public GameObject         m_targetObject;
    
    /// <summary>
    /// Zero or less means unlimited; otherwise Update deactivates the GameObject once this many
    /// counted actions have happened.
    /// </summary>
    public int                timesCanBeTriggered   = 0;
    private int               timesTriggered        = 0;
    
    /// <summary>
    /// Objects that were inside at the last check; ProcessObject acts only when this membership
    /// differs from the current test.
    /// </summary>
    private List<GameObject>  m_objectsInRegion    = new List<GameObject>();

    //-------------------------------------------------------------------------
	private void Start()
    {
	
	}

    //-------------------------------------------------------------------------
    void Update()
    {
        // The player and camera both come from LevelManager, so nothing runs until it exists.
        if( Singleton<LevelManager>.Exists == false )
        {
            return;
        }

        if( timesCanBeTriggered > 0 && timesTriggered >= timesCanBeTriggered )
        {
           gameObject.SetActive( false );
           
          return;
        }

        GameObject player = Singleton<LevelManager>.Instance.MainPlayer;

        // Only the main player is tested; staying inside or outside causes no action.
        ProcessObject( player, (m_targetObject == null)? player : m_targetObject );

        // Counting runs only after an enter has armed the timer.
        if( m_triggerMode == TriggerMode.Timed && m_timer > 0.0f && m_timerActive == true )
        {
            // Time accumulates across frames and resets only on expiry, so with m_timer 3 the
            // policy is undone after about three seconds of frame time.
            m_currentTime += Time.deltaTime;
            if( m_currentTime >= m_timer )
            {
                m_currentTime = 0.0f;
                m_timerActive = false;

                // basically remove this region gameobject from the list.
                GameObject cameraRegionGo = gameObject;

                CameraController camera = Singleton<LevelManager>.Instance.GameplayCamera;

                SingleCameraPolicyManager currentPolicyManager = camera.GetCurrentCameraPolicy();
                
                // If this region's policy is still current, the camera steps back to the previous
                // one. Otherwise a later policy has covered it, and its entry is removed from the
                // previous-camera stack. Both branches count one trigger.
                if( currentPolicyManager.m_cameraRegion != null && currentPolicyManager.m_cameraRegion == cameraRegionGo )
                {
                    timesTriggered++;
                    camera.SwitchToPreviousCameraPolicy( player );
                }
                else
                {
                    timesTriggered++;
                    camera.PreviousCameraStack_RemoveWithRegion( cameraRegionGo );
                }
            }
        }
    }
    
    //-------------------------------------------------------------------------
    public bool ObjectInRegion(GameObject testObject)
    {                                          
        if( testObject == null )
        {
            return false;
        }

        // Only the magnitude or the absolute components are used, so the direction of the
        // subtraction does not matter.
        var dirToTest = transform.position-testObject.transform.position;


        if( m_collisionType == CollisionType.Sphere )
        {
            if( dirToTest.magnitude <= m_radius )
            {
                return true;
            }
        }
        else
        {
            // Bounds are inclusive: with m_cubeSize.x 5, an offset of exactly 2.5 on x still
            // counts as inside.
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
    private void ProcessObject( GameObject go, GameObject targetGo )
    {        
        if( go != null )
        {
            CameraController camera = Singleton<LevelManager>.Instance.GameplayCamera;

            bool isObjectInRegion       = ObjectInRegion(go);
            bool isTrackedObjectInRegion = m_objectsInRegion.Contains(go) ? true : false;

            // Enter edge: the object is inside now but was not tracked at the last check.
            if( isObjectInRegion == true && isTrackedObjectInRegion == false )
            {
                m_objectsInRegion.Add( go );

                if(  m_triggerMode == TriggerMode.StopPolicy )
                {
                    // StopPolicy acts only when nested under another CameraTrigger, and it undoes
                    // that parent's policy rather than its own; without such a parent the object
                    // is only tracked.
                    if( transform.parent != null && transform.parent.gameObject.GetComponent<CameraTrigger>() != null )
                    {
                        GameObject parentRegion = transform.parent.gameObject;

                        SingleCameraPolicyManager currentPolicyManager = camera.GetCurrentCameraPolicy();
                        
                        if( currentPolicyManager.m_cameraRegion != null && currentPolicyManager.m_cameraRegion == parentRegion )
                        {
                            timesTriggered++;
                            camera.SwitchToPreviousCameraPolicy( go );
                        }
                        else
                        {
                            timesTriggered++;
                            camera.PreviousCameraStack_RemoveWithRegion( parentRegion );
                        }                     
                    }
                }
                else
                {
                    if( m_cameraPolicyName != null && m_cameraPolicyName.Length > 0 )
                    {
                        Rules.CameraPolicy cp = Rules.RulesManager.Instance().GetByName<Rules.CameraPolicy>(m_cameraPolicyName);

                        // When the lookup yields null, no switch happens and the region stays
                        // untagged.
                        if( cp != null )
                        {
                            if( m_triggerMode == TriggerMode.StartPolicy )
                            {
                                timesTriggered++;
                            }

                            camera.SwitchToCameraPolicy( cp, targetGo, true );
                            // The tag is set right after the switch so that later current-policy
                            // checks can compare against this region.
                            camera.GetCurrentCameraPolicy().m_cameraRegion = gameObject;
                        }
                    }

                    // Armed even if no policy was switched.
                    if( m_triggerMode == TriggerMode.Timed )
                    {
                        m_timerActive = true;
                    }
                }
            }
            else if( isObjectInRegion == false && isTrackedObjectInRegion == true )
            {
                // Leave edge: only Default mode reacts, using the same current-or-stack choice as
                // timer expiry.
                m_objectsInRegion.Remove( go );

                if( m_triggerMode == TriggerMode.Default )
                {
                    if( m_cameraPolicyName != null && m_cameraPolicyName.Length > 0 )
                    {
                        // basically remove this region gameobject from the list.
                        GameObject cameraRegionGo = gameObject;
                        
                        SingleCameraPolicyManager currentPolicyManager = camera.GetCurrentCameraPolicy();
                        
                        if( currentPolicyManager.m_cameraRegion != null && currentPolicyManager.m_cameraRegion == cameraRegionGo )
                        {
                            timesTriggered++;
                            camera.SwitchToPreviousCameraPolicy( go );
                        }
                        else
                        {
                            timesTriggered++;
                            camera.PreviousCameraStack_RemoveWithRegion( cameraRegionGo );
                        }                     
                    }
                }
            }
        }
    }

    //-------------------------------------------------------------------------
    public void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        // Small yellow marker at the centre, drawn whatever the shape.
        Gizmos.DrawSphere( transform.position, 0.5f );
       
        Gizmos.color = m_color;
        
        if( m_collisionType == CollisionType.Sphere )
        {
            // Filled shape at m_transparency alpha, then an opaque wire outline of the same size.
            Gizmos.color = new Color( m_color.r, m_color.g, m_color.b, m_transparency );
            Gizmos.DrawSphere( transform.position, m_radius);
                               
            Gizmos.color = m_color;
            Gizmos.DrawWireSphere( transform.position, m_radius);
        }
        else
        {
            Gizmos.color = new Color( m_color.r, m_color.g, m_color.b, m_transparency );
            Gizmos.DrawCube( transform.position, m_cubeSize );
            
            Gizmos.color = m_color;
            Gizmos.DrawWireCube( transform.position, m_cubeSize );
        }

        // A line to a parent trigger shows which region a StopPolicy child undoes.
        if( transform.parent != null && transform.parent.gameObject.GetComponent<CameraTrigger>() != null )
        {
            Gizmos.color = m_color;
            Gizmos.DrawLine( transform.parent.position, transform.position );
        }
    }
}
