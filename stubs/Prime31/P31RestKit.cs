// Stand-in for Prime31's P31RestKit namespace (imported by the game, nothing taken from it).
namespace P31RestKit
{
	internal static class NamespacePlaceholder
	{
	}
}
