// Stand-in for NGUI's UICenterOnChild (scrolls the panel so the child nearest its centre is centred).
using UnityEngine;

public class UICenterOnChild : MonoBehaviour
{
	public delegate void OnFinished();

	public OnFinished onFinished;
	GameObject mCenteredObject;

	public GameObject centeredObject { get { return mCenteredObject; } }

	public void Recenter()
	{
		UIPanel panel = GetComponentInParent<UIPanel>();
		if (panel == null) return;
		Transform pt = panel.transform;
		Vector4 cr = panel.clipRange;
		Vector3 centre = pt.TransformPoint(new Vector3(cr.x, cr.y, 0f));
		Transform closest = null;
		float min = float.MaxValue;
		for (int i = 0; i < transform.childCount; ++i)
		{
			Transform t = transform.GetChild(i);
			if (!t.gameObject.activeInHierarchy) continue;
			float d = Vector3.SqrMagnitude(t.position - centre);
			if (d < min) { min = d; closest = t; }
		}
		if (closest == null) return;
		mCenteredObject = closest.gameObject;
		Vector3 offset = pt.InverseTransformPoint(closest.position) - pt.InverseTransformPoint(centre);
		offset.z = 0f;
		// This jumps at once and calls onFinished right away, while NGUI springs the panel there
		// and reports when it arrives.
		panel.MoveBy(-offset);
		if (onFinished != null) onFinished();
	}
}
