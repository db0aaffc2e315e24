using Rules.Objects;

namespace Rules
{
	/// <summary>
	/// How a flying character bobs above the ground.
	/// </summary>
	public class MovementHover : RuleObject
	{
		public float groundHeightOffset;
		public float amplitude;
		public float noise;
		public float speed;
	}
}
