using UnityEngine;

/// <summary>
/// The widgets of one friend's row in the fireteam invite list.
/// </summary>
public class FireteamFriendInfo : MonoBehaviour
{
	public UITexture portrait;
	public UILabel nameLabel;
	public UILabel scoreLabel;
	public UIButton inviteButton;
}
