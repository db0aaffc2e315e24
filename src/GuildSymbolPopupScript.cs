/*
 * Closes its own popup when cancel is clicked. The handler is added on every enable and removed on
 * disable and destroy, so repeated enables do not stack handlers.
 */
using UnityEngine;

public class GuildSymbolPopupScript : MonoBehaviour
{
	public UIButton confirm;
	public UIButton cancel;
	
	public void OnEnable ()
	{
		UIEventListener.Get(this.cancel.gameObject).onClick += CancelButtonClick;
	}

	public void OnDisable()
	{
		DeregisterDelegates();
	}

	public void OnDestroy()
	{
		DeregisterDelegates();
	}

	private void DeregisterDelegates()
	{
		UIEventListener.Get(this.cancel.gameObject).onClick -= CancelButtonClick;
	}

	private void CancelButtonClick(GameObject go)
	{
		gameObject.SetActive(false);
	}
	
	private void ConfirmButtonClick(GameObject go)
	{
		gameObject.SetActive(false);
	}
}
