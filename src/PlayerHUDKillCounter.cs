/*
 * Shows the Scores singleton's Score on this object's UILabel, starting from "0" set in Awake.
 * Update writes it every frame once the label, the main player's CombatData and Scores all exist.
 */
using UnityEngine;
using Rules;

public class PlayerHUDKillCounter : MonoBehaviour
{
	private UILabel m_killCounter;

	CombatData m_cd;
	private CombatData m_PlayerCombatData
	{
		get
		{
			if (m_cd == null && LevelManager.Instance != null && LevelManager.Instance.MainPlayer != null)
			{
				m_cd = LevelManager.Instance.MainPlayer.GetComponent<CombatData>();
			}

			return m_cd;
		}
	}

	// Use this for initialization
	void Awake()
	{
		
		m_killCounter = gameObject.GetComponent<UILabel>();

		if (m_killCounter != null)
		{
			m_killCounter.text = "0";
		}
	}

	// Use this for initialization
	void Start()
	{
	
	}

	// Update is called once per frame
	void Update()
	{
		if (m_killCounter != null && m_PlayerCombatData != null && Singleton<Scores>.Exists)
		{
			m_killCounter.text = Singleton<Scores>.Instance.Score.ToString();		
		}	
	}
}
