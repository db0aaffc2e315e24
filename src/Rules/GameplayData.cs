namespace Rules
{
	/// <summary>
	/// Boost and respawn prices, inventory size, gameplay scoring numbers and the heights above and
	/// below which a search counts a target as ABOVE or BELOW.
	/// </summary>
	public class GameplayData
	{
		public int grenadeInGameCost;
		public int grenadePreGameCost;
		public int grenadePreGamePerPurchase;
		public int rageInGameCost;
		public int ragePreGameCost;
		public int ragePreGamePerPurchase;
		public int respawnInGameCost;
		public int respawnInGameCostScalePerUse;
		public int secondaryResourceCost;
		public int initialInventorySize;
		public float deliverNowTimePerPremiumUnit;
		public float damageTakenScorePercent;
		public float killSlowSpeed;
		public float killSlowDuration;
		public float AboveSearchVal = 6f;
		public float BelowSearchVal = -6f;
	}
}
