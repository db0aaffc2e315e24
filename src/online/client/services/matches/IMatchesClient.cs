using System.Collections.Generic;

using online.common.services.matches;

namespace online.client.services.matches
{
	/// <summary>
	/// Match ids come from the map name, so two matches on one map can share an id.
	/// </summary>
	public interface IMatchesClient
	{
		/// <summary>
		/// Create a new match with parameters
		/// </summary>
		/// <param name="sessionToken">Session token</param>
		/// <param name="userId">User id, should be the session user id</param>
		/// <param name="map">Map name context of new world place, this will be the resulting match id</param>
		/// <param name="matchType">Matchtype name</param>
		/// <param name="maxPlayers">Maximum seating of players. Client side should start match immediately ie. throw "opponent left" error</param>
		/// <returns>server response</returns>
		bootstrap.IServiceRequest<CreateMatchResponse> CreateMatch(string sessionToken, string userId, string map, string matchType, int maxPlayers);

		/// <summary>
		/// Report the outcome of the match
		/// </summary>
		/// <param name="sessionToken">Session token</param>
		/// <param name="userId">User id, should be the session user id</param>
		/// <param name="matchId">Match id, need to be careful with this one as this is not unique</param>
		/// <param name="outcome">Match outcome</param>
		/// <param name="myStats">Can be empty dictionary</param>
		/// <param name="meta">Can be null or empty dictionary</param>
		/// <returns>server response</returns>
		bootstrap.IServiceRequest ReportMatchOutcome(string sessionToken, string userId, string matchId, MatchOutcome outcome, Dictionary<string, float> myStats, Dictionary<string, string> meta = null);

		/// <summary>
		/// Gets the report.
		/// </summary>
		/// <returns>The report.</returns>
		/// <param name="reportId">Report identifier.</param>
		bootstrap.IServiceRequest<MatchReportResponse> GetReport(string reportId);

	}
}
