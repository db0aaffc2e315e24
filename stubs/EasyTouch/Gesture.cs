// Stand-in for EasyTouch's Gesture (the data handed to each touch event).
using UnityEngine;

public class Gesture
{
	public Vector2 startPosition;
	public Vector2 position;
	public Vector2 deltaPosition;
	public float deltaTime;
	public EasyTouch.SwipeType swipe;
	public GameObject pickObject;
}
