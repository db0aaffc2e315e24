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
    /// <summary>
    /// Each run of a level, a retry too, starts with empty results.
    /// </summary>
    public override void OnEnterGameScene()
    {
        Singleton<GameManager>.Instance.SessionData.levelResultsData.Clear();
        Singleton<GameManager>.Instance.SessionData.levelResultsData.hasLevelStarted = true;
        // The rules' team searches read the search manager's table, kept while the level runs.
        Singleton<SearchManager>.Instance.Activate(true);
    }

    public override void OnLeaveGameScene()
    {
        Singleton<SearchManager>.Instance.Activate(false);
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
        entity.GetComponent<CombatData>().SetAllegiance((uint)AllegianceTeam.Team1);
    }

    /// <summary>
    /// The main player tracks its stats and gameplay logic, takes the player's input, and takes the
    /// level and gear of the inventory player.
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
        if (entity.GetComponent<GameplayInputHandler>() == null)
        {
            entity.AddComponent<GameplayInputHandler>();
        }
        // The boosts the player brings into the level, up to its containers; pickups start at none.
        entity.GetComponent<CombatData>().SetupBoosts();
        // A rested XP boost switched on before the mission is used up as the mission starts.
        SessionData.LevelSetupData setup = Singleton<GameManager>.Instance.SessionData.levelSetupData;
        Dictionary<string, int> boosts = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.boosts;
        if (setup.usingRestXPBoost && boosts["rxp"] > 0)
        {
            boosts["rxp"]--;
            entity.GetComponent<CombatData>().usingRestXPBoost = true;
        }
        setup.usingRestXPBoost = false;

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
            to.m_exp = from.m_exp;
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

    /// <summary>
    /// The mission is won: its results are scored, the stars earned and the player's results for
    /// the node, experience, currency and loot are kept.
    /// </summary>
    public override void levelEvent_OnLevelComplete(Hashtable data)
    {
        SessionData session = Singleton<GameManager>.Instance.SessionData;
        SessionData.LevelResultsData results = session.levelResultsData;
        results.isLevelCompleted = true;
        RecordResults(results);
        ScoreResults(session, results);

        // what dropped for the player in this level is the level's loot
        results.levelLootRewards.AddRange(session.wargearRewards);
        session.wargearRewards.Clear();

        if (session.currentNode != null && session.currentMission != null)
        {
            if (!IPlayerData.LevelResults.ContainsKey(session.currentNode.id))
            {
                IPlayerData.LevelResults.Add(session.currentNode.id, new LevelResultsStats());
            }
            LevelResultsStats stats = IPlayerData.LevelResults[session.currentNode.id];
            int bestScore;
            bool hadScore = stats.challengeScores.TryGetValue(session.currentChallengeIndex, out bestScore);
            stats.RecordChallengeResult(session.currentMission.name, session.currentChallengeIndex, true, results.levelStars, results.levelScore);
            results.setBestScore = !hadScore || results.levelScore > bestScore;
            results.levelBestScore = stats.challengeScores[session.currentChallengeIndex];
            TransitionScreenContext.QueueNetworkReports(session.currentNode.id, results.levelScore, stats.skullsAwarded, results);
        }

        KeepPlayerExperience(session);
        GameLogicFunctions.AssignCurrency(true);
        Singleton<OnboardingManager>.Instance.RunLevelCompleteEvent();
        Singleton<GameManager>.Instance.SavedData.SavePlayerData(false);
    }

    public override void levelEvent_OnLevelQuit(Hashtable data)
    {
        RecordResults(Singleton<GameManager>.Instance.SessionData.levelResultsData);
    }

    /// <summary>
    /// The score the results screen tallies: kills and combos, plus or minus the time against the
    /// challenge's target (a second is worth 1/timeFromValue points, counted up to the challenge's
    /// longest time), less the wounds; and the stars it earns against the challenge's thresholds,
    /// which are percentages of the best possible score rounded to fives.
    /// </summary>
    private void ScoreResults(SessionData session, SessionData.LevelResultsData results)
    {
        GameTuningData tuning = RulesManager.Instance().GetAllOfType<GameTuningData>()[0];
        Challenge challenge = session.currentChallenge;
        if (challenge != null && tuning.scoreData.timeFromValue > 0)
        {
            float bestTime = session.BestPossibleMissionTime();
            float minTime = (float)System.Convert.ToDouble(challenge.data.Get("minTime")) * 0.01f * bestTime;
            float maxTime = (float)System.Convert.ToDouble(challenge.data.Get("maxTime")) * 0.01f * bestTime;
            results.timeScore = (int)((minTime - Mathf.Min(results.levelTime, maxTime)) / tuning.scoreData.timeFromValue);
        }
        float wounds = results.levelDamageTaken * tuning.gameplayData.damageTakenScorePercent;
        results.levelScore = Mathf.Max(0, (int)(results.killScore + results.comboScore + results.timeScore - wounds));

        results.levelStars = 0;
        if (challenge == null)
        {
            return;
        }
        float bestScore = session.BestPossibleMissionScore();
        string[] thresholds = { "OneStarThreshold", "TwoStarThreshold", "ThreeStarThreshold" };
        for (int i = 0; i < thresholds.Length; i++)
        {
            int percent;
            int.TryParse(challenge.data.Get(thresholds[i]), out percent);
            if (results.levelScore >= (int)(Mathf.Round(percent * bestScore * 0.01f / 5) * 5))
            {
                results.levelStars = i + 1;
            }
        }
    }

    /// <summary>
    /// The level and experience the player reached are kept for the character and its inventory
    /// player.
    /// </summary>
    private void KeepPlayerExperience(SessionData session)
    {
        GameObject player = LevelManager.Instance.MainPlayer;
        CombatData combat = player != null ? player.GetComponent<CombatData>() : null;
        if (combat == null)
        {
            return;
        }
        IPlayerData.level = combat.m_level;
        IPlayerData.exp = combat.m_exp;
        CombatData inventoryCombat = session.InventoryPlayerObject != null ? session.InventoryPlayerObject.GetComponent<CombatData>() : null;
        if (inventoryCombat != null)
        {
            inventoryCombat.LevelSet(combat.m_level);
            inventoryCombat.m_exp = combat.m_exp;
        }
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
