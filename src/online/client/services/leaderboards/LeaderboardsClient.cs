/*
 * Reads leaderboards by GET, with lists, the view and paging passed as query parameters.
 */
using System.Collections.Specialized;

using online.client.bootstrap;
using online.common.services.leaderboards;

namespace online.client.services.leaderboards
{
	/// <summary>
	/// Leaderboards service: the leaderboards are built from reported match outcomes, one per map.
	/// </summary>
	public class LeaderboardsClient : ServiceClient, ILeaderboardsClient
	{
		public LeaderboardsClient(IHttpProvider http, string baseUrl, NameValueCollection clientHeaders)
			: base(http, baseUrl, clientHeaders)
		{
		}

		public IServiceRequest<UserLeaderboardsResponse> GetUserLeaderboardsByMaps(string userId, string[] maps, string[] reportMetaKeys = null)
		{
			// No session token is sent. A null maps or reportMetaKeys drops that parameter.
			return Get<UserLeaderboardsResponse>("leaderboards/users/" + Escape(userId), null, "maps", List(maps), "metaKeys", List(reportMetaKeys));
		}

		public IServiceRequest<LeaderboardsByMapResponse> GetLeaderboardsByMap(string sessionToken, string map, string[] userIds = null, LeaderboardStatEntryView view = null, string[] reportMetaKeys = null, int startRank = 0, int limit = 0)
		{
			return Get<LeaderboardsByMapResponse>("leaderboards/maps/" + Escape(map), sessionToken, PageQuery(userIds, view, reportMetaKeys, startRank, limit));
		}

		/// <summary>
		/// The paging and view query shared with the tournament points leaderboard.
		/// </summary>
		public static string[] PageQuery(string[] userIds, LeaderboardStatEntryView view, string[] reportMetaKeys, int startRank, int limit)
		{
			// These pairs feed ServiceClient.Query, which drops null values. A null view leaves
			// out both view parameters, while startRank and limit are always sent, even at 0. A
			// view of team/red with startRank 10 and limit 20 gives
			// ?viewName=team&viewValue=red&startRank=10&limit=20.
			return new string[] {
				"userIds", List(userIds),
				"viewName", view == null ? null : view.name,
				"viewValue", view == null ? null : view.value,
				"metaKeys", List(reportMetaKeys),
				"startRank", startRank.ToString(),
				"limit", limit.ToString() };
		}
	}
}
