/*
 * Displays one guild in a list and reacts to its two buttons. Click handlers are attached in
 * OnEnable and removed in OnDisable and OnDestroy, so re-enabling the tile does not stack
 * duplicate handlers. The info button makes this guild the selected one in GuildManager and
 * switches the guild screen to the player view. The manage button opens the manager popup or the
 * quit popup beside the tile, depending on the player's status in the selected guild.
 */
using UnityEngine;

public class GuildTile : MonoBehaviour
{
	public UILabel 		guildNameLabel;
	public UILabel 		guildDescriptionLabel;
	public UILabel		membershipCountLabel;
	public UILabel		challengePointLabel;
	public UILabel		levelValueLabel;
	public UIButton		infoButton;
	public UIButton		guildManageButton;
	
	public GameObject joinButtonObject;
	public GameObject recruitButtonObject;
	public GameObject memberButtonObject;
	
	/// <summary>
	/// This identifier is copied into GuildManager.m_currentSelectedGUID and into the popups when a
	/// button is clicked.
	/// </summary>
	[HideInInspector]
	public string guid = string.Empty;
	
	[HideInInspector]
	public int guildEmblem;
	
	[HideInInspector]
	public int guildRegion;
	
	[HideInInspector]
	public int membershipCount;
	
	[HideInInspector]
	public int guildLocked;
	
	public bool waitingForInvite = false;
	
	[HideInInspector]
	public GuildScreenContext guildScreenContext;
	
	public UILabel	recruitButtonCount;
	
	public UISprite guildSymbolSprite;	
	public UISprite guildRegionSprite;
	
	// Use this for initialization
	public void OnEnable () 
	{
		if ( infoButton != null )
		{
			UIEventListener.Get(infoButton.gameObject).onClick += InfoButtonClick;
		}
		
		if ( guildManageButton != null )
		{
			UIEventListener.Get(guildManageButton.gameObject).onClick += GuildManageButtonClick;
		}
	}
	
	public void OnDisable()
	{
		DeregisterDelegates();
	}
	
	public void OnDestroy()
	{
		DeregisterDelegates();
	}
	
	/// <summary>
	/// Removing a handler that is not attached leaves a C# delegate unchanged, so OnDisable and
	/// OnDestroy can both call this in turn.
	/// </summary>
	private void DeregisterDelegates()
	{
		if ( infoButton != null )
		{
			UIEventListener.Get(infoButton.gameObject).onClick -= InfoButtonClick;
		}
		
		if ( guildManageButton != null )
		{
			UIEventListener.Get(guildManageButton.gameObject).onClick -= GuildManageButtonClick;
		}
	}
	
		//overlap the infobutton to put a background button below the info button, and we can capture the ourside zone click event of the tile 
		public void InfoButtonClick( GameObject go )
		{
			
			GuildScreenContext.viewMode = GuildScreenContext.ViewMode.PLAYER_SCREEN;
			// Member count and recruitment state are copied only when the selection changes;
			// clicking the guild that is already selected keeps the stored values.
			if ( Singleton<GuildManager>.Instance.m_currentSelectedGUID != guid )
			{
				
				Singleton<GuildManager>.Instance.m_currentSelectedGUID = guid;
				Singleton<GuildManager>.Instance.currentSelectedGuildMemberCount = this.membershipCount;
				Singleton<GuildManager>.Instance.currentSelectedGuildRecruitmentStatus = this.guildLocked;
			}
		}

		public void GuildManageButtonClick( GameObject go )
		{
			int status = -1;
			// The status is read for the guild selected in GuildManager, which need not be this
			// tile's guild.
			if( Singleton<GuildManager>.Instance.IsGuildMember(out status) == true)
			{
				//popup manageBox manage button is overlapped for enabe/disable release mouse event 
				if ( status > 1 )
				{
					// For statuses above 1, the popup is placed at the centre of the tile's
					// collider, falling back to the tile's own position, with z set to -1.
					Vector3 popupLocation = gameObject.transform.position;
					Collider c = GetComponent<Collider>();
					if ( c != null )
					{
						Bounds aabb = c.bounds;
						popupLocation = aabb.center;
					}
					popupLocation.z = -1.0f;
					
					GuildManagerPopupScript popupTarget = guildScreenContext.guildManagerPopup.GetComponent<GuildManagerPopupScript>();
					popupTarget.companyName.text = guildNameLabel.text;
					GuildManagerPopupScript.guid = guid;
					// Only this branch passes the tile's recruitment lock to GuildManager.
					Singleton<GuildManager>.Instance.currentSelectedGuildRecruitmentStatus = this.guildLocked;
					
					guildScreenContext.guildManagerPopup.gameObject.transform.position = popupLocation;
					guildScreenContext.guildManagerPopup.SetActive(true);
				}
				else if (status >= 0)
				{
					// Statuses 0 and 1 show the quit popup instead, although the manager popup
					// still receives the name and GUID. Negative statuses open nothing.
					Vector3 popupLocation = gameObject.transform.position;
					Collider c = GetComponent<Collider>();
					if ( c != null )
					{
						Bounds aabb = c.bounds;
						popupLocation = aabb.center;
					}
					popupLocation.z = -1.0f;
					
					GuildManagerPopupScript popupTarget = guildScreenContext.guildManagerPopup.GetComponent<GuildManagerPopupScript>();
					popupTarget.companyName.text = guildNameLabel.text;
					GuildManagerPopupScript.guid = guid;
					
					guildScreenContext.quitPopup.gameObject.transform.position = popupLocation;
					guildScreenContext.quitPopup.SetActive(true);
				}
			}
		}
	// Update is called once per frame
	public void Update () 
	{
	
	}
}
