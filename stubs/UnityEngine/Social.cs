// Stand-in for Unity's Social platform API: no platform account; showing achievements records the request only.
namespace UnityEngine
{
	public static class Social
	{
		/// <summary>How many times the achievements screen was asked for (no platform UI exists).</summary>
		public static int achievementsUIRequests { get; private set; }

		public static void ShowAchievementsUI() => achievementsUIRequests++;
	}
}
