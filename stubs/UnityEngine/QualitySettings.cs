// Stand-in for Unity's QualitySettings: the project's quality level names and the current level and anti-aliasing, kept in memory.
namespace UnityEngine
{
	public static class QualitySettings
	{
		/// <summary>The project's levels, lowest first; "Testing" makes the landing screen measure the frame time and pick a level.</summary>
		public static string[] names = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic", "Testing" };

		static int s_Level = names.Length - 1;

		public static int antiAliasing;

		public static int GetQualityLevel() => s_Level;
		public static void SetQualityLevel(int index) => SetQualityLevel(index, true);
		/// <summary>As a level carries its own anti-aliasing (none for these levels), changing the level resets it.</summary>
		public static void SetQualityLevel(int index, bool applyExpensiveChanges)
		{
			s_Level = Mathf.Clamp(index, 0, names.Length - 1);
			antiAliasing = 0;
		}
	}
}
