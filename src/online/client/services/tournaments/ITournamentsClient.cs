namespace online.client.services.tournaments
{
	using online.client.bootstrap;
	using online.common.services.leaderboards;
	using online.common.services.tournaments;

	using System.Collections.Generic;

	public interface ITournamentsClient
	{
		/// <summary>
		/// Gets a summary of all tournaments user qualifies for
		/// </summary>
		/// <param name="sessionToken">Session token.</param>
		/// <returns>The tournaments summaries.</returns>
		IServiceRequest<TournamentsSummariesResponse> GetTournamentsSummaries(string sessionToken);
			
		/// <summary>
		/// Gets the tournaments statuses.
		/// </summary>
		/// <param name="tournamentIds">Tournament identifiers. Empty value returns all</param>
		/// <param name="metaKeys">Meta keys. Empty values returns all</param>
		/// <returns>The tournaments statuses.</returns>
		IServiceRequest<TournamentsStatusesResponse> GetTournamentsStatuses(
			string sessionToken,
			string[] tournamentIds,
			string[] metaKeys);

		/// <summary>
		/// Starts the current round for user on the tournament.
		/// </summary>
		/// <returns>The current tournament round.</returns>
		/// <param name="sessionToken">Session token.</param>
		/// <param name="tournamentId">Tournament identifier.</param>
		IServiceRequest StartCurrentTournamentRound(string sessionToken, string tournamentId);

		/// <summary>
		/// Submits the tournament round report.
		/// </summary>
		/// <returns>The tournament report.</returns>
		/// <param name="stats">Stats.</param>
		/// <param name="meta">Meta.</param>
		IServiceRequest SubmitCurrentTournamentRoundReport(
			string sessionToken, 
			string tournamentId, 
			Dictionary<string, float> stats,
			Dictionary<string, string> meta = null
		);

		/// <summary>
		/// Rewards are claimed per tournament id, after its rounds have been played and reported.
		/// </summary>
		IServiceRequest<ClaimTournamentRewardsResponse> ClaimTournamentRewards(string sessionToken, string tournamentId);

		/// <summary>
		/// Same paging and view arguments as GetLeaderboardsByMap, but no map is passed.
		/// </summary>
		IServiceRequest<LeaderboardsByMapResponse> GetTournamentPointsLeaderboard(
			string sessionToken, 
			string[] userIds = null,
			LeaderboardStatEntryView view = null,
			string[] reportMetaKeys = null,
			int startRank = 0,
			int limit = 0);

		/// <summary>
		/// Takes a user id rather than a session token, so the histories of any user can be asked
		/// for.
		/// </summary>
		IServiceRequest<TournamentsHistoriesResponse> GetTournamentsHistories(string userId);
	}
}
