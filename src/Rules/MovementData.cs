namespace Rules
{
	/// <summary>
	/// Running and sliding tuning.
	/// </summary>
	public class MovementData
	{
		public float accelerationRate;
		public float decelerationRate;
		public bool pressAccelerate;
		public float slidingSpeedFactor;
		public float slidingBeginAngle;
		public float slidingAngleMarginProportion;
	}
}
