// Stand-in for NGUI's UIDraggableCamera (a dragged camera kept within the widgets under rootForBounds).
using UnityEngine;

public class UIDraggableCamera : MonoBehaviour
{
	public Transform rootForBounds;

	// Moves the camera so its view lies within the bounds (centred on them where the view is larger).
	public bool ConstrainToBounds(bool immediate)
	{
		if (rootForBounds == null || rootForBounds.childCount == 0) return false;
		Bounds b = NGUIMath.CalculateAbsoluteWidgetBounds(rootForBounds);
		Camera cam = GetComponent<Camera>();
		Vector2 half = Vector2.zero;
		if (cam != null && cam.orthographic) half = new Vector2(cam.orthographicSize * cam.aspect, cam.orthographicSize);
		Vector2 p = transform.position;
		Vector2 offset = NGUIMath.ConstrainRect(p - half, p + half, b.min, b.max);
		if (offset.sqrMagnitude < 0.0001f) return false;
		transform.position += new Vector3(offset.x, offset.y, 0f);
		return true;
	}
}
