/// <summary>
/// Runtime spawn state for one player; shares the source's loadout list, not a copy.
/// </summary>
public class PlayerBattleInstance: PlayerBattleData
{
    public float spawnNextTime = 0.0f;
    public int currentSpawnIndex = 0;

    public PlayerBattleInstance(PlayerBattleData source)
    {
        loadout = source.loadout;
        spawnTimer = source.spawnTimer;
        allegiance = source.allegiance;
    }
}
