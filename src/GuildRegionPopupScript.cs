/*
 * Region picker panel. Only the cancel button is wired here, and clicking it hides the panel. The
 * handler is added on enable and removed on disable or destroy, so it is attached once per
 * showing.
 */
using UnityEngine;
using Steamworks;
using JsonFx;
using JsonFx.Json;
using JsonFx.Serialization;
using TalviNia;
using DB;

public class GuildRegionPopupScript : MonoBehaviour {
	
	public UIButton confirm;
	public UIButton cancel;
	
	public void OnEnable () {
		UIEventListener.Get(cancel.gameObject).onClick += CancelButtonClick;		
	}

	public void OnDisable() {
		DeregisterDelegates();
	}
	
	public void OnDestroy() {
		DeregisterDelegates();
	}
	
	private void DeregisterDelegates() {
		UIEventListener.Get(cancel.gameObject).onClick -= CancelButtonClick;		
	}
	
	private void CancelButtonClick(GameObject go) {
		this.gameObject.SetActive(false);
	}
	
	private void ConfirmButtonClick(GameObject go) {
		
		this.gameObject.SetActive(false);
	}
}
