/*
 * Animates health as two sliders and a text label. On damage the low slider drops at once while
 * the high one holds the old value; on healing the high slider rises at once while the low one
 * holds. Once health has stayed unchanged for HealthBarDelayBeforeCatchUp seconds, the held slider
 * steps toward the target by HealthBarCatchUpSpeed × 0.0001 per frame while a VFX object shows.
 * CurrentHealthPercent is read as 0 to 100 and scaled by 0.01 into slider range.
 */
using UnityEngine;
using Rules;

public class PlayerHUDHealthBar : MonoBehaviour
{	
	public UISlider m_healthBarLow;
	public UISlider m_healthBarHigh;
	private UISprite m_healthBarChangeSprite;
	public UILabel HealthBarLabel;
	public GameObject healthBarVFX;
	/// <summary>
	/// Health percent seen on the previous frame; it starts at 100 to match the full bars set in
	/// Awake.
	/// </summary>
	private float m_PreviousHealthPercent = 100;
	private float m_currentHealthBar;
	/// <summary>
	/// Seconds since CurrentHealthPercent last moved by 0.0001 or more; any larger change resets it
	/// to 0.
	/// </summary>
	private float m_NoHealthChangeTime;
	public float HealthBarCatchUpSpeed = 20;
	public float HealthBarDelayBeforeCatchUp = .5f;
	private readonly float MinimumHealthDifference = .0005f;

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

	void Awake()
	{
		if (m_healthBarLow != null)
		{
			m_healthBarLow.sliderValue = 1f;
		}

		if (m_healthBarHigh != null)
		{
			m_healthBarHigh.sliderValue = 1f;
		}
		m_currentHealthBar = 1f;

		// The change sprite is the high slider's foreground; its alpha is 0.5 while losing health
		// and 1 while gaining.
		m_healthBarChangeSprite = m_healthBarHigh.foregroundWidget.GetComponent<UISprite>();
	}

	// Use this for initialization
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{
		if (m_PlayerCombatData != null)
		{
			if (m_healthBarLow != null && m_healthBarHigh != null)
			{
				// At zero health both sliders and the tracked value snap to the target, skipping
				// the delay and the catch-up.
				if (m_PlayerCombatData.CurrentHealthPercent < 0.0001f)
				{
					//Reset the bars if the player has no health left
					float sliderValue = m_currentHealthBar = m_PlayerCombatData.CurrentHealthPercent * 0.01f;
					m_healthBarLow.sliderValue = sliderValue;
					m_healthBarHigh.sliderValue = sliderValue;
				}
				else
				{
					if (Mathf.Abs(m_PreviousHealthPercent - m_PlayerCombatData.CurrentHealthPercent) < .0001f)
					{
						m_NoHealthChangeTime += Time.deltaTime;
					}
					else
					{
						m_PreviousHealthPercent = m_PlayerCombatData.CurrentHealthPercent;
						m_NoHealthChangeTime = 0;
					}

					// Positive means the shown bar is above real health (damage), negative means
					// below (healing); a bar at 0.8 with health 50 gives 0.3.
					float amountToChange = m_currentHealthBar - (m_PlayerCombatData.CurrentHealthPercent * 0.01f);

					if (Mathf.Abs(amountToChange) < MinimumHealthDifference)
					{
						healthBarVFX.SetActive(false);
						
						float sliderValue = m_currentHealthBar = m_PlayerCombatData.CurrentHealthPercent * 0.01f;
						m_healthBarLow.sliderValue = sliderValue;
						m_healthBarHigh.sliderValue = sliderValue;
					}
					else if (amountToChange > MinimumHealthDifference)
					{
						m_healthBarLow.sliderValue = m_PlayerCombatData.CurrentHealthPercent * 0.01f;
						
						m_healthBarChangeSprite.alpha = .5f;

						if (m_NoHealthChangeTime > HealthBarDelayBeforeCatchUp)
						{
							healthBarVFX.SetActive(true);
							
							// The gap measured in steps: at the default speed of 20 a step is
							// 0.002, so a gap of 0.3 is 150 steps, and a gap under one step
							// truncates to 0 and both sliders snap to the target.
							int amountToReduceLoops = (int)(amountToChange / (HealthBarCatchUpSpeed * .0001f));
							if (amountToReduceLoops == 0)
							{
								float sliderValue = m_currentHealthBar = m_PlayerCombatData.CurrentHealthPercent * 0.01f;
								m_healthBarLow.sliderValue = sliderValue;
								m_healthBarHigh.sliderValue = sliderValue;
							}
							else
							{
								m_healthBarHigh.sliderValue = m_currentHealthBar;
								m_currentHealthBar -= (HealthBarCatchUpSpeed * .0001f);
							}
						}
					}
					else if (amountToChange < -1 * MinimumHealthDifference)
					{
						m_healthBarHigh.sliderValue = m_PlayerCombatData.CurrentHealthPercent * 0.01f;
						
						m_healthBarChangeSprite.alpha = 1;

						if (m_NoHealthChangeTime > HealthBarDelayBeforeCatchUp)
						{
							healthBarVFX.SetActive(true);
							int amountToReduceLoops = (int)(amountToChange / (HealthBarCatchUpSpeed * .0001f));
							
							if (amountToReduceLoops == 0)
							{
								float sliderValue = m_currentHealthBar = m_PlayerCombatData.CurrentHealthPercent * 0.01f;
								
								m_healthBarLow.sliderValue = sliderValue;
								m_healthBarHigh.sliderValue = sliderValue;
							}
							else
							{
								m_healthBarLow.sliderValue = m_currentHealthBar;
								
								m_currentHealthBar += (HealthBarCatchUpSpeed * .0001f);
							}
						}
					}
				}
            }

			if (HealthBarLabel != null)
			{
                string displayedHealth = RulesManager.Instance().callbacks.GetDisplayNumber((int)m_PlayerCombatData.m_healthPoints);
                string displayedMax = RulesManager.Instance().callbacks.GetDisplayNumber((int)m_PlayerCombatData.m_maxHealthPoints);

				HealthBarLabel.text = displayedHealth + "/" + displayedMax;
			}
			
		}	
	}
}
