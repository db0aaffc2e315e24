/*
 * Runs the landing screen. Start only sets up audio and flags a missing connection; the real setup
 * runs once inside Update, on the first frame OnlineManager reports ONLINE. That setup checks the
 * client version, wires the social buttons, picks the art set, subscribes to login events and
 * starts the initial bundle downloads, while a coroutine shows their progress. Every frame, Update
 * also keeps a running frame-time average, starts a delayed animation and mirrors the server
 * blocker; 30 frames in, it refreshes the social buttons and, under the "Testing" quality level,
 * picks a real quality level. Pressing play goes through LocalLoginCallback to ReadyToLoad, which
 * loads either the campaign or the prepared tutorial level.
 */
using System;
using System.Collections;
using System.Linq;
using PelreTor;
using TalviNia;
using Rules;
using UnityEngine;
using Utilities;

public class LandingScreenContext : ScreenContext
{
	public GameObject NoConnectionPopup;

	public GameObject ServerBlocker;

	public GameObject PlayButton;

	public GameObject FacebookButton;

	public GameObject GooglePlayButton;

	public GameObject GameCenterButton;

	public GameObject FacebookEnabled;

	public GameObject GooglePlayEnabled;

	public GameObject GameCenterEnabled;

	public GameObject OptionsFacebookButton;

	public GameObject OptionsGooglePlayButton;

	public GameObject OptionsGameCenterButton;

	public GameObject OptionsFacebookEnabled;

	public GameObject OptionsGooglePlayEnabled;

	public GameObject OptionsGameCenterEnabled;

	public GameObject SkipTutorialButton;

	public GameObject VersionErrorMessage;

	public GameObject NotPurchasedMessage;

	public GameObject PrivacySettingMessage;

	public GameObject PaidVersionArtParent;

	public GameObject FreeVersionArtParent;

	public GameObject SocialPanel;

	public Transform m_playerPosition;

	public Animation LandingPageVFXAnimation;

	/// <summary>
	/// Seconds after the online setup before the animator's "LandingPage" bool is set.
	/// </summary>
	public float DelayTime = 10f;

	private bool DelayAnimStart;

	public GameObject loadingBlocker;

	public UILabel loadingLabel;

	public GameObject loadingBarArt;

	private AdvancedLoadingBar loadingBar;

	private bool testingPerformance;

	private float averageTime;

	private int numFramerateSamples;

	/// <summary>
	/// Guards the one-time setup in Update.
	/// </summary>
	private bool startProcess;

	/// <summary>
	/// Starts at float.MaxValue, so Time.time - StartTime stays negative and the delayed animation
	/// cannot fire before the setup stores the real start time.
	/// </summary>
	private float StartTime = 3.40282347E+38f;

	private string[] assets = new string[8] { "QXNzZW1ibHktQ1NoYXJwLWZpcnN0cGFzcy5kbGw=", "QXNzZW1ibHktQ1NoYXJwLmRsbA==", "QXNzZW1ibHktVW5pdHlTY3JpcHQtZmlyc3RwYXNzLmRsbA==", "QXNzZW1ibHktVW5pdHlTY3JpcHQuZGxs", "bXNjb3JsaWIuZGxs", "U3lzdGVtLmRsbA==", "VW5pdHlFbmdpbmUuZGxs", "VW5pdHlTY3JpcHQuTGFuZy5kbGw=" };

	/// <summary>
	/// A linear search by name; the level is changed only if it differs, and an unknown name leaves
	/// the settings unchanged.
	/// </summary>
	private void SetQualityByName(string name)
	{
		for (int i = 0; i < QualitySettings.names.Length; i++)
		{
			if (QualitySettings.names[i] == name)
			{
				if (QualitySettings.GetQualityLevel() != i)
				{
					QualitySettings.SetQualityLevel(i);
				}
				break;
			}
		}
	}

	private void SetupDefaultQualitySettings()
	{
		// averageTime is in seconds; for example, 0.04 s becomes 40 ms, which is over 35 ms and so
		// selects "Fastest".
		float num = averageTime * 1000f;
		string text = $"Average frame time is : {num:0.00} using quality setting: {QualitySettings.GetQualityLevel()} ";
		if (num > 35f)
		{
			SetQualityByName("Fastest");
		}
		else
		{
			SetQualityByName("Beautiful");
		}
		PlayerPrefs.Save();
	}

	public override void Start()
	{
		// The front end's sounds play offline too, so their controller is made before the online check.
		Singleton<Audio.AudioManager>.Instance.InstantiateAudioControllerPrefab("AudioController_FE", "Prefabs/");
		if (Singleton<GameManager>.Exists && Singleton<GameManager>.Instance.SavedData != null)
		{
			Singleton<GameManager>.Instance.SavedData.settingsData.UpdateAudioControllerVolume();
		}
		// The popup is shown only when the state isn't ONLINE at Start; nothing in this class
		// hides it again.
		if (Singleton<OnlineManager>.Instance.State != SocialWrapper.OnlineState.ONLINE)
		{
			NoConnectionPopup.SetActive(true);
		}
	}

	public static bool IsConnectedToInternet()
	{
		bool result = false;
		// This only reports that a network route exists, not that a server answers.
		if (Application.internetReachability != NetworkReachability.NotReachable)
		{
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Polls until DownloadsComplete. With no network, it shows the missing-updates text and the
	/// current progress, then waits 5 s; after a download error, it waits 5 s without touching the
	/// UI. Otherwise it updates the text and bar once per frame. The blocker is hidden once
	/// downloads finish.
	/// </summary>
	private IEnumerator CheckAssetBundleLoad()
	{
		loadingBar = loadingBlocker.GetComponent<AdvancedLoadingBar>();
		loadingLabel.text = LocManager.Instance.GetLocString("checkingForOnlineUpdates");
		// The bar art stays hidden until the first normal progress frame turns it on.
		loadingBarArt.SetActive(false);
		while (!Singleton<CarnageAssetBundleManager>.Instance.DownloadsComplete)
		{
			if (!IsConnectedToInternet())
			{
				loadingBlocker.SetActive(true);
				loadingLabel.text = LocManager.Instance.GetLocString("missingOnlineUpdates");
				loadingBar.fillAmount = Singleton<CarnageAssetBundleManager>.Instance.CurrentProgress;
				yield return new WaitForSeconds(5f);
				continue;
			}
			if (Singleton<CarnageAssetBundleManager>.Instance.Error != null)
			{
				yield return new WaitForSeconds(5f);
				continue;
			}
			int totalDownloads = Singleton<CarnageAssetBundleManager>.Instance.InitialBundles.Length;
			// This counts bundles finished plus the one in progress: with 5 initial bundles and 2
			// pending, the text reads 3 of 5.
			int currentIndex = totalDownloads - Singleton<CarnageAssetBundleManager>.Instance.PendingDownloads;
			loadingBlocker.SetActive(true);
			string locString = LocManager.Instance.GetLocString("downloadingOnlineUpdates");
			locString = locString.Replace("$NUM_CURRENT", currentIndex.ToString());
			locString = locString.Replace("$NUM_MAX", totalDownloads.ToString());
			loadingLabel.text = locString;
			loadingBar.fillAmount = Singleton<CarnageAssetBundleManager>.Instance.CurrentProgress;
			loadingBarArt.SetActive(true);
			yield return 0;
		}
		loadingBlocker.SetActive(false);
	}

	public static bool IsValidVersionDate()
	{
		bool result = true;
		return result;
	}

	private void CheckClientVersion()
	{
		// The built-in version is used unless the version file gives a value without the developer
		// marker.
		int num = (int)DataObjectVersions.MasterLocalClientVersion;
		string versionFromFile = PlatformInfo.GetVersionFromFile();
		if (!string.IsNullOrEmpty(versionFromFile) && !versionFromFile.Contains(PlatformInfo.DEVELOPER_BUILD))
		{
			num = (int)Convert.ToDouble(versionFromFile);
		}
		// The error message appears only when the server's required version is higher than the
		// local one.
		if ((int)Singleton<OnlineManager>.Instance.m_clientVersion > num)
		{
			Debug.LogError($"Version unsupported : need {Singleton<OnlineManager>.Instance.m_clientVersion} current {num}");
			VersionErrorMessage.SetActive(value: true);
		}
	}

	private void VerifyGamePurchased()
	{
		bool flag = !Application.genuineCheckAvailable || Application.genuine;
		flag = true;
		if (!flag)
		{
			UILabel[] componentsInChildren = NotPurchasedMessage.GetComponentsInChildren<UILabel>(includeInactive: true);
			foreach (UILabel uILabel in componentsInChildren)
			{
				if (uILabel.name == "description")
				{
					uILabel.text = LocManager.Instance.GetLocString("app_license_unknown_error_id");
				}
			}
			NotPurchasedMessage.SetActive(value: true);
		}
	}

	private IEnumerator PreloadGameAssets()
	{
		yield return true;
	}

	/// <summary>
	/// The setup block runs once, on the first frame the state is ONLINE; everything after it runs
	/// every frame, online or not.
	/// </summary>
	private void Update()
	{
		if (!startProcess && Singleton<OnlineManager>.Instance.State == SocialWrapper.OnlineState.ONLINE)
		{
			startProcess = true;
			if (SkipTutorialButton != null)
			{
				SkipTutorialButton.SetActive(value: false);
			}
			StartCoroutine(PreloadGameAssets());
			CheckClientVersion();
			VerifyGamePurchased();
			int qualityLevel = QualitySettings.GetQualityLevel();
			// The "Testing" quality level turns on the frame-time test, which replaces it with a
			// real level after 30 frames.
			if (QualitySettings.names[qualityLevel].Equals("Testing"))
			{
				testingPerformance = true;
			}
			Singleton<GameManager>.Instance.TransitionWipe.GetComponent<TransitionMonitor>().TransitionsEnabled = true;
			SocialPanel.SetActive(value: false);
			// Start overrides the base without calling it, so the base setup runs here, once, only
			// after going online.
			base.Start();
			// These subscriptions are removed in OnDestroy.
			Singleton<OnlineManager>.Instance.loginSucceededEvent += OnOnlineLoginSucceeded;
			Singleton<OnlineManager>.Instance.socialNetworkLogin += OnSocialNetworkLogin;
			StartTime = Time.time;
			LandingPageVFXAnimation.Play();
			m_playerPosition.gameObject.GetComponent<Animator>().SetBool("Landing", value: true);
			Singleton<OnlineManager>.Instance.logState();
			// Click handlers are attached only when the network labelled "f" or "o" is available;
			// the startProcess guard keeps them from being attached twice.
			if (Singleton<OnlineManager>.Instance.SelectSocialNetwork("f") != null && FacebookButton != null)
			{
				UIEventListener.Get(FacebookButton).onClick += FacebookLoginCallback;
			}
			if (Singleton<OnlineManager>.Instance.SelectSocialNetwork("f") != null && OptionsFacebookButton != null)
			{
				UIEventListener.Get(OptionsFacebookButton).onClick += FacebookLoginCallback;
			}
			// The GameCenter buttons are hidden and the GooglePlay buttons forced on;
			// UpdateArtState later hides the GooglePlay pair if network "o" is unavailable.
			GameCenterButton.SetActive(value: false);
			OptionsGameCenterButton.SetActive(value: false);
			GooglePlayButton.SetActive(value: true);
			OptionsGooglePlayButton.SetActive(value: true);
			if (Singleton<OnlineManager>.Instance.SelectSocialNetwork("o") != null && GooglePlayButton != null)
			{
				UIEventListener.Get(GooglePlayButton).onClick += GooglePlayButtonCallback;
			}
			if (Singleton<OnlineManager>.Instance.SelectSocialNetwork("o") != null && OptionsGooglePlayButton != null)
			{
				UIEventListener.Get(OptionsGooglePlayButton).onClick += GooglePlayButtonCallback;
			}
			if (base.m_rulesHandle != null)
			{
				base.m_rulesHandle.FireEvent("play_landing_screen_music", SingletonMonoBehaviour<AudioController>.Instance.gameObject);
			}
			numFramerateSamples = 0;
			averageTime = 0f;
			CarnageAnalytics.Screen(Localytics.Instance, "Splash");
			Singleton<GameManager>.Instance.SavedData.OnlineManagerInitialize();
			// The art parents are swapped only when both are assigned.
			if (PlatformHelpers.IsPremiumCarnage())
			{
				if (PaidVersionArtParent != null && FreeVersionArtParent != null)
				{
					PaidVersionArtParent.SetActive(value: true);
					FreeVersionArtParent.SetActive(value: false);
				}
			}
			else if (PaidVersionArtParent != null && FreeVersionArtParent != null)
			{
				PaidVersionArtParent.SetActive(value: false);
				FreeVersionArtParent.SetActive(value: true);
			}
			// The downloads are started before the coroutine that watches them.
			Singleton<CarnageAssetBundleManager>.Instance.DownloadInitialBundles();
			StartCoroutine(CheckAssetBundleLoad());
		}
		if (!DelayAnimStart && Time.time - StartTime > DelayTime)
		{
			m_playerPosition.gameObject.GetComponent<Animator>().SetBool("LandingPage", value: true);
			DelayAnimStart = true;
		}
		// Each new frame counts for half of the average: an average of 0.02 s and a frame of 0.04
		// s give 0.03 s. A value of zero means no sample yet, so the first frame time is taken as
		// it stands.
		if (averageTime != 0f)
		{
			averageTime = (Time.deltaTime + averageTime) * 0.5f;
		}
		else
		{
			averageTime = Time.deltaTime;
		}
		numFramerateSamples++;
		// This fires once per count, because the test is ==; the setup resets the counter, so it
		// also fires 30 frames after going online.
		if (numFramerateSamples == 30)
		{
			if (testingPerformance)
			{
				SetupDefaultQualitySettings();
			}
			UpdateArtState();
		}
		if (ServerBlocker != null)
		{
			// The blocker mirrors waitingForServer every frame.
			ServerBlocker.SetActive(Singleton<GameManager>.Instance.SavedData.waitingForServer);
		}
	}

	public void OnDestroy()
	{
		if (Singleton<OnlineManager>.Exists)
		{
			Singleton<OnlineManager>.Instance.loginSucceededEvent -= OnOnlineLoginSucceeded;
			Singleton<OnlineManager>.Instance.socialNetworkLogin -= OnSocialNetworkLogin;
		}
	}

	/// <summary>
	/// Returns whether the labelled network is available; the button and its status object are
	/// shown only if it is. Inside the status object, the "Connected" and "notConnected" children
	/// are exclusive, chosen by LOGGED_IN_WITH_ACCESS.
	/// </summary>
	private bool UpdateSocialHelper(string label, GameObject button, GameObject enabled)
	{
		bool result = false;
		SocialWrapper.ISocialNetwork socialNetwork = Singleton<OnlineManager>.Instance.SelectSocialNetwork(label);
		bool flag = socialNetwork != null;
		button.SetActive(flag);
		enabled.SetActive(flag);
		if (flag)
		{
			result = true;
			GameObject gameObject = enabled.transform.FindChild("Connected").gameObject;
			gameObject.SetActive(socialNetwork.Status == SocialWrapper.SocialNetworkStatus.LOGGED_IN_WITH_ACCESS);
			gameObject = enabled.transform.FindChild("notConnected").gameObject;
			gameObject.SetActive(!(socialNetwork.Status == SocialWrapper.SocialNetworkStatus.LOGGED_IN_WITH_ACCESS));
		}
		return result;
	}

	/// <summary>
	/// Called after 30 frames, after each login event and before loading, so the buttons always
	/// reflect the current login state.
	/// </summary>
	public void UpdateArtState()
	{
		bool flag = false;
		Singleton<OnlineManager>.Instance.logState();
		SocialPanel.SetActive(value: true);
		PlayButton.SetActive(value: true);
		flag |= UpdateSocialHelper("f", FacebookButton, FacebookEnabled);
		flag |= UpdateSocialHelper("f", OptionsFacebookButton, OptionsFacebookEnabled);
		GameCenterButton.SetActive(value: false);
		GameCenterEnabled.SetActive(value: false);
		OptionsGameCenterButton.SetActive(value: false);
		OptionsGameCenterEnabled.SetActive(value: false);
		flag |= UpdateSocialHelper("o", GooglePlayButton, GooglePlayEnabled);
		flag |= UpdateSocialHelper("o", OptionsGooglePlayButton, OptionsGooglePlayEnabled);
		CarnageOnlineUser carnageOnlineUser = CarnageOnlineManager.FRSInstance.User as CarnageOnlineUser;
		// The privacy message shows once; setting privacySetting to 0 keeps later refreshes from
		// showing it again.
		if (carnageOnlineUser.privacySetting == 1 && PrivacySettingMessage != null)
		{
			PrivacySettingMessage.SetActive(value: true);
			carnageOnlineUser.privacySetting = 0;
		}
	}

	/// <summary>
	/// Hides the play button and every social button pair; SocialPanel is left as it is.
	/// </summary>
	public void HideArt()
	{
		PlayButton.SetActive(value: false);
		FacebookButton.SetActive(value: false);
		FacebookEnabled.SetActive(value: false);
		OptionsFacebookButton.SetActive(value: false);
		OptionsFacebookEnabled.SetActive(value: false);
		GooglePlayButton.SetActive(value: false);
		GooglePlayEnabled.SetActive(value: false);
		OptionsGooglePlayButton.SetActive(value: false);
		OptionsGooglePlayEnabled.SetActive(value: false);
		GameCenterButton.SetActive(value: false);
		GameCenterEnabled.SetActive(value: false);
		OptionsGameCenterButton.SetActive(value: false);
		OptionsGameCenterEnabled.SetActive(value: false);
	}

	/// <summary>
	/// Both branches end in ReadyToLoad; without a server connection, OnlineManager is first
	/// switched to offline mode.
	/// </summary>
	public void LocalLoginCallback()
	{
		HideArt();
		if (Singleton<OnlineManager>.Instance.ServerConnected())
		{
			ReadyToLoad(null, 0);
		}
		else
		{
			Singleton<OnlineManager>.Instance.Offline();
			ReadyToLoad(null, 0);
		}
	}

	public void OptionsButtonCallback(GameObject go)
	{
	}

	public void FacebookLoginCallback(GameObject go)
	{
		CarnageOnlineManager.FRSInstance.ConnectToSocialNetwork("f");
	}

	public void GooglePlayButtonCallback(GameObject go)
	{
		CarnageOnlineManager.FRSInstance.ConnectToSocialNetwork("o");
	}

	/// <summary>
	/// Unlike the "f" and "o" buttons, this logs in through OnlineManager and only when "G" is not
	/// already connected.
	/// </summary>
	public void GameCenterButtonCallback(GameObject go)
	{
		if (!Singleton<OnlineManager>.Instance.SocialNetworkConnected("G"))
		{
			Singleton<OnlineManager>.Instance.Login("G");
		}
	}

	/// <summary>
	/// The parameters are unused. The debug skip marks the tutorial complete first, so the check
	/// below sends the player to the campaign.
	/// </summary>
	private void ReadyToLoad(object response, int error)
	{
		if (Singleton<GameManager>.Instance.Debug.skipTutorial)
		{
			Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.completedTutorial = true;
			Singleton<OnboardingManager>.Instance.CompleteOnboarding("StoreLockCharacterSelect");
		}
		UpdateArtState();
		if (Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.completedTutorial)
		{
			Singleton<GameManager>.Instance.TransitionScene("campaign_screen", play_intro: false);
			return;
		}
		StartTutorialLevel01();
		CarnageAnalytics.LevelStarted(Localytics.Instance, was_tutorial: true);
	}

	/// <summary>
	/// Only the art refresh takes effect here.
	/// </summary>
	private void OnOnlineLoginSucceeded(object response, int error)
	{
		Hashtable hashtable = new Hashtable();
		hashtable.Add("pi_name", "ConnectedToSocial");
		PopupManager.PopupInfo popupInfo = new PopupManager.PopupInfo(hashtable);
		UpdateArtState();
	}

	private void OnSocialNetworkLogin(string identifier, bool success)
	{
		UpdateArtState();
	}

	private void OpenOptions()
	{
		// The second argument is true, as in the other required rule lookups here.
		Rules.Popup byName = RulesManager.Instance().GetByName<Rules.Popup>("frontEndOptions", true);
		byName.Execute(null, null, null);
	}

	/// <summary>
	/// Prepares the tutorial run before the scene change: it sets the scene definition, overwrites
	/// or adds the "host" character, and equips gear from one roll of the tutorial object's
	/// creation loot.
	/// </summary>
	private void StartTutorialLevel01()
	{
		Singleton<GameManager>.Instance.SessionData.sceneDefinitionName = "tutorialLevel01";
		Scene byName = RulesManager.Instance().GetByName<Scene>("tutorialLevel01", true);
		if (Singleton<GameManager>.Instance.SessionData.characterData.ContainsKey("host"))
		{
			Singleton<GameManager>.Instance.SessionData.characterData["host"] = "marineTutorial";
		}
		else
		{
			Singleton<GameManager>.Instance.SessionData.characterData.Add("host", "marineTutorial");
		}
		System.Collections.Generic.List<string> lootNames;
		System.Collections.Generic.List<ComplexLootResult> complexLootResults;
		Rules.Object byName2 = RulesManager.Instance().GetByName<Rules.Object>("marineTutorial", true);
		WargearManager component = Singleton<GameManager>.Instance.SessionData.InventoryPlayerObject.GetComponent<WargearManager>();
		System.Collections.Generic.List<string> wargear = byName2.lootOnCreation.Execute(1, byName2, out lootNames, out complexLootResults, null, 0);
		System.Collections.Generic.List<int> list = new System.Collections.Generic.List<int>();
		// Builds one value of 99 per rolled item, so both lists passed to EquipWargear have the
		// same length.
		for (int i = 0; i < wargear.Count; i++)
		{
			list.Add(99);
		}
		component.EquipWargear(wargear, list);
		System.Collections.Generic.Dictionary<string, string> details = new System.Collections.Generic.Dictionary<string, string>
		{
			{
				"NewImageName",
				byName.image
			},
			{
				"ChallengeName",
				string.Empty
			},
			{
				"LocNameId",
				byName.locName.id
			},
			{
				"LocHintId",
				byName.locDescription.id
			}
		};
		// The loading-screen details and flag are set before TransitionScene, so the wipe shows
		// the tutorial's image, name and hint.
		TransitionScreen.SetLoadingScreenDetails(details);
		Singleton<GameManager>.Instance.TransitionWipe.GetComponent<TransitionMonitor>().shouldShowLoadingScreen = true;
		Singleton<GameManager>.Instance.TransitionScene("1. prototype_level", play_intro: false);
	}

	public void OnApplicationPause(bool pauseStatus)
	{
		// On resume, clearing waitingForServer lets Update hide ServerBlocker on the next frame.
		if (!pauseStatus)
		{
			Singleton<GameManager>.Instance.SavedData.waitingForServer = false;
		}
	}

	public void SkipTutorialButtonClicked()
	{
		// The completion is saved before LocalLoginCallback, so ReadyToLoad goes straight to the
		// campaign.
		Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.completedTutorial = true;
		Singleton<GameManager>.Instance.SavedData.SavePlayerData();
		LocalLoginCallback();
	}
}
