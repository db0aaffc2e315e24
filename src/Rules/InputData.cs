using System.Collections.Generic;

namespace Rules
{
	/// <summary>
	/// Swipe and key tuning and the key and axis bindings.
	/// </summary>
	public class InputData
	{
		public float SwipeJumpAngle;
		public float SwipeSpeedThreshold;
		public bool UseSwipeVelocity;
		public float SwipeDistanceMin;
		public float SwipeDistanceMax;
		public float BlockSwipeLeftStart;
		public float BlockSwipeRightStart;
		public float InputAxisDeadZone;
		public List<InputButton> button = new List<InputButton>();
		public List<InputAxis> axis = new List<InputAxis>();
	}
}
