using System.Collections.Generic;

namespace Achievement
{
	/// <summary>
	/// The player's achievements. Made on first use, since it keeps no scene state.
	/// </summary>
	public class AchievementManager
	{
		private static AchievementManager s_instance;

		public List<AchievementInstance> achievements = new List<AchievementInstance>();

		public static AchievementManager Instance
		{
			get
			{
				if (s_instance == null)
				{
					s_instance = new AchievementManager();
				}
				return s_instance;
			}
		}

		/// <summary>
		/// Called once the player has opened the achievements screen.
		/// </summary>
		public void MarkAllUnlockedAchievementsViewed()
		{
			foreach (AchievementInstance achievement in achievements)
			{
				if (achievement.unlocked)
				{
					achievement.viewed = true;
				}
			}
		}
	}
}
