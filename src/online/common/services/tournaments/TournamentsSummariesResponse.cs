/*
 * Reply of tournaments/summaries, which is asked for with only the session token.
 */
namespace online.common.services.tournaments
{
	public class TournamentsSummariesResponse
	{
		public TournamentSummary[] tournaments;
	}
}
