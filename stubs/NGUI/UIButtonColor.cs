// Stand-in for NGUI's UIButtonColor (button states shown as the target widget's colour).
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
	public enum State { Normal, Disabled }

	public GameObject tweenTarget;
	public Color disabledColor = Color.grey;
	Color? mDefaultColor;

	UIWidget Target() { return (tweenTarget != null ? tweenTarget : gameObject).GetComponent<UIWidget>(); }

	public void SetState(State state, bool instant)
	{
		UIWidget w = Target();
		if (w == null) return;
		if (mDefaultColor == null) mDefaultColor = w.color;
		w.color = state == State.Disabled ? disabledColor : mDefaultColor.Value;
	}
}
