/*
 * Drives the in-game HUD of the gameplay scene. At Start it picks which control button groups show
 * from the control scheme, screen size and level type, applies the saved hide-controls setting and
 * chooses a currency bar. Each frame it slides the currency bar in when currency changes and out
 * after a short idle. It also dims the on-screen controls after a spell of use, restores them
 * after a spell without input, and hides them when a controller is connected. Pause, restart, quit
 * and in-game purchases go through the shared managers and cost functions.
 */
using UnityEngine;
using System.Collections.Generic;
using PelreTor;
using Rules;

public class GameplayScreenContext : ScreenContext 
{ 
	/// <summary>
	/// Set in Awake, so Instance returns whichever instance woke last.
	/// </summary>
	private static GameplayScreenContext _instance = null;
	public static GameplayScreenContext Instance { get { return _instance; } }	
	
	[RuleDefinitionAttribute(TypeFilter = typeof(CameraPolicy))]
	public string PauseCameraPolicy;
	/// <summary>
	/// Loaded by name from the rules in Start only when PauseCameraPolicy is non-empty; otherwise
	/// it stays null.
	/// </summary>
	private Rules.CameraPolicy m_pauseCameraPolicy;
    public UILabel PlayerLevelLabel;

	/// <summary>
	/// Combat data of the main player, read in Start; Update reads its level and the purchase code
	/// reads and refills its secondary resource.
	/// </summary>
	private CombatData cd;
	/// <summary>
	/// Global tuning data fetched once in Start; it supplies the secondary resource cap and its
	/// base cost.
	/// </summary>
	private Rules.GameTuningData gtd;
	
	/// <summary>
	/// Alpha the fading controls return to after a spell without input; m_FadeOutAlphaValue is the
	/// dimmer alpha they tween to after a spell of use.
	/// </summary>
	public float m_FadeInAlphaValue = 0.8f;
	public float m_FadeOutAlphaValue = 0.4f;
	
    public GameObject[] SmallScreenButtons;
	public GameObject[] LargeScreenButtons;
	public GameObject[] ChaseSmallScreenButtons;
	public GameObject[] ChaseLargeScreenButtons;
	public GameObject[] Prototype1LargeScreenButtons;
	public GameObject[] Prototype1SmallScreenButtons;
	public GameObject[] Prototype2LargeScreenButtons;
	public GameObject[] Prototype2SmallScreenButtons;
    public ButtonSpriteController HideControlsButton;

	public UISprite[] SmallControlButtons;
	public UISprite[] LargeControlButtons;
	public UISprite[] SmallFadeButtons;
	public UISprite[] LargeFadeButtons;

	public GameObject SmallScreenCurrencyBar;
	public GameObject LargeScreenCurrencyBar;

	public GameObject ChaseSmallScreenCurrencyBar;
	public GameObject ChaseLargeScreenCurrencyBar;
	
	private GameObject CurrencyBar;
	private int currentPremiumCurrency;
	private int currentSoftCurrency;
	private TweenPosition[] currencyBarTweens;

	private bool b_IsTabletScreen;
	/// <summary>
	/// Asks the next frame to start the slide-out tweens; b_CurrencyBarOff then marks the bar as
	/// hidden and waiting for a currency change.
	/// </summary>
	private bool b_HideCurrencyBar;
	private bool b_CurrencyBarOff;
	private readonly float HideCurrencyBarAfterThisTime = 2f;
	private float m_CurrencyBarTime;

	private bool b_ControlsFaded;
	/// <summary>
	/// Asks the next frame to dim the controls; b_ControlsFaded marks them dimmed so the dim timer
	/// stops counting.
	/// </summary>
	private bool b_FadeControls;
	private readonly float NoKeyPressedTime = 5f;
	private readonly float FadeControlsAfterThisTime = 5f;
	private readonly float DurationToFadeOutControls = 5f;
	private readonly float DurationToFadeInControls = 5f;
	private float m_ControlsTime;

    private GameplayInputHandler m_gih;
    /// <summary>
    /// Seconds without a key press, counted only while the pause screen is down.
    /// </summary>
    private float m_NoKeyPressedTime;

	// big screen version of the health bar
	public MegaBossHealthBar BigHealthBar;

	void Awake()
	{
		_instance = this;
	}

    void Start()
	{	
		if (!string.IsNullOrEmpty(PauseCameraPolicy))
			m_pauseCameraPolicy = RulesManager.Instance().GetByName<CameraPolicy>(PauseCameraPolicy, true);
			
		cd = Singleton<LevelManager>.Instance.MainPlayer.GetComponent<CombatData>();
        if (cd != null)
        {
            m_gih = cd.gameObject.GetComponent<GameplayInputHandler>();
        }
		gtd = RulesManager.Instance().GetByName<GameTuningData>("GlobalTuningData", true);
		
		//screen size setup
		b_IsTabletScreen = Utilities.PlatformHelpers.IsTabletScreenDevice();

		for (int i=0; i<Prototype1LargeScreenButtons.Length; i++)
		{
			// Each group is active only for its own mix of control scheme, screen size and level
			// type; for example on a tablet with neither prototype scheme in a chase level, only
			// ChaseLargeScreenButtons ends up active.
			Prototype1LargeScreenButtons[i].SetActive(Singleton<GameManager>.Instance.SessionData.UsePrototype1Controls && b_IsTabletScreen);
		}
		for (int i=0; i<Prototype1SmallScreenButtons.Length; i++)
		{
			Prototype1SmallScreenButtons[i].SetActive(Singleton<GameManager>.Instance.SessionData.UsePrototype1Controls && !b_IsTabletScreen);
		}
		for (int i=0; i<Prototype2LargeScreenButtons.Length; i++)
		{
			Prototype2LargeScreenButtons[i].SetActive(Singleton<GameManager>.Instance.SessionData.UsePrototype2Controls && b_IsTabletScreen);
		}
		for (int i=0; i<Prototype2SmallScreenButtons.Length; i++)
		{
			Prototype2SmallScreenButtons[i].SetActive(Singleton<GameManager>.Instance.SessionData.UsePrototype2Controls && !b_IsTabletScreen);

		}
		
		for (int i=0; i<SmallScreenButtons.Length; i++)
		{
			// The four standard groups need both prototype schemes off, then split on tablet
			// versus small screen and chase versus normal level.
			SmallScreenButtons[i].SetActive(
				!Singleton<GameManager>.Instance.SessionData.UsePrototype1Controls && 
				!Singleton<GameManager>.Instance.SessionData.UsePrototype2Controls && 
				!b_IsTabletScreen && !Singleton<LevelManager>.Instance.IsChaseLevel);
		}
		for (int i=0; i<LargeScreenButtons.Length; i++)
		{
			LargeScreenButtons[i].SetActive(
				!Singleton<GameManager>.Instance.SessionData.UsePrototype1Controls && 
				!Singleton<GameManager>.Instance.SessionData.UsePrototype2Controls && 
				b_IsTabletScreen && !Singleton<LevelManager>.Instance.IsChaseLevel);
		}
		for (int i=0; i<ChaseSmallScreenButtons.Length; i++)
		{
			ChaseSmallScreenButtons[i].SetActive(
				!Singleton<GameManager>.Instance.SessionData.UsePrototype1Controls && 
				!Singleton<GameManager>.Instance.SessionData.UsePrototype2Controls && 
				!b_IsTabletScreen && Singleton<LevelManager>.Instance.IsChaseLevel);
		}
		for (int i=0; i<ChaseLargeScreenButtons.Length; i++)
		{
			ChaseLargeScreenButtons[i].SetActive(
				!Singleton<GameManager>.Instance.SessionData.UsePrototype1Controls && 
				!Singleton<GameManager>.Instance.SessionData.UsePrototype2Controls && 
				b_IsTabletScreen && Singleton<LevelManager>.Instance.IsChaseLevel);
		}

		//hard coding for tutorial so they don't disappear
		if(Singleton<LevelManager>.Exists && Singleton<LevelManager>.Instance.IsTutorialLevel)
		{
			for (int i=0; i<SmallFadeButtons.Length; i++)
			{
				SmallFadeButtons[i].color = new Color(SmallFadeButtons[i].color.r, SmallFadeButtons[i].color.g, SmallFadeButtons[i].color.b, 255);
			}
			for (int i=0; i<LargeFadeButtons.Length; i++)
			{
				LargeFadeButtons[i].color = new Color(LargeFadeButtons[i].color.r, LargeFadeButtons[i].color.g, LargeFadeButtons[i].color.b, 255);
			}
		}
        // m_gih is null when the player has no CombatData, so it is checked before the call.
        if (m_gih != null && m_gih.IsControllerConnected())
        {
            // A connected controller forces the hide setting on in memory only; unlike
            // ToggleHideControls, nothing is saved here.
            Singleton<GameManager>.Instance.SavedData.settingsData.hideControls = true;
        }

		//hide controls
		if (Singleton<GameManager>.Instance.SavedData.settingsData.hideControls)
		{
            HideControlsButton.SetButtonSpriteState(ButtonSpriteState.ON);

			// Both small and large sprites are switched off here whatever the screen size, while
			// ToggleHideControls only touches the set for the current screen.
			for (int i=0; i<SmallControlButtons.Length; i++)
			{
				SmallControlButtons[i].enabled = !Singleton<GameManager>.Instance.SavedData.settingsData.hideControls;
			}
			for (int i=0; i<LargeControlButtons.Length; i++)
			{
				LargeControlButtons[i].enabled = !Singleton<GameManager>.Instance.SavedData.settingsData.hideControls;
			}
		}
		
		//show proper currency bar
		if(b_IsTabletScreen)
		{	
			CurrencyBar = LargeScreenCurrencyBar;
			// A chase level swaps in its own bar for the same screen size.
			if (Singleton<LevelManager>.Instance.IsChaseLevel)
			 	CurrencyBar = ChaseLargeScreenCurrencyBar;
			// Outside tutorials the fade buttons start at the fade-in alpha; tutorial buttons keep
			// the fixed alpha set above.
			if (Singleton<LevelManager>.Exists && !Singleton<LevelManager>.Instance.IsTutorialLevel)
			{
				for (int i=0; i<LargeFadeButtons.Length; i++)
				{
					LargeFadeButtons[i].color = new Color(LargeFadeButtons[i].color.r, LargeFadeButtons[i].color.g, LargeFadeButtons[i].color.b, m_FadeInAlphaValue);
				}
			}
		}
		else
		{	
			CurrencyBar = SmallScreenCurrencyBar;
			if (Singleton<LevelManager>.Instance.IsChaseLevel)
				CurrencyBar = ChaseSmallScreenCurrencyBar;
			if (Singleton<LevelManager>.Exists && !Singleton<LevelManager>.Instance.IsTutorialLevel)
			{
				for (int i=0; i<SmallFadeButtons.Length; i++)
				{
					SmallFadeButtons[i].color = new Color(SmallFadeButtons[i].color.r, SmallFadeButtons[i].color.g, SmallFadeButtons[i].color.b, m_FadeInAlphaValue);
				}
			}
		}

		// One of the branches above always assigns CurrencyBar, so it can be turned on and its
		// tweens collected here.
		CurrencyBar.SetActive(true);

		//setup currency
		currentPremiumCurrency = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.premiumCurrency;
		currentSoftCurrency = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.loot; 
		// The slide-in and slide-out tweens both live on the bar; Update tells them apart by their
		// method, BounceIn or EaseOut.
		currencyBarTweens = CurrencyBar.GetComponents<TweenPosition>();

		base.Start();
		CarnageAnalytics.Screen(Localytics.Instance, "Gameplay");
	}
	
	void Update()
	{
		if (PlayerLevelLabel != null)
		{
		    // Shows the combat level shifted by one minus six; an m_level of 6 shows as 1.
		    PlayerLevelLabel.text = (cd.m_level + 1 - 6).ToString();
		}

		//currency
		if (b_CurrencyBarOff) //we need to wait until we show currencybar changes
		{
			// While the bar is hidden, any change in premium or soft currency brings it back: the
			// slide-in tweens restart, the timer clears and the labels get the new totals.
			if(Singleton<GameManager>.Exists && Singleton<GameManager>.Instance.SavedData != null && Singleton<GameManager>.Instance.SavedData.PersistentPlayerData != null
					&& (currentPremiumCurrency != Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.premiumCurrency || currentSoftCurrency != Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.loot))
			{
				currentPremiumCurrency = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.premiumCurrency;
				currentSoftCurrency = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.loot;
	
				for (int i=0; i<currencyBarTweens.Length; i++)
				{
					if (currencyBarTweens[i].method == UITweener.Method.BounceIn)
					{
						currencyBarTweens[i].ResetToBeginning();
						currencyBarTweens[i].enabled = true;
					}
				}
				b_HideCurrencyBar = false;
				b_CurrencyBarOff = false;
				m_CurrencyBarTime = 0;

				if (CurrencyBar != null)
				{
					PlayerBarModule module = CurrencyBar.GetComponentInChildren<PlayerBarModule>();
					if(module != null)
					{
						//update currency texts
						module.SetPremiumCount(currentPremiumCurrency);
						module.SetCurrencyCount(currentSoftCurrency);
					}		
				}
			}
		}
		else
		{
			// Hiding takes one frame: the slide-out tweens start and the bar is marked off, so
			// later frames wait for a currency change.
			if (b_HideCurrencyBar && CurrencyBar != null)
			{
				for (int i=0; i<currencyBarTweens.Length; i++)
				{
					if (currencyBarTweens[i].method == UITweener.Method.EaseOut)
					{
						currencyBarTweens[i].ResetToBeginning();
						currencyBarTweens[i].enabled = true;
					}
				}
				b_CurrencyBarOff = true;
				b_HideCurrencyBar = false;
			}
			else
			{
				// The idle timer runs only while the pause screen is down; past 2 seconds the bar
				// is asked to hide.
				if(!Singleton<SceneController>.Exists || !Singleton<SceneController>.Instance.PauseScreenUp)
					m_CurrencyBarTime+= Time.deltaTime;
				if (m_CurrencyBarTime > HideCurrencyBarAfterThisTime)
				{
					//hide the bar
					b_HideCurrencyBar = true;
					m_CurrencyBarTime = 0;
				}
			}

			//set currency over and over again so that if they aren't done collecting it's good
			if(Singleton<GameManager>.Exists && Singleton<GameManager>.Instance.SavedData != null && Singleton<GameManager>.Instance.SavedData.PersistentPlayerData != null)
			{
				// While the bar is shown, a change in either total restarts the timer, so the bar
				// stays up until 2 seconds after the last change.
				if (currentPremiumCurrency != Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.premiumCurrency)
				{
					currentPremiumCurrency = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.premiumCurrency;
					//restart timer
					m_CurrencyBarTime = 0;
				}
				if (currentSoftCurrency != Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.loot)
				{
					currentSoftCurrency = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.loot;
					//restart timer
					m_CurrencyBarTime = 0;
				}
			}
		}

		//hud alpha
		if(Singleton<GameManager>.Exists && Singleton<GameManager>.Instance.SavedData != null && Singleton<GameManager>.Instance.SavedData.PersistentPlayerData != null
				&& !Singleton<GameManager>.Instance.SavedData.settingsData.hideControls && Singleton<LevelManager>.Exists && !Singleton<LevelManager>.Instance.IsTutorialLevel)
		{

			if (m_gih != null && !m_gih.IsKeyPressed()) //if a key or special button is not pressed, we're counting
			{
				if(!Singleton<SceneController>.Exists || !Singleton<SceneController>.Instance.PauseScreenUp)
					m_NoKeyPressedTime += Time.deltaTime;
				// Trace: while keys are pressed, m_NoKeyPressedTime stays 0 and m_ControlsTime
				// reaches 5 s, so the controls dim to the 0.4 alpha. Once input stops,
				// m_ControlsTime is zeroed each frame after 2.5 s idle, and after 5 s idle the
				// controls tween back to the 0.8 alpha and all timers reset.
				if (m_NoKeyPressedTime > NoKeyPressedTime) //reset to full visibility
				{
					if(b_IsTabletScreen)
					{
						for (int i=0; i<LargeFadeButtons.Length; i++)
						{
							TweenColor.Begin(LargeFadeButtons[i].gameObject, DurationToFadeOutControls, 
								new Color(LargeFadeButtons[i].color.r, LargeFadeButtons[i].color.g, LargeFadeButtons[i].color.b, m_FadeInAlphaValue));
						}
					}
					else
					{
						for (int i=0; i<SmallFadeButtons.Length; i++)
						{
							TweenColor.Begin(SmallFadeButtons[i].gameObject, DurationToFadeOutControls, 
								new Color(SmallFadeButtons[i].color.r, SmallFadeButtons[i].color.g, SmallFadeButtons[i].color.b, m_FadeInAlphaValue));
						}
					}
					b_ControlsFaded = false;
					m_NoKeyPressedTime = 0;
					m_ControlsTime = 0;
				}
				// Past half the idle limit the dim timer is held at zero, so no new dimming starts
				// while the player is idle.
				if (m_NoKeyPressedTime > NoKeyPressedTime/2) //reset to full visibility
				{
					m_ControlsTime = 0;
				}
			}
			else //key or button is pressed
			{
				m_NoKeyPressedTime = 0;
			}

			//Fade controls into view
			if (b_FadeControls)
			{
				// Runs for one frame: the tweens head to the dim alpha over 5 seconds, and
				// b_ControlsFaded stops the counter until an idle spell clears it.
				if(b_IsTabletScreen)
				{
					for (int i=0; i<LargeFadeButtons.Length; i++)
					{
						TweenColor.Begin(LargeFadeButtons[i].gameObject, DurationToFadeInControls, 
							new Color(LargeFadeButtons[i].color.r, LargeFadeButtons[i].color.g, LargeFadeButtons[i].color.b, m_FadeOutAlphaValue));
					}
				}
				else
				{
					for (int i=0; i<SmallFadeButtons.Length; i++)
					{
						TweenColor.Begin(SmallFadeButtons[i].gameObject, DurationToFadeInControls, 
							new Color(SmallFadeButtons[i].color.r, SmallFadeButtons[i].color.g, SmallFadeButtons[i].color.b, m_FadeOutAlphaValue));
					}
				}
				b_FadeControls = false;
				b_ControlsFaded = true;
			}
			else if (!b_ControlsFaded)//count
			{
				if(!Singleton<SceneController>.Exists || !Singleton<SceneController>.Instance.PauseScreenUp)
					m_ControlsTime += Time.deltaTime;
				if (m_ControlsTime > FadeControlsAfterThisTime)
				{
					b_FadeControls = true;
					m_ControlsTime = 0;
				}
			}
		}
        // ToggleHideControls flips the saved setting to true, so this condition is false on later
        // frames until the setting is turned off again; the button is set to ON to match.
        if (m_gih != null && m_gih.IsControllerConnected() && !Singleton<GameManager>.Instance.SavedData.settingsData.hideControls)
        {
            ToggleHideControls();
            HideControlsButton.SetButtonSpriteState(ButtonSpriteState.ON);
        }
        
	}

	/// <summary>
	/// Besides pausing, shows the quit button only when SkipCampaignMapNum is negative and the
	/// tutorial is done, and the hide-controls button only after the tutorial.
	/// </summary>
	public void PauseGame()
	{
		if (Singleton<SceneController>.Exists)
		{
			Singleton<SceneController>.Instance.PauseGame(null);
		}

        if (QuitButton != null)
        {
			QuitButton.gameObject.SetActive(Singleton<GameManager>.Instance.SessionData.SkipCampaignMapNum < 0 && Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.completedTutorial);
        }

        if (HideControlsButton != null)
        {
			HideControlsButton.gameObject.SetActive(Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.completedTutorial);
        }
	}
	
	//settings
	public void ToggleHideControls()
	{
		//read in settingsData
		bool hideControls = Singleton<GameManager>.Instance.SavedData.settingsData.ToggleHideControls();
		// The settings object flips the value and returns the new one, which is saved at once;
		// only the control sprites for the current screen size are updated.
		Singleton<GameManager>.Instance.SavedData.SaveSettingsData();

		if(b_IsTabletScreen)
		{
			for (int i=0; i<LargeControlButtons.Length; i++)
			{
				LargeControlButtons[i].enabled = !hideControls;
			}
		}
		else
		{
			for (int i=0; i<SmallControlButtons.Length; i++)
			{
				SmallControlButtons[i].enabled = !hideControls;
			}
		}
	}
	
	//buttons
	public UIButton QuitButton; // made public so we can hide it during mission based levels
	
	/// <summary>
	/// The pause call and music pause run only while the pause screen is up. Analytics failures are
	/// swallowed so the restart still goes ahead, and the gameplay scene is then loaded again.
	/// </summary>
	void RestartLevel()
	{
		if (Singleton<SceneController>.Exists && Singleton<SceneController>.Instance.PauseScreenUp)
		{
			Singleton<SceneController>.Instance.PauseGame(null);
			Singleton<Audio.AudioManager>.Instance.PauseMusic();
		}

		bool isTutorial = Singleton<LevelManager>.Instance.IsTutorialLevel;

		//Analytics
		try
		{
			if (isTutorial)
			{
				CarnageAnalytics.TutorialLevelRestart(Localytics.Instance);
			}
			else
			{
				CarnageAnalytics.LevelRestart(Localytics.Instance);
			}
		}
		catch(System.Exception)
		{
		}
		
		Singleton<GameManager>.Instance.TransitionScene("1. prototype_level", false);
		CarnageAnalytics.LevelStarted(Localytics.Instance, isTutorial);

	}
	
	void QuitLevel()
	{
		if (Singleton<SceneController>.Exists && Singleton<SceneController>.Instance.PauseScreenUp)
		{
			Singleton<SceneController>.Instance.PauseGame(null);
		}

		//Run the analytics before doing anything else so we have all the info we need
		try
		{
			CarnageAnalytics.LevelQuit(Localytics.Instance);
		}
		catch (System.Exception)
		{
		}

		//Run the onboarding event
		Singleton<OnboardingManager>.Instance.RunLevelQuitEvent();
		// The results flag below is read only after LevelManager.QuitLevel returns, so it sees
		// whatever quitting recorded.
		Singleton<LevelManager>.Instance.QuitLevel();

		//We have recieved the level results, we should move to the results screen
		if (Singleton<GameManager>.Instance.SessionData.levelResultsData.isLevelCompleted)
		{
			Singleton<GameManager>.Instance.TransitionScene("level_results_screen", false);
		}
		else
		{
			// An unfinished level carries no loot rewards to the inventory screen.
			Singleton<GameManager>.Instance.SessionData.levelResultsData.levelLootRewards.Clear();
			Singleton<GameManager>.Instance.TransitionScene("inventory_screen", false);
		}
	}

	/// <summary>
	/// Does nothing when no big health bar is assigned.
	/// </summary>
	public void ActivateBigHealthBar(GameObject target)
	{
		if (BigHealthBar != null)
		{
			BigHealthBar.SetBossHealthBarTarget(target);
		}
	}

    /// <summary>
    /// With completeIfPossible false this is a pure affordability check; costs are applied only
    /// when the check passes and the flag is true. The fail reasons are not passed back.
    /// </summary>
    public bool AttemptInGamePurchase(KeyValueData kvd, bool completeIfPossible)
    {
        var failReasons = new List<GameLogicFunctions.CostFailType>();

        if (GameLogicFunctions.CostCheck(kvd, out failReasons))
        {
            if (completeIfPossible)
            {
                GameLogicFunctions.ApplyCosts(kvd);
            }
            return true;
        }
        return false;
    }
	
	private void PurchaseSecondaryResource()
	{
		//clamp stuff for sanity
		if (cd.secondaryResourceRemaining < 0)
		{
			 cd.secondaryResourceRemaining = 0;
		}
		else if (cd.secondaryResourceRemaining > gtd.secondaryResourceMax)
		{
			 cd.secondaryResourceRemaining = gtd.secondaryResourceMax;
		}
		
		// Only a resource below the cap can be bought, and a successful purchase refills it to the
		// cap in one step.
		if (cd.secondaryResourceRemaining < gtd.secondaryResourceMax)
		{
			int value = gtd.gameplayData.secondaryResourceCost;
			int currentLevel = 0;
            
			if (Singleton<LevelManager>.Exists)
			{
				currentLevel = Singleton<LevelManager>.Instance.MainPlayer.GetComponent<CombatData>().m_level;
			}
			// The cost grows with the player's level as base × (level + 1), so a base of 10 at
			// level 3 costs 40; with no LevelManager the level is 0 and the base cost applies.
			value += value * currentLevel;
			var purchaseData = new KeyValueData("cost", "type");
			GameLogicFunctions.AppendCurrencyToKeyValueData(ref purchaseData, value);
			
			if(AttemptInGamePurchase(purchaseData, true))			
			{
				cd.secondaryResourceRemaining = gtd.secondaryResourceMax;
			}
		}
	}
}
