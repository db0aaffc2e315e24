/*
 * Answers one join request, identified by the guid and socialID held on this instance. It sends a
 * join or reject call and then hides the popup on the next Update.
 */
using UnityEngine;
using Steamworks;
using JsonFx;
using JsonFx.Json;
using JsonFx.Serialization;
using System.Web;
using TalviNia;
using DB;

public class GuildRecruitPopupScript : MonoBehaviour {
	public UIButton joinButton;
	public UIButton rejectButton;
	
	public UILabel playerName;
	
	private bool onClose = false;
	
	[HideInInspector] public string guid = string.Empty;
	
	[HideInInspector] public string socialID = string.Empty;
	
	public void OnEnable() {
		UIEventListener.Get(joinButton.gameObject).onClick += JoinButtonClick;
		UIEventListener.Get(rejectButton.gameObject).onClick += RejectButtonClick;
	}

	public void OnDisable() {
		DeregisterDelegates();
	}
	
	public void OnDestroy() {
		DeregisterDelegates();
	}
	
	private void DeregisterDelegates() {
		UIEventListener.Get(joinButton.gameObject).onClick -= JoinButtonClick;
		UIEventListener.Get(rejectButton.gameObject).onClick -= RejectButtonClick;
	}
	
	public void JoinButtonClick(GameObject go) {		
		// No callback is passed. Member and guild refreshes are requested right after the call is
		// issued, not after its reply.
		CarnageOnlineManager.FRSInstance._JoinGuild(guid, socialID, null);
		
		GuildManager.Instance.RefreshMembers();
		GuildManager.Instance.RefreshGuilds();
		
		onClose = true;
	}
	
	public void RejectButtonClick(GameObject go) {
		CarnageOnlineManager.FRSInstance._RejectMember(guid, socialID, null);
		
		GuildManager.Instance.RefreshMembers();
		GuildManager.Instance.RefreshGuilds();
		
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
