using UnityEngine;
using Rules;
using Utilities.Objects;

/// <summary>
/// Base of a screen's controller. Start gives the screen its rules handle, adds the status named
/// after the scene when the rules have one, and fires "enter_scene".
/// </summary>
public class ScreenContext : ElementsDefinition
{
	protected RulesHandle m_rulesHandle;

	protected GameManager m_gameManager
	{
		get { return GameManager.Instance; }
	}

	public virtual void Start()
	{
		m_rulesHandle = gameObject.GetComponent<RulesHandle>();
		if (m_rulesHandle == null)
		{
			m_rulesHandle = gameObject.AddComponent<RulesHandle>();
		}

		Status sceneStatus = RulesManager.Instance().GetByName<Status>(Application.loadedLevelName, false);
		if (sceneStatus != null)
		{
			m_rulesHandle.RulesMixin.AddStatus(sceneStatus, gameObject, gameObject);
		}
		m_rulesHandle.FireEvent("enter_scene", gameObject);
	}
}
