// Stand-in for NGUI's UIPanel (groups widgets; clipRange is the visible area: centre x,y and size z,w).
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	public Vector4 clipRange { get; set; }
	public int depth { get; set; }

	// Moves the panel by delta while the clipped area stays where it is on screen.
	internal void MoveBy(Vector3 delta)
	{
		transform.localPosition += delta;
		Vector4 cr = clipRange;
		clipRange = new Vector4(cr.x - delta.x, cr.y - delta.y, cr.z, cr.w);
	}
}
