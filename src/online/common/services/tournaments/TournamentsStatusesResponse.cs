/*
 * Reply of the statuses call, which asks by tournament ids and meta keys.
 */
namespace online.common.services.tournaments
{
	public class TournamentsStatusesResponse
	{
		public TournamentSummary[] tournaments;
	}
}
