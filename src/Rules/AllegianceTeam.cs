namespace Rules
{
	[System.Flags]
	public enum AllegianceTeam
	{
		// Declared before Team1 so that team 1's name (as a tag, Team1.ToString()) is "Team1".
		PlayerTeam = 1,
		Team1 = 1,
		Team2 = 2,
	}
}
