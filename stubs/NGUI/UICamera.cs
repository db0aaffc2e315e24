// Stand-in for NGUI's UICamera (event dispatcher: sends press/click messages to the object tapped).
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public static RaycastHit lastHit;

	// The camera of the UI's event handler (the first UICamera in the scene).
	public static Camera mainCamera
	{
		get
		{
			UICamera handler = FindObjectOfType<UICamera>();
			return handler != null ? handler.GetComponent<Camera>() : null;
		}
	}

	public static void Notify(GameObject go, string funcName, object obj)
	{
		if (go != null && go.activeInHierarchy) go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
	}

	// Performs a tap on the object as the camera does: OnPress(true), OnPress(false), OnClick; the
	// tap is also the touch the engine reports as mouse button 0, down and up, in the next frame.
	// An inactive object, or one whose collider or button is disabled, cannot be hit.
	public static bool Click(GameObject go)
	{
		if (go == null || !go.activeInHierarchy) return false;
		Collider col = go.GetComponent<Collider>();
		UIButton button = go.GetComponent<UIButton>();
		if ((col != null && !col.enabled) || (button != null && !button.isEnabled)) return false;
		lastHit = new RaycastHit { point = go.transform.position };
		Notify(go, "OnPress", true);
		Notify(go, "OnPress", false);
		Notify(go, "OnClick", null);
		Input.MouseDown(0);
		Input.MouseUp(0);
		return true;
	}

	// Performs a drag from the object to the target as the camera does: OnPress(true), OnDrag by the
	// distance between them, OnPress(false), the touch held as mouse button 0 meanwhile; a slider's
	// drag to a value sets it as the touch's place along the bar would. No click follows a drag.
	public static bool Drag(GameObject go, GameObject target, float value = 0f)
	{
		if (go == null || !go.activeInHierarchy) return false;
		Collider col = go.GetComponent<Collider>();
		if (col != null && !col.enabled) return false;
		Input.MouseDown(0);
		Notify(go, "OnPress", true);
		if (target != null) Notify(go, "OnDrag", (Vector2)(target.transform.position - go.transform.position));
		else go.GetComponent<UISlider>().value = value;
		Notify(go, "OnPress", false);
		Input.MouseUp(0);
		return true;
	}
}
