using System.Collections.Generic;

namespace online.common.services.leaderboards
{
	/// <summary>
	/// One user's place on a leaderboard, with the stats and report meta values behind it.
	/// </summary>
	public class LeaderboardEntry
	{
		public string userId;
		public int rank;
		public Dictionary<string, float> stats;
		public Dictionary<string, string> meta;
	}
}
