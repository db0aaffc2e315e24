// Stand-in for the BaseShared.FormSpecs.v4 namespace (imported by the game, nothing taken from it).
namespace BaseShared.FormSpecs.v4
{
	internal static class NamespacePlaceholder
	{
	}
}
