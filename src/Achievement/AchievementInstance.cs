namespace Achievement
{
	public class AchievementInstance
	{
	}
}
