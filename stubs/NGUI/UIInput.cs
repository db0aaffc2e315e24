// Stand-in for NGUI's UIInput (a text field shown by its label; Submit raises onSubmit with current set).
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
	public static UIInput current;

	public UILabel label;
	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	string mValue = "";

	// The text lives in the label when there is one.
	public string value
	{
		get { return label != null ? label.text : mValue; }
		set
		{
			mValue = value ?? "";
			if (label != null) label.text = mValue;
		}
	}

	public string text { get { return value; } set { this.value = value; } }

	// What pressing return in the field does (the host calls it after typing).
	public void Submit()
	{
		UIInput old = current;
		current = this;
		try { EventDelegate.Execute(onSubmit); }
		finally { current = old; }
	}
}
