namespace Rules
{
	/// <summary>
	/// A character the scene spawns (by its session character key).
	/// </summary>
	public class PlayerSpawn
	{
		public string player;
	}
}
