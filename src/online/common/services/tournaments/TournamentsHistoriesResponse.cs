namespace online.common.services.tournaments
{
	/// <summary>
	/// The tournaments a user has played in.
	/// </summary>
	public class TournamentsHistoriesResponse
	{
		public TournamentSummary[] tournaments;
	}
}
