// Stand-in for Unity's Input: state fed by the host and tests; "down"/"up" last one frame.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Key, mouse and touch state comes only from the feed methods, not from any device. The down
	/// and up sets last until EndFrame clears them, and PressKey lets its key go at the next
	/// EndFrame.
	/// </summary>
	public static class Input
	{
		static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>(), s_down = new HashSet<KeyCode>(), s_up = new HashSet<KeyCode>();
		static readonly HashSet<int> s_mouseHeld = new HashSet<int>(), s_mouseDown = new HashSet<int>(), s_mouseUp = new HashSet<int>();
		static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();
		static readonly List<Touch> s_touches = new List<Touch>();

		public static string[] joystickNames { get; set; } = new string[0];

		// --- fed from outside ---

		public static void KeyDown(KeyCode key) { if (s_held.Add(key)) s_down.Add(key); }

		public static void KeyUp(KeyCode key) { if (s_held.Remove(key)) s_up.Add(key); }

		// A tap of a key: down this frame, up the next.
		public static void PressKey(KeyCode key) { KeyDown(key); s_releaseNext.Add(key); }

		static readonly List<KeyCode> s_releaseNext = new List<KeyCode>();

		public static void MouseDown(int button) { if (s_mouseHeld.Add(button)) s_mouseDown.Add(button); }

		public static void MouseUp(int button) { if (s_mouseHeld.Remove(button)) s_mouseUp.Add(button); }

		internal static void EndFrame()
		{
			s_down.Clear();
			s_up.Clear();
			s_mouseDown.Clear();
			s_mouseUp.Clear();
			foreach (KeyCode k in s_releaseNext) KeyUp(k);
			s_releaseNext.Clear();
		}

		internal static void Reset()
		{
			s_held.Clear(); s_down.Clear(); s_up.Clear(); s_releaseNext.Clear();
			s_mouseHeld.Clear(); s_mouseDown.Clear(); s_mouseUp.Clear();
			s_axes.Clear(); s_touches.Clear();
		}

		// --- read by the game ---

		public static bool GetKey(KeyCode key) { return s_held.Contains(key); }

		public static bool GetKeyDown(KeyCode key) { return s_down.Contains(key); }

		public static bool GetKeyUp(KeyCode key) { return s_up.Contains(key); }

		public static bool GetMouseButton(int button) { return s_mouseHeld.Contains(button); }

		public static bool GetMouseButtonDown(int button) { return s_mouseDown.Contains(button); }

		public static bool GetMouseButtonUp(int button) { return s_mouseUp.Contains(button); }

		/// <summary>
		/// An axis that has never been set reads 0 here, while Unity throws an ArgumentException
		/// for an axis name the Input Manager does not define.
		/// </summary>
		public static float GetAxis(string axisName) { return s_axes.TryGetValue(axisName, out float v) ? v : 0f; }

		public static string[] GetJoystickNames() { return joystickNames; }

		public static int touchCount { get { return s_touches.Count; } }

		public static Touch GetTouch(int index) { return s_touches[index]; }

		public static Touch[] touches { get { return s_touches.ToArray(); } }
	}
}
