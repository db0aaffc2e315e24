using System.Collections.Generic;

namespace online.common.services.tournaments
{
	/// <summary>
	/// A tournament as one user sees it: the group the user plays in, the current round, and the
	/// tournament's meta values.
	/// </summary>
	public class TournamentSummary
	{
		public string tournamentId;
		public string name;
		public Tournaments.Groups group;
		public int round;
		public Dictionary<string, string> meta;
	}
}
