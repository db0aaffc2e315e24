using Rules.Objects;

namespace Rules.StarRewards
{
	/// <summary>
	/// A tier of star rewards: the loot given once the player has earned that many stars.
	/// </summary>
	public class StarReward : RuleObject
	{
		public int stars;
		public string loot;
	}
}
