/*
 * Shows the main player's secondary resource as a sprite fill and reveals a cost display once the
 * remaining amount falls to the tuned minimum or below. Start sets the cost label to
 * secondaryResourceCost times the player's level, and Update refreshes the fill and the display.
 */
using UnityEngine;
using Rules;

public class PlayerHUDSecondaryResourceBars : MonoBehaviour
{
	public UISprite SecondaryResourceSprite;

	public GameObject SecondaryCostDisplay;
	public UILabel SecondaryCostLabel;

	CombatData m_cd;
	/// <summary>
	/// Starting at -1 makes the first refresh set the fill; that first call in Start still uses the
	/// default minimum of 20, because the tuned value is read afterwards.
	/// </summary>
	private int m_lastSecondaryResourceRemaining = -1;
	private int m_secondaryResourceUseMin = 20;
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
	void Start()
	{
		DisplayResourcesRemaining();

		GameTuningData gameTuningData = RulesManager.Instance().GetByName<GameTuningData>("GlobalTuningData", true);

		m_secondaryResourceUseMin = gameTuningData.secondaryResourceUseMin;
		SecondaryCostLabel.text = (gameTuningData.gameplayData.secondaryResourceCost * LevelManager.Instance.MainPlayer.GetComponent<CombatData>().m_level).ToString();

	}

	// Update is called once per frame
	void Update()
	{
		DisplayResourcesRemaining();
	}

	private void DisplayResourcesRemaining()
	{
		if (m_PlayerCombatData.secondaryResourceRemaining != m_lastSecondaryResourceRemaining)
		{
			// Fill is remaining over max as floats, so 30 of 120 gives 0.25, and it is recomputed
			// only when the remaining amount changes.
			SecondaryResourceSprite.fillAmount = (float)m_PlayerCombatData.secondaryResourceRemaining / (float)m_PlayerCombatData.secondaryResourceMax;
		}

		m_lastSecondaryResourceRemaining = m_PlayerCombatData.secondaryResourceRemaining;

		if (m_lastSecondaryResourceRemaining <= m_secondaryResourceUseMin)
		{
			if (!SecondaryCostDisplay.activeSelf)
			{
				SecondaryCostDisplay.SetActive(true);
			}
		}
		else
		{
			if (SecondaryCostDisplay.activeSelf)
			{
				SecondaryCostDisplay.SetActive(false);
			}
		}
	}
}
