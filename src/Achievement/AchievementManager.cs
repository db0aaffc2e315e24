namespace Achievement
{
	public class AchievementManager : Singleton<AchievementManager>
	{
	}
}
