using UnityEngine;

/// <summary>
/// Measures how fast its object really moves: the distance covered each frame over the frame
/// time, smoothed over a short window so one collision frame does not spike it.
/// </summary>
public class SpeedModel : MonoBehaviour
{
    /// <summary>
    /// Weight of the newest frame in the running average.
    /// </summary>
    public float m_smoothing = 0.2f;

    private float m_currentSpeed = 0.0f;
    private Vector3 m_lastPosition;
    private bool m_hasLastPosition = false;

    public float GetCurrentSpeed()
    {
        return m_currentSpeed;
    }

    public void OnEnable()
    {
        m_hasLastPosition = false;
        m_currentSpeed = 0.0f;
    }

    public void LateUpdate()
    {
        Vector3 position = transform.position;
        if (m_hasLastPosition && Time.deltaTime > 0.0f)
        {
            float frameSpeed = (position - m_lastPosition).magnitude / Time.deltaTime;
            m_currentSpeed = Mathf.Lerp(m_currentSpeed, frameSpeed, m_smoothing);
        }

        m_lastPosition = position;
        m_hasLastPosition = true;
    }
}
