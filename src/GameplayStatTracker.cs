/*
 * Exposes a player's per-level combat statistics by reading them directly from the CombatData
 * component on the same object, and keeps a separate time score. Start caches RulesHandle and
 * CombatData, and every stat property reads cd, so those properties depend on Start having run.
 * Each frame, Update adds the frame's delta time to the score while the rules mixin has an active
 * status and no pause_time status. ResetTimeScore overwrites the score, and GameplayLogicHandler
 * reads it through GetTimeScore when it records events.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameplayStatTracker : MonoBehaviour 
{
	private float m_timeScore = 0;
	private RulesHandle m_rulesHandle;

    /// <summary>
    /// Public, but Start overwrites it with this object's CombatData.
    /// </summary>
    public CombatData cd;

    public float ComboScore = 0;

    public float LevelRangeDamage = 0;
    public float LevelMeleeDamage = 0;
    public int LevelDeaths = 0;
    public int LevelGainedCurrency = 0;
    public List<string> LevelLootRewards = new List<string>();

	// stat definitions

    // Kills and Score
    public float KillScore
    {
        get
        {
            return cd.score;
        }
    }

    public int LevelKills
    {
        get
        {
            return cd.kills;
        }
    }

    public Dictionary<string, int> MeleeKillsByCreatureType//per level variations
    {
        get
        {
            return cd.m_meleeStats.killsByCreatureType;
        }
    }

    public Dictionary<string, int> MeleeDamageByCreatureType//per level variations
    {
        get
        {
            return cd.m_meleeStats.damageByCreatureType;
        }
    }

    public Dictionary<string, int> RangedKillsByCreatureType  // per level variations
    {
        get
        {
            return cd.m_rangeStats.killsByCreatureType;
        }
    }

    public Dictionary<string, int> RangedDamageByCreatureType//per level variations
    {
        get
        {
            return cd.m_rangeStats.damageByCreatureType;
        }
    }

    // Damage
    public float LevelDamageDone
    {
        get
        {
            return cd.damageDone;
        }
    }

    public float LevelDamageTaken
    {
        get
        {
            return cd.damageTaken;
        }
    }

    public float LevelDamageBlocked
    {
        get
        {
            return cd.damageBlocked;
        }
    }
    public Dictionary<string, int> pickedUpBoosts // perlevel
    {
        get
        {
            return cd.pickedUpBoosts;
        }
    }

	public void Start()
	{
		m_rulesHandle = gameObject.GetComponent<RulesHandle>();
        cd = gameObject.GetComponent<CombatData>();
	}
	
	public void Update()
	{
		UpdateTimeScore();
	}
	
	/// <summary>
	/// Sets the score to the given value; later frames then add to it.
	/// </summary>
	public void ResetTimeScore(float time)
	{
		m_timeScore = time;
	}
	
	private void UpdateTimeScore() 
	{	
		// One list is passed by reference to both tag checks; its contents are not read here.
		List<Rules.StatusInstance> stati = new List<Rules.StatusInstance>();
		if (m_rulesHandle.RulesMixin.HasStatusWithTag("active", ref stati))
		{
			// Time counts only while the player is active and not paused; e.g. at 60 fps, one
			// active, unpaused second adds about 1.0.
			if(!m_rulesHandle.RulesMixin.HasStatusWithTag("pause_time", ref stati))
			{
				m_timeScore+=Time.deltaTime;
			}
		}
	}
	
	public float GetTimeScore()
	{
		return m_timeScore;
	}
}
