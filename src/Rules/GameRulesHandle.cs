using UnityEngine;

/// <summary>
/// The RulesHandle of objects in play (characters, hazards, platforms): their statuses count
/// down in game time, so they stop while the game is paused and follow its speed.
/// </summary>
public class GameRulesHandle : RulesHandle
{
	protected override float DeltaTime
	{
		get { return Time.deltaTime; }
	}
}
