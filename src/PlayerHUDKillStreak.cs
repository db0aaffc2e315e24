/*
 * Shows the current combo streak on three labels: its localised name, its score with a localised
 * upper-case points suffix, and its multiplier, refreshed each frame while Scores and LevelManager
 * exist.
 */
using UnityEngine;
using Rules;
using TalviNia;
using System;

public class PlayerHUDKillStreak : MonoBehaviour
{
	public UILabel m_killStreak;
	public UILabel m_killStreakMultiplier;
	public UILabel m_killStreakValue;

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
		
	
	}

	/// <summary>
	/// Comparer that puts combo streak entries in ascending maxRange order; Start sorts the shared
	/// tuning list with it in place.
	/// </summary>
	static public int SortByRange(ComboStreakData a, ComboStreakData b)
	{
        if (a.maxRange > b.maxRange)
		{
			return 1;
		}
		else
		{
			return -1;
		}
	}

	// Use this for initialization
	void Start()
	{
		GameTuningData gameTuningData = RulesManager.Instance().GetByName<GameTuningData>("GlobalTuningData", true);
		gameTuningData.comboStreakList.Sort(SortByRange);
		
	}

	/// <summary>
	/// The count argument is not read; the title comes from the player's current combo streak
	/// tuning entry through LocManager, or stays "Combo Streak!" when there is no player or no
	/// entry.
	/// </summary>
	private string GetKillStreakText(float count)
	{
		string comboText = "Combo Streak!";

		ComboStreakData comboStreakTuningData = m_PlayerCombatData != null ? m_PlayerCombatData.GetCurrentComboStreakTuningData() : null;
		if (comboStreakTuningData != null)
		{
			comboText = LocManager.Instance.GetLocString(comboStreakTuningData.locID);
		}	

		return comboText;
	}

	// Update is called once per frame
	void Update()
	{
		if (Singleton<Scores>.Exists && Singleton<LevelManager>.Exists)
		{
			m_killStreak.text = GetKillStreakText(Singleton<Scores>.Instance.comboStreakValueForDisplay);

			string points = LocManager.Instance.GetLocString("points_abbreviation_id").ToUpper();
			m_killStreakValue.text = Singleton<Scores>.Instance.comboScoreForDisplay.ToString() + " " + points; //points
			m_killStreakMultiplier.text = Singleton<Scores>.Instance.comboStreakValueForDisplay.ToString(); //Multiplier
		}
	}
}
