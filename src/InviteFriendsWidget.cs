using UnityEngine;
using TalviNia;

// Invite friends module context
public class InviteFriendsWidget : ModuleContext
{
	// Invite friends
	public void InviteFriends()
	{
	}
}
