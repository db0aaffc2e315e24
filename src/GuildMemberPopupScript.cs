/*
 * Offers promote, demote and eject for the member described by the static guid, socialID and
 * status fields. Each action opens the matching confirmation or notice popup from the rules. Every
 * click also sets onClose, and Update hides this popup on the next frame.
 */
using UnityEngine;
using Steamworks;
using JsonFx;
using JsonFx.Json;
using JsonFx.Serialization;
using TalviNia;
using DB;

public class GuildMemberPopupScript : MonoBehaviour {
	
	public UIButton promoteButton;
	public UIButton demoteButton;
	public UIButton ejectButton;
	
	public UILabel playerName;
	
	private bool onClose = false;
	
	[HideInInspector] public static string guid = string.Empty;
	
	[HideInInspector] public static string socialID = string.Empty;
	
	/// <summary>
	/// Member rank as read by the switches: 0 and 1 each pick a popup. Any other value, including
	/// the default -1, shows nothing, but the popup still closes.
	/// </summary>
	[HideInInspector] public static int status = -1;
	
	public void OnEnable() {
		UIEventListener.Get(promoteButton.gameObject).onClick += PromoteButtonClick;
		UIEventListener.Get(demoteButton.gameObject).onClick += DemoteButtonClick;
		UIEventListener.Get(ejectButton.gameObject).onClick += EjectButtonClick;
	}

	public void OnDisable() {
		DeregisterDelegates();
	}
	
	public void OnDestroy() {
		DeregisterDelegates();
	}
	
	private void DeregisterDelegates() {
		UIEventListener.Get(promoteButton.gameObject).onClick -= PromoteButtonClick;
		UIEventListener.Get(demoteButton.gameObject).onClick -= DemoteButtonClick;
		UIEventListener.Get(ejectButton.gameObject).onClick -= EjectButtonClick;
	}
	
	public void PromoteButtonClick(GameObject go) {						
		
		switch(status) {
			case 0:
				Rules.RulesManager.instance.GetByName<Rules.Popup>("promoteMemberConfirmation", true).Execute(null, null, null);
				break;
			
			case 1:
				Rules.RulesManager.instance.GetByName<Rules.Popup>("promoteSergeantConfirmation", true).Execute(null, null, null);
				break;
		}
		
		onClose = true;
	}
	
	public void DemoteButtonClick(GameObject go) {
		switch(status) {
			case 0:
				// At status 0, demote shows a notice instead of a confirmation.
				Rules.RulesManager.instance.GetByName<Rules.Popup>("cannotDemoteMemberNotification", true).Execute(null, null, null);
				break;
			
			case 1:
				Rules.RulesManager.instance.GetByName<Rules.Popup>("demoteSergeantConfirmation", true).Execute(null, null, null);
				break;
		}
		
		
		onClose = true;
	}
	
	public void EjectButtonClick(GameObject go) {
		Rules.RulesManager.instance.GetByName<Rules.Popup>("ejectConfirmation", true).Execute(null, null, null);
		onClose = true;
	}
	
	public void Update() {
		if(onClose)
		{
			this.gameObject.SetActive(false);
			onClose = false;
		}
	}
}
