namespace Rules
{
	/// <summary>
	/// How far in front and behind a ranged attack reaches.
	/// </summary>
	public class RangedAttackData
	{
		public float forwardAttackCutOffDistance;
		public float rearAttackCutOffDistance;
	}
}
