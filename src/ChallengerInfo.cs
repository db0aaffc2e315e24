/*
 * Drives the buttons on one challenger row, switching among ready, challenge and accept layouts.
 * Clicks and SetButtonMode only record a pending mode in newMode. Update applies it on the next
 * frame through SetButtonModeInternal. The mode field keeps the row's resting layout, so Remove
 * can return a ready row to it, or turn a pending accept into a rejected challenge.
 */
using UnityEngine;

public class ChallengerInfo : MonoBehaviour
{
	public enum ButtonModes
	{
		None,
		Ready,
		Challenge,
		Accept
	}

	public UILabel challengerName;
	public UILabel winsLosses;
	public UILabel score;
	public UILabel rank;
	public UITexture portrait;
	public UIButton accept;
	public UIButton challenge;
	public GameObject ready;
	public UIButton remove;

	[HideInInspector] public LeaderboardManager lbm;
	
	public bool isReady = false;
	/// <summary>
	/// Resting layout that Remove returns a ready row to; it changes here only when an accept is
	/// rejected.
	/// </summary>
	public ButtonModes mode = ButtonModes.Challenge;
	public bool reject = false;
	
	/// <summary>
	/// None means no change is pending, so SetButtonMode(None) has no effect.
	/// </summary>
	private ButtonModes newMode = ButtonModes.None;
	
	public void Start()
	{
		UIEventListener.Get(accept.gameObject).onClick +=  AcceptButtonClick;
		UIEventListener.Get(challenge.gameObject).onClick +=  ChallengeButtonClick;
		UIEventListener.Get(remove.gameObject).onClick +=  RemoveButtonClick;
		// The initial mode is applied at once; newMode stays None, so Update leaves it alone.
		SetButtonModeInternal(mode);
		
	}
	
	public void OnDestroy()
	{
		UIEventListener.Get(accept.gameObject).onClick -=  AcceptButtonClick;
		UIEventListener.Get(challenge.gameObject).onClick -=  ChallengeButtonClick;	
		UIEventListener.Get(remove.gameObject).onClick -=  RemoveButtonClick;	
	}
	
	public void Update()
	{
		if(newMode != ButtonModes.None)
		{
			SetButtonModeInternal(newMode);
			newMode = ButtonModes.None;
		}
	}
	
	public void SetButtonMode(ButtonModes bm)
	{
		newMode = bm;
	}
	
	public void SetButtonModeInternal(ButtonModes bm)
	{
		// Everything is hidden first, so None leaves the row with no buttons at all.
		ready.SetActive(false);
		challenge.gameObject.SetActive(false);
		accept.gameObject.SetActive(false);
		remove.gameObject.SetActive(false);
		isReady = false;
		switch(bm)
		{
			case ButtonModes.Ready:
				isReady = true;
				ready.SetActive(true);
				remove.gameObject.SetActive(true);
			break;
			case ButtonModes.Challenge:
				challenge.gameObject.SetActive(true);
			break;
			case ButtonModes.Accept:
				accept.gameObject.SetActive(true);
				remove.gameObject.SetActive(true);	
			break;	
		}
	}
	
	public void AcceptButtonClick(GameObject go)
	{
		newMode = ButtonModes.Ready;
	}

	public void ChallengeButtonClick(GameObject go)
	{

		newMode = ButtonModes.Ready;
	}
	
	public void RemoveButtonClick(GameObject go)
	{
	
		// Example: an accepted Accept row is Ready, and Remove sends it back to Accept. Removed
		// while still in Accept, it is flagged as rejected and its resting mode becomes Challenge.
		if(isReady)
		{
			newMode = mode;
		}
		else
		{
			if(mode == ButtonModes.Accept)
			{
				reject = true;
				newMode = ButtonModes.Challenge;
				mode = ButtonModes.Challenge;
			}
		}

		
	}
}
