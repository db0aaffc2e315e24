/*
 * Holds an inspector-assigned array of UI widgets and has no behaviour of its own.
 */
using UnityEngine;

public class ArtCollection : MonoBehaviour {
	public UIWidget[] uiWidgets;
}
