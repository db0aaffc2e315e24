/*
 * Takes a redeem code from a push notification, records it in saved player data, and after the
 * next scene transition fills it into the marketing redeem dialog. The notification handler and
 * the scene callback share redeemCode: the handler sets it and the callback reads and clears it.
 * Start and OnDestroy register and remove both subscriptions as a pair.
 */
using UnityEngine;
using System.Collections.Generic;
using PelreTor;

public class CarnagePushNotifications : MonoBehaviour {
	
	/// <summary>
	/// Empty means no code is waiting; the scene-transition callback uses it at most once.
	/// </summary>
	private string redeemCode = string.Empty;
	
	void Start () {
		Localytics.Instance.RegisterPushNotificationDelegate(PushNotificationHandler);
	
		// Need to pop after all the scene has started before we look for specific objects
		Singleton<GameManager>.Instance.OnPostTransitionScene += transitionSceneEvent_OnPostTransitionScene;
	}
	
	void OnDestroy() {
		Localytics.Instance.DeregisterPushNotificationDelegate(PushNotificationHandler);
		Singleton<GameManager>.Instance.OnPostTransitionScene -= transitionSceneEvent_OnPostTransitionScene;
	}
	
	public void PushNotificationHandler(Dictionary<string, object> notificationData) {
	    foreach(string key in notificationData.Keys) {
			// Keys other than "redeem" are ignored.
			if(key == "redeem") {
              HandleRedeemCode((string)notificationData[key]);
   	        }
    	}
	}

	public void HandleRedeemCode(string code) {
		redeemCode = code;
		// The code is saved at once, even if no dialog is later found to show it.
		Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.marketingRedemptionCodes.Add(code);
	}
	
	private void transitionSceneEvent_OnPostTransitionScene() {
		if(string.IsNullOrEmpty(redeemCode)) {
			return;
		}
		string code = redeemCode;
		// It is cleared before the lookups below, so a missing button or input drops the code
		// rather than retrying on later transitions.
		redeemCode = string.Empty;
		
		GameObject redeemButtonObj = GameObject.Find("MarketingRedeemButton");
		if(redeemButtonObj == null) {
			return;
		}
		MarketingRewards redeemButton = redeemButtonObj.GetComponent<MarketingRewards>();
		if(redeemButton == null) {
			return;
		}
		
		// Open up the code dialog
		redeemButton.PopupInput(null);
		
		// Now get the UIInput and add the text with redeemCode
		GameObject uiInput = redeemButton.input;
		if(uiInput == null) {
			return;
		}
		UIInput input = uiInput.GetComponentInChildren<UIInput>();
		if(input == null) {
			return;
		}
		input.label.text = code;
	}
}
