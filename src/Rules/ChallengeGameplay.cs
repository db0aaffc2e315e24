using System.Collections.Generic;
using Rules.Objects;

namespace Rules
{
	/// <summary>
	/// Statuses a challenge puts on the player and the enemies, when its conditions pass.
	/// </summary>
	public class ChallengeGameplay : RuleObject
	{
		public Conditional conditions;
		public List<Status> playerStatuses = new List<Status>();
		public List<Status> enemyStatuses = new List<Status>();
		public KeyValueData data = new KeyValueData();
	}
}
