/*
 * Runs the campaign map screen. Awake rebuilds each mission's completion from the player's saved
 * level results, hands that progress to the CampaignManager singleton with this object as its
 * callbacks, and wires the social-network buttons. Start then prepares the character model,
 * portrait, floor, popups and client version check. CampaignManager lays out nodes through the
 * overrides, and nodes found newly unlocked are queued so LateUpdate can reveal them one at a time
 * with camera, link and scale tweens, then save player data once. Floor changes run as a fade to
 * black, a floor swap and a fade back, chained through tween callbacks named by string, while
 * mission selection fills the shared GameManager session data that StartMission and
 * CloseMissionDetailsPanel read or reset.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rules;

public class CampaignScreenContext : CampaignCallbacks
{
    /// <summary>
    /// Shown only for a player with no social connection and no social ID, and then placed at the
    /// avatar position for the saved campaign progress (see SetupPlayerOnlineUserData).
    /// </summary>
    public GameObject skier;
    /// <summary>
    /// Its world position is passed to SetupCampaignAvatarData in Awake as the starting point for
    /// the avatar clusters.
    /// </summary>
    public Transform startPointer;
    public UILabel newChallengeLabel;
    /// <summary>
    /// Start hides this, and RetrieveChallengesCallback shows it again only when at least one
    /// incoming in-progress challenge is counted.
    /// </summary>
    public GameObject challengeCounter;
    public UIPanel m_avatarPanel;
    public GameObject m_avatarClusterPrefab;
    private GameManager gameManager;
    public CampaignScrollHelper ScrollHelper;

    public ModuleContext m_achievementsButton;

    /// <summary>
    /// Each network button and its Enabled object are switched by UpdateSocialHelper, which shows
    /// them only while OnlineManager returns a network for "f" or "o"; the GameCenter objects are
    /// kept inactive in Awake, Start and OnDestroy.
    /// </summary>
    public GameObject FacebookButton;
    public GameObject GameCenterButton;
    public GameObject GooglePlayButton;
    public GameObject FacebookEnabled;
    public GameObject GooglePlayEnabled;
    public GameObject GameCenterEnabled;

    // Also have these for options buttons too
    public GameObject OptionsFacebookButton;
    public GameObject OptionsGameCenterButton;
    public GameObject OptionsGooglePlayButton;
    public GameObject OptionsFacebookEnabled;
    public GameObject OptionsGooglePlayEnabled;
    public GameObject OptionsGameCenterEnabled;

    public UIButton companyButton;

    /// <summary>
    /// Found or added in Start; PlayFloorAmbiance, the exit-scene handler and the enter-scene event
    /// all fire through it, so they need Start to have run first.
    /// </summary>
    protected RulesHandle m_rulesHandle;

    public GameObject MissionDescriptionPopup;

    public GameObject strikeRewardPopupObject;
    /// <summary>
    /// The three reward popup scripts are cached in Start and polled by LateUpdate every frame
    /// while online.
    /// </summary>
    private StrikeRewardPopup strikeRewardPopupScript;

    public GameObject crusadeRewardPopupObject;
    private CrusadeRewardPopup crusadeRewardPopupScript;

    public GameObject fireteamRewardPopupObject;
    private FireteamRewardPopup fireteamRewardPopupScript;
    
    public UILabel levelLabel;

    public UILabel expLabel;

    public UISprite expBarFill;

    public UISprite PlayerRestedXPSprite;

    public Color RestXPColour = Color.cyan;

    public GameObject loginPanel;

    public UILabel loginInputLabel;

    /// <summary>
    /// Read from session data in Awake; when it is empty Awake returns early and the
    /// CampaignManager is not set up.
    /// </summary>
    private string campaignName = string.Empty;

    /// <summary>
    /// The character object belongs to session data; this screen only builds its combined model,
    /// moves it to m_playerModelPosition and activates it.
    /// </summary>
    private GameObject m_InventoryPlayer;

    public GameObject m_playerModelPosition;

    public Camera m_playerPortraitCamera;

    public GameObject m_characterPortrait;

    /// <summary>
    /// Full-screen sprite tweened to black and back during a floor swap; its BoxCollider is enabled
    /// at the start of the fade and disabled in SwapFloorsCompleted.
    /// </summary>
    public UISprite m_MapTransitionSprite;

    /// <summary>
    /// Holds the target floor between SwitchToMap and FadeToBlackCompleted, which shows it and
    /// clears it back to empty.
    /// </summary>
    public string m_NewFloorName;

    public LeaderboardManager m_leaderboardManager;

    public GameObject VersionErrorMessage;

    public GameObject PrivacySettingMessage;

    // Currency Bar
    public PlayerBarModule currencyBar;

    /// <summary>
    /// Bronze 0, Silver 1 and Gold 2 double as keys into a node's challengeStars; Num is 3 and
    /// bounds the medal loop in UpdateFireteamNodeInfo.
    /// </summary>
    public enum MedalMissions
    {
        Bronze,
        Silver,
        Gold,
        Num,
    }

    /// <summary>
    /// Worked out per node in SetupNodeVisually and stored on the node as its int value, from
    /// HIDDEN 0 up to FINISHED_EVERYTHINGFOUND 5.
    /// </summary>
    public enum NodeState
    {
        HIDDEN,
        LOCKED,
        UNLOCKED,
        UNLOCKED_NEW,
        FINISHED,
        FINISHED_EVERYTHINGFOUND,
    }

    /// <summary>
    /// Replaced in SelectMission and set to null by CloseMissionDetailsPanel, so
    /// CurrentSelectedMission can return null once the details panel has been closed.
    /// </summary>
    private CampaignManager.MissionDesc currentSelectedMission = new CampaignManager.MissionDesc();

    public CampaignManager.MissionDesc CurrentSelectedMission
    {
        get { return currentSelectedMission; }
    }

    public string CampaignName
    {
        get { return campaignName; }
    }

    public Camera MapCamera;

    public GameObject VFX_Node_Reveal;

    public TweenPosition TweenCameraPositionDetails;

    public TweenScale TweenNodeScaleDetails;

    /// <summary>
    /// Node currently being revealed by LateUpdate; while it is null LateUpdate may take the next
    /// entry from newNodes.
    /// </summary>
    private GameObject tempNewNode = null;

    private TweenPosition tweenCameraMap = null;

    private TweenScale tweenNodeScale = null;

    /// <summary>
    /// These three flags step through the reveal of tempNewNode: camera move, then link growth,
    /// then node scale. LateUpdate sets each only after clearing the one before, so at most one is
    /// true at a time.
    /// </summary>
    private bool IsTweeningCameraPosition = false;

    private bool IsTweeningNodeScale = false;

    private bool IsTweeningNodeLink = false;

    public UILabel ZoneName;

    public LocaliseLabel zoneNameLocLabel;

    /// <summary>
    /// Inspector pair naming a subway line and the end node whose completion marks the whole line
    /// complete in IsSubwayLineComplete.
    /// </summary>
    [System.Serializable]
    public class EndNodeForSubway
    {
        public string SubwayLine;
        public GameObject EndNode;
    }

    public EndNodeForSubway[] SubwayEndNodes = new EndNodeForSubway[0];

    /// <summary>
    /// Built in Awake from SubwayEndNodes, leaving out entries with an empty line name and end
    /// nodes without a CampaignNodeButton.
    /// </summary>
    private Dictionary<string, CampaignNodeButton> subwayEndNodesDictionary = new Dictionary<string, CampaignNodeButton>();

    /// <summary>
    /// Removes the handlers Awake added, under the same checks. OnlineManager is touched only while
    /// its singleton still exists. Removing with a new delegate works because C# delegates compare
    /// equal by target and method.
    /// </summary>
    public void OnDestroy()
    {
        if (Singleton<OnlineManager>.Exists)
        {
            Singleton<OnlineManager>.Instance.FriendListUpdated -= new System.Action(this.OnFriendsDataUpdated);
            Singleton<OnlineManager>.Instance.socialNetworkLogin -= new System.Action<string, bool>(this.OnSocialNetworkLogin);

            // The click handler was added only when an "f" network existed, so it is removed under
            // the same condition.
            if (Singleton<OnlineManager>.Instance.SelectSocialNetwork("f") != null && FacebookButton != null)
            {
                UIEventListener.Get(FacebookButton).onClick -= new UIEventListener.VoidDelegate(FacebookLoginCallback);

                if (OptionsFacebookButton != null)
                {
                    UIEventListener.Get(OptionsFacebookButton).onClick -= new UIEventListener.VoidDelegate(FacebookLoginCallback);
                }
            }
        }

        if (GameCenterButton != null)
        {
            GameCenterButton.SetActive(false);
        }

        if (OptionsGameCenterButton != null)
        {
            OptionsGameCenterButton.SetActive(false);
        }

        // The Exists check runs first, so the short-circuit stops before Instance is read once the
        // OnlineManager is gone.
        if (Singleton<OnlineManager>.Exists && Singleton<OnlineManager>.Instance.SelectSocialNetwork("o") != null && GooglePlayButton != null)
        {
            UIEventListener.Get(GooglePlayButton).onClick -= new UIEventListener.VoidDelegate(GooglePlayButtonCallback);

            if (OptionsGooglePlayButton != null)
            {
                UIEventListener.Get(OptionsGooglePlayButton).onClick -= new UIEventListener.VoidDelegate(GooglePlayButtonCallback);
            }
        }
    }

    /// <summary>
    /// Runs before Start. It sets up the click handlers, builds campaign progress, creates and
    /// initialises CampaignManager, and registers the subway end nodes.
    /// </summary>
    private void Awake()
    {
        if (Singleton<OnlineManager>.Instance.SelectSocialNetwork("f") != null && FacebookButton != null)
        {
            // Set callback to facebook login
            UIEventListener.Get(FacebookButton).onClick += new UIEventListener.VoidDelegate(FacebookLoginCallback);

            if (OptionsFacebookButton != null)
            {
                UIEventListener.Get(OptionsFacebookButton).onClick += new UIEventListener.VoidDelegate(FacebookLoginCallback);
            }
        }

        if (GameCenterButton != null)
        {
            GameCenterButton.SetActive(false);
        }

        if (OptionsGameCenterButton != null)
        {
            OptionsGameCenterButton.SetActive(false);
        }

        // Made active here regardless of network; UpdateSocialHelper in Start and Update then
        // hides it again when no "o" network is returned.
        if (GooglePlayButton != null)
        {
            GooglePlayButton.SetActive(true);
        }

        if (OptionsGooglePlayButton != null)
        {
            OptionsGooglePlayButton.SetActive(true);
        }

        if (Singleton<OnlineManager>.Instance.SelectSocialNetwork("o") != null && GooglePlayButton != null)
        {
            UIEventListener.Get(GooglePlayButton).onClick += new UIEventListener.VoidDelegate(GooglePlayButtonCallback);

            if (OptionsGooglePlayButton != null)
            {
                UIEventListener.Get(OptionsGooglePlayButton).onClick += new UIEventListener.VoidDelegate(GooglePlayButtonCallback);
            }
        }

        // Subscribed before the empty-campaign early return, so the scroll position is stored on
        // scene change even when no campaign is set up; OnSceneChange removes itself after one
        // call.
        Singleton<GameManager>.Instance.OnPreTransitionScene += new GameManager.TransitionSceneEventHandler(OnSceneChange);

        gameManager = Singleton<GameManager>.Instance;

        campaignName = gameManager.SessionData.selectedCampaign;
        // With no campaign selected nothing below runs: no CampaignManager, no avatar data, no
        // online handlers and no subway end nodes.
        if (string.IsNullOrEmpty(campaignName))
        {
            return;
        }
        // Progress records one flag per named mission. For example, a node whose saved
        // CompletedMissions holds "m1" but not "m2" marks m1 complete and m2 not complete.
        CampaignManager.CampaignProgress progress = new CampaignManager.CampaignProgress();
        Rules.Campaign campaign = Rules.RulesManager.Instance().GetByName<Rules.Campaign>(campaignName);
        gameManager.SessionData.currentCampaign = campaign;
        foreach (var node in campaign.nodeList)
        {
            LevelResultsStats levelResults = new LevelResultsStats();
            // A node with no saved results gets a new LevelResultsStats here, so the lookup below
            // never reads a missing key.
            if (IPlayerData.LevelResults.ContainsKey(node.id))
            {
                levelResults = IPlayerData.LevelResults[node.id];
            }
            foreach (var mission in node.missionList)
            {
                if (!string.IsNullOrEmpty(mission.name))
                {
                    // The first node listing a mission name keeps the mapping; later nodes with
                    // the same name are skipped, and so is a name already mapped by an earlier
                    // visit to this screen.
                    if (!gameManager.SessionData.missionNodes.ContainsKey(mission.name))
                    {
                        gameManager.SessionData.missionNodes.Add(mission.name, node);
                    }

                    progress.SetMissionComplete(mission.name, levelResults.CompletedMissions.Contains(mission.name));
                }
            }
        }

        // Initialize receives this object as the callbacks, which is how CampaignManager reaches
        // SetupNodeVisually, SetVisualLink and SelectMission.
        Singleton<CampaignManager>.Create();
        Singleton<CampaignManager>.Instance.Initialize(this, campaignName, progress);

        SetupPlayerOnlineUserData();
        SetupFriendOnlineUserData();

        // Friends go first and the local user last; UpdatePlayerMarkers builds the same list.
        List<OnlineUser> users = new List<OnlineUser>();
        if (CarnageOnlineManager.FRSInstance.Friends != null && CarnageOnlineManager.FRSInstance.Friends.Count > 0)
        {
            users.AddRange(CarnageOnlineManager.FRSInstance.Friends.Values);
        }
        users.Add(CarnageOnlineManager.FRSInstance.User);
        Singleton<CampaignManager>.Instance.SetupCampaignAvatarData(users, m_avatarPanel, m_avatarClusterPrefab, startPointer.position);

        Singleton<OnlineManager>.Instance.FriendListUpdated += new System.Action(this.OnFriendsDataUpdated);
        Singleton<OnlineManager>.Instance.socialNetworkLogin += new System.Action<string, bool>(this.OnSocialNetworkLogin);

        if (MissionDescriptionPopup != null)
        {
            MissionDescriptionPopup.SetActive(false);
        }

        // Setup each subway line end node
        foreach (var item in SubwayEndNodes)
        {
            // Dictionary.Add throws on a second entry with the same SubwayLine, so each line name
            // may appear only once.
            if (!string.IsNullOrEmpty(item.SubwayLine))
            {
                var endNodeButton = item.EndNode.GetComponent<CampaignNodeButton>();
                if (endNodeButton != null)
                {
                    subwayEndNodesDictionary.Add(item.SubwayLine, endNodeButton);
                }
            }
        }

        // Should we be able to see the company page
        if (companyButton != null)
        {
            // The company page button starts disabled on this screen.
            companyButton.isEnabled = false;
        }
    }

    /// <summary>
    /// Finishes screen setup once Awake has run. It fires the scene events, restores the scroll,
    /// positions the camera bounds and reveals the popups in their starting state.
    /// </summary>
    public void Start()
    {
        //rulesHandle
        m_rulesHandle = gameObject.GetComponent<RulesHandle>();
        if (m_rulesHandle == null)
        {
            m_rulesHandle = gameObject.AddComponent<RulesHandle>();
        }

        string levelID = Application.loadedLevelName;
        // The loaded scene's name doubles as the rules name of an optional status profile; when no
        // profile exists nothing is added.
        Rules.Status statusProfile = Rules.RulesManager.Instance().GetByName<Rules.Status>(levelID, false);
        if (statusProfile != null)
        {
            m_rulesHandle.RulesMixin.AddStatus(statusProfile, this.gameObject, this.gameObject);
        }
        // find audio controller
        if (SingletonMonoBehaviour<AudioController>.Instance != null)
        {
            m_rulesHandle.FireEvent("play_screen_music", SingletonMonoBehaviour<AudioController>.Instance.gameObject);
        }

        // Enter Scene Event count
        int enterSceneEventCount = RulesEventsTracker.GetEventCount(Application.loadedLevelName, "enter_scene");
        // The number of earlier enter_scene events for this scene and the saved campaign progress
        // are passed as named arguments, so rules can tell a first visit from a later one.
        m_rulesHandle.FireEventWithArgs("enter_scene", this.gameObject, this.gameObject, new System.String[] { "enterSceneCount", "campaignProgress" }, new System.Object[] { enterSceneEventCount, Singleton<GameManager>.Instance.SavedData.CampaignData.myCampaignProgress });

        // The stored scroll position is restored only when the session's storage is accepted by
        // the helper.
        bool registered = ScrollHelper.RegisterScrollPositionStorage(gameManager.SessionData.campaignScrollHelper);
        if(registered)
        {
            ScrollHelper.RestoreScrollPosition();
        }

        if(challengeCounter != null)
        {
            challengeCounter.SetActive(false);
        }
        // Challenges are requested only while the server is connected; the counter updates later
        // in RetrieveChallengesCallback.
        if(CarnageOnlineManager.FRSInstance.ServerConnected())
        {
            CarnageOnlineManager.FRSInstance.GetChallenges(RetrieveChallengesCallback);
       }

        // One-shot handler that fires exit_scene and then removes itself.
        Singleton<GameManager>.Instance.OnPreTransitionScene += new GameManager.TransitionSceneEventHandler(transitionSceneEvent_OnPreTransitionScene);

        m_InventoryPlayer = Singleton<GameManager>.Instance.SessionData.InventoryPlayerObject;
        // Session data is initialised here when the player object is missing, and the object is
        // read again afterwards.
        if (m_InventoryPlayer == null)
        {
            Singleton<GameManager>.Instance.SessionData.Initialize();
            m_InventoryPlayer = Singleton<GameManager>.Instance.SessionData.InventoryPlayerObject;
        }
        m_InventoryPlayer.GetComponent<CharacterManager>().BuildCombinedModel();
        PositionInventoryPlayer();
        m_InventoryPlayer.GetComponent<AnimationController>().ForceInput<bool>("LandingPage", true);

        // The portrait camera is disabled while it gets a new RenderTexture sized to the portrait
        // UITexture, then re-enabled so it renders the character into that texture.
        if (m_characterPortrait != null)
        {
            m_playerPortraitCamera.enabled = false;
            UITexture characterPortrait = m_characterPortrait.GetComponent<UITexture>();
            if (characterPortrait != null)
            {
                RenderTexture playerportrait = new RenderTexture(characterPortrait.width, characterPortrait.height, 1);
                characterPortrait.mainTexture = playerportrait;
                m_playerPortraitCamera.targetTexture = playerportrait;
                UnityEngine.Object lightRigPrefab = Singleton<AssetManager>.Instance.GetAsset("wargear_LightingRig01", "LightingRigs/");
                // The lighting rig is created only when the asset loads; the portrait is still set
                // up without it.
                if (lightRigPrefab != null)
                {
                    GameObject lightRig = UnityEngine.Object.Instantiate(lightRigPrefab) as GameObject;
                    lightRig.name = "LightingRig_character_select";
                }
            }
            m_playerPortraitCamera.enabled = true;
        }

        gameManager.SessionData.levelResultsData.hasLevelStarted = false;

        // Setup the map for the specified floor
        if (CampaignFloorManager.Exists)
        {
            // A saved floor index of 0 or more takes priority; a negative index falls back to the
            // session's selectedFloor, and the ambiance then follows whatever floor was actually
            // shown.
            int currentFloor = IPlayerData.currentCampaignFloor;
            if (currentFloor >= 0)
            {
                CampaignFloorManager.Instance.ShowFloor(currentFloor);
                PlayFloorAmbiance(currentFloor);
            }
            else
            {
                CampaignFloorManager.Instance.ShowFloor(Singleton<GameManager>.Instance.SessionData.selectedFloor);
                PlayFloorAmbiance(CampaignFloorManager.Instance.GetCurrentFloor());
            }

            // Both the label text and its loc ID are set, presumably so a relocalised label keeps
            // the same floor name.
            ZoneName.text = TalviNia.LocManager.Instance.GetLocString(CampaignFloorManager.Instance.GetCurrentFloorName());
            zoneNameLocLabel.locID = CampaignFloorManager.Instance.GetCurrentFloorName();
        }
        m_leaderboardManager.OnLeaderboardPopulated += OnLeaderboardPopulated;

        // UpdateFireteamNodeInfo runs as the callback once the fireteam missions have been
        // refreshed.
        Singleton<FireteamManager>.Instance.RefreshFireteamMissions(UpdateFireteamNodeInfo);
        
        // Cached for GenerateFireteamJoinPopupFromInvite, which switches the details popup to a
        // challenge.
        missionDetailsModuleScript = MissionDescriptionPopup.GetComponent<MissionDetailsModule>();

        Singleton<GuildManager>.Instance.RefreshGuilds();
        Singleton<GuildManager>.Instance.RefreshChallenge();

        // Each reward popup's script is cached and its object hidden; the scripts decide when to
        // show rewards from LateUpdate.
        strikeRewardPopupScript = strikeRewardPopupObject.GetComponent<StrikeRewardPopup>();
        strikeRewardPopupObject.SetActive(false);

        crusadeRewardPopupScript = crusadeRewardPopupObject.GetComponent<CrusadeRewardPopup>();
        crusadeRewardPopupObject.SetActive(false);

        fireteamRewardPopupScript = fireteamRewardPopupObject.GetComponent<FireteamRewardPopup>();
        fireteamRewardPopupObject.SetActive(false);

        // Needs the floor shown above, because it reads the current floor's Map_Bounds child.
        SetupFloorCameraBounds();

        CarnageAnalytics.Screen(PelreTor.Localytics.Instance, "Map");

        // setup facebook button
        this.UpdateSocialHelper("f", FacebookButton, FacebookEnabled);
        GameCenterButton.SetActive(false);
        GameCenterEnabled.SetActive(false);
        this.UpdateSocialHelper("o", GooglePlayButton, GooglePlayEnabled);

        // options button
        this.UpdateSocialHelper("f", OptionsFacebookButton, OptionsFacebookEnabled);
        OptionsGameCenterButton.SetActive(false);
        OptionsGameCenterEnabled.SetActive(false);
        this.UpdateSocialHelper("o", OptionsGooglePlayButton, OptionsGooglePlayEnabled);

        CarnageOnlineUser user = CarnageOnlineManager.FRSInstance.User as CarnageOnlineUser;
        // A CONFIRM setting shows the privacy message and switches this in-memory user to PUBLIC,
        // so it no longer matches CONFIRM on later checks.
        if(user.privacySetting == CarnageOnlineUser.PRIVACYSETTING.CONFIRM && PrivacySettingMessage != null)
        {
            PrivacySettingMessage.SetActive(true);
            user.privacySetting = CarnageOnlineUser.PRIVACYSETTING.PUBLIC;
        }

        // first check what version we are using
        CheckClientVersion();

        PlayerData currencyData = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData;
        // The first, third and fifth amounts are zero, and the saved premium, loot and pvp
        // balances fill the other positions; GameLogicFunctions.SpendCallback handles the reply.
        CarnageOnlineManager.FRSInstance.SpendResources(0, currencyData.premiumCurrency, 0, currencyData.loot, 0, currencyData.pvpCurrency, GameLogicFunctions.SpendCallback);
    }

    /// <summary>
    /// Shows the button and its Enabled object only when OnlineManager returns a network for the
    /// label, then toggles the Connected and notConnected children by whether that network is
    /// logged in with access. It returns true only when the network exists and an Enabled object
    /// was given.
    /// </summary>
    private bool UpdateSocialHelper(string label, GameObject button, GameObject enabled)
    {
        bool anySocialNetwork = false;
        SocialWrapper.ISocialNetwork sn = Singleton<OnlineManager>.Instance.SelectSocialNetwork(label);
        bool isSNAvailable = sn != null;

        if (button != null)
        {
            button.SetActive(isSNAvailable);
        }

        if (enabled != null)
        {
            enabled.SetActive(isSNAvailable);
        }

        if (isSNAvailable && enabled != null)
        {
            anySocialNetwork = true;
            // The Enabled object must have direct children named exactly "Connected" and
            // "notConnected".
            GameObject connected = enabled.transform.FindChild("Connected").gameObject;
            connected.SetActive(sn.Status == SocialWrapper.SocialNetworkStatus.LOGGED_IN_WITH_ACCESS);
            GameObject notConnected = enabled.transform.FindChild("notConnected").gameObject;
            notConnected.SetActive(sn.Status != SocialWrapper.SocialNetworkStatus.LOGGED_IN_WITH_ACCESS);
        }
        return anySocialNetwork;
    }

    /// <summary>
    /// Compares the client version with the minimum the server reports. The compiled master version
    /// is used unless the version file gives a value and isn't a developer build.
    /// </summary>
    private void CheckClientVersion()
    {
        // what version of client do we currently have
        int versionNumber = (int)DataObjectVersions.MasterLocalClientVersion;

        // grab what we got from the xml file
        string verInfo = PlatformInfo.GetVersionFromFile();
        if (!string.IsNullOrEmpty(verInfo) && !verInfo.Contains(PlatformInfo.DEVELOPER_BUILD))
        {
            // The parsed number is truncated, so "12.7" becomes 12. If the server's
            // m_clientVersion were 13, that is greater than 12 and the error message is shown.
            versionNumber = (int)System.Convert.ToDouble(verInfo);
        }

        // what does the server expect
        if ((int)Singleton<OnlineManager>.Instance.m_clientVersion > versionNumber)
        {
            // oh no
            Debug.LogError(string.Format("Version is unsupported : need {0} current {1}",
                                            Singleton<OnlineManager>.Instance.m_clientVersion,
                                            versionNumber));
            VersionErrorMessage.SetActive(true);
        }
    }

    /// <summary>
    /// Fires exit_scene only when an AudioController exists, then removes itself so it runs once
    /// per screen.
    /// </summary>
    private void transitionSceneEvent_OnPreTransitionScene()
    {
        // find audio controller
        if (SingletonMonoBehaviour<AudioController>.Instance != null)
        {
            m_rulesHandle.FireEvent("exit_scene", SingletonMonoBehaviour<AudioController>.Instance.gameObject);
        }

        Singleton<GameManager>.Instance.OnPreTransitionScene -= new GameManager.TransitionSceneEventHandler(transitionSceneEvent_OnPreTransitionScene);
    }

    /// <summary>
    /// Any friend list change reloads the whole campaign scene, which rebuilds markers and progress
    /// from scratch. A change during a level load is ignored.
    /// </summary>
    private void OnFriendsDataUpdated()
    {
        if (!Application.isLoadingLevel)
        {
            Singleton<GameManager>.Instance.TransitionScene("campaign_screen", false);
        }
    }

    /// <summary>
    /// Rebuilds avatar markers in place from the current friends and user, without reloading the
    /// scene, then asks campaign data to save.
    /// </summary>
    private void UpdatePlayerMarkers()
    {
        SetupPlayerOnlineUserData();
        SetupFriendOnlineUserData();

        List<OnlineUser> users = new List<OnlineUser>();
        if (CarnageOnlineManager.FRSInstance.Friends != null && CarnageOnlineManager.FRSInstance.Friends.Count > 0)
        {
            users.AddRange(CarnageOnlineManager.FRSInstance.Friends.Values);
        }
        users.Add(CarnageOnlineManager.FRSInstance.User);
        Singleton<CampaignManager>.Instance.campaignOnlineUsers = users;
        Singleton<CampaignManager>.Instance.ResetAvatarClusters();
        Singleton<CampaignManager>.Instance.SetupOnlineUserAvatars();

        Singleton<GameManager>.Instance.SavedData.CampaignData.AttemptSave();
    }


    /// <summary>
    /// Escape closes one layer per press in a fixed priority: open popups, then the codex, options,
    /// user feedback, and mission details; only when none is open does it go to the landing screen.
    /// </summary>
    public void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) && !Application.isLoadingLevel)
        {
            if (popupUIManager != null && popupUIManager.IsThereAnActivePopup())
            {
                popupUIManager.CloseAllOpenPopups();
            }
            else if (CodexManager.Instance.CodexPopup.activeSelf)
            {
                CodexManager.Instance.CodexPopup.SetActive(false);
            }
            else if (optionsPopup.activeSelf)
            {
                optionsPopup.SetActive(false);
            }
            else if (userFeedbackPopup.activeSelf)
            {
                userFeedbackPopup.SetActive(false);
                optionsPopup.SetActive(true);
            }
            else if (MissionDescriptionPopup.activeSelf)
            {
                MissionDescriptionPopup.SetActive(false);
            }
            else
            {
                Singleton<GameManager>.Instance.TransitionScene("LandingScreen", false);
            }
        }

        // The four social displays are refreshed every frame, so a login finishing elsewhere shows
        // up without an event.
        this.UpdateSocialHelper("f", FacebookButton, FacebookEnabled);

        // update both facebook
        this.UpdateSocialHelper("f", OptionsFacebookButton, OptionsFacebookEnabled);

        this.UpdateSocialHelper("o", GooglePlayButton, GooglePlayEnabled);

        this.UpdateSocialHelper("o", OptionsGooglePlayButton, OptionsGooglePlayEnabled);

        // The loading bar tracks waitingForServer each frame; OnApplicationPause clears that flag
        // on resume.
        if (gameDataLoadingBar != null)
        {
            gameDataLoadingBar.SetActive(Singleton<GameManager>.Instance.SavedData.waitingForServer);
        }
    }

    public GameObject SwapCharacterButton;

    public GameObject optionsPopup;

    public GameObject userFeedbackPopup;

    public TalviNia.PopupUIManager popupUIManager;

    public GameObject gameDataLoadingBar;

    /* Sets up the top information bar for the campaign layout*/
    private void SetupXPLevel(int experience)
    {
        //rank 
        int rank = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.playerRank + 1;
        //start XP and end XP
        LevelData level = Singleton<GameManager>.Instance.SessionData.playerRankCurve.GetLevelFromExperience((int)experience);
        int curLvlStart = level.Experience;
        int curLvlEnd = (int)Singleton<GameManager>.Instance.SessionData.playerRankCurve.GetLevelFromExperience((int)experience).NextLevel.Experience;

        //current XP for player. 
        int curExperience = (int)experience;
        levelLabel.text = TalviNia.LocManager.Instance.GetLocString(LocID.levelFormat, new string[] { rank.ToString() });

        // number placements will go by one over as we must have a starting placement.
        int diffLvlEnd = curLvlEnd - curLvlStart;
        int expDiff = curExperience - curLvlStart;
        expLabel.text = string.Format("{0}/{1}", expDiff, diffLvlEnd);
        expBarFill.fillAmount = (float)(expDiff) / diffLvlEnd;
    }

    /// <summary>
    /// Moves the shared player object to the model anchor and activates it.
    /// </summary>
    private void PositionInventoryPlayer()
    {
        m_InventoryPlayer.transform.position = m_playerModelPosition.transform.position;
        m_InventoryPlayer.SetActive(true);
    }

    /// <summary>
    /// Pushes level, campaign progress and player name to the online service. The skier is hidden
    /// for a socially connected user or one with a social ID, and shown at the saved progress
    /// position otherwise.
    /// </summary>
    private void SetupPlayerOnlineUserData()
    {
        int playerLevel = IPlayerData.level;
        CarnageOnlineManager.FRSInstance.SetPlayerLevel(playerLevel);
        CarnageOnlineManager.FRSInstance.SetCampaignLevel(Singleton<GameManager>.Instance.SavedData.CampaignData.myCampaignProgress);
        CarnageOnlineManager.FRSInstance.SavePlayerName(Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.playerName);
        if (CarnageOnlineManager.FRSInstance.SocialNetworkConnected() ||
            (CarnageOnlineManager.FRSInstance.User != null &&
                !string.IsNullOrEmpty(CarnageOnlineManager.FRSInstance.User.socialID)))
        {
            skier.SetActive(false);
            CarnageOnlineManager.FRSInstance.User.CampaignLevel = Singleton<GameManager>.Instance.SavedData.CampaignData.myCampaignProgress;
        }
        else
        {
            skier.SetActive(true);
            skier.transform.position = Singleton<CampaignManager>.Instance.GetAvatarPosition(Singleton<GameManager>.Instance.SavedData.CampaignData.myCampaignProgress);
        }
    }

    /// <summary>
    /// Saves each friend's campaign level under their social ID; friends with an empty social ID
    /// are left out.
    /// </summary>
    private void SetupFriendOnlineUserData()
    {
        if (CarnageOnlineManager.FRSInstance.Friends != null && CarnageOnlineManager.FRSInstance.Friends.Count > 0)
        {
            foreach(CarnageOnlineUser friendUser in CarnageOnlineManager.FRSInstance.Friends.Values)
            {
                if(!string.IsNullOrEmpty(friendUser.socialID))
                {
                    Singleton<GameManager>.Instance.SavedData.CampaignData.SetFriendData(friendUser.socialID, friendUser.CampaignLevel);
                }
            }
        }
    }

    /// <summary>
    /// Ignores any error code other than 0 and a null result. Otherwise it stores the challenge
    /// data and counts the challenges waiting on this player.
    /// </summary>
    private void RetrieveChallengesCallback(object r, int error)
    {
        if(error != 0 || r == null)
        {
            return;
        }

        CarnageOnlineManager.FRSInstance.UpdateChallengeData(r);

        // determine how many i can actually do
        CarnageOnlineUser user = Singleton<OnlineManager>.Instance.User as CarnageOnlineUser;
        int numChallenges = 0;
        foreach(ChallengeData data in CarnageOnlineManager.FRSInstance.FriendChallenges)
        {
            // A challenge counts only when it is in progress, was not made by this player and its
            // other social ID isn't the player's own. For example, three friend challenges in
            // progress with one made by the player give 2.
            if(data.status == ChallengeData.StatusType.INPROGRESS && data.otherSocialID != user.socialID && !data.madeByMe)
            {
                numChallenges++;
            }
        }

        // When nothing counts, the counter stays hidden as Start left it, and the label keeps its
        // old text.
        if(challengeCounter != null && numChallenges > 0)
        {
            challengeCounter.SetActive(true);
            if(newChallengeLabel != null)
            {
                newChallengeLabel.text = numChallenges.ToString();
            }
        }

    }

    /// <summary>
    /// Saves the map scroll position just before a scene transition, then removes itself so it runs
    /// once.
    /// </summary>
    public void OnSceneChange()
    {
        ScrollHelper.StoreScrollPosition();
        Singleton<GameManager>.Instance.OnPreTransitionScene -= new GameManager.TransitionSceneEventHandler(OnSceneChange);
    }

    /// <summary>
    /// Empty: this screen needs nothing when a node button registers.
    /// </summary>
    public override void OnRegisterNodeButton(NodeButton nodeButton)
    {

    }

    /// <summary>
    /// A mission whose data names a floor works as a portal and switches the map instead of opening
    /// details. Any other mission fills the session fields needed to start it and opens the details
    /// popup.
    /// </summary>
    public override void SelectMission(CampaignManager.MissionDesc missionDesc)
    {
        string floorName = string.Empty;
        // GetMaybe gets floorName, which is still empty, as its default, so a mission without a
        // "floor" entry leaves it empty.
        floorName = missionDesc.mission.data.GetMaybe("floor", floorName);
        if (!string.IsNullOrEmpty(floorName))
        {
            SwitchToMap(floorName);
        }
        else
        {
            currentSelectedMission = missionDesc;
            // set the level to load and force setup of game data
            gameManager.SessionData.sceneDefinitionName = missionDesc.mission.content;

            gameManager.SessionData.currentCampaign = missionDesc.campaign;
            gameManager.SessionData.currentMission = missionDesc.mission;
            gameManager.SessionData.currentNode = missionDesc.node;
            gameManager.SessionData.currentNodeID = missionDesc.node.id;
            if (gameManager.SessionData.currentMission != null)
            {
                List<Rules.Challenge> skullChallenges = new List<Rules.Challenge>();
                // Only challenges tagged "skull" are kept, in list order. For example, a list of
                // [intro, skull A, skull B] gives [skull A, skull B].
                for(int i = 0; i < gameManager.SessionData.currentMission.challengeList.Count; ++i)
                {
                    if(gameManager.SessionData.currentMission.challengeList[i].tags.Contains("skull"))
                    {
                        skullChallenges.Add(gameManager.SessionData.currentMission.challengeList[i]);
                    }
                }

                // The index starts at 0, so the first skull challenge is selected and its gameplay
                // is generated for the session's player object.
                gameManager.SessionData.currentChallengeIndex = 0;
                gameManager.SessionData.currentChallenge = skullChallenges[gameManager.SessionData.currentChallengeIndex];
                gameManager.SessionData.currentChallengeGameplay = gameManager.SessionData.currentChallenge.GenerateGameplay(Singleton<GameManager>.Instance.SessionData.InventoryPlayerObject);
            }

            // run event
            Singleton<OnboardingManager>.Instance.RunMissionSelectedOpen();

            if (MissionDescriptionPopup != null)
            {
                MissionDescriptionPopup.SetActive(true);
                MissionDescriptionPopup.GetComponent<MissionDetailsModule>().Show(m_leaderboardManager);
            }
        }
    }

    /// <summary>
    /// Turns on the link graphic for a node that CampaignManager reports as available. The GetType
    /// check matches CampaignNodeButton exactly, so subclasses are left out.
    /// </summary>
    public override void SetVisualLink(GameObject node, Vector3 node1Position, Vector3 node2Position)
    {
        // First find what is the node link graphic is
        Rules.Node cur = Singleton<CampaignManager>.Instance.GetNodeFromGameObject(node);
        if (Singleton<CampaignManager>.Instance.IsNodeAvailable(cur))
        {
            NodeButton button = node.GetComponent<NodeButton>();
            if (button.GetType() == typeof(CampaignNodeButton))
            {
                ((CampaignNodeButton)button).EnableNodeLink(true);
            }
        }
    }

    /// <summary>
    /// Works out a NodeState for the node and shows it on its button. A node not tagged for the
    /// current character or "allCharacters" stays HIDDEN; an unavailable node is LOCKED; an
    /// incomplete node is UNLOCKED_NEW or UNLOCKED; a complete one is FINISHED or
    /// FINISHED_EVERYTHINGFOUND. Newly unlocked nodes are queued for the LateUpdate reveal. Every
    /// path returns true.
    /// </summary>
    public override bool SetupNodeVisually(Rules.Node node, GameObject nodeObject, NodeButton nodeButton)
    {
        NodeState state = NodeState.HIDDEN;
        // Verify that this node should be even setup visually.
        bool activeNode = true;
        string currentCharacter = gameManager.SavedData.PersistentPlayerData.currentCharacterName;
        if (!node.tags.Contains(currentCharacter) && !node.tags.Contains("allCharacters"))
        {
            activeNode = false;
        }
        if (activeNode)
        {
            if (!Singleton<CampaignManager>.Instance.IsNodeAvailable(node))
            {
                state = NodeState.LOCKED;
            }
            else 
            {
                // Check to see if level shown id map has been created
                if (!IPlayerData.LevelResults.ContainsKey(node.id))
                {
                    LevelResultsStats lr = new LevelResultsStats();
                    IPlayerData.LevelResults.Add(node.id, lr);
                }

                // Check to see if last shown level ids are valid
                int currentFloor = CampaignFloorManager.Instance.GetCurrentFloor();
                // The first available node set up on a floor becomes that floor's last shown node
                // when none is stored, which gives SetCameraStartingPosition a target.
                if (!IPlayerData.lastLevelShownID.ContainsKey(currentFloor))
                {
                    IPlayerData.lastLevelShownID.Add(currentFloor, node.id);
                }

                bool nodeComplete = Singleton<CampaignManager>.Instance.IsNodeComplete(node);
                if (!nodeComplete)
                {
                    state = NodeState.UNLOCKED_NEW;
                    // Nodes whose name contains "transfer" stay UNLOCKED_NEW on every visit but
                    // are never queued for the reveal below.
                    if (!node.name.ToLower().Contains("transfer") && (nodeButton as CampaignNodeButton).HasLevelBeenShown())
                    {
                        state = NodeState.UNLOCKED;
                    }
                } 
                else
                {
                    // Stars from every medal key are summed; challengeStars of {0:3, 1:2, 2:0}
                    // give 5.
                    int startsEarned = 0;
                    foreach (KeyValuePair<int, int> challengeStars in IPlayerData.LevelResults[node.id].challengeStars)
                    {
                        startsEarned += challengeStars.Value;
                    }

                    (nodeButton as CampaignNodeButton).SetStarsEarned(startsEarned);
                    state = NodeState.FINISHED;
                    if (nodeButton.GetType() == typeof(CampaignNodeButton) && (nodeButton as CampaignNodeButton).HasCompletedEverything())
                    {
                        state = NodeState.FINISHED_EVERYTHINGFOUND;
                    }
                }
            }
        }
        else
        {
            if (!node.hideWhenUnavailable)
            {
                state = NodeState.HIDDEN;
            }
        }

        // Setup based on state
        int medalIndex = 0;
        List<Rules.Mission> availableMissions;
        // The state is stored on the node and the button updated only when CampaignManager finds
        // an active mission; otherwise the node is left as it was.
        var activeMission = Singleton<CampaignManager>.Instance.GetActiveMission(node, out medalIndex, out availableMissions);
        if (activeMission != null)
        {
            node.state = (int)state;
            if (nodeButton != null)
            {
                if (nodeButton.GetType() == typeof(CampaignNodeButton))
                {
                    (nodeButton as CampaignNodeButton).SetSubwayLineComplete(IsSubwayLineComplete((nodeButton as CampaignNodeButton).SubwayLine));
                }
                // start setting up all the medals.
                nodeButton.SetMissionsCompleted(node.missionList, availableMissions);

                // The selected variants are used when the active mission is the one last selected,
                // which marks the node the player came back from.
                switch (state)
                {
                    case NodeState.HIDDEN:
                        {
                            nodeButton.SetHidden(activeMission);
                            break;
                        }
                    case NodeState.FINISHED:
                        {
                            if (Singleton<CampaignManager>.Instance.LastSelectedMission.mission == activeMission)
                            {
                                nodeButton.SetSelectedComplete(activeMission);
                            }
                            else
                            {
                                nodeButton.SetComplete(activeMission);
                            }
                            break;
                        }
                    case NodeState.LOCKED:
                        {
                            nodeButton.SetDisabled(activeMission);
                            break;
                        }
                    case NodeState.UNLOCKED_NEW:
                        {
                            // Each new non-transfer node object is queued; LateUpdate reveals them
                            // in the order they were added.
                            if (!node.name.ToLower().Contains("transfer"))
                            {
                                newNodes.Add(nodeObject);
                            }
                            if (Singleton<CampaignManager>.Instance.LastSelectedMission.mission == activeMission)
                            {
                                nodeButton.SetSelectedInProgress(activeMission);
                            }
                            else
                            {
                                nodeButton.SetInProgress(activeMission);
                            }
                            
                            break;
                        }
                    case NodeState.UNLOCKED:
                        {
                            if (Singleton<CampaignManager>.Instance.LastSelectedMission.mission == activeMission)
                            {
                                nodeButton.SetSelectedInProgress(activeMission);
                            }
                            else
                            {
                                nodeButton.SetInProgress(activeMission);
                            }
                            break;
                        }
                    case NodeState.FINISHED_EVERYTHINGFOUND:
                        {
                            if (nodeButton.GetType() == typeof(CampaignNodeButton))
                            {
                                (nodeButton as CampaignNodeButton).SetEverythingFound(activeMission);
                            }
                            break;
                        }
                }
                
            }
        }
        return true;
    }

    public GameObject fireteamAvailableIcon;

    /// <summary>
    /// Keeps a count icon on each node with fireteam missions available to play. Icons are created
    /// when availability appears, updated while it lasts and destroyed when it ends. Nodes without
    /// saved results are skipped, and the invite popup is shown or hidden at the end.
    /// </summary>
    private void UpdateFireteamNodeInfo()
    {
        if (fireteamAvailableIcon == null)
        {
            return;
        }
        Rules.Campaign campaignData = gameManager.SessionData.currentCampaign;
        foreach (var node in campaignData.nodeList)
        {
            int missionCount = 0;
            // fireteamNodeIcons keeps at most one icon per node id between calls.
            bool nodeHasIcon = fireteamNodeIcons.ContainsKey(node.id);
            bool missionAvailable = false;
            if (!IPlayerData.LevelResults.ContainsKey(node.id))
            {
                continue;
            }

            LevelResultsStats lrs = IPlayerData.LevelResults[node.id];

            // Only the first mission of the node is checked
            for (int i = 0; i < node.missionList.Count; ++i)
            {
                Rules.Mission curMission = node.missionList[i];

                int skullsAvailableForMission = 0;
                // A node where any skulls were awarded opens all three medals (Gold is 2);
                // otherwise only Bronze (0) can pass the medal check below.
                if (IPlayerData.LevelResults.ContainsKey(node.id) && IPlayerData.LevelResults[node.id].skullsAwarded > 0)
                {
                    skullsAvailableForMission = (int)MedalMissions.Gold;
                }

                for (int medal = (int)MedalMissions.Bronze; medal < (int)MedalMissions.Num; ++medal)
                {
                    int starsEarned = 0;
                    if (lrs.challengeStars.ContainsKey(medal))
                    {
                        starsEarned = lrs.challengeStars[medal];
                    }
                    // For example, a node with skulls awarded and challengeStars {0:3, 1:1} asks
                    // FireteamManager about medals 0, 1 and 2 with 3, 1 and 0 stars; each medal it
                    // accepts adds one to missionCount.
                    if (skullsAvailableForMission >= medal && Singleton<FireteamManager>.Instance.FireteamMissionAvailableToPlay(curMission.id, medal, starsEarned, node.id))
                    {
                        missionAvailable = true;
                        ++missionCount;
                    }
                }

                break;
            }

            if (missionAvailable)
            {
                GameObject fireteamAvailableIconObject = null;
                if (nodeHasIcon)
                {
                    // Update text count
                    fireteamAvailableIconObject = fireteamNodeIcons[node.id];
                }
                else
                {
                    // Create object
                    NodeButton destNodeButton = null;
                    GameObject destNodeObject = Singleton<CampaignManager>.Instance.GetGameObjectFromNode(node, out destNodeButton);
                    if (destNodeObject == null)
                    {
                        // A node with no map object gets no icon and is left out of the
                        // dictionary, so it is tried again on the next call.
                        continue;
                    }
                    fireteamAvailableIconObject = UnityEngine.Object.Instantiate(fireteamAvailableIcon) as GameObject;
                    fireteamAvailableIconObject.transform.parent = destNodeObject.transform;
                    // The icon sits at a fixed offset from the node's centre at unit scale under
                    // the node's transform.
                    fireteamAvailableIconObject.transform.localPosition = new Vector3(40f, 2f, 0f);
                    fireteamAvailableIconObject.transform.localScale = new Vector3(1f, 1f, 1f);

                    fireteamNodeIcons.Add(node.id, fireteamAvailableIconObject);
                }

                // Inactive children are included, and the first label found shows the number of
                // available medals.
                UILabel[] labels = fireteamAvailableIconObject.GetComponentsInChildren<UILabel>(true);
                if (labels != null && labels.Length > 0)
                {
                    labels[0].text = missionCount.ToString();
                }
            }
            else if (!missionAvailable && nodeHasIcon)
            {
                // Destroy icon
                GameObject fireteamAvailableIconObject = fireteamNodeIcons[node.id];
                UnityEngine.Object.Destroy(fireteamAvailableIconObject);
                fireteamNodeIcons.Remove(node.id);
            }
        }

        // The invite popup shows only when SetFirstAvailableFireteamMission finds a joinable
        // mission on an available node.
        m_fireteamInviteNotificationPopup.SetActive(SetFirstAvailableFireteamMission());
    }

    public override void OnPlayLevel(GameObject go)
    {

    }

    /// <summary>
    /// A successful login on any network refreshes the achievements button.
    /// </summary>
    public void OnSocialNetworkLogin(string identifier, bool success)
    {
        if (success)
        {
            this.UpdateAchievementsButton();
        }
    }

    public void FacebookLoginCallback(GameObject go)
    {
        CarnageOnlineManager.FRSInstance.ConnectToSocialNetwork("f");
    }
    public void GooglePlayButtonCallback(GameObject go)
    {
        CarnageOnlineManager.FRSInstance.ConnectToSocialNetwork("o");
    }
    public void GameCenterButtonCallback(GameObject go)
    {
        // Login starts only when the "G" network is not already connected.
        if (!Singleton<OnlineManager>.Instance.SocialNetworkConnected("G"))
        {
            Singleton<OnlineManager>.Instance.Login("G");
        }
    }

    public void ShowAchievements()
    {
    }

    public void UpdateAchievementsButton()
    {
    }

    /// <summary>
    /// Enables transition wipes and then goes to the pre-race screen.
    /// </summary>
    public void StartMissionOld()
    {
        // Fade from campaign to pre-mission
        Singleton<GameManager>.Instance.TransitionWipe.GetComponent<TransitionMonitor>().TransitionsEnabled = true;
        Singleton<GameManager>.Instance.TransitionScene("pre_race_screen", false);
    }

    /// <summary>
    /// Needs SelectMission to have filled currentNode and currentNodeID; after
    /// CloseMissionDetailsPanel those are null and -1. It records the node as the floor's last
    /// shown node and saves it as campaign progress before the mission starts.
    /// </summary>
    public void StartMission()
    {        
        // remember the selected node as the last one shown on this floor
        if (CampaignFloorManager.Instance != null)
        {
            int currentFloor = CampaignFloorManager.Instance.GetCurrentFloor();
            if (IPlayerData.lastLevelShownID.ContainsKey(currentFloor))
            {
                IPlayerData.lastLevelShownID[currentFloor] = gameManager.SessionData.currentNodeID;
            }
            else
            {
                IPlayerData.lastLevelShownID.Add(currentFloor, gameManager.SessionData.currentNodeID);
            }
        }
        
        Singleton<GameManager>.Instance.SavedData.CampaignData.myCampaignProgress = gameManager.SessionData.currentNode.id;
        Utilities.LevelHelper.StartMission();
        CarnageAnalytics.LevelStarted(PelreTor.Localytics.Instance, false);
    }

    /// <summary>
    /// Clears every session field that SelectMission filled; -1 marks no node and no challenge
    /// index.
    /// </summary>
    public void CloseMissionDetailsPanel()
    {
        currentSelectedMission = null;
        gameManager.SessionData.sceneDefinitionName = string.Empty;
        gameManager.SessionData.currentMission = null;
        gameManager.SessionData.currentNode = null;
        gameManager.SessionData.currentNodeID = -1;
        gameManager.SessionData.currentChallengeIndex = -1;
        gameManager.SessionData.currentChallenge = null;
        gameManager.SessionData.currentChallengeGameplay = null;

        if (MissionDescriptionPopup != null)
        {
            MissionDescriptionPopup.SetActive(false);
        }

        CarnageAnalytics.Screen(PelreTor.Localytics.Instance, "Map");
    }

    public void OnReturnToMap()
    {
        CarnageAnalytics.Screen(PelreTor.Localytics.Instance, "Map");
    }

    public void OnSubmitGuildName()
    {

    }
    
    /// <summary>
    /// Does nothing when the named floor is already shown. Otherwise it sets the zone name now,
    /// enables the fade sprite's collider and starts a one-second fade to black, which calls
    /// FadeToBlackCompleted when done.
    /// </summary>
    public void SwitchToMap(string mapName)
    {
        // Check to see if you are trying to swap to the same map
        if (CampaignFloorManager.Instance.GetCurrentFloorName().Equals(mapName))
        {
            return;
        }

        m_NewFloorName = mapName;
        ZoneName.text = TalviNia.LocManager.Instance.GetLocString(mapName);
        zoneNameLocLabel.locID = mapName;
        // Turn on black fade sprite and then turn on the floor
        UnityEngine.BoxCollider boxCollider = m_MapTransitionSprite.gameObject.GetComponent<UnityEngine.BoxCollider>();
        if (boxCollider != null)
        {
            boxCollider.enabled = true;
        }
        TweenColor colorTween = TweenColor.Begin(m_MapTransitionSprite.gameObject, 1f, Color.black);
        colorTween.eventReceiver = this.gameObject;
        // The receiver method is found by this string, so renaming FadeToBlackCompleted breaks the
        // chain.
        colorTween.callWhenFinished = "FadeToBlackCompleted";
    }

    /// <summary>
    /// Shows the pending floor while the screen is black, saves its index and starts its ambiance.
    /// If the floor has a last shown node, the camera jumps there and a one-second fade back to
    /// clear starts at once; otherwise the flag hands the fade-in to LateUpdate.
    /// </summary>
    public void FadeToBlackCompleted()
    {
        if (CampaignFloorManager.Exists && !string.IsNullOrEmpty(m_NewFloorName))
        {
            CampaignFloorManager.Instance.ShowFloor(m_NewFloorName);
            m_NewFloorName = string.Empty;
            IPlayerData.currentCampaignFloor = CampaignFloorManager.Instance.GetCurrentFloor();
            PlayFloorAmbiance(IPlayerData.currentCampaignFloor);
        }

        SetupFloorCameraBounds();
        int currentFloor = CampaignFloorManager.Instance.GetCurrentFloor();
        if (IPlayerData.lastLevelShownID.ContainsKey(currentFloor))
        {
            // The camera is moved before the fade back starts, so the jump happens behind the
            // black sprite.
            SetCameraStartingPosition();
            TweenColor colorTween = TweenColor.Begin(m_MapTransitionSprite.gameObject, 1f, new Color(0f, 0f, 0f, 0f));
            colorTween.eventReceiver = this.gameObject;
            colorTween.callWhenFinished = "SwapFloorsCompleted";
        }
        else
        {
            m_SetCameraToLastShownLevel = true;
        }
    }

    /// <summary>
    /// Last step of a floor swap: disabling the collider lets input reach the map again.
    /// </summary>
    public void SwapFloorsCompleted()
    {
        UnityEngine.BoxCollider boxCollider = m_MapTransitionSprite.gameObject.GetComponent<UnityEngine.BoxCollider>();
        if (boxCollider != null)
        {
            boxCollider.enabled = false;
        }
    }

    /// <summary>
    /// Starts true, so the first LateUpdate places the camera on the last shown node and fades the
    /// transition sprite in.
    /// </summary>
    private bool m_SetCameraToLastShownLevel = true;

    /// <summary>
    /// Uses the first direct child named "Map_Bounds" of the current floor object as the draggable
    /// camera's bounds; a floor without one leaves the bounds unchanged.
    /// </summary>
    private void SetupFloorCameraBounds()
    {
        // Setup the max bounds of the camera
        UIDraggableCamera draggableCamera = MapCamera.GetComponent<UIDraggableCamera>();
        if (draggableCamera != null)
        {
            int currentFloor = CampaignFloorManager.Instance.GetCurrentFloor();
            GameObject currentFloorObject = CampaignFloorManager.Instance.floors[currentFloor];
            if (currentFloorObject != null)
            {
                for (int i = 0; i < currentFloorObject.transform.childCount; ++i)
                {
                    Transform child = currentFloorObject.transform.GetChild(i);
                    if (child.name.Equals("Map_Bounds"))
                    {
                        draggableCamera.rootForBounds = child;
                        draggableCamera.ConstrainToBounds(true);
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Centres the map camera on the current floor's last shown node, kept inside the map bounds,
    /// and keeps the camera's z. If the flag is set, it clears it and starts the fade back, so
    /// LateUpdate does this only once.
    /// </summary>
    private void SetCameraStartingPosition()
    {
        int currentFloor = CampaignFloorManager.Instance.GetCurrentFloor();
        if (IPlayerData.lastLevelShownID.ContainsKey(currentFloor))
        {
            Rules.Node lastShownNode = null;
            // Linear search of the campaign nodes for the stored id; an id with no matching node
            // leaves the camera where it is.
            foreach (Rules.Node node in gameManager.SessionData.currentCampaign.nodeList)
            {
                if (node.id == IPlayerData.lastLevelShownID[currentFloor])
                {
                    lastShownNode = node;
                    break;
                }
            }
            if (lastShownNode != null)
            {
                NodeButton nodeButton = null;
                GameObject destNodeObject = Singleton<CampaignManager>.Instance.GetGameObjectFromNode(lastShownNode, out nodeButton);
                Vector3 position = new Vector3(0, 0, 0);
                if (destNodeObject != null)
                {
                    // A node without a map object falls back to the origin, which the bounds step
                    // then pulls onto the map.
                    position = destNodeObject.transform.parent.TransformPoint(destNodeObject.transform.localPosition);
                }
                ConstrainPositionInCameraBounds(ref position, MapCamera);
                Vector3 localPosition = MapCamera.transform.parent.InverseTransformPoint(position);
                MapCamera.transform.localPosition = new Vector3(localPosition.x, localPosition.y, MapCamera.transform.localPosition.z);
            }
        }

        if (m_SetCameraToLastShownLevel)
        {
            m_SetCameraToLastShownLevel = false;
            TweenColor colorTween = TweenColor.Begin(m_MapTransitionSprite.gameObject, 1f, new Color(0f, 0f, 0f, 0f));            
            colorTween.eventReceiver = this.gameObject;
            colorTween.callWhenFinished = "SwapFloorsCompleted";
        }
    }

    /// <summary>
    /// Keeps a world position the camera is to centre on far enough inside the current floor's
    /// map bounds that the camera's view stays on the map; a map smaller than the view is centred.
    /// Without bounds the position is left as it is.
    /// </summary>
    private void ConstrainPositionInCameraBounds(ref Vector3 position, Camera camera)
    {
        UIDraggableCamera draggableCamera = camera.GetComponent<UIDraggableCamera>();
        Transform space = camera.transform.parent;
        if (draggableCamera == null || draggableCamera.rootForBounds == null || space == null)
        {
            return;
        }

        Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(space, draggableCamera.rootForBounds);
        Vector3 local = space.InverseTransformPoint(position);
        // Orthographic size is half the view height in world units; dividing by the parent's scale
        // turns it into the parent's local units, and multiplying by the aspect gives the half
        // width.
        float halfHeight = camera.orthographicSize / space.lossyScale.y;
        float halfWidth = camera.orthographicSize * camera.aspect / space.lossyScale.x;
        local.x = ConstrainAxis(local.x, bounds.min.x, bounds.max.x, halfWidth);
        local.y = ConstrainAxis(local.y, bounds.min.y, bounds.max.y, halfHeight);
        position = space.TransformPoint(local);
    }

    /// <summary>
    /// Keeps the view's centre at least halfView inside each edge. For min 0, max 1000 and halfView
    /// 300, 100 becomes 300 and 900 becomes 700; for max 500, the span is no wider than 600, so
    /// 250, the midpoint, is returned.
    /// </summary>
    private static float ConstrainAxis(float value, float min, float max, float halfView)
    {
        if (max - min <= halfView * 2f)
        {
            return (min + max) * 0.5f;
        }
        return Mathf.Clamp(value, min + halfView, max - halfView);
    }

    /// <summary>
    /// Floor 0 and floor 1 have an ambiance event each; other floors start none, and nothing plays
    /// without an AudioController.
    /// </summary>
    public void PlayFloorAmbiance(int currentFloor)
    {
        // find audio controller
        if (SingletonMonoBehaviour<AudioController>.Instance != null)
        {
            if (currentFloor == 0)
            {
                m_rulesHandle.FireEvent("play_industrial_ambiance", SingletonMonoBehaviour<AudioController>.Instance.gameObject);
            }
            else if (currentFloor == 1)
            {
                m_rulesHandle.FireEvent("play_ice_ambiance", SingletonMonoBehaviour<AudioController>.Instance.gameObject);
            }
        }
    }

    private void OnLeaderboardPopulated()
    {
    }

    /// <summary>
    /// True only when the line name is known and CampaignManager reports its end node complete;
    /// empty or unregistered lines give false.
    /// </summary>
    private bool IsSubwayLineComplete(string subwayLine)
    {
        bool isComplete = false;
        if (!string.IsNullOrEmpty(subwayLine) && subwayEndNodesDictionary.ContainsKey(subwayLine))
        {
            isComplete = Singleton<CampaignManager>.Instance.IsNodeComplete(subwayEndNodesDictionary[subwayLine].node);
        }
        return isComplete;
    }

    /// <summary>
    /// Filled by SetupNodeVisually with newly unlocked nodes and drained one at a time by
    /// LateUpdate.
    /// </summary>
    private List<GameObject> newNodes = new List<GameObject>();
    private Dictionary<int, GameObject> fireteamNodeIcons = new Dictionary<int, GameObject>();
    /// <summary>
    /// Cleared after the queue empties and player data is saved, which ends the reveal work for
    /// this screen.
    /// </summary>
    private bool updateNewNodes = true;

    /// <summary>
    /// Finishes any deferred camera placement, steps the reveal of new nodes, and while online
    /// hands out challenge and fireteam rewards.
    /// </summary>
    public void LateUpdate()
    {
        if (m_SetCameraToLastShownLevel)
        {
            SetCameraStartingPosition();
        }

        if (updateNewNodes)
        {
            // The next node is taken only when none is in progress and no link is still growing.
            if (newNodes.Count > 0 && tempNewNode == null && !IsTweeningNodeLink)
            {
                tempNewNode = newNodes[0];
                newNodes.Remove(newNodes[0]);
            }

            if (tempNewNode != null)
            {
                CampaignNodeButton campaignNodeButton = tempNewNode.GetComponent<CampaignNodeButton>();
                int currentFloor = CampaignFloorManager.Instance.GetCurrentFloor();
                // The revealed node becomes the floor's last shown node, so the camera returns
                // here on the next visit.
                if (IPlayerData.lastLevelShownID.ContainsKey(currentFloor))
                {
                    IPlayerData.lastLevelShownID[currentFloor] = campaignNodeButton.node.id;
                }
                else
                {
                    IPlayerData.lastLevelShownID.Add(currentFloor, campaignNodeButton.node.id);
                }
                // First phase: the node shrinks to half size, its links drop to zero, and the
                // camera tweens to the node's bounded position using the timing and curve set in
                // the inspector.
                if (!IsTweeningCameraPosition && !IsTweeningNodeScale && !IsTweeningNodeLink)
                {
                    campaignNodeButton.SetNodeSpriteScale(new Vector3(0.5f, 0.5f));
                    campaignNodeButton.SetNodeLinksToZero();
                    // Follow the node, then grow it
                    Vector3 worldPosition = tempNewNode.transform.parent.TransformPoint(tempNewNode.transform.localPosition);
                    ConstrainPositionInCameraBounds(ref worldPosition, MapCamera);
                    Vector3 localPosition = MapCamera.transform.parent.InverseTransformPoint(worldPosition);
                    tweenCameraMap = TweenPosition.Begin(MapCamera.gameObject, TweenCameraPositionDetails.duration,
                        new Vector3(localPosition.x, localPosition.y, MapCamera.transform.localPosition.z));
                    tweenCameraMap.method = TweenCameraPositionDetails.method;
                    tweenCameraMap.style = TweenCameraPositionDetails.style;
                    tweenCameraMap.animationCurve = TweenCameraPositionDetails.animationCurve;
                    tweenCameraMap.delay = TweenCameraPositionDetails.delay;
                    IsTweeningCameraPosition = true;
                }
                else if (IsTweeningCameraPosition)
                {
                    // A tween whose component has disabled itself counts as finished; the camera
                    // move then hands over to link growth with a sound.
                    if (tweenCameraMap != null && !tweenCameraMap.enabled)
                    {
                        Rules.SFXTrigger trigger = Rules.RulesManager.Instance().GetByName<Rules.SFXTrigger>("MapNodeButton");
                        Singleton<Audio.AudioManager>.Instance.PlaySFX(trigger, null, null, null);
                        campaignNodeButton.GrowNodeLink();
                        IsTweeningNodeLink = true;
                        IsTweeningCameraPosition = false;
                    }
                }
                else if (IsTweeningNodeScale)
                {
                    // The last phase waits for the scale tween, marks the level as shown on the
                    // map and frees tempNewNode for the next queued node.
                    if (tweenNodeScale != null && !tweenNodeScale.enabled)
                    {
                        campaignNodeButton.LevelHasBeenShownOnMap();
                        tempNewNode = null;
                        IsTweeningNodeScale = false;
                    }
                }
                else if (IsTweeningNodeLink && !campaignNodeButton.IsNodeLinkGrowing())
                {
                    tweenNodeScale = campaignNodeButton.TweenNodeSprite(TweenNodeScaleDetails.duration);
                    tweenNodeScale.method = TweenNodeScaleDetails.method;
                    tweenNodeScale.style = TweenNodeScaleDetails.style;
                    tweenNodeScale.animationCurve = TweenNodeScaleDetails.animationCurve;
                    tweenNodeScale.delay = TweenNodeScaleDetails.delay;
                    IsTweeningNodeLink = false;
                    IsTweeningNodeScale = true;
                }
            }
            else
            {
                // Set the last campaign progress it was the player's first time through
                Singleton<GameManager>.Instance.SavedData.SavePlayerData(true);
                // Runs once after the queue and the current node are both done, including when
                // nothing was new.
                updateNewNodes = false;
            }
        }

        if (Singleton<OnlineManager>.Instance.State == SocialWrapper.OnlineState.ONLINE)
        {
            // Strike and crusade rewards are handed out while the challenge manager reports a
            // server update, and the currency bar is refreshed afterwards.
            if(Singleton<CompanyChallengeManager>.Instance.m_lastServerUpdated == true)
            {
                strikeRewardPopupScript.GiveChallengeRewards();
                crusadeRewardPopupScript.GiveChallengeRewards();

                if(currencyBar != null)
                {
                    currencyBar.RefreshPlayerStats();
                }
            }

            // See if a fireteam mission completed
            if(!Singleton<CompanyChallengeManager>.Instance.m_CheckingChallenge 
                && Singleton<FireteamManager>.Instance.FireteamChallengeResultsAvailable())
            {
               fireteamRewardPopupScript.GiveChallengeRewards();

               if (currencyBar != null)
               {
                   currencyBar.RefreshPlayerStats();
               }
            }
        }
        
    }

    public GameObject m_fireteamInviteNotificationPopup;
    public UILabel m_fireteamInviteNotificationFriendName;

    private Rules.Node desireNode;
    private MissionDetailsModule missionDetailsModuleScript;
    private int m_fireteamInviteChallengeNumber;

    /// <summary>
    /// Clears popup button events, marks the current reward mission's reward as collected and
    /// refreshes currency, then hides that mission's object.
    /// </summary>
    public void ClaimMissionReward()
    {
        TalviNia.PopupManager.Instance.ClearAllButtonEvent();

        // Find the dialog that is active for this and then set the mission as being completed
        GameObject missionObject = MissionGoals.GetCurrentMissionForRewardClaim();
        MissionGoals missionGoals = missionObject.GetComponent<MissionGoals>();
        if (missionGoals != null)
        {
            missionGoals.MissionRewardCollected();
        }

        if (currencyBar != null)
        {
            currencyBar.RefreshPlayerStats();
        }

        // disable the gameObject, since we have collected the reward
        missionObject.SetActive(false);
    }

    public delegate void FireteamFunctionDelegate();
    public FireteamFunctionDelegate fireteamFireteamButtonClickedDelegate;
    /// <summary>
    /// Picks the joinable fireteam mission with the earliest date and fills the invite text for it.
    /// It returns false when none is joinable, its node is missing or unavailable, or a later
    /// challenge is for a mission the player hasn't completed.
    /// </summary>
    public bool SetFirstAvailableFireteamMission()
    {
        // figure out which is the oldest active one we havent completed
        int closestVoucher = -1;
        for(int i = 0; i < Singleton<FireteamManager>.Instance.m_currentMissions.Count; ++i)
        {
            int volumeID = Singleton<FireteamManager>.Instance.m_currentMissions[i].m_levelID;
            int challengeNumber = Singleton<FireteamManager>.Instance.m_currentMissions[i].m_skullNumber;
            if (Singleton<FireteamManager>.Instance.FireteamMissionAvailableToJoin(volumeID, challengeNumber) == true)
            {
                if(closestVoucher == -1)
                {
                    closestVoucher = i;
                }
                else
                {
                    // Dates are parsed from strings each time two missions are compared, and the
                    // earlier one wins.
                    System.DateTime curCreateTime = System.Convert.ToDateTime(Singleton<FireteamManager>.Instance.m_currentMissions[closestVoucher].m_date);
                    System.DateTime possibleCloserTime = System.Convert.ToDateTime(Singleton<FireteamManager>.Instance.m_currentMissions[i].m_date);
                    if (possibleCloserTime < curCreateTime)
                    {
                        closestVoucher = i;
                    }
                }
            }
        }

        if(closestVoucher == -1)
        {
            // no mission is available to join
            return false;
        }

        int levelID = Singleton<FireteamManager>.Instance.m_currentMissions[closestVoucher].m_levelID;
        // For example, a skull number of 0 gives challenge 1, which is allowed without completion;
        // a skull number of 2 gives challenge 3, which needs the mission completed first.
        m_fireteamInviteChallengeNumber = Singleton<FireteamManager>.Instance.m_currentMissions[closestVoucher].m_skullNumber + 1; // should give us challenge number for style 

        Rules.Mission currentMission = RulesManager.Instance().GetByID<Rules.Mission>(levelID);
        string missionIdentifier = currentMission.name;
        desireNode = Singleton<CampaignManager>.Instance.GetNodeFromMission(currentMission);
        if (desireNode == null || Singleton<CampaignManager>.Instance.IsNodeAvailable(desireNode) == false)
        {
            return false;
        }

        if(m_fireteamInviteChallengeNumber > 1 && Singleton<CampaignManager>.Instance.campaignProgress.IsMissionComplete(missionIdentifier) == false)
        {
            return false;
        }

        // A creator in the friends list is named by username; any other creator gets a generic
        // friend label.
        if (Singleton<OnlineManager>.Instance.Friends.ContainsKey(Singleton<FireteamManager>.Instance.m_currentMissions[closestVoucher].m_creatorId))
        {
            CarnageOnlineUser friend = Singleton<OnlineManager>.Instance.Friends[Singleton<FireteamManager>.Instance.m_currentMissions[closestVoucher].m_creatorId] as CarnageOnlineUser;
            m_fireteamInviteNotificationFriendName.text = friend.username + TalviNia.LocManager.Instance.GetLocString("friend_help_id").ToString(); 
        }
        else
        {
            m_fireteamInviteNotificationFriendName.text =  TalviNia.LocManager.Instance.GetLocString("yourFriend_id") +  TalviNia.LocManager.Instance.GetLocString("friend_help_id").ToString();
        }

        return true;
    }

    /// <summary>
    /// Hides the invite and starts the coroutine that opens the invited mission.
    /// </summary>
    public void SelectDesireNode(GameObject buttonSender)
    {
        m_fireteamInviteNotificationPopup.SetActive(false);
        StartCoroutine(GenerateFireteamJoinPopupFromInvite());
    }

    /// <summary>
    /// Switches to the node's floor, waits one second to match the fade to black, then selects the
    /// mission and opens its challenge tab. The tab name is built as "challenge" plus the number,
    /// so 3 gives "challenge3".
    /// </summary>
    private IEnumerator GenerateFireteamJoinPopupFromInvite()
    {
        SwitchToMap(desireNode.map);
        yield return new WaitForSeconds(1f);

        Singleton<CampaignManager>.Instance.SelectMission(desireNode);
        //update challenge ui popup
        string challenge = "challenge" + m_fireteamInviteChallengeNumber.ToString();
        GameObject challengeObject = missionDetailsModuleScript.GetElement(challenge, true);
        missionDetailsModuleScript.SwitchToChallenge(challengeObject);

        // Lets a listener react as though the fireteam button had been clicked.
        if (fireteamFireteamButtonClickedDelegate != null)
        {
            fireteamFireteamButtonClickedDelegate();
        }
    }

    public void CloseFireteamHelpPopup(GameObject buttonSender)
    {
        m_fireteamInviteNotificationPopup.SetActive(false);
    }

    /// <summary>
    /// On resume the server wait flag is cleared, which also hides the loading bar in Update.
    /// </summary>
    public void OnApplicationPause(bool pauseStatus)
    {
        if (!pauseStatus)
        {
            Singleton<GameManager>.Instance.SavedData.waitingForServer = false;
        }
    }

    #region NOTOVERRIDE_TYPESTODELETE
    /// <summary>
    /// These base callbacks are empty overrides, so selecting these actions does nothing on this
    /// screen.
    /// </summary>
    public override void SelectLockedMission(CampaignManager.MissionDesc missionDesc)
    {
    }

    public override void SelectCollectMission(CampaignManager.MissionDesc missionDesc)
    {
    }

    public override void AdvanceToNextCampaign()
    {
    }

    public override void ReturnToPreviousCampaign()
    {
    }

    public override void ReturnToCampaign(GameObject go)
    {
    }

    public override void ReturnToMainMenu()
    {
    }

    public override void OpenInventory()
    {
    }

    public override void OpenShop()
    {
    }

    public override void GoToPvp()
    {
    }
    #endregion NOTOVERRIDE_TYPESTODELETE
}
