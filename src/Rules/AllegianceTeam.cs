namespace Rules
{
	[System.Flags]
	public enum AllegianceTeam
	{
		None = 0,
		Team1 = 1,
		Team2 = 2,
		PlayerTeam = Team1,
	}
}
