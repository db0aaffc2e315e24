using System.Collections.Generic;

namespace Rules
{
	/// <summary>
	/// Score tuning, and what the best possible time and score of a mission are made of.
	/// </summary>
	public class ScoreData
	{
		public float killMultiplier;
		public float secondsPerDistance;
		public float timeFromValue;
		public float averageHealthPerComboHit;
		public List<CharacterScore> characterScores = new List<CharacterScore>();
	}
}
