using System.Collections.Generic;

namespace online.common.services.leaderboards
{
	/// <summary>
	/// A user's entry on each map asked for; maps the user has no entry on are left out.
	/// </summary>
	public class UserLeaderboardsResponse
	{
		public Dictionary<string, LeaderboardEntry> entriesByMap;
	}
}
