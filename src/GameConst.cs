/// <summary>
/// Constants shared by the front end and the economy.
/// </summary>
public class GameConst
{
	/// <summary>
	/// The currency an item is priced in. The values match CommonInventoryManager.CurrencyTypes,
	/// since ItemStatus.currencyType holds either as an int.
	/// </summary>
	public enum CurrencyEnum
	{
		CURRENCY = 0,
		PREMIUM_CURRENCY,
		PVP_CURRENCY,
		FREE,
	}
}
