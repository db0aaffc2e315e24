/*
 * Runs the screen shown before a mission: it frames the player's character in a viewport, shows
 * the mission name and skull progress, and manages social logins and the friend challenge
 * controls. Start wires everything up and asks the leaderboard manager to refresh; when that
 * reports it is populated, the mission data and challenge counters are redrawn. Login events and
 * Update rerun UpdateSocialUI, which swaps the login panel for the challenge buttons once online.
 * EnterRace sends challenge choices, then charges the node's costs and loads the level, or shows
 * popups for unmet costs.
 */
using TalviNia;
using Rules;
using static SocialWrapper;
using UnityEngine;
using Utilities;

using System.Collections;
using System.Collections.Generic;

public class PreRaceScreenContext : ScreenContext
{
	public GameObject FacebookButton;
	public GameObject GooglePlayButton;
	public GameObject GameCenterButton;
	
	public GameObject FacebookEnabled;
	public GameObject GooglePlayEnabled;
	public GameObject GameCenterEnabled;
	
	public GameObject SocialPanel;
	public GameObject ChallengeButtons;
	
	public UIButton AcceptAllButton;
	public UIButton ChallengeAllButton;
	public UILabel AcceptAllLabel;
	public UILabel AcceptAllCounter;
	public UILabel ChallengeAllLabel;
	public UILabel ChallengeAllCounter;
	/// <summary>
	/// Toggle state for the two bulk buttons; reset to false in Start and flipped on each press.
	/// </summary>
	public bool acceptAllToggle;
	public bool challengeAllToggle;

	public SpriteController[] SkullContainers;


	public LeaderboardManager m_leaderboardManager;

	public UILabel scoreLabel;
	public UILabel missionNameLabel;
	
	public GameObject m_playerModelPosition;
	public Camera m_guiCamera;
	public Camera m_playerModelCamera;
	public GameObject m_playerAnchorTopLeft;
	public GameObject m_playerAnchorBottomRight;
	/// <summary>
	/// Character object from session data; PositionPlayer moves it into place and activates it.
	/// </summary>
	GameObject m_playerModel;
	
   
	public override void Start()
	{
		base.Start();
		m_playerModel = GameManager.Instance.SessionData.InventoryPlayerObject;
		m_playerModel.GetComponent<CharacterManager>().BuildCombinedModel();
		
		PopulateUIWithGameData();
		// Subscribed before Refresh so a populate event raised by it reaches this screen.
		m_leaderboardManager.OnLeaderboardPopulated += OnLeaderboardPopulated;
		m_leaderboardManager.Refresh();
		PositionPlayer();
		m_playerModel.GetComponent<AnimationController>().ForceInput<bool>("LandingPage", true);
		
		OnlineManager.Instance.loginSucceededEvent += OnOnlineLoginSucceeded;
		OnlineManager.Instance.socialNetworkLogin += OnSocialNetworkLogin;
		// Starts with the login panel shown and challenge buttons hidden; UpdateSocialUI at the
		// end of Start swaps them if already online.
		SocialPanel.SetActive(true);
		ChallengeButtons.SetActive(false);
	
		UIEventListener.Get(FacebookButton).onClick +=  FacebookLoginCallback;
		
		GooglePlayButton.SetActive(true);
		GameCenterButton.SetActive(false);
		UIEventListener.Get(GooglePlayButton).onClick += GooglePlayButtonCallback;
		
		UIEventListener.Get(AcceptAllButton.gameObject).onClick += AcceptAllCallback;
		UIEventListener.Get(ChallengeAllButton.gameObject).onClick += ChallengeAllCallback;
		
		AcceptAllLabel.text = LocManager.Instance.GetLocString("accept_all_id");
		ChallengeAllLabel.text = LocManager.Instance.GetLocString("challenge_all_id");
		
		acceptAllToggle = false;
		challengeAllToggle = false;
		
		UpdateSocialUI();
	}
	
	
	/// <summary>
	/// Removes the OnlineManager handlers added in Start so login events stop reaching this screen
	/// once it is destroyed.
	/// </summary>
	public void OnDestroy()
	{
		OnlineManager.Instance.loginSucceededEvent -= OnOnlineLoginSucceeded;
		OnlineManager.Instance.socialNetworkLogin -= OnSocialNetworkLogin;
	}
	
	public void AcceptAllCallback(GameObject go)
	{
		// The label names what the next press will do: once on, it reads accept none. The new
		// state is passed to the leaderboard manager.
		acceptAllToggle = !acceptAllToggle;
		if(acceptAllToggle) 
		{
			AcceptAllLabel.text = LocManager.Instance.GetLocString("accept_none_id");
		}
		else
		{
			AcceptAllLabel.text = LocManager.Instance.GetLocString("accept_all_id");
		}
		m_leaderboardManager.AcceptAll(acceptAllToggle);
		
	}
	
	public void ChallengeAllCallback(GameObject go)
	{
		// Same pattern as accept: the label shows the opposite action, and the state goes to the
		// leaderboard manager.
		challengeAllToggle = !challengeAllToggle;
		if(challengeAllToggle) 
		{
			ChallengeAllLabel.text = LocManager.Instance.GetLocString("challenge_none_id");
		}
		else
		{
			ChallengeAllLabel.text = LocManager.Instance.GetLocString("challenge_all_id");
		}
		m_leaderboardManager.ChallengeAll(challengeAllToggle);
	}
	
	void PositionPlayer()
	{
		m_playerModel.transform.position = m_playerModelPosition.transform.position;
		// Maps the two anchors to a pixel rectangle for the model camera. Example: top-left (100,
		// 400) and bottom-right (300, 100) give mid (200, 250), width 200 and height 300, so the
		// rect starts at (100, 100), its bottom-left corner.
		Vector3 vTopLeft = m_guiCamera.WorldToScreenPoint(m_playerAnchorTopLeft.transform.position);
		Vector3 vBotRight = m_guiCamera.WorldToScreenPoint(m_playerAnchorBottomRight.transform.position);
		Vector3 vMid = new Vector3((vTopLeft.x + vBotRight.x)*0.5f, (vTopLeft.y + vBotRight.y)*0.5f, (vTopLeft.z + vBotRight.z)*0.5f);
		
		float height = vTopLeft.y - vBotRight.y;
		float width = vBotRight.x - vTopLeft.x;
		Rect newRect = new Rect(vMid.x - 0.5f*width, vMid.y - 0.5f*height, width, height);
		m_playerModelCamera.pixelRect = newRect;	
		m_playerModel.SetActive(true);
	}
	
	public void HideSocialUI()
	{
		// Online layout: social panel and all login buttons hidden, challenge buttons shown.
		SocialPanel.SetActive(false);
		ChallengeButtons.SetActive(true);
		
		FacebookButton.SetActive(false);
		GooglePlayButton.SetActive(false);
		GameCenterButton.SetActive(false);
	}
	
	void OnOnlineLoginSucceeded(object response, int error)
	{
		Hashtable hash = new Hashtable();
		hash.Add("pi_name", "ConnectedToSocial");
	    PopupManager.PopupInfo popupInfo = new PopupManager.PopupInfo(hash);
		
		UpdateSocialUI();
		HideSocialUI();
		// Refreshes the leaderboard after login so friends' scores and challenges load.
		m_leaderboardManager.Refresh();
	}
	
	void OnSocialNetworkLogin(string identifier, bool success)
	{
		UpdateSocialUI();
		// Only a successful login hides the panel; a failed one still redraws the login state.
		if(success == true) {
			HideSocialUI();
		}
	}
	
	void FacebookLoginCallback(GameObject go)
	{
        // Only starts a login; pressing while already connected does nothing.
        if (CarnageOnlineManager.FRSInstance.SocialNetworkConnected("f") == false)
        {
            CarnageOnlineManager.FRSInstance.Login("f");
        }
		
	}

	void GooglePlayButtonCallback(GameObject go)
	{		
		// The same button logs in or, once connected, opens the achievements view.
		if(OnlineManager.Instance.SocialNetworkConnected("o") == false)
		{
			OnlineManager.Instance.Login("o");	
		}
		else
		{
			OnlineManager.Instance.ShowAchievementsUI("o");
		}

	}
	
	void GameCenterButtonCallback(GameObject go)
	{
		// Does nothing unless online; opening achievements marks every unlocked one as viewed.
		if (OnlineManager.Instance.State == OnlineState.ONLINE) 
		{
			UnityEngine.Social.ShowAchievementsUI();
			Achievement.AchievementManager.Instance.MarkAllUnlockedAchievementsViewed();
		}
	}
	
	void UpdateSocialUI()
	{
		// Whichever branch runs, the lines after it show the Google Play button and hide Game
		// Center, and the enabled markers follow each network's connection.
		if(OnlineManager.Instance.State == OnlineState.ONLINE) 
		{
			HideSocialUI();
		}
		else
		{
			FacebookButton.SetActive(true);
			
			GooglePlayButton.SetActive(false);
			GameCenterButton.SetActive(false);
		}
		
		FacebookEnabled.SetActive(OnlineManager.Instance.SocialNetworkConnected("f"));
		
		GooglePlayButton.SetActive(true);
		GameCenterButton.SetActive(false);
		GameCenterEnabled.SetActive(false);
		
		GooglePlayEnabled.SetActive(OnlineManager.Instance.SocialNetworkConnected("o"));	
	}

	public void Update()
	{
		// Runs every frame, so the model viewport follows the anchors and the social UI follows
		// login state.
		PositionPlayer();
		UpdateSocialUI();
	}

	/**
	 *  @fn void OnLeaderboardPopulated()
	 *  @brief A call back hook that gets executed when OnLeaderboardPopulated gets triggered. 
	 *  
	 *  
	 */
	void OnLeaderboardPopulated()
	{
		PopulateUIWithGameData();
	}
	
	void UpdateChallengeCounters()
	{
		int numberOfFriends = m_leaderboardManager.GetNumberOfFriends();
		int numberOfChallenges = m_leaderboardManager.GetNumberOfChallenges();
		
		// Example: 8 friends with 3 pending challenges show 5 to challenge and 3 to accept.
		int availableCount = numberOfFriends - numberOfChallenges;
		
		ChallengeAllCounter.text = availableCount.ToString();
		AcceptAllCounter.text = numberOfChallenges.ToString();
	}

	void PopulateUIWithGameData()
	{
		Node missionNodeData = GameManager.Instance.SessionData.currentNode;
		
		LevelResultsStats stats = IPlayerData.LevelResults[missionNodeData.id];
		
		Mission currentMission = GameManager.Instance.SessionData.currentMission;
		// Example: a mission with 3 challenges, 5 containers and 2 skulls awarded shows containers
		// 0 and 1 complete, 2 incomplete, and hides 3 and 4.
		for (int i = 0; i < SkullContainers.Length; i++)
		{
			if (i >= currentMission.challengeList.Count)
				SkullContainers[i].gameObject.SetActive(false);
			else if (i >= stats.skullsAwarded)
				SkullContainers[i].SetSprite("INCOMPLETE");
			else
				SkullContainers[i].SetSprite("COMPLETE");
		}
		
		// The name label is optional in the scene, so it is set only when assigned.
		if (missionNameLabel != null)
		{
			missionNameLabel.text = LocManager.Instance.GetLocString(missionNodeData.locName.id);
		}
		
		UpdateChallengeCounters();
	}

	/** 
	 * @fn void SetGoalUI(string goalType, float goalValue)
	 * @brief Internal method to setup goal UI.
	 * 
	 * @param string goalType Type of goal.
	 * @param string goalValue Value for goal.
	 * @return void.
	 */ 
	void SetGoalUI(string goalType, float goalValue)
	{
		
		string goalValueString = string.Empty;
		// Goal types whose name contains Time show three decimal places with no suffix; all others
		// show two places and a percent sign.
		if (goalType.Contains("Time"))
		{
			goalValueString += MathHelper.FormatToDecimalPlace(goalValue, 3);
		}
		else
		{
			goalValueString += MathHelper.FormatToDecimalPlace(goalValue, 2) + "%";
		}
		
		SetText("label_goal_value", goalValueString);
	}

	/** 
	 * @fn void SetCostUI(string costIcon, float costValue)
	 * @brief Internal method to display cost UI.
	 * 
	 * @param string costIcon Icon for cost.
	 * @param string costValue Value for cost.
	 * @return void.
	 */ 
	void SetCostUI(string costIcon, float costValue)
	{
		SetImage("img_track_cost_icon", costIcon);
		// The title is taken from the cost_id string in upper case, and the value uses default
		// float formatting.
		SetTextLocID("label_track_cost_title", "cost_id", TextCaseFormat.Upper);
		SetText("label_track_cost", costValue.ToString());
	}
	
	/** 
	 * @fn void ClearCostUI()
	 * @brief Internal method to clear cost UI.
	 * 
	 * @return void.
	 */ 
	void ClearCostUI()
	{
		SetImage("img_track_cost_icon", string.Empty);
		SetText("label_track_cost_title", string.Empty);
		SetText("label_track_cost", string.Empty);
	}

	/** 
	 * @fn void ReturnToPreviousScreen()
	 * @brief Returns to the map screen.
	 * 
	 * @return void.
	 */ 
	public void ReturnToPreviousScreen()
	{
		// Clears the rest XP boost flag so it does not carry into the next level setup.
		GameManager.Instance.SessionData.levelSetupData.usingRestXPBoost = false;
		GameManager.Instance.TransitionScene("campaign_screen", false);
	}
	
	public void EnterStoreScreen()
	{
	}

	/** 
	 * @fn void EnterRace()
	 * @brief Entery point for beginning the game. 
	 * 			Builds up a list of costfail reasons if for somereason the player doesnt satisfy all the costs. 
	 * 
	 * @return void.
	 */ 
	public void EnterRace()
	{
        // Music stops before the cost check, so it stays stopped even when the race is refused.
        Audio.AudioManager.Instance.StopMusicPlaylist();

		List<GameLogicFunctions.CostFailType> costFailReasons;
		Node nodeData = GameManager.Instance.SessionData.currentNode;
		// Challenge choices are sent before the cost check, so they go out even if the player
		// cannot afford the race.
		m_leaderboardManager.UpdateChallenges();
		if (GameLogicFunctions.CostCheck(nodeData.costs, out costFailReasons))
		{
			GameManager.Instance.SessionData.ClearCharacterData();
			string characterName = m_gameManager.SavedData.PersistentPlayerData.currentCharacterName;
			// Falls back to ultraMarine when no character name has been saved.
			if (characterName == null)
				characterName = "ultraMarine";
			GameManager.Instance.SessionData.SetCharacterData("host", characterName);
			// Results from any earlier run are cleared before costs are taken and the level loads.
			GameManager.Instance.SessionData.levelResultsData.Clear();
			GameLogicFunctions.ApplyCosts(nodeData.costs);
			// The transition wipe is switched to a manual enter trigger before the level scene is
			// loaded.
			GameManager.Instance.TransitionWipe.GetComponent<TransitionMonitor>().UseManualStartEnterTrigger();
			GameManager.Instance.TransitionScene("1. prototype_level", false);
		}
		else
		{
			GameLogicFunctions.ApplyCostFailPopups(costFailReasons);
		}
	}
}
