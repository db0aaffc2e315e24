using UnityEngine;

/// <summary>
/// One pooled instance of an effect. It is free until VFXManager occupies it; it then waits its
/// delay, plays its particle systems and frees itself once they have finished, unless its play
/// type is "loop", which plays until the effect is stopped.
/// </summary>
public class VFXHandle : MonoBehaviour
{
    public const string PLAY_TYPE_LOOP = "loop";

    public float m_delay = 0.0f;
    public bool m_forceStop = false;
    public bool m_resetOnStart = false;
    public string m_playType = string.Empty;

    private ParticleSystem[] m_particleSystems = new ParticleSystem[0];
    private FollowTargetComponent m_followTargetComponent = null;
    private bool m_occupied = false;
    private bool m_started = false;
    private bool m_stopping = false;
    private float m_lifeTimer = 0.0f;

    public FollowTargetComponent FollowTargetComponent
    {
        get { return m_followTargetComponent; }
    }

    public bool Available
    {
        get { return !m_occupied; }
    }

    /// <summary>
    /// Seconds since the handle was occupied; the oldest busy handle is the one taken over when
    /// no handle is free.
    /// </summary>
    public float LifeTimer
    {
        get { return m_lifeTimer; }
    }

    public void Initialize()
    {
        m_particleSystems = GetComponentsInChildren<ParticleSystem>(true);
        m_followTargetComponent = gameObject.AddComponent<FollowTargetComponent>();
        Reset();
    }

    /// <summary>
    /// Back to the free state: stopped, hidden and not following anything.
    /// </summary>
    public void Reset()
    {
        foreach (ParticleSystem particleSystem in m_particleSystems)
        {
            particleSystem.Stop();
            particleSystem.Clear();
        }

        if (m_followTargetComponent != null)
        {
            m_followTargetComponent.Target = null;
            m_followTargetComponent.RotationTarget = null;
        }

        m_occupied = false;
        m_started = false;
        m_stopping = false;
        m_lifeTimer = 0.0f;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Marks the handle as in use; it starts playing after m_delay seconds.
    /// </summary>
    public void SetOccupied()
    {
        m_occupied = true;
        m_started = false;
        m_stopping = false;
        m_lifeTimer = 0.0f;
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Stops the effect. Immediately, or with m_forceStop, it is freed at once; otherwise its
    /// particles stop emitting and the handle frees itself when they have died out.
    /// </summary>
    public void MarkForRemoval(bool immediate)
    {
        if (!m_occupied)
        {
            return;
        }

        if (immediate || m_forceStop || !m_started)
        {
            Reset();
            return;
        }

        m_stopping = true;
        foreach (ParticleSystem particleSystem in m_particleSystems)
        {
            particleSystem.Stop();
        }
    }

    public void Update()
    {
        if (!m_occupied)
        {
            return;
        }

        m_lifeTimer += Time.deltaTime;

        if (!m_started)
        {
            if (m_lifeTimer < m_delay)
            {
                return;
            }

            m_started = true;
            foreach (ParticleSystem particleSystem in m_particleSystems)
            {
                if (m_resetOnStart)
                {
                    particleSystem.Clear();
                }
                particleSystem.Play();
            }
            return;
        }

        if (!m_stopping && m_playType == PLAY_TYPE_LOOP)
        {
            return;
        }

        foreach (ParticleSystem particleSystem in m_particleSystems)
        {
            if (particleSystem.IsAlive())
            {
                return;
            }
        }
        Reset();
    }
}
