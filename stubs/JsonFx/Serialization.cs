// Stand-in for JsonFx's JsonFx.Serialization namespace (imported by the game, nothing taken from it).
namespace JsonFx.Serialization
{
	internal static class NamespacePlaceholder
	{
	}
}
