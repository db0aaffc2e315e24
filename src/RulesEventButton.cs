/*
 * Forwards NGUI clicks on this object to a chosen rules handle as a named event.
 */
using UnityEngine;
using Rules;
using Rules.Objects;

public class RulesEventButton : MonoBehaviour
{
	public RulesHandle m_targetRulesHandle			= null;
	public string m_eventName = string.Empty;

	public virtual void Start()
	{
		UIEventListener.Get(gameObject).onClick += new UIEventListener.VoidDelegate(ButtonPress);
	}

	public void ButtonPress(GameObject go)
	{
		// Clicks do nothing until both a target handle and a non-empty event name are set.
		if(m_targetRulesHandle != null && !string.IsNullOrEmpty(m_eventName))
			m_targetRulesHandle.FireEvent(m_eventName, gameObject, m_targetRulesHandle.gameObject);
	}
}
