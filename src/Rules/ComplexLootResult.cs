namespace Rules
{
	/// <summary>
	/// A loot pick that is not an item but a set of rewards (currency, icon, rarity...).
	/// </summary>
	public class ComplexLootResult
	{
		public KeyValueData rewards;
	}
}
