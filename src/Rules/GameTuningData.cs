/*
 * Holds the game's tuning values in one rule object, grouped by area. Each area is its own class,
 * created here so its fields start at their defaults. A few combo and secondary resource values
 * sit directly on this object rather than in an area.
 */
using System.Collections.Generic;
using Rules.Objects;

namespace Rules
{
	/// <summary>
	/// The game's tuning numbers (GlobalTuningData), by area.
	/// </summary>
	public class GameTuningData : RuleObject
	{
		public GameplayData gameplayData=new GameplayData();
		public ScoreData scoreData=new ScoreData();
		public RestXPTuningData restXPTuningData=new RestXPTuningData();
		public MovementData movementData=new MovementData();
		public InputData inputData=new InputData();
		public FrontEndTuningData frontEndTuningData=new FrontEndTuningData();
		public OnboardTuningData onboardTuningData=new OnboardTuningData();
		public RangedAttackData rangedAttackData=new RangedAttackData();
		public StarRewards.StarRewardList starRewards=new StarRewards.StarRewardList();
		public List<ComboStreakData> comboStreakList = new List<ComboStreakData>();
		public float comboStreakScoreLevel;
		public int secondaryResourceMax;
		public int secondaryResourceUseMin;
		public float secondaryChargeDelay;
	}
}
