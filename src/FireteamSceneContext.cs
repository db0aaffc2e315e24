/*
 * Drives the two fireteam popups on the campaign screen. One popup joins a fireteam mission
 * already active on the current node; the other creates a new one. OnFireteamButtonClicked, hooked
 * up in Start as the campaign screen's delegate, picks the popup, fills its labels and builds a
 * friend list in that popup's scroll view. InviteButtonClick then tracks up to four picked
 * friends, and StartFireteamMission sends the invites, stores the player's score and starts the
 * mission. Both popups share one pair of friend lists, which every rebuild empties, and the
 * mission passes between steps through FireteamManager.Instance.m_fmid and ActiveFireteamMission.
 */
using System;
using System.Collections.Generic;
using TalviNia;
using UnityEngine;
using Utilities;
using Rules;

public class FireteamSceneContext : MonoBehaviour {

	[System.Serializable]
	public class FireteamMissionContext
	{
	   public GameObject m_popup;
	   public UILabel m_playerName;
	   public UILabel m_chapter;
	   public UILabel m_missionName;
	   public UILabel m_objectiveLabel;
	   public UILabel m_time;
	   public UILabel m_maxPlayers;
	   public UILabel m_goalScore;
	   public UILabel m_currentScore;
	   public UILabel m_rewards;
	   public GameObject m_closeButtonGO;
	   public GameObject m_launchButtonGO;
	   public GameObject m_verticalScrollView;
	   public GameObject m_challengeItemPrefab;
	   public GameObject m_creatorPortrait;

	   [HideInInspector]
	   public ScrollViewModule m_scrollViewModule;
	}

	/// <summary>
	/// Links one friend row's widgets to that friend's social ID and whether they are currently
	/// picked; InviteButtonClick finds rows by their invite button object and recolours these
	/// widgets.
	/// </summary>
	public class FriendInviteInfo
	{
	   public FireteamFriendInfo m_ffi;
	   public GameObject m_inviteButtonGO;
	   public UILabel m_inviteButtonLabel;
	   public UISprite m_tileBG;
	   public string socialID = string.Empty;
	   public bool m_invited;
	}

	public GameObject m_screenContext;
	/// <summary>
	/// Found on m_screenContext in Start and needed by StartFireteamMission to start the mission;
	/// it stays null if m_screenContext was not assigned.
	/// </summary>
	CampaignScreenContext m_campaignScreenContext;
	public LeaderboardManager m_leaderboardManager;
	public FireteamMissionContext m_createFireteamContext;
	public FireteamMissionContext m_joinFireteamContext;

	/// <summary>
	/// Friends picked for the invite, a subset of m_allFriendsList; StartFireteamMission sends an
	/// invite to each entry's socialID.
	/// </summary>
	public List<FriendInviteInfo> m_friendInviteList = new List<FriendInviteInfo>();
	/// <summary>
	/// One entry per row built by PopulateFriendsList for whichever popup was filled last.
	/// </summary>
	public List<FriendInviteInfo> m_allFriendsList = new List<FriendInviteInfo>();
	
	void Start () {
		
		if(m_screenContext != null) {
			m_campaignScreenContext = m_screenContext.GetComponent<CampaignScreenContext>();
			// From here on the campaign screen calls OnFireteamButtonClicked when its fireteam
			// button is pressed.
			m_campaignScreenContext.fireteamFireteamButtonClickedDelegate = OnFireteamButtonClicked;
		}

		m_createFireteamContext.m_scrollViewModule = m_createFireteamContext.m_verticalScrollView.GetComponent<ScrollViewModule>();
		m_joinFireteamContext.m_scrollViewModule = m_joinFireteamContext.m_verticalScrollView.GetComponent<ScrollViewModule>();

		UIEventListener.Get(m_createFireteamContext.m_closeButtonGO).onClick += this.OnFireteamCreatePopupClose;
		// Both launch buttons call the same StartFireteamMission, which reads the mission from
		// FireteamManager rather than from the popup that was clicked.
		UIEventListener.Get(m_createFireteamContext.m_launchButtonGO).onClick += this.StartFireteamMission;
		
		UIEventListener.Get(m_joinFireteamContext.m_closeButtonGO).onClick += this.OnFireteamJoinPopupClose;
		UIEventListener.Get(m_joinFireteamContext.m_launchButtonGO).onClick += this.StartFireteamMission;

		// The create popup's launch button starts disabled; only InviteButtonClick enables it once
		// a friend is picked, and OnFireteamCreatePopupClose puts it back in this state.
		m_createFireteamContext.m_launchButtonGO.GetComponent<UIButton>().isEnabled = false;
		m_createFireteamContext.m_launchButtonGO.GetComponent<UIButton>().SetState(UIButtonColor.State.Disabled, true);
	}
	
	public void UpdateMissionInfo()
	{
		CompanyChallengeManager.FireteamChallenge codChallenge = new CompanyChallengeManager.FireteamChallenge();
	}

    void Update()
    {
        // Refreshes the countdown every frame while the join popup is showing; the create popup
        // has no live timer.
        if (m_joinFireteamContext.m_popup.activeSelf)
        {
            m_joinFireteamContext.m_time.text = FireteamManager.Instance.TimeRemainingString();
        }
    }

	public void OnFireteamButtonClicked()
	{
		// A non-null result means a fireteam mission is already running on this node, which
		// selects the join popup below; null selects the create popup.
		FireteamManager.FireteamMissionData activeMissionData = FireteamManager.Instance.GetCurrentNodeFireteamMission();

		CarnageOnlineUser loggedInUser = CarnageOnlineManager.FRSInstance.User as CarnageOnlineUser;
        int currentScore = 0;
        int rank = 0;
        int rewardSC = 0;

        // The reward is computed once before the branch, and rewardSC is shown in whichever popup
        // opens.
        FireteamManager.Instance.CalculateReward(out currentScore, out rank, out rewardSC);

		// Active fireteam mission for this node
		if(activeMissionData != null)
		{
			m_joinFireteamContext.m_popup.SetActive (true);

			// Grab the fireteam challenge from the company challenge manager
			CompanyChallengeManager.FireteamChallenge codChallenge = CompanyChallengeManager.Instance.FindFireteamChallenge(activeMissionData.m_missionName);

            // Stored on FireteamManager so that StartFireteamMission, reached through the join
            // popup's launch button, uses this mission's ID and goal.
            FireteamManager.Instance.m_currentGoal = activeMissionData.m_goal;
            FireteamManager.Instance.m_fmid = activeMissionData.m_fireteamMissionID;

			// Update the mission name
			m_joinFireteamContext.m_missionName.text = TalviNia.LocManager.Instance.GetLocString(codChallenge.locTitle.id);
			// Update the mission description

			string subbed_string = TalviNia.StringVariableDecoder.Substitute(TalviNia.LocManager.Instance.GetLocString(codChallenge.locDescription.id));

			if(m_joinFireteamContext.m_objectiveLabel != null)
			{
				m_joinFireteamContext.m_objectiveLabel.text = subbed_string;
			}

            // Sets the mission start time from the stored mission date before the time label is
            // first filled just below.
            FireteamManager.Instance.m_missionStartTime = Convert.ToDateTime(activeMissionData.m_date);
				
			m_joinFireteamContext.m_time.text = FireteamManager.Instance.TimeRemainingString();

            m_joinFireteamContext.m_maxPlayers.text = "4";
            m_joinFireteamContext.m_goalScore.text = activeMissionData.m_goal.ToString();
            m_joinFireteamContext.m_currentScore.text = activeMissionData.m_stats.ToString();

			// Creator name, level and portrait are only filled when the creator is one of the
			// player's friends; otherwise these labels keep whatever text they showed before.
			if(OnlineManager.Instance.Friends.ContainsKey(activeMissionData.m_creatorId))
			{
				CarnageOnlineUser creator = (CarnageOnlineUser)OnlineManager.Instance.Friends[activeMissionData.m_creatorId];
				
				// player name
				m_joinFireteamContext.m_playerName.text = creator.username;
				// player level
				m_joinFireteamContext.m_chapter.text = "" + creator.Level;
			
				if(m_joinFireteamContext.m_creatorPortrait != null)
				{
					UITexture ut = m_joinFireteamContext.m_creatorPortrait.GetComponent<UITexture>();
					if(ut != null)
					{
						creator.GetPicture(ut);
					}
				}
			}
			
			if(m_joinFireteamContext.m_rewards != null)
			{
                m_joinFireteamContext.m_rewards.text = RulesManager.Instance().callbacks.GetDisplayNumber(rewardSC);
			}

			// Clear out the current friends list
			ClearFriendsList(m_joinFireteamContext);

            // Passes JoinListCallback so the rows are built from m_missionInvitees once the
            // refresh calls back; the clear just above leaves the list empty until then.
            FireteamManager.Instance.RefreshFireteamMissionInvitees(activeMissionData.m_fireteamMissionID, IPlayerData.characterName, activeMissionData.m_creatorId, JoinListCallback);
            FireteamManager.Instance.ActiveFireteamMission = activeMissionData;
        
		}
		else // start a new mission
		{
			m_createFireteamContext.m_popup.SetActive(true);

			SessionData sessionData = GameManager.Instance.SessionData;

            // Falls back to 0 when no campaign or no mission is set, so the level identifier and
            // any new mission ID then start with 0.
            int campaignMissionID = sessionData.currentCampaign != null && sessionData.currentMission != null ? sessionData.currentMission.id : 0;
            int challenge = GameManager.Instance.SessionData.currentChallengeIndex;

		    // The identifier keys m_generatedMissionDict, so opening the create popup again for
		    // the same mission, challenge and character reuses the mission generated the first
		    // time instead of picking a new random one.
		    string levelIdentifier = FireteamManager.Instance.GetLevelIdentifier(campaignMissionID, challenge, IPlayerData.characterName);

		    FireteamManager.FireteamMissionData activeMissionDict = null;
            CompanyChallengeManager.FireteamChallenge codChallenge = null;

            if(FireteamManager.Instance.m_generatedMissionDict.ContainsKey(levelIdentifier))
            {
                activeMissionDict = FireteamManager.Instance.m_generatedMissionDict[levelIdentifier];

                // Grab the fireteam challenge from the company challenge manager
                codChallenge = CompanyChallengeManager.Instance.FindFireteamChallenge(activeMissionDict.m_missionName);

                FireteamManager.Instance.m_fmid = activeMissionDict.m_fireteamMissionID;

                Debug.Log("<color=cyan>Found mission " + activeMissionDict.m_fireteamMissionID + "</color>");
            }
            else
            {
                // assign a new objective string
                codChallenge = FireteamManager.Instance.GetRandomFireteamMission();
			
                // The hash of the current time is appended so that IDs built from the same
                // mission, challenge name and challenge index differ; mission 12 with challenge
                // index 2 gives an ID of the form 12|name|2|hash.
                string hashString = DateTime.UtcNow.GetHashCode().ToString();

                string fireteamMissionID = campaignMissionID + "|" + codChallenge.name + "|" + challenge + "|" + hashString;
			
                FireteamManager.Instance.m_fmid = fireteamMissionID;

                // The new mission records the logged-in user's social ID as creator and takes
                // whatever goal FireteamManager currently holds.
                activeMissionDict = new FireteamManager.FireteamMissionData(loggedInUser.socialID, fireteamMissionID, IPlayerData.characterName, FireteamManager.Instance.m_currentGoal);
            
                // Cached under the level identifier so later clicks for the same level take the
                // branch above.
                FireteamManager.Instance.m_generatedMissionDict.Add(levelIdentifier, activeMissionDict);

                Debug.Log("<color=lime>Added mission " + activeMissionDict.m_fireteamMissionID + "</color>");
            }

			string subbed_stringCm = TalviNia.StringVariableDecoder.Substitute(TalviNia.LocManager.Instance.GetLocString(codChallenge.locDescription.id));
			
			// Update the mission name
			m_createFireteamContext.m_missionName.text = TalviNia.LocManager.Instance.GetLocString(codChallenge.locTitle.id);
			// Update the mission description
			m_createFireteamContext.m_objectiveLabel.text = subbed_stringCm;

            if (m_createFireteamContext.m_rewards != null)
            {
                m_createFireteamContext.m_rewards.text = RulesManager.Instance().callbacks.GetDisplayNumber(rewardSC);
            }

			// Populate friends list!
			PopulateFriendsList(m_createFireteamContext);

            FireteamManager.Instance.ActiveFireteamMission = activeMissionDict;
        }

        CarnageAnalytics.Screen(PelreTor.Localytics.Instance, "Fireteam Mission");
	}

    /// <summary>
    /// Always rebuilds the join popup's rows, whichever popup is open when the refresh calls back.
    /// </summary>
    public void JoinListCallback()
    {
        PopulateFriendsList(m_joinFireteamContext);
    }

	public void ClearFriendsList(FireteamMissionContext context)
	{		
		// Both shared lists are emptied whatever context is passed, so building one popup's rows
		// discards the other popup's rows and picks.
		m_allFriendsList.Clear();
		m_friendInviteList.Clear();

		context.m_scrollViewModule.RemoveAll();
	}
	
	public void PopulateFriendsList(FireteamMissionContext context)
	{
		// Starts from an empty list, so a repeated call does not duplicate rows; when the social
		// network is not connected the popup is left with no rows.
		ClearFriendsList(context);
		
		// Only populate if we are currently connected
		if (!OnlineManager.Instance.SocialNetworkConnected())
		{
			return;
		}
		
		// Grab the list of existing friends
		Dictionary<string, OnlineUser> friendList = CarnageOnlineManager.FRSInstance.Friends;

		Dictionary<string, OnlineUser> finalList = null;

		// Compared by reference: the create popup lists leaderboard users, and any other context
		// lists the invitees of the current mission.
		if(context == m_createFireteamContext)
		{
			//using leaderboard provided list of friends for create fireteam
			finalList = new Dictionary<string, OnlineUser>();

			foreach(LeaderboardManager.LeaderboardItem scoreObj in m_leaderboardManager.Items)
			{
				// make sure we do not display people we can't challenge somehow
				if(scoreObj.score <= 0)
					continue;

				if(!finalList.ContainsKey(scoreObj.user.socialID))
				{
				    finalList.Add(scoreObj.user.socialID, scoreObj.user);
				}
			}
		}
		else
		{
			//join fireteam, apply the retrieved invitee list to the local friends list
			finalList = new Dictionary<string, OnlineUser>();

			// loop through friends and check if they exist in our invite list
			foreach(FireteamManager.FireteamMissionData fmd in FireteamManager.Instance.m_missionInvitees)
			{
				// Invitees missing from the player's own friend list are dropped, and the row
				// shows the friend-list user object rather than the invitee data.
				if(friendList.ContainsKey(fmd.m_socialID))
				{
					// This is now a priority. if we are in the friend list, our information takes precedence
					OnlineUser user = friendList[fmd.m_socialID];

					if(!finalList.ContainsKey(fmd.m_socialID))
					{
						finalList.Add(fmd.m_socialID, user);
					}
				}
			}
		}
		
		CarnageOnlineUser loggedInUser = CarnageOnlineManager.FRSInstance.User as CarnageOnlineUser;

		foreach (KeyValuePair<string, OnlineUser> friend in finalList)
		{
			CarnageOnlineUser currentfriend = (CarnageOnlineUser)friend.Value;

			// The logged-in player never gets a row of their own.
			if(currentfriend.socialID == loggedInUser.socialID)
			{
				continue;
			}

		    int currentFriendHighestChapter = currentfriend.CampaignLevel;

			// Add item to scroll view
			GameObject go = context.m_scrollViewModule.AddItem(context.m_challengeItemPrefab);
			FireteamFriendInfo ffi = go.GetComponent<FireteamFriendInfo>();

			// cache
			string name = currentfriend.username;

			// set portrait
			currentfriend.GetPicture(ffi.portrait);
			
			// set name
			if(!string.IsNullOrEmpty(name))
			{
				// Only the first space-separated word is shown, so a username of "Red Fox" shows
				// as "Red".
				string[] names = name.Split(' ');
				name = names[0];
			}
			else
			{
				name = "none";
			}

			// Display the user's display name
			ffi.nameLabel.text = name;

            // display the user's level
            ffi.scoreLabel.text = "" + currentfriend.Level;
			
			FriendInviteInfo fif = new FriendInviteInfo();

            // A row without an invite button gets no click handler and keeps m_inviteButtonGO
            // null, so it can never be picked.
            if (ffi.inviteButton != null)
            {
                // Hookup the challenge button click event so it can add/remove challenge friends
                UIEventListener.Get(ffi.inviteButton.gameObject).onClick += InviteButtonClick;

                fif.m_inviteButtonGO = ffi.inviteButton.gameObject;
                fif.m_inviteButtonLabel = ffi.inviteButton.gameObject.GetComponentInChildren<UILabel>();
                // Searches by child name for the row's tile background; m_tileBG is only set when
                // a "Background" child exists under "ChallengerBGTile".
                GameObject bgChallengerTile = Utilities.GameObjectHelpers.FindChildWithName(ffi.gameObject, "ChallengerBGTile");
                GameObject bgChallengerTile2 = Utilities.GameObjectHelpers.FindChildWithName(bgChallengerTile, "Background");

                if(bgChallengerTile2 != null)
                    fif.m_tileBG = bgChallengerTile2.GetComponent<UISprite>();
            }
			
			fif.m_invited = false;
			
			fif.m_ffi = ffi;
			fif.socialID = currentfriend.socialID;
			
			// Add friend to list
			m_allFriendsList.Add(fif);
		}

		// Lays out all rows added above in one pass.
		context.m_scrollViewModule.Reposition ();
	}

	// Add/remove challenge friends
	public void InviteButtonClick(GameObject go)
	{
		// Cap on picked friends; reaching it disables and greys out every row not yet picked.
		int max_invites = 4;
		int count = 0;

		// Get the label from the GO clicked on
		UILabel label = go.GetComponentInChildren<UILabel>();
		UIButton button = go.GetComponent<UIButton>();
		
		string invite = LocManager.Instance.GetLocString("invite_id").ToUpper();
		string challenge = LocManager.Instance.GetLocString("remove_id").ToUpper();
		
		// The toggle state is read from the button label: text matching the localized invite
		// string, ignoring case, means this click invites, and any other text means it removes.
		bool state = label.text.Equals(invite, StringComparison.OrdinalIgnoreCase) ? true : false;
		
		// invite
		if(state)
		{
			label.text = challenge;

			// Try to find this friend in the list
			FriendInviteInfo info = m_allFriendsList.Find(fi => fi.m_inviteButtonGO == go);

			if(info == null)
			{
				return;
			}

			// Set friend as invited
			info.m_invited = true;

			if(!m_friendInviteList.Contains(info))
			{
				m_friendInviteList.Add(info);
			}

			// With three friends picked, picking a fourth makes the count 4, so every unpicked row
			// is disabled and tinted gray.
			if(m_friendInviteList.Count >= max_invites)
			{
				foreach(FriendInviteInfo fi in m_allFriendsList)
				{
					if(!fi.m_invited)
					{
						fi.m_inviteButtonGO.GetComponent<UIButton>().isEnabled = false;

                        fi.m_ffi.nameLabel.color = Color.gray;
                        fi.m_ffi.scoreLabel.color = Color.gray;
						fi.m_inviteButtonLabel.color = Color.gray;
						fi.m_tileBG.color = Color.gray;
						fi.m_ffi.portrait.color = Color.gray;
					}
				}
			}
		}
		else // remove
		{
			label.text = invite;

			// Try to find this friend in the list
			FriendInviteInfo info = m_allFriendsList.Find(fi => fi.m_inviteButtonGO == go);

			if(info == null)
			{
				return;
			}

			info.m_invited = false;

			bool restoreNonInvited = false;

			// if we goin from restrict to non restrict
			if(m_friendInviteList.Count >= max_invites)
				restoreNonInvited = true;

			if(m_friendInviteList.Contains(info))
			{
				m_friendInviteList.Remove(info);
			}

			if(restoreNonInvited && m_friendInviteList.Count < max_invites)
			{
				foreach(FriendInviteInfo fi in m_allFriendsList)
				{
					fi.m_inviteButtonGO.GetComponent<UIButton>().isEnabled = true;

					fi.m_ffi.nameLabel.color = Color.white;
                    fi.m_ffi.scoreLabel.color = Color.white;
					fi.m_inviteButtonLabel.color = Color.white;
					fi.m_tileBG.color = Color.white;
					fi.m_ffi.portrait.color = Color.white;
				}
			}

		}
		
		// If we have at least one friend, make sure the launch button is enabled
		if(m_friendInviteList.Count > 0)
		{
			m_createFireteamContext.m_launchButtonGO.GetComponent<UIButton>().isEnabled = true;
		}
		else // otherwise disable it
		{
			m_createFireteamContext.m_launchButtonGO.GetComponent<UIButton>().isEnabled = false;
		}
	}

	public void OnFireteamJoinPopupClose(GameObject go)
	{
		// Only hides the join popup; its rows stay until the next rebuild.
		m_joinFireteamContext.m_popup.SetActive (false);
	}

	public void OnFireteamCreatePopupClose(GameObject go)
	{
		m_createFireteamContext.m_popup.SetActive (false);
		// Returns the launch button to its disabled starting state; the shared invite list keeps
		// its entries until the next rebuild.
		m_createFireteamContext.m_launchButtonGO.GetComponent<UIButton>().isEnabled = false;
		m_createFireteamContext.m_launchButtonGO.GetComponent<UIButton>().SetState(UIButtonColor.State.Disabled, true);
	}
	
	public void StartFireteamMission(GameObject go)
	{
		// Invites and score saving only happen once OnFireteamButtonClicked has set a mission ID;
		// the mission itself starts either way.
		if(!string.IsNullOrEmpty(FireteamManager.Instance.m_fmid))
		{
			List<string> friendSocialIDs = new List<string>();
			
			foreach(FriendInviteInfo fii in m_friendInviteList)
			{
				friendSocialIDs.Add(fii.socialID);
			}

            // Sends one invite request covering every picked friend's social ID; with none picked,
            // the list is empty.
            CarnageOnlineManager.FRSInstance.CreateFireteamMissionInvites(FireteamManager.Instance.m_fmid, IPlayerData.characterName, FireteamManager.Instance.m_currentGoal, friendSocialIDs, null);

			int level = FireteamManager.Instance.ActiveFireteamMission.m_levelID;
			int skullNumber = FireteamManager.Instance.ActiveFireteamMission.m_skullNumber;

			string levelIdentifier = FireteamManager.Instance.GetLevelIdentifier(level, skullNumber, IPlayerData.characterName);
            
		    Dictionary<string, int> upds = GameManager.Instance.SavedData.fireteamLocalData.createdMissionScores;
            int nodeID = GameManager.Instance.SessionData.currentNode.id;

            int currentMissionScore = 0;

		    int challIndex = GameManager.Instance.SessionData.currentChallengeIndex;

            // The score for the current node and challenge index defaults to 0 when no score is
            // recorded for that challenge.
            if (IPlayerData.LevelResults[nodeID].challengeScores.ContainsKey(challIndex))
            {
                currentMissionScore = IPlayerData.LevelResults[nodeID].challengeScores[challIndex];
            }

		    // The entry is added if it is missing and then overwritten, so the saved value is
		    // always the latest score for this level identifier.
		    if (!upds.ContainsKey(levelIdentifier)) {
		        upds.Add(levelIdentifier, 0);
		    }

		    upds[levelIdentifier] = currentMissionScore;

            GameManager.Instance.SavedData.SaveFireteamLocalData();
		}

        // The start time is reset to now whichever branch ran above, just before the campaign
        // screen starts the mission.
        FireteamManager.Instance.m_missionStartTime = DateTime.UtcNow;

		m_campaignScreenContext.StartMission();
	}
}
