/*
 * Tracks onboarding rule objects and routes named game events to them. It also holds the
 * persistent lists of completed onboarding, one-time events and unlocked and viewed codex entries,
 * plus in-memory UI sparkle and lock state. Initialize must run first: it builds one
 * OnboardingInstance per rules object tagged onboarding, indexes them by each event name their
 * rules handle, loads the save file into fresh save data, and marks saved completions.
 * RunRuleEventOnChallenges forwards an event to every instance indexed under its name, and
 * completed instances ignore it. Save data is written before scene transitions, on quit and on
 * pause. Lock and unlock changes notify their delegates at end of frame.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using TalviNia;
using Rules;
using Utilities;


/// <summary>
/// Wraps one onboarding rules object in its own RulesMixin so its rules receive events separately;
/// Completed stops further events.
/// </summary>
public class OnboardingInstance
{
	public Rules.Object OnboardingDefinition;
	public RulesMixin rm;
	public bool Completed;

	public OnboardingInstance(Rules.Object objDefinition)
	{
		OnboardingDefinition = objDefinition;
		// The mixin starts with an empty modifier dictionary and holds only this one definition.
		rm = new RulesMixin(new Dictionary<ModifierType, float>());
		rm.ObjectDefinitions.Add(objDefinition);
		Completed = false;
	}

	public void ApplyRulesEvent(string eventName)
	{
		if (!Completed)
		{
			// This instance is passed as both the source and the target of the event.
			rm.OnEvent(eventName, this, this);
		}
	}
}

public class OnboardingManager : Singleton<OnboardingManager>, ISparkleManager
{
	private List<OnboardingInstance> _onboardingInstances;
	/// <summary>
	/// Maps an event name to every instance whose rules list that event; one instance appears under
	/// each of its event names.
	/// </summary>
	private Dictionary<string, List<OnboardingInstance>> _onboardingInstanceDictionary;

	// Sparkle stuff
	private List<string> _sparkleUI = new List<string>();
	private List<string> _lockedUI = new List<string>();

	/// <summary>
	/// Holds one sparkle delegate per UI element name; registering the same name again replaces the
	/// earlier delegate.
	/// </summary>
	private Dictionary<string, UISparkle.OnUISparkleDelegate> onUISparkleDelegate = new Dictionary<string, UISparkle.OnUISparkleDelegate>();
	/// <summary>
	/// These start as empty lambdas, so invoking them is valid even with no subscribers.
	/// </summary>
	private OnUIUnlockedDelegate onUIUnlockedDelegate = () => { };
	private OnUIUnlockedDelegate onUILockDelegate = () => { };

	// Save Data
	public OnboardingPersistentData _onboardingSaveData;

	public List<string> CompletedOnboardingNames
	{
		get { return _onboardingSaveData.CompletedOnboarding; }
	}

	public List<string> oneTimeEvents
	{
		get { return _onboardingSaveData._oneTimeEvents; }
	}

	public List<string> UnlockedCodex
	{
	    get { return _onboardingSaveData._unlockedCodex; }
	}

    public HashSet<string> ViewedCodex
    {
        get { return _onboardingSaveData._viewedCodex; }
    }

	public List<string> SparkleUIElements { get { return _sparkleUI; } }
	public List<string> LockedUIElements { get { return _lockedUI; } }

	private void InitOnboardingData()
	{
		_onboardingInstances = new List<OnboardingInstance>();
		_onboardingInstanceDictionary = new Dictionary<string, List<OnboardingInstance>>();
		
		Rules.Object[] objects = RulesHelper.GetRulesObjectWithTag ("onboarding");

		foreach (Rules.Object obj in objects)
		{
			OnboardingInstance oi = new OnboardingInstance(obj);
			
			_onboardingInstances.Add (oi);

			
			// Only event names the object has rules for are indexed, so instances with no rules
			// for an event are never sent it.
			foreach (string key in obj.ruleList.rulesByEventName.Keys)
			{
				if (!_onboardingInstanceDictionary.ContainsKey(key))
				{
					_onboardingInstanceDictionary.Add(key, new List<OnboardingInstance>());
				}
				_onboardingInstanceDictionary[key].Add(oi);
			}
		}

		// Save data is replaced with empty lists here; Load then fills them, and
		// ResetPersistentData relies on this to clear progress.
		_onboardingSaveData = new OnboardingPersistentData();
	}

	public void Initialize()
	{
		// Registers this manager under the interface's type name.
		GameManager.Instance.RegisterInterface(typeof(ISparkleManager).Name, this);
		
		InitOnboardingData();
		Load ();
		// Must follow Load so that the completion flags match the loaded names.
		ProcessCompletedOnboarding();
		GameManager.Instance.OnPreTransitionScene += transitionSceneEvent_OnPreTransitionScene;
		GameManager.Instance.OnPostTransitionScene += transitionSceneEvent_OnPostTransitionScene;
		GameManager.Instance.ClearSavedData += clearSavedData;

		StringVariableDecoder.RegisterVariableDelegate ("SPARKLE", SparkleDelegate);
		StringVariableDecoder.RegisterVariableDelegate ("UNSPARKLE", UnsparkleDelegate);

	}
	
	private void ProcessCompletedOnboarding()
	{
		foreach (OnboardingInstance oi in _onboardingInstances)
		{
		    if (_onboardingSaveData.CompletedOnboarding.Contains (oi.OnboardingDefinition.name))
		    {
		        oi.Completed = true;
		    }
		}
	}
	
	public void CompleteOnboarding(string onboardingName)
	{
		// Names already recorded are ignored, so the event and the analytics call fire only once
		// per name until it is reset.
		if (!_onboardingSaveData.CompletedOnboarding.Contains(onboardingName))
		{
			foreach (OnboardingInstance oi in _onboardingInstances)
			{
				// A name that matches no instance is not recorded as completed.
				if(onboardingName.Equals(oi.OnboardingDefinition.name))
				{
					oi.Completed = true;
					_onboardingSaveData.CompletedOnboarding.Add (onboardingName);

					// Lets other onboarding rules react to a completion; the instance that just
					// completed ignores it because its flag is already set.
					RunRuleEventOnChallenges("onboardingCompleted");
					
					CarnageAnalytics.TutorialPrompt(PelreTor.Localytics.Instance, onboardingName);
				}
			}
		}
	}
	
	public void ResetOnboarding(string onboardingName)
	{
		// Clears both the saved completion and the in-memory flag, so the instance receives events
		// again.
		if (_onboardingSaveData.CompletedOnboarding.Contains(onboardingName))
		{
			_onboardingSaveData.CompletedOnboarding.Remove(onboardingName);
		}
		foreach (OnboardingInstance oi in _onboardingInstances)
		{
			if(onboardingName.Equals(oi.OnboardingDefinition.name))
			{
				oi.Completed = false;
			}
		}
	}
	
	public void CompleteOnboarding(Rules.Object onboardingDefinition)
	{
		CompleteOnboarding(onboardingDefinition.name);
	}

	public void CompleteOnboarding(OnboardingInstance oi)
	{
		CompleteOnboarding(oi.OnboardingDefinition.name);
	}

	public void RunRuleEventOnChallenges(string eventName)
	{
		if (_onboardingInstanceDictionary.ContainsKey(eventName))
		{
			// The list is looked up again on each pass; an event name with no entry does nothing.
			for (int i = 0; i < _onboardingInstanceDictionary[eventName].Count; i++)
			{
				_onboardingInstanceDictionary[eventName][i].ApplyRulesEvent(eventName);
			}
		}
	}
	
	public void RunSceneChangeEvent()
	{
		RunRuleEventOnChallenges("sceneChange");
	}

	public void RunRangeButtonEvent()
	{
		RunRuleEventOnChallenges("rangeButtonPress");
	}
	
	public void RunMeleeButtonEvent()
	{
		RunRuleEventOnChallenges("meleeButtonPress");
	}
	
	public void RunJumpButtonEvent()
	{
		RunRuleEventOnChallenges("jumpButtonPress");
	}

	public void RunLocomotionButtonEvent()
	{
		RunRuleEventOnChallenges("locomotionButtonPress");
	}
	
	public void RunBlockButtonEvent()
	{
		RunRuleEventOnChallenges("blockButtonPress");
	}

	public void RunLevelCompleteEvent()
	{
		RunRuleEventOnChallenges("levelCompleted");
	}

	public void RunLevelQuitEvent()
	{
		RunRuleEventOnChallenges("levelQuit");
	}

	public void RunTutorialLevel01CompleteEvent()
	{
		RunRuleEventOnChallenges("tutorial01Complete");
	}

	public void RunTutorialLevel02CompleteEvent()
	{
		RunRuleEventOnChallenges("tutorial02Complete");
	}

	public void RunGearPurchasedEvent()
	{
		RunRuleEventOnChallenges("gearPurchased");
	}

	public void RunGearUpgradeButtonPressedEvent()
	{
		RunRuleEventOnChallenges("gearUpgradeButtonPress");
	}

	public void RunGearEquippedEvent()
	{
		RunRuleEventOnChallenges("gearEquipped");
	}
	
	public void RunOwnedGearSelectedEvent()
	{
		RunRuleEventOnChallenges("ownedGearSelected");
	}

	public void RunPurchaseableGearSelectedEvent()
	{
		RunRuleEventOnChallenges("purchaseableGearSelected");
	}
	
	public void RunMeleeWeaponChargingEvent()
	{
		RunRuleEventOnChallenges("meleeWeaponCharging");
	}
	
	public void RunMeleeWeaponChargedEvent()
	{
		RunRuleEventOnChallenges("meleeWeaponCharged");
	}

	public void RunInventoryScreenContinueButtonEvent()
	{
		RunRuleEventOnChallenges("inventoryScreenContinueButton");
	}

	public void RunItemUpgradeFinishedEvent()
	{
		RunRuleEventOnChallenges("upgradeComplete");
	}

	public void RunTutorialPopupClosed()
	{
		RunRuleEventOnChallenges("tutorialPopupClosed");
	}

	public void RunMissionSelectedOpen()
	{
		RunRuleEventOnChallenges("missionSelectedPopup");
	}

	public void RunMissionChallengeSelected(int challengeNum)
	{
		// The event name carries the number, e.g. 2 gives gameModeButtonPressed_2.
		RunRuleEventOnChallenges("gameModeButtonPressed_" + challengeNum.ToString());
	}

	public void RunChallengeDescriptionButtonPressed()
	{
		RunRuleEventOnChallenges("gameModeDetailsButtonPressed");
	}

	public void RunOpenSupplyCacheEvent()
	{
		RunRuleEventOnChallenges("cacheOpened");
	}

    // codex lookups
    public bool UnlockCodex(string codexName)
    {
        bool found = false;
        // Empty, null or already-unlocked names return false.
        if (!string.IsNullOrEmpty(codexName)
        && !UnlockedCodex.Contains(codexName))
        {
            UnlockedCodex.Add(codexName);
            found = true;
            // When a CodexManager exists, the name stays unlocked only if it maps to a codex
            // entry; otherwise it is removed again and false is returned. With no manager, the
            // name is kept and true is returned.
            if (CodexManager.Instance != null)
            {
                CodexMapEntry entry = CodexManager.Instance.FindCodexMapEntry(codexName);
                if (entry != null)
                {
                    entry.unLocked = true;
                    CodexManager.Instance.SetCodexButtonNewEntriesArt();
                }
                else
                {
                    UnlockedCodex.Remove(codexName);
                    found = false;
                }
            }
        }
        return found;
    }

    public bool IsCodexUnlocked(string codexName)
    {
        if (!string.IsNullOrEmpty(codexName))
        {
            return UnlockedCodex.Contains(codexName);
        }
        return false;
    }

    // viewed codex
    public bool ViewCodex(string codexName)
    {
        bool found = false;
        // Returns true only the first time a non-empty name is viewed.
        if (!string.IsNullOrEmpty(codexName)
        && !ViewedCodex.Contains(codexName)) 
        {
            ViewedCodex.Add(codexName);
            found = true;
        }
        return found;
    }

	// Sparkles Section
	public void RegisterUISparkleDelegate(string name, UISparkle.OnUISparkleDelegate updateDelegate)
	{
		onUISparkleDelegate[name] = updateDelegate;
	}

	public void DeregisterUISparkleDelegate(string name, UISparkle.OnUISparkleDelegate function)
	{
		onUISparkleDelegate.Remove(name);
	}

	public bool SparkleTest(string name)
	{
		return _sparkleUI.Contains(name);
	}

	public void SparkleUI(string UIElementName, bool show, int index)
	{		
		// Showing adds the name once, and hiding removes it if present. In either case, the
		// element's registered delegate receives show and index.
		if (show)
		{
			if (!_sparkleUI.Contains(UIElementName))
			{
				_sparkleUI.Add(UIElementName);
			}
		}
		else
		{
			_sparkleUI.Remove(UIElementName);
		}

		if (onUISparkleDelegate.ContainsKey(UIElementName))
		{
			onUISparkleDelegate[UIElementName](show,index);
		}
	}


	/// <summary>
	/// Registered for SPARKLE with StringVariableDecoder; it switches the named element's sparkle
	/// on with index 0 and returns an empty string.
	/// </summary>
	public string SparkleDelegate(string sparkleName)
	{
		string retVal = string.Empty;
		
		SparkleUI(sparkleName, true, 0);
		
		return retVal;
	}
	
	public string UnsparkleDelegate(string sparkleName)
	{
		string retVal = string.Empty;
		
		SparkleUI(sparkleName, false, 0);
		
		return retVal;
	}

	// Lock / unlock section
	public void RegisterUIUnlockedDelegate(OnUIUnlockedDelegate updateDelegate)
	{
		onUIUnlockedDelegate += updateDelegate;
	}

	public void DeregisterUIUnlockedDelegate(OnUIUnlockedDelegate updateDelegate)
	{
		onUIUnlockedDelegate -= updateDelegate;
	}

	public void RegisterUILockDelegate(OnUIUnlockedDelegate updateDelegate)
	{
		onUILockDelegate += updateDelegate;
	}

	public void DeregisterUILockDelegate(OnUIUnlockedDelegate updateDelegate)
	{
		onUILockDelegate -= updateDelegate;
	}

	public void UnlockUI(string UIElementName)
	{
		if (_lockedUI.Contains(UIElementName))
		{
			_lockedUI.Remove(UIElementName);
		}
		
		// The unlocked delegates run at end of frame, after the list has changed, and they receive
		// no element name.
		StartCoroutine(DelayUnlockedDelegate());
	}

	public void LockUI(string UIElementName)
	{
		if (!_lockedUI.Contains(UIElementName))
		{
			_lockedUI.Add(UIElementName);
		}
		
		StartCoroutine(DelayLockedDelegate());
	}

	/// <summary>
	/// Delaying these calls by one frame so the new components have a chance
	/// to initialize first
	/// </summary>
	public IEnumerator DelayLockedDelegate()
	{
		yield return new WaitForEndOfFrame();
		onUILockDelegate();
	}

	public IEnumerator DelayUnlockedDelegate()
	{
		yield return new WaitForEndOfFrame();
		onUIUnlockedDelegate();
	}

	private void transitionSceneEvent_OnPostTransitionScene()
	{
		RunSceneChangeEvent();
	}
	
	private void transitionSceneEvent_OnPreTransitionScene()
	{
		// Saves before a transition; the post-transition handler then runs the sceneChange event.
		Save();
	}
	
	private void clearSavedData()
	{
		ResetPersistentData();
	}
	
	public void Save()
	{
		if (_onboardingSaveData != null)
		{
			string path = PersistenceManager.Instance.GetPath();
			// The file name is appended to the persistence manager's path, and the completion
			// handler does nothing.
			PersistenceManager.Instance.SaveObjectAsync(path + "Onboarding.dat", _onboardingSaveData, OnCompleteHandler);
		}
	}
	
	public void Load()
	{
		// Load only fills the existing object, so InitOnboardingData must have created it first.
		if (_onboardingSaveData != null)
		{
			string path = PersistenceManager.Instance.GetPath();
			PersistenceManager.Instance.LoadObject(path + "Onboarding.dat", _onboardingSaveData);
		}
	}
	
	public void OnCompleteHandler()
	{
	}
	
	public void ResetPersistentData()
	{
		// Replaces the instances and save data with fresh ones; nothing is written to disk until
		// the next Save.
		InitOnboardingData();
		// reinitialize save data
	}
	
	public void OnApplicationQuit()
	{
		Save(); // save data
		PersistenceManager.Instance.SaveCachedData(); // write to disk
	}
	
	public void OnApplicationPause(bool pauseStatus)
	{
		// Saves only when the app is being paused; resuming does nothing.
		if (pauseStatus)
		{
			Save(); // save data
			PersistenceManager.Instance.SaveCachedData(); // write to disk	
		}
	}

	public class OnboardingPersistentData : PersistenceManager.IPersistentDataObject
	{
		public List<string> CompletedOnboarding = new List<string>();
		
		// one-time events
		public List<string> _oneTimeEvents = new List<string>();

        //codex entries unlocked
        public List<string> _unlockedCodex = new List<string>();
		
		//codex entries viewed
        public HashSet<string> _viewedCodex = new HashSet<string>();

		public OnboardingPersistentData()
		{}
		
		public void OnLoadPersistentData(object data, int version)
		{
			// Expects a string-keyed dictionary whose list values arrive as object arrays.
			Dictionary<string, object> dict = data as Dictionary<string, object>;

			object value;
			// Each list is cleared and refilled only when its key is present, so a missing key
			// leaves that list as it was.
			if(dict.TryGetValue("CompletedOnboarding", out value))
			{
				CompletedOnboarding.Clear();
				
				object[] values = value as object[];
				
				foreach (object def in values)
				{
					CompletedOnboarding.Add(def as string);
				}
			}

            if (dict.TryGetValue("_oneTimeEvents", out value))
            {
                _oneTimeEvents.Clear();

                object[] values = value as object[];

                foreach (object def in values)
                {
                    _oneTimeEvents.Add(def as string);
                }
            }

            if (dict.TryGetValue("_unlockedCodex", out value))
            {
                _unlockedCodex.Clear();

                object[] values = value as object[];

                foreach (object def in values)
                {
                    _unlockedCodex.Add(def as string);
                }
            }

            if (dict.TryGetValue("_viewedCodex", out value))
            {
                _viewedCodex.Clear();

                object[] values = value as object[];

                foreach (object def in values)
                {
                    // The HashSet drops duplicate names during load.
                    _viewedCodex.Add(def as string);
                }
            }

		}
	}

	/// <summary>
	/// One signature shared by both the unlock and the lock callbacks.
	/// </summary>
	public delegate void OnUIUnlockedDelegate();
}
