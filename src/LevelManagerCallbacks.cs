using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rules;

/// <summary>
/// This game's level callbacks: players get the parts the mission needs, the main player wears
/// the gear of the inventory player, and the level's outcome is written to the session's level
/// results.
/// </summary>
public class LevelManagerCallbacks : CommonLevelManagerCallbacks
{
    public override void OnEnterGameScene()
    {
        Singleton<GameManager>.Instance.SessionData.levelResultsData.hasLevelStarted = true;
    }

    public override void OnLeaveGameScene()
    {
        if (Audio.AudioManager.Exists)
        {
            Audio.AudioManager.Instance.StopAllSoundAlters();
        }
    }

    /// <summary>
    /// Every player measures its speed and logs its level events.
    /// </summary>
    public override void SetupPlayer(PlayerSpawn spawn, GameObject entity)
    {
        if (entity.GetComponent<SpeedModel>() == null)
        {
            entity.AddComponent<SpeedModel>();
        }
        if (entity.GetComponent<LevelEventTracker>() == null)
        {
            entity.AddComponent<LevelEventTracker>();
        }
        entity.tag = AllegianceTeam.Team1.ToString();
    }

    /// <summary>
    /// The main player tracks its stats and gameplay logic, and takes the level and gear of the
    /// inventory player.
    /// </summary>
    public override void SetupMainPlayer(PlayerSpawn spawn, GameObject entity)
    {
        if (entity.GetComponent<GameplayStatTracker>() == null)
        {
            entity.AddComponent<GameplayStatTracker>();
        }
        if (entity.GetComponent<GameplayLogicHandler>() == null)
        {
            entity.AddComponent<GameplayLogicHandler>();
        }

        GameObject inventoryPlayer = Singleton<GameManager>.Instance.SessionData.InventoryPlayerObject;
        if (inventoryPlayer == null)
        {
            return;
        }

        CombatData from = inventoryPlayer.GetComponent<CombatData>();
        CombatData to = entity.GetComponent<CombatData>();
        if (from != null && to != null)
        {
            to.LevelSet(from.m_level);
        }

        WargearManager fromGear = inventoryPlayer.GetComponent<WargearManager>();
        WargearManager toGear = entity.GetComponent<WargearManager>();
        if (fromGear != null && toGear != null && fromGear.equippedGear != null)
        {
            List<string> names = new List<string>();
            List<int> levels = new List<int>();
            foreach (WargearInstance gear in fromGear.equippedGear)
            {
                names.Add(gear.desc.name);
                levels.Add(gear.level);
            }
            toGear.EquipWargear(names, levels);
        }
    }

    /// <summary>
    /// Other players run on the main player's side.
    /// </summary>
    public override void SetupNonUserPlayer(PlayerSpawn spawn, GameObject entity)
    {
        CombatData mainCombat = LevelManager.Instance.MainPlayer.GetComponent<CombatData>();
        CombatData combat = entity.GetComponent<CombatData>();
        if (mainCombat != null && combat != null)
        {
            combat.SetAllegiance(mainCombat.Allegiance);
        }
    }

    public override void levelEvent_OnLevelComplete(Hashtable data)
    {
        SessionData.LevelResultsData results = Singleton<GameManager>.Instance.SessionData.levelResultsData;
        results.isLevelCompleted = true;
        RecordResults(results);
    }

    public override void levelEvent_OnLevelQuit(Hashtable data)
    {
        RecordResults(Singleton<GameManager>.Instance.SessionData.levelResultsData);
    }

    /// <summary>
    /// Copies score, time, kills, damage and currency of the main player into the results.
    /// </summary>
    private void RecordResults(SessionData.LevelResultsData results)
    {
        results.missionLevel = LevelManager.Instance.CurrentLevel;
        if (Scores.Exists)
        {
            results.levelScore = Scores.Instance.Score;
        }

        GameObject player = LevelManager.Instance.MainPlayer;
        GameplayStatTracker stats = player != null ? player.GetComponent<GameplayStatTracker>() : null;
        if (stats == null)
        {
            return;
        }

        results.levelTime = stats.GetTimeScore();
        results.timeScore = (int)stats.GetTimeScore();
        results.levelKills = stats.LevelKills;
        results.killScore = (int)stats.KillScore;
        results.comboScore = (int)stats.ComboScore;
        results.deathCount = stats.LevelDeaths;
        results.levelDamageDone = stats.LevelDamageDone;
        results.levelDamageTaken = stats.LevelDamageTaken;
        results.levelDamageBlocked = stats.LevelDamageBlocked;
        results.levelRangeDamage = stats.LevelRangeDamage;
        results.levelMeleeDamage = stats.LevelMeleeDamage;
        results.levelRewardCurrency = stats.LevelGainedCurrency;

        results.m_meleeStats.killsByCreatureType = new Dictionary<string, int>(stats.MeleeKillsByCreatureType);
        results.m_meleeStats.damageByCreatureType = new Dictionary<string, int>(stats.MeleeDamageByCreatureType);
        results.m_rangedStats.killsByCreatureType = new Dictionary<string, int>(stats.RangedKillsByCreatureType);
        results.m_rangedStats.damageByCreatureType = new Dictionary<string, int>(stats.RangedDamageByCreatureType);
    }
}
