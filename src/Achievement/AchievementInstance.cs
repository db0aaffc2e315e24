namespace Achievement
{
	/// <summary>
	/// One achievement of the player: whether it is unlocked and whether the player has seen it
	/// since.
	/// </summary>
	public class AchievementInstance
	{
		public bool unlocked;
		public bool viewed;
	}
}
