namespace Rules
{
	/// <summary>
	/// The tutorial levels (comma separated node names) and how many there are.
	/// </summary>
	public class OnboardTuningData
	{
		public string onboardingLevelNodes = string.Empty;
		public int onboardingLevelTotal;
	}
}
