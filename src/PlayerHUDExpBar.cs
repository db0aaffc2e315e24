/*
 * Drives the experience bar as two layered sprites: the "high" sprite is set straight to the
 * current experience fraction each frame, and the "low" sprite climbs toward it by a fixed step
 * per frame, snapping down if it ends up ahead. A rested sprite pair shows current plus banked
 * rested experience, and a VFX object plays on each level change. At level 55 or above Start fills
 * the bar green and sets maxLevel, which stops all Update work.
 */
using UnityEngine;
using Rules;

public class PlayerHUDExpBar : MonoBehaviour
{
	public UISprite m_ExpBarSpriteLow;
	public UISprite m_ExpBarSpriteHigh;
	public UISprite m_RestedExpBarSprite;
	public UISprite m_RestedExpBarSpriteOverlay;
	public Color RestXPColour = Color.cyan;

	public GameObject expBarVFX;
	public bool maxLevel = false;

	private int currentLevel;

	CombatData m_cd;
	/// <summary>
	/// Caches the main player's CombatData on first success and returns null until LevelManager and
	/// its MainPlayer exist.
	/// </summary>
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

	void Awake()
	{
		// The rest colour is used while rested experience is banked or the rest boost is active;
		// Awake needs the main player to exist already.
		if(Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.accumulatedRestXP > 0 || m_PlayerCombatData.usingRestXPBoost)
		{
			m_ExpBarSpriteLow.color = RestXPColour;
		}
	}

	// Use this for initialization
	void Start()
	{
		if (m_PlayerCombatData.m_level < 55)
		{
			m_ExpBarSpriteLow.fillAmount = m_PlayerCombatData.m_exp / m_PlayerCombatData.expRequired;
			// Update compares against this to detect a level-up.
			currentLevel = m_PlayerCombatData.m_level;
		}
		else
		{
			m_ExpBarSpriteLow.fillAmount = 1f;
			m_ExpBarSpriteLow.color = Color.green;
			maxLevel = true;
		}
	}

	// Update is called once per frame
	void Update()
	{
		if (!maxLevel)
		{
			if (m_PlayerCombatData.m_level != currentLevel)
			{
				currentLevel = m_PlayerCombatData.m_level;
				expBarVFX.SetActive(true);
			}

			if (expBarVFX.activeSelf)
			{
				bool allStopped = true;
				// The VFX is switched off once every child particle system has stopped playing.
				foreach (ParticleSystem ps in expBarVFX.GetComponentsInChildren<ParticleSystem>())
				{
					if (ps.isPlaying)
					{
						allStopped = false;
					}
				}

				if (allStopped)
				{
					expBarVFX.SetActive(false);
				}
			}

			if (m_ExpBarSpriteLow != null && m_ExpBarSpriteHigh != null)
			{
				m_ExpBarSpriteHigh.fillAmount = m_PlayerCombatData.m_exp / m_PlayerCombatData.expRequired;

				if (m_ExpBarSpriteLow.fillAmount < m_ExpBarSpriteHigh.fillAmount)
				{
					// A step of 0.0005 per frame means closing a gap from 0.2 to 0.5 takes 600
					// frames, so the speed depends on frame rate.
					m_ExpBarSpriteLow.fillAmount += 0.0005f;
				}
				else if(m_ExpBarSpriteLow.fillAmount > m_ExpBarSpriteHigh.fillAmount)
				{
					m_ExpBarSpriteLow.fillAmount = m_ExpBarSpriteHigh.fillAmount;
				}

				if (m_RestedExpBarSprite != null)
				{

					if (m_RestedExpBarSprite.gameObject.activeSelf)
					{
						// Rested sprites hide when no rested experience remains and no boost is
						// active, fill completely under the boost, and otherwise show (m_exp +
						// accumulatedRestXP) / expRequired capped at 1, so 300 + 900 over 1000
						// gives 1.
						if (Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.accumulatedRestXP <= 0 && !m_PlayerCombatData.usingRestXPBoost)
						{
							m_RestedExpBarSprite.gameObject.SetActive(false);
							m_RestedExpBarSpriteOverlay.gameObject.SetActive(false);
						}
						else if (m_PlayerCombatData.usingRestXPBoost)
						{
							m_RestedExpBarSprite.fillAmount = 1f;
							m_RestedExpBarSpriteOverlay.fillAmount = 1f;
						}
						else
						{
							float amount = (m_PlayerCombatData.m_exp + Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.accumulatedRestXP) / m_PlayerCombatData.expRequired;
							if (amount > 1)
							{
								amount = 1;
							}

							m_RestedExpBarSprite.fillAmount = amount;
							m_RestedExpBarSpriteOverlay.fillAmount = amount;
						}
					}
					else
					{
						if (Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.accumulatedRestXP > 0 || m_PlayerCombatData.usingRestXPBoost)
						{
							m_RestedExpBarSprite.gameObject.SetActive(true);
							m_RestedExpBarSpriteOverlay.gameObject.SetActive(true);
							m_ExpBarSpriteLow.color = RestXPColour;
						}
					}
				}
			}
		}
	}
}
