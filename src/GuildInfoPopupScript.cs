/*
 * Shows one guild, taken from the GuildTile in gt, and lets the player disband it, toggle its lock
 * or ask to join. Button clicks only set request flags. Update turns each flag into an online call
 * while no call of that kind is pending, and the matching callback clears the pending flag. Update
 * also watches gt.guildLocked and refreshes the lock button text when it changes.
 */
using UnityEngine;
using Steamworks;
using JsonFx;
using JsonFx.Json;
using JsonFx.Serialization;
using TalviNia;
using DB;

public class GuildInfoPopupScript : MonoBehaviour {
	
	public UIButton close;
	public UIButton disband;
	public UIButton lockButton;
	public UIButton joinButton;
	
	public UILabel guildName;
	public UILabel guildLevel;
	public UILabel guildXP;
	public UILabel guildMembership;
	public UILabel guildype;
	
	public UILabel lockButtonLabel;
	
	public GuildTile gt;
	
	bool requestingDisband = false;
	
	bool waitingForRequest = false;
	
	bool requestLock = false;
	
	bool waitingForLock = false;

	bool requestJoin = false;
	
	bool waitingToJoin = false;
	
	/// <summary>
	/// Last lock value seen by Update. It starts at 0, so a guild that is already at 0 causes no
	/// label refresh there.
	/// </summary>
	int lockState = 0;
	
	// Use this for initialization
	public void Start () {
		
		UIEventListener.Get(close.gameObject).onClick += CloseButtonClick;
		UIEventListener.Get(disband.gameObject).onClick += DisbandButtonClick;
		UIEventListener.Get(lockButton.gameObject).onClick += LockButtonClick;
		UIEventListener.Get(joinButton.gameObject).onClick += JoinButtonClick;
	}
	
	public void OnDestroy() {
		UIEventListener.Get(close.gameObject).onClick -= CloseButtonClick;
		UIEventListener.Get(disband.gameObject).onClick -= DisbandButtonClick;
		UIEventListener.Get(lockButton.gameObject).onClick -= LockButtonClick;
		UIEventListener.Get(joinButton.gameObject).onClick -= JoinButtonClick;
	}
	
	public void UpdateLockState() {
		
		if(gt.guildLocked == 0) {
			lockButtonLabel.text = LocManager.Instance.GetLocString("guild_info_lock_id");
		}
		else {
			lockButtonLabel.text = LocManager.Instance.GetLocString("guild_info_unlock_id");
		}
	}
	
	private void CloseButtonClick(GameObject go) {
		this.gameObject.SetActive(false);
	}
	
	private void DisbandButtonClick(GameObject go) {
		requestingDisband = true;
	}
	
	private void LockButtonClick(GameObject go) {
		requestLock = true;
	}
	
	private void JoinButtonClick(GameObject go) {
		requestJoin = true;
	}
	
	// Update is called once per frame
	public void Update () {
		
		// A click during a pending call leaves the request flag set, so the request is sent once
		// the callback clears the waiting flag.
		if(requestingDisband && !waitingForRequest) {
			requestingDisband = false;
			waitingForRequest = true;
			CarnageOnlineManager.FRSInstance._RemoveGuild(gt.guid, callback);
		}	
		
		if(requestLock && !waitingForLock) {
			requestLock = false;
			waitingForLock = true;
			// Sends the current lock value. LockCallback then flips gt.guildLocked between 0 and
			// 1, whatever the error value.
			CarnageOnlineManager.FRSInstance._LockGuild(gt.guid, gt.guildLocked, LockCallback);
		}
		
		if(requestJoin && !waitingToJoin) {
			requestJoin = false;
			waitingToJoin = true;
			CarnageOnlineManager.FRSInstance._PlayerInviteRequest(gt.guid, JoinCallback);
		}
		
		if(lockState != gt.guildLocked) {
			lockState = gt.guildLocked;
			UpdateLockState();
		}
	}
	
	void callback(object r, int error) {
		GuildManager.Instance.RefreshGuilds();
		GuildManager.Instance.RefreshMembers();
		this.gameObject.SetActive(false);
		waitingForRequest = false;
	}
	
	void LockCallback(object r, int error) {
		waitingForLock = false;
		
		gt.guildLocked = 1 - gt.guildLocked;
		
		UpdateLockState();
	}
	
	void JoinCallback(object r, int error) {
		waitingToJoin = false;
		
		// Only a success (error 0) marks the tile as waiting for an invite and disables the join
		// button.
		if(error == 0) {
			gt.waitingForInvite = true;
			joinButton.isEnabled = false;
		}		
	}
}
