/*
 * Spawns each player's loadout over time at team spawn markers. Participants are put in the static
 * list before the scene loads. Awake turns each one into a PlayerBattleInstance and publishes
 * Instance. Markers then use Instance to register under every team bit they cover. Each frame,
 * Update checks every instance and, once its timer has passed, spawns its next loadout entry at a
 * random marker of its team.
 */
using System.Collections.Generic;
using Rules;
using UnityEngine;

public class BattleManager: MonoBehaviour
{
    public string cameraPolicyName;
    /// <summary>
    /// Keyed by the single-bit team values 1 to 128; one marker can appear under several keys.
    /// </summary>
    private Dictionary<uint, List<BattleSpawnMarker>> teamSpawnerLookup = new Dictionary<uint, List<BattleSpawnMarker>>()
    {
        {(uint)BattleSpawnMarker.TeamAffected.Team1, new List<BattleSpawnMarker>()},
        {(uint)BattleSpawnMarker.TeamAffected.Team2, new List<BattleSpawnMarker>()},
        {(uint)BattleSpawnMarker.TeamAffected.Team3, new List<BattleSpawnMarker>()},
        {(uint)BattleSpawnMarker.TeamAffected.Team4, new List<BattleSpawnMarker>()},
        {(uint)BattleSpawnMarker.TeamAffected.Team5, new List<BattleSpawnMarker>()},
        {(uint)BattleSpawnMarker.TeamAffected.Team6, new List<BattleSpawnMarker>()},
        {(uint)BattleSpawnMarker.TeamAffected.Team7, new List<BattleSpawnMarker>()},
        {(uint)BattleSpawnMarker.TeamAffected.Team8, new List<BattleSpawnMarker>()},
    };

    private List<PlayerBattleInstance> battleInstances = new List<PlayerBattleInstance>();
    private List<int> playersNumSpawned = new List<int>();

    public static BattleManager Instance = null;
    public static List<PlayerBattleData> participants = new List<PlayerBattleData>();

    private void Awake()
    {
        Instance = this;
        for (int i = 0, ii = participants.Count; i < ii; ++i)
        {
            RegisterPlayer(participants[i]);
        }
    }

    public void RegisterTeamSpawner(uint allegiance, BattleSpawnMarker spawner)
    {
        // Adds the marker to every team whose bit is set in allegiance; for example, allegiance 5
        // lands in the Team1 and Team3 lists.
        foreach(KeyValuePair<uint, List<BattleSpawnMarker>> kv in teamSpawnerLookup)
        {
            if((kv.Key & allegiance) != 0)
            {
                kv.Value.Add(spawner);
            }
        }
    }

    public void RegisterPlayer(PlayerBattleData battleData)
    {
        battleInstances.Add(new PlayerBattleInstance(battleData));
    }

    public void Update()
    {
        float time = Time.time;
        for(int i = 0, ii = battleInstances.Count; i < ii; ++i)
        {
            PlayerBattleInstance instance = battleInstances[i];
            // spawnNextTime starts at 0, so the first entry spawns on the first frame; the
            // instance stops once the index reaches the loadout count.
            if (time >= instance.spawnNextTime && instance.currentSpawnIndex < instance.loadout.Count)
            {
                // The instance's allegiance must equal one of the eight single-bit keys, or this
                // lookup throws.
                List<BattleSpawnMarker> spawners = teamSpawnerLookup[instance.allegiance];
                // With no markers yet, the index and timer stay put and the spawn is retried next
                // frame.
                if (spawners.Count > 0)
                {
                    BattleSpawnMarker spawner = spawners[RulesManager.random.Next(0, spawners.Count)];
                    var loadout = instance.loadout[instance.currentSpawnIndex];
                    Rules.Object desc = RulesManager.Instance().GetByName<Rules.Object>(loadout.character);
                    spawner.Spawn(desc, instance.allegiance, loadout.level);
                    // With spawnTimer 1.0 and a spawn at 3.2 seconds, the next entry spawns at 4.2
                    // seconds or later.
                    instance.spawnNextTime = Time.time + instance.spawnTimer;
                    instance.currentSpawnIndex++;
                }
            }
        }
    }

    private void OnDestroy()
    {
        Instance = null;
    }
}
