/// <summary>
/// The inventory screen's scene, as the transition screen checks for it.
/// </summary>
public static class InventoryContext
{
	public const string SceneName = "inventory_screen";
}
