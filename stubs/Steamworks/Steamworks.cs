// Stand-in for Steamworks.NET's Steamworks namespace (imported by the game, nothing taken from it).
namespace Steamworks
{
	internal static class NamespacePlaceholder
	{
	}
}
