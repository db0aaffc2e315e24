// Stand-in for Unity's SystemInfo (what the device reports about itself).
namespace UnityEngine
{
	public static class SystemInfo
	{
		public static string deviceModel { get; set; } = "PC";
	}
}
