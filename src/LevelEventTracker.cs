using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the events of one player's run in the order they happened: an id, the distance
/// travelled when it happened and its measured values.
/// </summary>
public class LevelEventTracker : MonoBehaviour
{
    public class LevelEvent
    {
        public string id;
        public float progress;
        public Dictionary<string, object> metaData;
    }

    private List<LevelEvent> m_levelEvents = new List<LevelEvent>();

    /// <summary>
    /// Records an event; one with an id already recorded replaces the earlier one.
    /// </summary>
    public void AddLevelEvent(string id, float progress, Dictionary<string, object> metaData)
    {
        m_levelEvents.RemoveAll(delegate(LevelEvent e) { return e.id == id; });

        LevelEvent levelEvent = new LevelEvent();
        levelEvent.id = id;
        levelEvent.progress = progress;
        levelEvent.metaData = metaData;
        m_levelEvents.Add(levelEvent);
    }
}
