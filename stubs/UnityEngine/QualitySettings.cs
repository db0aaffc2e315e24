// Stand-in for Unity's QualitySettings: the project's quality level names, the current level (kept in the player prefs, as the player keeps it) and anti-aliasing.
namespace UnityEngine
{
	public static class QualitySettings
	{
		const string LevelKey = "UnityGraphicsQuality";

		/// <summary>The project's levels, lowest first; "Testing" makes the landing screen measure the frame time and pick a level.</summary>
		public static string[] names = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic", "Testing" };

		public static int antiAliasing;

		public static int GetQualityLevel() => PlayerPrefs.GetInt(LevelKey, names.Length - 1);
		public static void SetQualityLevel(int index) => SetQualityLevel(index, true);
		/// <summary>As a level carries its own anti-aliasing (none for these levels), changing the level resets it.</summary>
		public static void SetQualityLevel(int index, bool applyExpensiveChanges)
		{
			PlayerPrefs.SetInt(LevelKey, Mathf.Clamp(index, 0, names.Length - 1));
			antiAliasing = 0;
		}
	}
}
