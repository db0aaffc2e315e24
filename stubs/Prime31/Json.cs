// Stand-in for Prime31's Json helper (only its parser switch is set by the game).
namespace Prime31
{
	public static class Json
	{
		public static bool useSimpleJson = false;
	}
}
