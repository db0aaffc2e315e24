using System.Collections.Generic;

namespace online.common.services.matches
{
	/// <summary>
	/// A reported match outcome as the server stored it.
	/// </summary>
	public class MatchReportResponse
	{
		public string reportId;
		public string matchId;
		public string userId;
		public MatchOutcome outcome;
		public Dictionary<string, float> stats;
		public Dictionary<string, string> meta;
	}
}
