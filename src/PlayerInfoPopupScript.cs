/*
 * Shows a guild member's info and tracks a promotion request. SetMembershipStatus maps ranks 0, 1
 * and 2 to localized labels and always stores the value, even when no label matches. A promote
 * click only sets a flag, which Update consumes when the stored rank is 0 and no promotion is
 * pending. Callback clears the pending state and shows rank 1.
 */
using UnityEngine;

public class PlayerInfoPopupScript : MonoBehaviour
{
	public UIButton close;
	public UIButton promote;
	public UILabel playerName;
	public UILabel guildName;
	public UILabel facebookSocialID;
	public UILabel membershipStatus;
	public UILabel contributedXP;

	private bool promoteRequest;
	private bool waitForPromote;

	private int playerStatus;
	
	public void Start ()
	{
		UIEventListener.Get(this.close.gameObject).onClick += CloseButtonClick;
		UIEventListener.Get(this.promote.gameObject).onClick += PromoteButtonClick;
	}

	public void OnDestroy()
	{
		UIEventListener.Get(this.close.gameObject).onClick -= CloseButtonClick;
		UIEventListener.Get(this.promote.gameObject).onClick -= PromoteButtonClick;
	}

	public void SetMembershipStatus(int status)
	{
		switch(status)
		{
		case 0:
			membershipStatus.text = TalviNia.LocManager.Instance.GetLocString("guild_member_status_adept_id");
			break;
		case 1:
			membershipStatus.text = TalviNia.LocManager.Instance.GetLocString("guild_member_status_sergeant_id");
			break;
		case 2:
			membershipStatus.text = TalviNia.LocManager.Instance.GetLocString("guild_member_status_captain_id");
			break;
		}
		playerStatus = status;
	}

	private void CloseButtonClick(GameObject go)
	{
		gameObject.SetActive(false);
	}

	private void PromoteButtonClick(GameObject go)
	{
		promoteRequest = true;
	}

	private void Update()
	{
		// A click on a non-adept rank leaves promoteRequest set and waiting.
		if (playerStatus == 0 && promoteRequest && !waitForPromote)
		{
			promoteRequest = false;
			waitForPromote = true;
		}
	}

	private void Callback(object r, int error)
	{
		waitForPromote = false;
		SetMembershipStatus(1);
	}
}
