// Stand-in for NGUI's UIPopupList (a drop-down of strings; choosing one raises onChange with current set).
using System.Collections.Generic;
using UnityEngine;

public class UIPopupList : MonoBehaviour
{
	public static UIPopupList current;

	public List<string> items = new List<string>();
	public List<EventDelegate> onChange = new List<EventDelegate>();
	string mSelectedItem;
	bool mIsOpen;

	public bool isOpen { get { return mIsOpen; } }

	public string value
	{
		get { return mSelectedItem; }
		set
		{
			if (mSelectedItem == value) return;
			mSelectedItem = value;
			if (mSelectedItem == null) return;
			UIPopupList old = current;
			current = this;
			try { EventDelegate.Execute(onChange); }
			finally { current = old; }
		}
	}

	public string selection { get { return value; } set { this.value = value; } }

	// A tap opens the list, a second one closes it.
	void OnClick() { mIsOpen = !mIsOpen; }

	public void Close() { mIsOpen = false; }
}
