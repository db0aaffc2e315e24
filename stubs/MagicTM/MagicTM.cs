// Stand-in for the MagicTM library's namespace (imported by the game, nothing taken from it).
namespace MagicTM
{
	internal static class NamespacePlaceholder
	{
	}
}
