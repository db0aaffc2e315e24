namespace online.common.services.leaderboards
{
	/// <summary>
	/// Entries of one leaderboard in rank order, from the requested start rank.
	/// </summary>
	public class LeaderboardsByMapResponse
	{
		public string map;
		public LeaderboardEntry[] entries;
	}
}
