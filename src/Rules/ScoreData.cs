namespace Rules
{
	/// <summary>
	/// Score tuning.
	/// </summary>
	public class ScoreData
	{
		public float killMultiplier;
	}
}
