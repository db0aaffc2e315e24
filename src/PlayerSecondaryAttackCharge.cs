/*
 * Writes the main player's secondary attack charge, rounded to the nearest whole number, to this
 * object's UILabel each frame. The label starts at "0", and updates wait until both it and the
 * player's CombatData exist.
 */
using UnityEngine;
using Rules;

public class PlayerSecondaryAttackCharge : MonoBehaviour
{
	private UILabel m_ChargeIndicator;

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
		
		m_ChargeIndicator = gameObject.GetComponent<UILabel>();

		if (m_ChargeIndicator != null)
		{
			m_ChargeIndicator.text = "0";
		}
	}

	// Use this for initialization
	void Start()
	{
	
	}

	// Update is called once per frame
	void Update()
	{
		if (m_ChargeIndicator != null && m_PlayerCombatData != null)
		{
			int charge = Mathf.RoundToInt(m_PlayerCombatData.secondaryAttackCharge);
			m_ChargeIndicator.text = charge.ToString();
		}	
	}
}
