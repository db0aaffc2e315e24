/// <summary>
/// The green health bar of the player's side.
/// </summary>
public class HealthBarGreen : HealthBar
{
    protected override string PrefabPath
    {
        get { return "Prefabs/HealthBarGreen"; }
    }
}
