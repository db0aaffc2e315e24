/// <summary>
/// The store screen's scene, as the transition screen checks for it.
/// </summary>
public static class PurchaseContext
{
	public const string SceneName = "purchase_screen";
}
