// Stand-in for NGUI's UIProgressBar (a 0..1 value, snapped to steps, raising onChange with current set).
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps a clamped, step-snapped value; only a Filled foreground sprite follows that value here,
/// whereas NGUI also resizes other foreground widgets.
/// </summary>
public class UIProgressBar : MonoBehaviour
{
	public static UIProgressBar current;

	public UIWidget foregroundWidget;
	public int numberOfSteps;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	float mValue = 1f;

	public float value
	{
		get { return mValue; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (numberOfSteps > 1) v = Mathf.Round(v * (numberOfSteps - 1)) / (numberOfSteps - 1);
			if (mValue == v) return;
			mValue = v;
			UIBasicSprite fg = foregroundWidget as UIBasicSprite;
			if (fg != null && fg.type == UIBasicSprite.Type.Filled) fg.fillAmount = v;
			if (current != null) return;
			current = this;
			try { EventDelegate.Execute(onChange); }
			finally { current = null; }
		}
	}

	// The alpha of the bar's widgets.
	public float alpha
	{
		get { UIWidget w = GetComponentInChildren<UIWidget>(); return w != null ? w.alpha : 1f; }
		set { foreach (UIWidget w in GetComponentsInChildren<UIWidget>()) w.alpha = value; }
	}
}
