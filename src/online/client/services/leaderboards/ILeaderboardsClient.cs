using online.common.services.leaderboards;

namespace online.client.services.leaderboards
{
	public interface ILeaderboardsClient
	{
		/// <summary>
		/// Gets a user's leaderboard stats.
		/// </summary>
		/// <param name="userId">User identifier.</param>
		/// <param name="maps">Optional: maps to query, empty list is interpreted as all.</param>
		/// <param name="reportMetaKeys">Optional: meta keys to query, null or empty array is intepreted as all.</param>
		/// <returns>UserLeaderboardsResponse object.</returns>
		bootstrap.IServiceRequest<UserLeaderboardsResponse> GetUserLeaderboardsByMaps( string userId, string[] maps, string[] reportMetaKeys = null);

		/// <summary>
		/// startRank and limit default to zero and reportMetaKeys to null, so these arguments can
		/// be omitted.
		/// </summary>
		bootstrap.IServiceRequest<LeaderboardsByMapResponse> GetLeaderboardsByMap(
			string sessionToken, 
			string map,
			string[] userIds = null,
			LeaderboardStatEntryView view = null,
			string[] reportMetaKeys = null,
			int startRank = 0,
			int limit = 0);

	}
}
