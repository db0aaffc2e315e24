// Stand-in for NGUI's UIDragObject (while enabled, moves its target by each drag of the touch).
using UnityEngine;

public class UIDragObject : MonoBehaviour
{
	public Transform target;

	void OnDrag(Vector2 delta)
	{
		if (enabled && target != null) target.position += (Vector3)delta;
	}
}
