using System.Collections.Generic;

namespace online.common.services.tournaments
{
	/// <summary>
	/// The rewards granted for the claimed tournament, amount by reward name.
	/// </summary>
	public class ClaimTournamentRewardsResponse
	{
		public string tournamentId;
		public Dictionary<string, int> rewards;
	}
}
