using UnityEngine;

/// <summary>
/// Frame timing of the current level for QA: frames, average and worst frame time since the
/// level was set up; logged when the level is released.
/// </summary>
public class LevelQAStats : Singleton<LevelQAStats>
{
    private int m_frameCount = 0;
    private float m_totalTime = 0.0f;
    private float m_worstFrameTime = 0.0f;
    private float m_lastFrameTime = 0.0f;

    public void Initialize()
    {
        m_lastFrameTime = Time.realtimeSinceStartup;
        m_frameCount = 0;
        m_totalTime = 0.0f;
        m_worstFrameTime = 0.0f;
    }

    public void Update()
    {
        float now = Time.realtimeSinceStartup;
        float frameTime = now - m_lastFrameTime;
        m_lastFrameTime = now;
        m_frameCount++;
        m_totalTime += frameTime;
        if (frameTime > m_worstFrameTime)
        {
            m_worstFrameTime = frameTime;
        }
    }

    public void OnDestroy()
    {
        if (m_frameCount > 0)
        {
            Debug.Log(string.Format("Level QA: {0} frames, average {1:0.0} ms, worst {2:0.0} ms",
                m_frameCount, 1000.0f * m_totalTime / m_frameCount, 1000.0f * m_worstFrameTime));
        }
    }
}
