// Stand-in for Unity's Touch, TouchPhase and KeyCode (input values the host and tests feed in).
namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Ended, Canceled }

	public struct Touch
	{
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum KeyCode
	{
		None = 0, Escape = 27, Space = 32,
		A = 97, D = 100, G = 103, H = 104, Q = 113, R = 114, S = 115, T = 116, W = 119
	}
}
