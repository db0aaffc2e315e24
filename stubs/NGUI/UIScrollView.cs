// Stand-in for NGUI's UIScrollView (moves its panel's content within the clipped area).
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
	public UIProgressBar verticalScrollBar;

	public UIPanel panel { get { return GetComponent<UIPanel>(); } }

	// The content's bounds in the scroll view's local space.
	public Bounds bounds { get { return NGUIMath.CalculateRelativeWidgetBounds(transform, transform); } }

	public void ResetPosition() { SetDragAmount(0f, 0f); }

	// Scrolls so the view shows the content from its left/top (0) to its right/bottom (1) edge.
	public void SetDragAmount(float x, float y)
	{
		UIPanel p = panel;
		Bounds b = bounds;
		Vector4 cr = p.clipRange;
		float hx = cr.z * 0.5f, hy = cr.w * 0.5f;
		float left = b.min.x + hx, right = Mathf.Max(left, b.max.x - hx);
		float top = b.max.y - hy, bottom = Mathf.Min(top, b.min.y + hy);
		Vector3 centre = new Vector3(Mathf.Lerp(left, right, x), Mathf.Lerp(top, bottom, y));
		p.MoveBy(new Vector3(cr.x - centre.x, cr.y - centre.y));
		if (verticalScrollBar != null) verticalScrollBar.value = y;
	}

	public bool RestrictWithinBounds(bool instant)
	{
		UIPanel p = panel;
		Bounds b = bounds;
		Vector4 cr = p.clipRange;
		Vector2 half = new Vector2(cr.z * 0.5f, cr.w * 0.5f);
		Vector2 offset = NGUIMath.ConstrainRect(b.min, b.max, new Vector2(cr.x, cr.y) - half, new Vector2(cr.x, cr.y) + half);
		if (offset.sqrMagnitude < 0.001f) return false;
		p.MoveBy(offset);
		return true;
	}
}
