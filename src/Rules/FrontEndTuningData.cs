namespace Rules
{
	/// <summary>
	/// Results screen tuning.
	/// </summary>
	public class FrontEndTuningData
	{
		public float resultsScreenComboScoreMultiplier;
		public int resultsScreenWoundsMultiplier;
	}
}
