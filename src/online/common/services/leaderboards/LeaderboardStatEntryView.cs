namespace online.common.services.leaderboards
{
	/// <summary>
	/// Narrows a leaderboard to the entries whose report meta key name holds value.
	/// </summary>
	public class LeaderboardStatEntryView
	{
		public string name;
		public string value;
	}
}
