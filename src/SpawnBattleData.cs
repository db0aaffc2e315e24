/// <summary>
/// One loadout entry: the rules object name to spawn and its level.
/// </summary>
public class SpawnBattleData
{
    public string character = string.Empty;
    public int level = 0;

    public SpawnBattleData(string characterRef, int levelRef)
    {
        character = characterRef;
        level = levelRef;
    }
}
