namespace Achievement
{
	/// <summary>
	/// One achievement of the player: how far it has got, whether it is unlocked and whether the
	/// player has seen it since.
	/// </summary>
	public class AchievementInstance
	{
		public string name;
		public float progress;
		public bool unlocked;
		public bool viewed;
	}
}
