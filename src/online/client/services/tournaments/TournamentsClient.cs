/*
 * Reads tournament summaries, statuses, histories and the points leaderboard by GET. Starts,
 * reports and claims a round by POST under tournaments/{id}/. The points leaderboard reuses the
 * map leaderboard's paging query and reply type.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

using online.client.bootstrap;
using online.client.services.leaderboards;
using online.common.services.leaderboards;
using online.common.services.tournaments;

namespace online.client.services.tournaments
{
	public class TournamentsClient : ServiceClient, ITournamentsClient
	{
		public TournamentsClient(IHttpProvider http, string baseUrl, NameValueCollection clientHeaders)
			: base(http, baseUrl, clientHeaders)
		{
		}

		public IServiceRequest<TournamentsSummariesResponse> GetTournamentsSummaries(string sessionToken)
		{
			return Get<TournamentsSummariesResponse>("tournaments/summaries", sessionToken);
		}

		public IServiceRequest<TournamentsStatusesResponse> GetTournamentsStatuses(string sessionToken, string[] tournamentIds, string[] metaKeys)
		{
			// A null or empty id list or meta key list drops its parameter; otherwise each list is
			// sent comma-joined.
			return Get<TournamentsStatusesResponse>("tournaments/statuses", sessionToken, "ids", List(tournamentIds), "metaKeys", List(metaKeys));
		}

		public IServiceRequest StartCurrentTournamentRound(string sessionToken, string tournamentId)
		{
			// With a null body the post carries {}. TournamentPath URL-encodes the tournament id
			// into the path.
			return Post<object>(TournamentPath(tournamentId) + "start", sessionToken, null);
		}

		public IServiceRequest SubmitCurrentTournamentRoundReport(string sessionToken, string tournamentId, Dictionary<string, float> stats, Dictionary<string, string> meta = null)
		{
			// Sends {"stats":…,"meta":…}, with a null meta sent as JSON null.
			return Post<object>(TournamentPath(tournamentId) + "report", sessionToken, new { stats, meta });
		}

		public IServiceRequest<ClaimTournamentRewardsResponse> ClaimTournamentRewards(string sessionToken, string tournamentId)
		{
			return Post<ClaimTournamentRewardsResponse>(TournamentPath(tournamentId) + "claim", sessionToken, null);
		}

		public IServiceRequest<LeaderboardsByMapResponse> GetTournamentPointsLeaderboard(string sessionToken, string[] userIds = null, LeaderboardStatEntryView view = null, string[] reportMetaKeys = null, int startRank = 0, int limit = 0)
		{
			// Takes the same parameters as LeaderboardsClient.GetLeaderboardsByMap, so startRank
			// and limit are always in the query.
			return Get<LeaderboardsByMapResponse>("tournaments/points", sessionToken, LeaderboardsClient.PageQuery(userIds, view, reportMetaKeys, startRank, limit));
		}

		public IServiceRequest<TournamentsHistoriesResponse> GetTournamentsHistories(string userId)
		{
			// No session token is sent, and the user id is URL-encoded into the path.
			return Get<TournamentsHistoriesResponse>("tournaments/histories/" + Escape(userId), (string)null);
		}

		private static string TournamentPath(string tournamentId)
		{
			return "tournaments/" + Escape(tournamentId) + "/";
		}
	}
}
