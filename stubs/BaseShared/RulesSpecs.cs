// Stand-in for the BaseShared.RulesSpecs.v4 namespace (imported by the game, nothing taken from it).
namespace BaseShared.RulesSpecs.v4
{
	internal static class NamespacePlaceholder
	{
	}
}
