// Stand-in for Unity's Screen (size set by the host or tests).
namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
		// Unknown, as Unity reports it where the device does not say.
		public static float dpi { get; set; }
	}
}
