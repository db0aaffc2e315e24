using System.Collections.Generic;

namespace Rules.StarRewards
{
	/// <summary>
	/// The star reward tiers, fewest stars first.
	/// </summary>
	public class StarRewardList
	{
		public List<StarReward> rewardList = new List<StarReward>();
	}
}
