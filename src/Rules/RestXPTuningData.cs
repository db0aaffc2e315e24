namespace Rules
{
	/// <summary>
	/// Rested XP: how much builds up per tick while away, its cap, boost price and multipliers.
	/// </summary>
	public class RestXPTuningData
	{
		public float tick;
		public float xpGainedPerTick;
		public float maxRestXPPercent;
		public int restXPBoostCost;
		public int restXPBoostPerPurchase;
		public float restXPmultiplier;
		public float normalXPmultiplier;
	}
}
