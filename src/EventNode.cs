using System.Collections.Generic;
using UnityEngine;
using Rules;

/// <summary>
/// A point along a lane that raises rules events when a character reaches it. Its rules come from
/// the statuses of the object definition named by m_eventNodeType; it remembers, per character,
/// which events it has already raised.
/// </summary>
public class EventNode : MonoBehaviour
{
    public string m_eventNodeType = string.Empty;

    [HideInInspector]
    public int m_ID = 0;
    /// <summary>
    /// Distance along the track, set when the owning scene node registers it.
    /// </summary>
    [HideInInspector]
    public float dist = 0.0f;

    private Dictionary<GameObject, List<string>> m_triggeredEvents = new Dictionary<GameObject, List<string>>();
    private RulesHandle m_rulesHandle = null;
    private CommonSceneNode m_sceneNode = null;

    public CommonSceneNode SceneNode
    {
        get
        {
            if (m_sceneNode == null) { m_sceneNode = GetComponentInParent<CommonSceneNode>(); }
            return m_sceneNode;
        }
    }

    public void Start()
    {
        if (!string.IsNullOrEmpty(m_eventNodeType))
        {
            Rules.Object def = RulesManager.Instance().GetByName<Rules.Object>(m_eventNodeType, true);
            if (def != null)
            {
                m_rulesHandle = gameObject.GetComponent<GameRulesHandle>();
                if (m_rulesHandle == null)
                {
                    m_rulesHandle = gameObject.AddComponent<GameRulesHandle>();
                }
                for (int i = 0; i < def.statusList.Count; i++)
                {
                    m_rulesHandle.RulesMixin.AddStatus(def.statusList[i], gameObject, gameObject, -1);
                }
            }
        }
    }

    /// <summary>
    /// The events already raised for this character; the list is kept and filled by TriggerEvent.
    /// </summary>
    public List<string> GetTriggeredEventList(GameObject eventParent)
    {
        List<string> triggered;
        if (!m_triggeredEvents.TryGetValue(eventParent, out triggered))
        {
            triggered = new List<string>();
            m_triggeredEvents.Add(eventParent, triggered);
        }
        return triggered;
    }

    /// <summary>
    /// Raises the event with this node as source and the character as target, once per character.
    /// </summary>
    public void TriggerEvent(GameObject eventParent, string eventName)
    {
        List<string> triggered = GetTriggeredEventList(eventParent);
        if (triggered.Contains(eventName))
        {
            return;
        }
        triggered.Add(eventName);

        RulesManager.GetRulesMixin(gameObject).OnEvent(eventName, gameObject, eventParent, null);
    }

    /// <summary>
    /// Lets the event fire again for this character, e.g. after a respawn further back.
    /// </summary>
    public void ClearTriggeredEventsByName(GameObject eventParent, string eventName)
    {
        GetTriggeredEventList(eventParent).Remove(eventName);
    }

    /// <summary>
    /// Forgets every raised event, for a pooled piece placed again.
    /// </summary>
    public void ResetTriggers()
    {
        m_triggeredEvents.Clear();
    }
}
