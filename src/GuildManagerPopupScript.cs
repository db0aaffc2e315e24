/*
 * Offers guild management actions for the guild whose id is in the static guid: toggling
 * recruitment, disbanding and quitting. The lock action flips GuildManager's recruitment status,
 * sends it online and shows a matching popup. Disband and quit only open confirmation popups from
 * the rules. Each action sets onClose, so Update hides this popup on the next frame. Any of the
 * button and label references may be left unset, and every use checks for null.
 */
using UnityEngine;
using Steamworks;
using JsonFx;
using JsonFx.Json;
using JsonFx.Serialization;
using TalviNia;
using DB;

public class GuildManagerPopupScript : MonoBehaviour {
	
	public UIButton lockButton;
	public UIButton disbandButton;
	public UIButton quitButton;
	
	public UILabel companyName;
	
	public UILabel lockButtonLabel;
	public UILabel quitButtonLabel;
	
	private bool onClose = false;
	
	/// <summary>
	/// Static, so one value is shared by every instance of this popup and read by LockButtonClick.
	/// </summary>
	[HideInInspector] public static string guid = string.Empty;
	
	// Use this for initialization
	public void Start () {
		if(lockButtonLabel != null) {
			if(GuildManager.Instance.currentSelectedGuildRecruitmentStatus == 0) {
				lockButtonLabel.text = LocManager.Instance.GetLocString("guild_info_lock_id");
			}
			else {
				lockButtonLabel.text = LocManager.Instance.GetLocString("guild_info_unlock_id");
			}
		}
		
		if(quitButtonLabel != null) {
			quitButtonLabel.text = LocManager.Instance.GetLocString("guild_quit_id");
		}
	}
	
	public void OnEnable() {
		// Unity runs Start only once, so calling it here refreshes the labels each time the popup
		// is shown.
		Start();
		
		if(lockButton != null) {
			UIEventListener.Get(lockButton.gameObject).onClick += LockButtonClick;
		}	
		
		if(disbandButton != null) {
			UIEventListener.Get(disbandButton.gameObject).onClick += DisbandButtonClick;
		}		
		
		if(quitButton != null) {
			UIEventListener.Get(quitButton.gameObject).onClick += QuitButtonClick;
		}
	}

	public void OnDisable() {
		DeregisterDelegates();
	}
	
	public void OnDestroy() {
		DeregisterDelegates();
	}
	
	private void DeregisterDelegates() {
		// Removal on disable pairs with OnEnable; without it, each reopening would add another
		// handler to the same button.
		if(lockButton != null) {
			UIEventListener.Get(lockButton.gameObject).onClick -= LockButtonClick;
		}
		
		if(disbandButton != null) {
			UIEventListener.Get(disbandButton.gameObject).onClick -= DisbandButtonClick;
		}
		
		if(quitButton != null) {
			UIEventListener.Get(quitButton.gameObject).onClick -= QuitButtonClick;
		}
	}
	
	public void LockButtonClick(GameObject go) {		
		// The status is flipped before sending, so the new value goes out. For example, 0 becomes
		// 1, 1 is sent, and the membershipLocked popup is shown.
		GuildManager.Instance.currentSelectedGuildRecruitmentStatus = 1 - GuildManager.Instance.currentSelectedGuildRecruitmentStatus;
		CarnageOnlineManager.FRSInstance._LockGuild(guid, GuildManager.Instance.currentSelectedGuildRecruitmentStatus, GuildManager.Instance.Callback);
		
		if(GuildManager.Instance.currentSelectedGuildRecruitmentStatus == 0) {
			Rules.RulesManager.instance.GetByName<Rules.Popup>("membershipOpen", true).Execute(null, null, null);
			
			if(lockButtonLabel != null) {
				lockButtonLabel.text = LocManager.Instance.GetLocString("guild_info_lock_id");
			}
		}
		else {
			Rules.RulesManager.instance.GetByName<Rules.Popup>("membershipLocked", true).Execute(null, null, null);
			
			if(lockButtonLabel != null) {
				lockButtonLabel.text = LocManager.Instance.GetLocString("guild_info_unlock_id");
			}
		}
		
		// Hiding is left to Update, so it happens on the next frame after this handler returns.
		onClose = true;
	}
	
	public void DisbandButtonClick(GameObject go) {
		
		Rules.RulesManager.instance.GetByName<Rules.Popup>("disbandConfirmation", true).Execute(null, null, null);
		onClose = true;
	}
	
	public void QuitButtonClick(GameObject go) {
		Rules.RulesManager.instance.GetByName<Rules.Popup>("quitConfirmation", true).Execute(null, null, null);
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
