// Stand-in for EasyTouch (touch gesture events). Plain: it detects nothing itself; the host raises its events.
using System;
using System.Collections.Generic;
using UnityEngine;

public class EasyTouch : MonoBehaviour
{
	public enum SwipeType { None, Left, Right, Up, Down, Other }

	public enum EventName
	{
		On_TouchStart, On_TouchDown, On_TouchUp, On_SimpleTap, On_LongTapEnd, On_Drag, On_DragEnd, On_Swipe, On_SwipeEnd,
		On_PinchIn, On_PinchOut, On_PinchEnd, On_Twist, On_TwistEnd,
		On_TouchDown2Fingers, On_TouchUp2Fingers, On_SimpleTap2Fingers, On_Swipe2Fingers, On_SwipeEnd2Fingers
	}

	public static event Action<Gesture> On_TouchStart;
	public static event Action<Gesture> On_TouchDown;
	public static event Action<Gesture> On_TouchUp;
	public static event Action<Gesture> On_SimpleTap;
	public static event Action<Gesture> On_LongTapEnd;
	public static event Action<Gesture> On_Drag;
	public static event Action<Gesture> On_DragEnd;
	public static event Action<Gesture> On_Swipe;
	public static event Action<Gesture> On_SwipeEnd;
	public static event Action<Gesture> On_PinchIn;
	public static event Action<Gesture> On_PinchOut;
	public static event Action<Gesture> On_PinchEnd;
	public static event Action<Gesture> On_Twist;
	public static event Action<Gesture> On_TwistEnd;
	public static event Action<Gesture> On_TouchDown2Fingers;
	public static event Action<Gesture> On_TouchUp2Fingers;
	public static event Action<Gesture> On_SimpleTap2Fingers;
	public static event Action<Gesture> On_Swipe2Fingers;
	public static event Action<Gesture> On_SwipeEnd2Fingers;

	public static EasyTouch instance { get; private set; }

	public bool autoSelect;
	public LayerMask pickableLayers;
	public float longTapTime = 1f;
	public bool enabledNGuiMode;
	public List<Camera> nGUICameras = new List<Camera>();
	public LayerMask nGUILayers;
	public Camera easyTouchCamera;

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	public static Camera GetCamera()
	{
		return instance != null ? instance.easyTouchCamera : null;
	}

	/// <summary>Host: raises one event, as EasyTouch does when it sees that gesture. Nothing is raised without an
	/// active EasyTouch object.</summary>
	public static void Raise(EventName evt, Gesture gesture)
	{
		if (instance == null || !instance.isActiveAndEnabled)
		{
			return;
		}
		Action<Gesture> handler = null;
		switch (evt)
		{
			case EventName.On_TouchStart: handler = On_TouchStart; break;
			case EventName.On_TouchDown: handler = On_TouchDown; break;
			case EventName.On_TouchUp: handler = On_TouchUp; break;
			case EventName.On_SimpleTap: handler = On_SimpleTap; break;
			case EventName.On_LongTapEnd: handler = On_LongTapEnd; break;
			case EventName.On_Drag: handler = On_Drag; break;
			case EventName.On_DragEnd: handler = On_DragEnd; break;
			case EventName.On_Swipe: handler = On_Swipe; break;
			case EventName.On_SwipeEnd: handler = On_SwipeEnd; break;
			case EventName.On_PinchIn: handler = On_PinchIn; break;
			case EventName.On_PinchOut: handler = On_PinchOut; break;
			case EventName.On_PinchEnd: handler = On_PinchEnd; break;
			case EventName.On_Twist: handler = On_Twist; break;
			case EventName.On_TwistEnd: handler = On_TwistEnd; break;
			case EventName.On_TouchDown2Fingers: handler = On_TouchDown2Fingers; break;
			case EventName.On_TouchUp2Fingers: handler = On_TouchUp2Fingers; break;
			case EventName.On_SimpleTap2Fingers: handler = On_SimpleTap2Fingers; break;
			case EventName.On_Swipe2Fingers: handler = On_Swipe2Fingers; break;
			case EventName.On_SwipeEnd2Fingers: handler = On_SwipeEnd2Fingers; break;
		}
		handler?.Invoke(gesture);
	}

	/// <summary>Host: a one-finger swipe from the screen's centre, a quarter of the screen height long: touch start,
	/// down, swipe, swipe end, up.</summary>
	public static void RaiseSwipe(SwipeType swipe)
	{
		Vector2 dir = Vector2.zero;
		switch (swipe)
		{
			case SwipeType.Up: dir = new Vector2(0f, 1f); break;
			case SwipeType.Down: dir = new Vector2(0f, -1f); break;
			case SwipeType.Left: dir = new Vector2(-1f, 0f); break;
			case SwipeType.Right: dir = new Vector2(1f, 0f); break;
		}
		Vector2 start = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
		Vector2 delta = dir * (Screen.height * 0.25f);
		var g = new Gesture { startPosition = start, position = start + delta, deltaPosition = delta, deltaTime = Time.deltaTime, swipe = swipe };
		Raise(EventName.On_TouchStart, g);
		Raise(EventName.On_TouchDown, g);
		Raise(EventName.On_Swipe, g);
		Raise(EventName.On_SwipeEnd, g);
		Raise(EventName.On_TouchUp, g);
	}
}
