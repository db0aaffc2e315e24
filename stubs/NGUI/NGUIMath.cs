// Stand-in for NGUI's NGUIMath (widget bounds and rectangle constraint maths).
using UnityEngine;

public static class NGUIMath
{
	// Bounds of every active widget under content, in relativeTo's local space (zero size if none).
	public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content) { return WidgetBounds(relativeTo, content); }

	// The same in world space.
	internal static Bounds CalculateAbsoluteWidgetBounds(Transform content) { return WidgetBounds(null, content); }

	static Bounds WidgetBounds(Transform relativeTo, Transform content)
	{
		UIWidget[] widgets = content.GetComponentsInChildren<UIWidget>();
		if (widgets.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
		Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
		Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
		foreach (UIWidget w in widgets)
		{
			foreach (Vector3 c in w.localCorners)
			{
				Vector3 v = w.transform.TransformPoint(c);
				if (relativeTo != null) v = relativeTo.InverseTransformPoint(v);
				min = Vector3.Min(min, v);
				max = Vector3.Max(max, v);
			}
		}
		Bounds b = new Bounds();
		b.SetMinMax(min, max);
		return b;
	}

	// The offset that moves the rect [minRect,maxRect] inside the area (or the area inside the rect when larger).
	internal static Vector2 ConstrainRect(Vector2 minRect, Vector2 maxRect, Vector2 minArea, Vector2 maxArea)
	{
		Vector2 offset = Vector2.zero;
		float contentX = maxRect.x - minRect.x, contentY = maxRect.y - minRect.y;
		float areaX = maxArea.x - minArea.x, areaY = maxArea.y - minArea.y;
		if (contentX > areaX) { float diff = contentX - areaX; minArea.x -= diff; maxArea.x += diff; }
		if (contentY > areaY) { float diff = contentY - areaY; minArea.y -= diff; maxArea.y += diff; }
		if (minRect.x < minArea.x) offset.x += minArea.x - minRect.x;
		if (maxRect.x > maxArea.x) offset.x -= maxRect.x - maxArea.x;
		if (minRect.y < minArea.y) offset.y += minArea.y - minRect.y;
		if (maxRect.y > maxArea.y) offset.y -= maxRect.y - maxArea.y;
		return offset;
	}
}
