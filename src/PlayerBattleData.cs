/*
 * Per-player spawn setup: ordered loadout, seconds between spawns, team bitmask.
 */
using System.Collections.Generic;

public class PlayerBattleData
{
    public List<SpawnBattleData> loadout = new List<SpawnBattleData>();
    public float spawnTimer = 1.0f;

    public uint allegiance = 1;
}
