using UnityEngine;

public class GuildMemberTile: MonoBehaviour
{
	public UILabel memberName;
	public UILabel winsLosses;
	public UITexture portrait;
	public UILabel level;	
	public int chapterID;
	
	public int memberGuildStatus; 
	
	[HideInInspector]
	public GuildScreenContext guildScreenContext;
	
	public UISprite captainSprite;
	public UISprite sergentSprite;
	public UISprite adeptSprite;
	
	public string guid = string.Empty;
	public string socialID = string.Empty;

	public void Start () 
	{
	}
	
	public void OnDestroy()
	{
	}
	
	/// <summary>
	/// Tiles react only when the viewer belongs to the selected guild.
	/// </summary>
	public void OnPlayerListingTileClick( GameObject go )
	{
		int status = -1;
		if( Singleton<GuildManager>.Instance.IsGuildMember(out status) == true )
		{
			Vector3 popupLocation = gameObject.transform.position;
			Collider c = GetComponent<Collider>();
			if ( c != null )
			{
				Bounds aabb = c.bounds;
				popupLocation = aabb.center;
			}
			// Pulls the popup in front of the tiles so it draws and receives clicks above them.
			popupLocation.z = -1.0f;
			
			// Negative member status is a pending recruit; any member of the guild may open the
			// recruit popup.
			if ( memberGuildStatus < 0 ) //recruit popup
			{
				//first fill in player information so we can process it in recruit script
				GuildRecruitPopupScript recruitTarget = guildScreenContext.guildRecruitPopup.GetComponent<GuildRecruitPopupScript>();
				recruitTarget.playerName.text = memberName.text;
				recruitTarget.guid = guid;
				recruitTarget.socialID = socialID;
				
				guildScreenContext.guildRecruitPopup.gameObject.transform.position = popupLocation;
				guildScreenContext.guildRecruitPopup.SetActive(true);
			}
			else if ( status > 1 && memberGuildStatus < 2 ) //captain clicked an member tile, popup a sergent ore remove box for captain to make one member as sergent or remove him
			{
				//fill in player information so we can process it later
				GuildMemberPopupScript popupTarget = guildScreenContext.guildMemberPopup.GetComponent<GuildMemberPopupScript>();
				popupTarget.playerName.text = memberName.text;
				// Popup guid, socialID and status are static, so only one member popup's target
				// exists at a time.
				GuildMemberPopupScript.guid = guid;
				GuildMemberPopupScript.socialID = socialID;
				GuildMemberPopupScript.status = memberGuildStatus;
				
				guildScreenContext.guildMemberPopup.gameObject.transform.position = popupLocation;
				guildScreenContext.guildMemberPopup.SetActive(true);
			}
		}
	}
}
