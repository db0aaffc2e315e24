/*
 * Hides and shows named scene objects once a delay has passed. Start resolves the names to objects
 * at once, so only objects active at that moment are found, and names that match nothing are
 * skipped. A coroutine then waits and toggles the objects with NGUI's activation helper.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TimerSetWindowsVisibility : MonoBehaviour
{
	public List<string> 			    HiddenWindows;
	public List<string> 			    VisibleWindows;
	public float 				        TimerDuration;
	
	private List<GameObject>            go_Hidden;
	private List<GameObject>            go_Visible;

	public void Start ()
	{
        go_Hidden = new List<GameObject>();
        go_Visible = new List<GameObject>();

        if (HiddenWindows != null && HiddenWindows.Count > 0)
        {
            foreach (string winName in HiddenWindows)
            {
                // Find returns one active object with that name, so duplicate names resolve to a
                // single object.
                GameObject wObj = GameObject.Find(winName);
                if (wObj != null)
                {
                    go_Hidden.Add(wObj);
                }
            }
        }

        if (VisibleWindows != null && VisibleWindows.Count > 0)
        {
            foreach (string winName in VisibleWindows)
            {
                GameObject wObj = GameObject.Find(winName);
                if (wObj != null)
                {
                    go_Visible.Add(wObj);
                }
            }
        }

        StartCoroutine(SetVisibilityAfterTime());
	}

	IEnumerator SetVisibilityAfterTime()
	{
		// A name listed in both lists ends up visible, because showing runs after hiding.
		yield return new WaitForSeconds(TimerDuration);

        if (go_Hidden != null && go_Hidden.Count > 0)
        {
            foreach (GameObject go_Target in go_Hidden)
            {
                if (go_Target != null)
                {
                    NGUITools.SetActive(go_Target, false);
                }
            }
        }

        if (go_Visible != null && go_Visible.Count > 0)
        {
            foreach (GameObject go_Target in go_Visible)
            {
                // The null check skips objects destroyed during the wait, because destroyed Unity
                // objects compare equal to null.
                if (go_Target != null)
                {
                    NGUITools.SetActive(go_Target, true);
                }
            }
        }
	}
}
