/// <summary>
/// The game's callbacks that take the game's own types, which the rules assembly's IGameCallbacks
/// cannot name; they reach the RulesSystemCallbacks behind it.
/// </summary>
public static class RulesCallbacksExtensions
{
	public static void ReuseCommonNode(this Rules.IGameCallbacks callbacks, CommonSceneNode node)
	{
		((RulesSystemCallbacks)callbacks).ReuseCommonNode(node);
	}
}
