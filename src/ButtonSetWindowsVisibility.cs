using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A button that hides some windows and shows others when pressed; hiding comes
/// first, so a window in both lists ends up shown.
/// </summary>
public class ButtonSetWindowsVisibility : MonoBehaviour
{
	public List<GameObject> HiddenWindows = new List<GameObject>();
	public List<GameObject> VisibleWindows = new List<GameObject>();

	void OnClick()
	{
		ButtonPress(gameObject);
	}

	public void ButtonPress(GameObject button)
	{
		foreach (GameObject window in HiddenWindows)
		{
			if (window != null)
			{
				window.SetActive(false);
			}
		}
		foreach (GameObject window in VisibleWindows)
		{
			if (window != null)
			{
				window.SetActive(true);
			}
		}
	}
}
