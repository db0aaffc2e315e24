/*
 * Drives the guild (company) screen. Start wires the tiles and scroll views, shows the company
 * view, and asks GuildManager to refresh guilds, members and challenge. GuildManager raises flags
 * that Update polls each frame, and each flag is cleared before its rebuild runs, so a flag raised
 * during a rebuild triggers another pass next frame. UpdateGuildScreenContext rebuilds the guild
 * list, the player's guild tile and the selected guild tile, and refills lookup maps on
 * GuildManager and the online user. UpdateMemberScreenContext rebuilds the member or recruit list.
 * Button handlers only change search text or the recruit toggle and then request a refresh.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Rules;
using Analytics;

public class GuildScreenContext : ScreenContext
{
	public enum ViewMode
	{
		PLAYER_SCREEN,
		COMPANY_SCREEN
	}

	public UIInput guildChatInput;
	public UILabel guildNameLabel;
	public UILabel playerNameLabel;
	public ChatManager chatManager;
	public GameObject guildView;
	public GameObject playerView;
	public GameObject m_guildMemberTilePrefab;
	public GameObject m_guildMemberVerticalScrollView;
	public GameObject m_guildTilePrefab;
	public GameObject m_guildVerticalScrollView;
	public GameObject playerGuild;
	public GameObject selectedGuild;
	public GameObject createGuild;
	public GameObject guildMemberPopup;
	public GameObject guildRecruitPopup;
	public GameObject guildCreatePopup;
	public GameObject guildManagerPopup;
	public GameObject quitPopup;
	public GameObject guildSymbolPopup;
	public GameObject chatWindow;
	public GameObject bulletinWindow;
	public GameObject defaultWindow;
	public GameObject connectToFacebookButton;
	
	public float m_refreshRate = 60.0f;
	
	private ScrollViewModule m_guildMemberScrollViewModule;
	private ScrollViewModule m_guildScrollViewModule;
	
	
	[HideInInspector]
	public bool m_recruitView;

	/// <summary>
	/// Indexed by GuildManager.popupIndex in UpdateGuildScreenContext, so the order is part of the
	/// contract: index 0 runs the first name and index 7 the last. A negative index means no popup
	/// is pending.
	/// </summary>
	private string[] notificationPopupNames = new string[]{"JoinRequestAccepted", "membershipRankSgt", "membershipRankCapt", "membershipRankAdept", "JoinRequestDeclined", "enlistmentDisband", "manageRequestEject", "createRequestSuccess"};
	
	/// <summary>
	/// Holds the view this instance last displayed. Update compares it with the static viewMode to
	/// detect a requested switch. Both start as COMPANY_SCREEN, so no switch fires on the first
	/// frame.
	/// </summary>
	private ViewMode currentViewMode = ViewMode.COMPANY_SCREEN;
	/// <summary>
	/// Because it is public and static, a value written here is applied by Update the next frame
	/// when it differs from currentViewMode.
	/// </summary>
	public static ViewMode viewMode = ViewMode.COMPANY_SCREEN;
	
	/// <summary>
	/// These are name prefixes. Null or empty means no filter, and matching uses StartsWith, which
	/// is case-sensitive.
	/// </summary>
	private string m_guildNameSearch = null;
	private string m_playerNameSearch = null;

	///////////////////////////////
	#region initialization
	public override void Start ()
	{
		// Gives the player-guild tile a reference back to this context.
		GuildTile promoteGuildTileComponent = playerGuild.GetComponent<GuildTile>();
		promoteGuildTileComponent.guildScreenContext = this;
		
		// Set on the prefab rather than on a scene tile, so tiles later created from it can start
		// with the reference.
		GuildMemberTile guildMemberTileComponent = m_guildMemberTilePrefab.GetComponent<GuildMemberTile>();
		guildMemberTileComponent.guildScreenContext = this;
		
		m_guildMemberScrollViewModule = m_guildMemberVerticalScrollView.GetComponent<ScrollViewModule>();
		m_guildScrollViewModule = m_guildVerticalScrollView.GetComponent<ScrollViewModule>();

		// Default layout until UpdateGuildScreenContext finds a guild in which the player has a
		// non-negative status.
		playerGuild.SetActive(false);
		createGuild.SetActive(true);
		
		bulletinWindow.SetActive(false);
		chatWindow.SetActive(false);
		defaultWindow.SetActive(true);
		
		if (connectToFacebookButton != null)
		{
			UIEventListener.Get(this.connectToFacebookButton).onClick += OnFacebookButtonClicked;
		}
		
		base.Start();
		// Only requests data. The lists fill in once GuildManager raises its update flags and
		// Update reacts to them.
		GlobalView();

		CarnageAnalytics.Screen(PelreTor.Localytics.Instance, "Company");
	}

	public void OnDestroy()
	{
	}
	#endregion
	///////////////////////////////
	
	public void ReturnToPreviousScreen()
	{
		GameManager.Instance.TransitionScene("campaign_screen");
	}

	public void OnSubmitGuildChat()
	{
		if (!OnlineManager.Instance.ServerConnected())
		{
			RulesManager.instance.GetByName<Rules.Popup> ("disconnected").Execute();
			return;
		}
		
		// Chat goes to the player's own guild GUID, not to the selected guild.
		string guildGuid = IPlayerData.guildGuid;
		
		CarnageOnlineManager.FRSInstance.PostMessage(guildChatInput.text, guildGuid, SubmitGuildChatCallback);
	}
	
	public void OnSubmitGuildName()
	{
		if (!OnlineManager.Instance.ServerConnected())
		{
			RulesManager.instance.GetByName<Rules.Popup> ("disconnected").Execute();
			return;
		}
		
		// The new prefix only takes effect when the guild list is rebuilt after RefreshGuilds
		// raises its flag.
		m_guildNameSearch = guildNameLabel.text;
		GuildManager.Instance.RefreshGuilds();
	}
	
	public void OnSubmitPlayerName()
	{
		m_playerNameSearch = playerNameLabel.text;
		GuildManager.Instance.RefreshMembers();
	}
	
	/// <summary>
	/// Refreshes the chat and clears the input whatever the error code is.
	/// </summary>
	private void SubmitGuildChatCallback(object r, int error)
	{
		chatManager.Refresh();
		guildChatInput.text = string.Empty;
	}

	public void GlobalView()
	{
		guildView.SetActive(true);
		playerView.SetActive(false);

		// The chained assignment keeps the static and instance values equal, so Update sees no
		// pending switch.
		viewMode = currentViewMode = ViewMode.COMPANY_SCREEN;

		GuildManager.Instance.RefreshGuilds();
		GuildManager.Instance.RefreshMembers();
		GuildManager.Instance.RefreshChallenge();
	}
	
	public void PlayerView()
	{
		guildView.SetActive(false);
		playerView.SetActive(true);

		viewMode = currentViewMode = ViewMode.PLAYER_SCREEN;

		GuildManager.Instance.RefreshGuilds();
		GuildManager.Instance.RefreshMembers();
		GuildManager.Instance.RefreshChallenge();
	}
	
	public void Update()
	{

		// Guild data is rebuilt before member data in the same frame, and a disband command resets
		// to the company view.
		if(GuildManager.Instance.needToUpdateGuildScreenContext)
		{
			GuildManager.Instance.needToUpdateGuildScreenContext = false;
			UpdateGuildScreenContext();
		}
		if(GuildManager.Instance.needToUpdateMemberScreenContext)
		{
			GuildManager.Instance.needToUpdateMemberScreenContext = false;
			UpdateMemberScreenContext();
		}
		if (GuildManager.Instance.disbandCommandMade)
		{
			GuildManager.Instance.disbandCommandMade = false;
			GlobalView();
		}

		// For example, if viewMode is set to PLAYER_SCREEN while currentViewMode is
		// COMPANY_SCREEN, PlayerView runs once and sets both to PLAYER_SCREEN.
		if (currentViewMode != viewMode)
		{
			switch(viewMode)
			{
				case ViewMode.PLAYER_SCREEN: PlayerView (); break;
				case ViewMode.COMPANY_SCREEN: GlobalView(); break;
			}
		}

		// The level-loading check stops a key press during a scene load from starting another
		// transition.
		if(Input.GetKeyDown(KeyCode.Escape) && !Application.isLoadingLevel)
		{
			ReturnToPreviousScreen();
		}
	}
	
	/// <summary>
	/// Rebuilds the selected guild tile's buttons and the member list. m_recruitView picks pending
	/// recruits (negative status) or members (status 0 and up).
	/// </summary>
	private void UpdateMemberScreenContext()
	{
		GuildTile selectedGuildTile = selectedGuild.GetComponent<GuildTile>();
		selectedGuildTile.guildScreenContext = this;
		
		// if you're already joined, no joining button
		selectedGuildTile.joinButtonObject.SetActive (false);
		selectedGuildTile.recruitButtonObject.SetActive (false);
		selectedGuildTile.memberButtonObject.SetActive (false);
		
		// display proper buttons
		int status = -1;
		// Going by the rank sprites below, a status above 0 means sergeant or captain. With new
		// recruits, the recruit button shows the count outside recruit view, and the member button
		// lets the user switch back inside it.
		if (GuildManager.Instance.IsGuildMember(out status) && status > 0)	// must be a member in order to view recruit/member
		{
			if (GuildManager.Instance.numOfNewRecruit > 0)
			{
				if(!m_recruitView)
				{
					selectedGuildTile.recruitButtonObject.SetActive (true);
					selectedGuildTile.recruitButtonCount.text = GuildManager.Instance.numOfNewRecruit.ToString();
				}
				else
				{
					selectedGuildTile.memberButtonObject.SetActive (true);
				}
			}
			else if(m_recruitView)
			{
				selectedGuildTile.memberButtonObject.SetActive (true);
			}
		}
		else if (GuildManager.Instance.m_playerGuildStatusByGuid.Count == 0)
		{
			selectedGuildTile.joinButtonObject.SetActive (true);
		}
	
		// remove old entries
		m_guildMemberScrollViewModule.RemoveAll();
		
		// add new entries
		if (GuildManager.Instance.members != null)
		{
			// The member list is copied first, so changes to GuildManager.members do not break the
			// enumeration.
			List<Dictionary<string, object>> memberArray = new List<Dictionary<string, object>>(GuildManager.Instance.members);
			foreach(var member in memberArray)
			{
				var iDictionary = member;
				string sid = Convert.ToString(iDictionary[ "SocialID" ]);
				
				// Every SocialID must be a key in playerStatusDictionary, or the indexer throws.
				// For example, status -1 appears only in recruit view, and status 2 only in member
				// view.
				if ((m_recruitView && GuildManager.Instance.playerStatusDictionary[sid] < 0) || (!m_recruitView && GuildManager.Instance.playerStatusDictionary[sid] >= 0))
				{
					int pid = Convert.ToInt32(iDictionary["PID"]);
					string playerName = Convert.ToString(iDictionary[ "PlayerName" ]);
					string playerLevel = Convert.ToString(iDictionary[ "Level" ]);
					if (!string.IsNullOrEmpty(m_playerNameSearch) && !playerName.StartsWith(m_playerNameSearch))
					{
						continue;
					}

					GameObject gameObject = m_guildMemberScrollViewModule.AddItem(m_guildMemberTilePrefab);
					gameObject.SetActive(true);
					
					GuildMemberTile guildMemberTile = gameObject.GetComponent<GuildMemberTile>();

					// Members missing from friends keep the default portrait.
					OnlineUser user = null;
					GuildManager.Instance.friends.TryGetValue(sid, out user);

					string s = "0/0";
					if (user != null)
					{
						CarnageOnlineUser user2 = user as CarnageOnlineUser;
						s = user2.Wins + "/" + user2.Losses;
						user.GetPicture(guildMemberTile.portrait);
					}
					
					guildMemberTile.memberName.text = playerName;
					guildMemberTile.level.text = playerLevel;
					guildMemberTile.memberGuildStatus = GuildManager.Instance.playerStatusDictionary[sid];
					guildMemberTile.socialID = sid;
					guildMemberTile.guid = GuildManager.Instance.m_currentSelectedGUID;
					
					// Exactly one rank sprite is shown for statuses 0, 1 and 2. Negative statuses,
					// which are recruits, show none.
					guildMemberTile.adeptSprite.gameObject.SetActive(0 == guildMemberTile.memberGuildStatus);
					guildMemberTile.sergentSprite.gameObject.SetActive(1 == guildMemberTile.memberGuildStatus);
					guildMemberTile.captainSprite.gameObject.SetActive(2 == guildMemberTile.memberGuildStatus);
				}
			}

			// Reposition is skipped while the scroll view is inactive in the hierarchy.
			if(m_guildMemberScrollViewModule.gameObject.activeInHierarchy)
			{
				m_guildMemberScrollViewModule.Reposition();
			}
		}
	}
	
	/// <summary>
	/// Shows any pending notification popup, rebuilds the player's guild status maps, then rebuilds
	/// the guild list and the player and selected tiles from guildArray.
	/// </summary>
	private void UpdateGuildScreenContext()
	{
		if (GuildManager.Instance.popupIndex >= 0)
		{
			RulesManager.instance.GetByName<Rules.Popup> (notificationPopupNames[GuildManager.Instance.popupIndex]).Execute();
			// Reset to -1 so the same notification is not shown again on the next rebuild.
			GuildManager.Instance.popupIndex = -1;
		}
		
		// reset to default screen
		playerGuild.SetActive (false);
		createGuild.SetActive(true);

		CarnageOnlineUser onlineUser = CarnageOnlineManager.FRSInstance.User as CarnageOnlineUser;
		
		// Both maps are cleared and refilled. The GuildManager map uses Add, so a duplicate GUID
		// in playerGuildArray throws, while the online user's map keeps the last status.
		GuildManager.Instance.m_playerGuildStatusByGuid.Clear ();
		onlineUser.GuildStatusByGUID.Clear();
		if (GuildManager.Instance.playerGuildArray != null)
		{
			foreach(var playerGuild in GuildManager.Instance.playerGuildArray)
			{
				string guid = Convert.ToString (playerGuild [ "GUID" ]);
				int status = Convert.ToInt32(playerGuild ["Status"]);
				
				GuildManager.Instance.m_playerGuildStatusByGuid.Add (guid, status);

				if (onlineUser.GuildStatusByGUID.ContainsKey(guid))
				{
					onlineUser.GuildStatusByGUID[guid] = status;
				}
				else
				{
					onlineUser.GuildStatusByGUID.Add(guid, status);
				}
			}
		}
		onlineUser.GuildByChapterName.Clear();
		GuildManager.Instance.m_guildNamesByGuid.Clear();
			
		// remove old entries
		m_guildScrollViewModule.RemoveAll();

		// add new entries
		if (GuildManager.Instance.guildArray != null)
		{
			// The guild array is copied before iterating, for the same reason as the member list.
			List<Dictionary<string, object>> guildArray = new List<Dictionary<string, object>>(GuildManager.Instance.guildArray);
			foreach(Dictionary<string, object> iDictionary in guildArray)
			{
				string name = Convert.ToString (iDictionary [ "Name" ]);
				// Undoes three escapes in order. %60 also becomes an apostrophe, and %25 is
				// replaced last, so "%2527" becomes "%27" rather than "'".
				name = name.Replace("%27", "'").Replace("%60", "'").Replace("%25", "%");
				string description = Convert.ToString (iDictionary [ "Description" ]);
				description = description.Replace("%27", "'").Replace("%60", "'").Replace("%25", "%");
				string guid = Convert.ToString (iDictionary [ "GUID" ]);
				string emblem = Convert.ToString (iDictionary [ "Emblem" ]);
				// Any nonzero Type counts as locked. Locked guilds are left out of the list unless
				// they are the player's guild or the selected one.
				int isLocked = Convert.ToInt32 (iDictionary [ "Type" ]);
				int memberCount = Convert.ToInt32 (iDictionary [ "Members" ]);
				string challengePoints = Convert.ToString (iDictionary [ "ChallengesWon" ]);
				// The level comes from ChallengesWon passed through CalculateLevel.
				string level = Convert.ToString (CalculateLevel(Convert.ToInt32(iDictionary ["ChallengesWon"])));

				// Add throws if guildArray holds the same GUID twice.
				GuildManager.Instance.m_guildNamesByGuid.Add (guid, name);
				
				string chapterName2 = Convert.ToString(iDictionary["ChapterName"]);
				// When several guilds share a chapter name, the last one processed keeps the
				// entry.
				if (onlineUser.GuildByChapterName.ContainsKey(chapterName2))
				{
					onlineUser.GuildByChapterName[chapterName2] = guid;
				}
				else
				{
					onlineUser.GuildByChapterName.Add(chapterName2, guid);
				}

				// Emblem is expected to hold at least two comma-separated integers: an emblem rule
				// ID, then a region rule ID. Fewer parts or non-numeric text makes the conversions
				// below throw.
				string[] emblemsArray = emblem.Split(new char[]{','});
				
				// Slot 0 is the player-guild tile or a new list tile, and slot 1 is the
				// selected-guild tile. One guild can fill both slots, and both get the same
				// values.
				GuildTile[] guildTile = new GuildTile[2]{null, null};
				// A guild where the player's status is 0 or more becomes the player's tile, and
				// becomes the selection if nothing is selected yet. If several guilds qualify, the
				// last one processed sets the tile.
				if (GuildManager.Instance.m_playerGuildStatusByGuid.ContainsKey (guid) && GuildManager.Instance.m_playerGuildStatusByGuid[guid] >= 0)
				{
					if (string.IsNullOrEmpty(GuildManager.Instance.m_currentSelectedGUID))
					{
						GuildManager.Instance.m_currentSelectedGUID = guid;
					}

					playerGuild.SetActive (true);
					createGuild.SetActive (false);

					guildTile[0] = playerGuild.GetComponent<GuildTile>();
				}
				else if(isLocked == 0)
				{
					// The name search filters only the list, never the player's own guild.
					if (string.IsNullOrEmpty(m_guildNameSearch) || name.StartsWith(m_guildNameSearch))
					{
						GameObject gameObject = m_guildScrollViewModule.AddItem(m_guildTilePrefab);
						guildTile[0] = gameObject.GetComponent<GuildTile>();
					}
				}

				if (GuildManager.Instance.m_currentSelectedGUID == guid)
				{
					guildTile[1] = selectedGuild.GetComponent<GuildTile>();
				}

				for(int i = 0; i < 2; i++)
				{
					if (guildTile[i] != null)
					{
						guildTile[i].guildNameLabel.text = name;
						if (guildTile[i].guildDescriptionLabel != null) {
							guildTile[i].guildDescriptionLabel.text = description;
						}
						guildTile[i].guildEmblem = Convert.ToInt32(emblemsArray[0]);
						guildTile[i].guildRegion = Convert.ToInt32(emblemsArray[1]);
						// The shown cap of 16 matches the limit checked in OnJoinButtonClicked.
						guildTile[i].membershipCountLabel.text = memberCount + "/" + 16;
						guildTile[i].challengePointLabel.text = challengePoints;
						guildTile[i].levelValueLabel.text = level;
						guildTile[i].guid = guid;
						guildTile[i].membershipCount = memberCount;
						guildTile[i].guildLocked = isLocked;
						
						// Each sprite is left unchanged when no rule object has the emblem or
						// region ID.
						Rules.Object guildEmblem = Rules.RulesManager.Instance().GetByID<Rules.Object>(guildTile[i].guildEmblem);
						Rules.Object guildRegion = Rules.RulesManager.Instance().GetByID<Rules.Object>(guildTile[i].guildRegion);
						if (guildEmblem != null)
						{
							guildTile[i].guildSymbolSprite.spriteName = guildEmblem.icon;
						}
						if (guildRegion != null)
						{
							guildTile[i].guildRegionSprite.spriteName = guildRegion.icon;
						}
					}
				}
			}

			if(m_guildScrollViewModule.gameObject.activeInHierarchy)
			{
				m_guildScrollViewModule.Reposition();
			}
			// The windows are re-evaluated only when guildArray is present.
			UpdateWindows();
		}
	}
	
	/// <summary>
	/// Hides the manager, quit, member, recruit and symbol popups, but not the create popup.
	/// </summary>
	public void OnMemberRecruitPopupCancelClicked (GameObject go)
	{
		guildManagerPopup.SetActive(false);
		quitPopup.SetActive(false);
		guildMemberPopup.SetActive(false);
		guildRecruitPopup.SetActive(false);
		guildSymbolPopup.SetActive(false);
	}
	
	public void CreateGuild()
	{
		if (!OnlineManager.Instance.ServerConnected())
		{
			RulesManager.instance.GetByName<Rules.Popup> ("disconnected").Execute();
			return;
		}
		int playerStatus = IPlayerData.guildStatus;
		// Only a status of exactly -2 opens the create popup. Any other value shows the
		// cannot-create notification.
		if (playerStatus == -2)
		{
			guildCreatePopup.SetActive(true);
		}
		else
		{
			RulesManager.instance.GetByName<Rules.Popup> ("cannotCreateCompanyNotification").Execute();
		}
	}

	public void OnJoinButtonClicked(GameObject go)
	{
		// The request is sent only while the selected guild has fewer than 16 members.
		if (GuildManager.Instance.currentSelectedGuildMemberCount < 16)
		{
			CarnageOnlineManager.FRSInstance._PlayerInviteRequest(GuildManager.Instance.m_currentSelectedGUID, GuildManager.Instance.Callback);
			// The local status is changed right after the request is sent, without waiting for its
			// callback.
			IPlayerData.guildStatus = -1;
			GuildManager.Instance.RefreshGuilds();
			GuildManager.Instance.RefreshMembers();
		}
		else
		{
			RulesManager.instance.GetByName<Rules.Popup> ("enlistmentRequestFull").Execute();
		}
	}

	// +- member list
	public void OnMemberButtonClicked(GameObject go)
	{
		// The flip takes effect when the member list is rebuilt after RefreshMembers.
		m_recruitView = !m_recruitView;
		GuildManager.Instance.RefreshMembers();
	}
	
	public void OnRecruitButtonClicked(GameObject go)
	{
		// The recruit list can be toggled only when the selected guild's recruitment status is 0.
		if (GuildManager.Instance.currentSelectedGuildRecruitmentStatus == 0)
		{
			m_recruitView = !m_recruitView;
			GuildManager.Instance.RefreshMembers();
		}
		else
		{
			RulesManager.instance.GetByName<Rules.Popup> ("acceptRequestLocked").Execute();
		}
	}
	
	private void OnFacebookButtonClicked(GameObject go)
	{
		if (!CarnageOnlineManager.FRSInstance.SocialNetworkConnected("f"))
		{
			CarnageOnlineManager.FRSInstance.Login("f");
		}
	}
	
	/// <summary>
	/// Shows exactly one of the three windows. The default window shows when offline or when
	/// guildStatus is negative. The chat window shows in player view when the selected guild is the
	/// player's own. Otherwise the bulletin window shows.
	/// </summary>
	public void UpdateWindows()
	{
		bulletinWindow.SetActive(false);
		chatWindow.SetActive(false);
		defaultWindow.SetActive(false);
		
		if (!OnlineManager.Instance.ServerConnected() || IPlayerData.guildStatus < 0)
		{
			defaultWindow.SetActive(true);
		}
		else if (playerView.gameObject.activeInHierarchy && GuildManager.Instance.m_currentSelectedGUID == IPlayerData.guildGuid)
		{
			chatWindow.SetActive(true);
		}
		else
		{
			bulletinWindow.SetActive(true);
		}
	}
	
	public int CalculateLevel(int cw)
	{
		Rules.Graph cwToLevelGraph = RulesManager.Instance().GetByName<Rules.Graph>("guildLevelGraph", true);
		// Casting to int truncates the graph value, so 3.7 gives level 3.
		return (int)cwToLevelGraph.Evaluate(cw, this);
	}
}
