// Stand-in for the MovementEffects (More Effective Coroutines) namespace (imported by the game, nothing taken from it).
namespace MovementEffects
{
	internal static class NamespacePlaceholder
	{
	}
}
