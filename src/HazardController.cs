/*
 * Plays a list of hazard waves once, starting after the main player first enters this object's
 * trigger collider. Update alternates Idle and Active phases on a countdown. Each Idle expiry
 * enables the always-on group and the current wave, and each Active expiry disables that wave and
 * advances. After the last wave, the always-on group is also disabled and the controller stops for
 * good.
 */
using UnityEngine;

//=============================================================================
public class HazardController : MonoBehaviour
{
    //-------------------------------------------------------------------------
    public enum State
    {
        Active = 0,
        Idle,
    }

    //-------------------------------------------------------------------------
    [System.Serializable]
    public class HazardWaves
    {
        /// <summary>
        /// Waves only toggle these objects active; the hazards run their own behaviour while
        /// enabled.
        /// </summary>
        public GameObject[] m_Hazards;

        public void triggerWave(){
            for (int i = 0; i < m_Hazards.Length; i++){
                m_Hazards[i].SetActive(true);
            }
        }

        public void disableWave(){
            for (int i = 0; i < m_Hazards.Length; i++){
                m_Hazards[i].SetActive(false);
            }
        }
    }

    //-------------------------------------------------------------------------
    public     float              m_initialDelay;

    public     float              m_idleTimer;

    /// <summary>
    /// Played in array order, one at a time.
    /// </summary>
    public HazardWaves[] m_waves = new HazardWaves[0];

    public HazardWaves m_alwaysOnWave = new HazardWaves();

    /// <summary>
    /// Each wave stays enabled this long, with m_idleTimer seconds between waves.
    /// </summary>
    public     float  m_activeTimer     = 1.5f;

    /// <summary>
    /// Starting in Idle means the first expiry enables the first wave.
    /// </summary>
    public     State  m_state = State.Idle;

    private    float  m_currentTimer;
    private    bool   beenActivated = false;
    private    bool   beenCompleted = false;

    private int currentWave = 0;


    //-------------------------------------------------------------------------
    void Start()
    {
        // Counted only after activation. For example, with delay 2, active 1.5, idle 3 and two
        // waves, wave 0 appears 2 s after entry and wave 1 appears 4.5 s after that.
        m_currentTimer = m_initialDelay;
    }

    //-------------------------------------------------------------------------
    void Update()
    {

        if (beenActivated && !beenCompleted){
            // The decrement and the state change happen on separate frames.
            if (m_currentTimer > 0.0f){
                m_currentTimer -= Time.deltaTime;
            } else {
                switch( m_state )
                {
                    case State.Idle:
                        {
                            m_state = State.Active;
                            m_currentTimer = m_activeTimer;
                            m_alwaysOnWave.triggerWave();
                            m_waves[currentWave].triggerWave();
                        } 
                        break;
                    
                    case State.Active:
                        {
                            m_state = State.Idle;
                            m_currentTimer = m_idleTimer;
                            m_waves[currentWave].disableWave();
                            currentWave++;
                            // After the last wave, beenCompleted stops Update for good.
                            if (currentWave >= m_waves.Length){
                                beenCompleted = true;
                                m_alwaysOnWave.disableWave();
                            }
                        } 
                        break;
                }
            }
        }
}

    //-------------------------------------------------------------------------
    public void OnTriggerEnter(Collider other)
    {
        if (!beenActivated){
            // If we're active, and not yet triggered, check to see if the player's in here.
            var cd = other.GetComponent<CombatData>();
            // The collider needs CombatData and must belong to the main player; other objects are
            // ignored.
            if (cd != null && other.gameObject == Singleton<LevelManager>.Instance.MainPlayer && !beenActivated){
                beenActivated = true;
            }
        }
    }
}
