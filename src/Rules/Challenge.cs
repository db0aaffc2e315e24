using System.Collections.Generic;
using Rules.Objects;

namespace Rules
{
	/// <summary>
	/// A mission challenge: its thresholds and settings (data) and the gameplay changes it makes.
	/// </summary>
	public class Challenge : RuleObject
	{
		public LocString locName;
		public KeyValueData data = new KeyValueData();
		public List<ChallengeGameplay> gameplayList = new List<ChallengeGameplay>();

		/// <summary>
		/// The gameplay changes whose conditions pass for the target.
		/// </summary>
		public List<ChallengeGameplay> GenerateGameplay(object target)
		{
			return gameplayList.FindAll(g => g.conditions == null || g.conditions.Evaluate("challenge", target, target));
		}
	}
}
