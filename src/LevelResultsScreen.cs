using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Rules;
using PelreTor;
using TalviNia;
using JsonFx;
using JsonFx.Json;
using MagicTM;

public class LevelResultsScreen : ScreenContext
{
	public SpriteController skullContainer;

	//******************
	// STARS
	//******************
	public GameObject Star1;
	public GameObject Star2;
	public GameObject Star3;
	
	
	
	//******************
	// LEVEL COMPLETION
	//******************
	public GameObject MissionCompleteTitle;
	public GameObject MissionFailTitle;
		
	
	
	//******************
	// PROGRESS BARS
	//******************
	public UISprite	scoreCounter;			
	public UISprite	killCounter;
	public UISprite	comboCounter;
	public UISprite	timeCounter;
	public UISprite	woundCounter;	
	
	
	//******************
	// CHALLENGES
	//******************
	public GameObject Challenge1Icon;
	public GameObject Challenge2Icon;
	public GameObject Challenge3Icon;
	public GameObject ChallengeFailIcon;

	//*********************
	// SFX
	//*********************
	public string counterSFXTrigger = "level_results_score";
	public string negativeCounterSFXTrigger = "level_results_negative";
	Rules.SFXTrigger counterSFXTriggerRef;
	Rules.SFXTrigger negativeCounterSFXTriggerRef;
	
	//*******************
	// CONTINUE BUTTON
	//*******************
	public UIButton ContinueButton;
	
	/*******************
	// SOCIAL BUTTONS
	//*******************/
	public GameObject FacebookButton;
	public GameObject GameCenterButton;
	public GameObject GooglePlayButton;
	
	public GameObject FacebookEnabled;
	public GameObject GooglePlayEnabled;
	public GameObject GameCenterEnabled;
	
	
	public GameObject connectWithFacebookPanel;
	public GameObject unlockFireteamPanel;
	public GameObject avaiableFireteamPanel;
	public GameObject inProgressFireteamPanel;
	public GameObject fireteamStatusPanel;
	public UISprite	fireteamPlayerProgress;
	public UISprite	fireteamGlobalProgress;
	public UILabel fireteamObjectiveResults;
	public UILabel fireteamStartingValue;
	public UILabel fireteamObjectiveValue;
	public UILabel fireteamMissionStatus;
	public UILabel fireteamTimeRemaining;	
	public UILabel challengeNameLabel;
	public UILabel difficultyLabel;
	
	
	
	
	//***
	//  LABELS
	//***
	string timeScoreSign = string.Empty;
	UILabel scoreLabel;
	UILabel combosLabel;
	UILabel killsLabel;
	UILabel timeLabel;
	UILabel woundsLabel;
	

	// members
	// LEVEL COMPLETED
	bool m_IsLevelComplete = false;
	
	bool m_UpdatingWithGameData = false;

	enum ResultsScreenState 
	{
		ENTERING_SCREEN,
		UPDATING_KILLS,
		UPDATING_COMBOS,	
		UPDATING_TIME,
		UPDATING_WOUNDS,
		ALL_SCORES_UPDATED
	}
	ResultsScreenState m_currentResultsScreenState = ResultsScreenState.ENTERING_SCREEN;
	
	
	/// <summary> Scoreables for this level </summary>
	SessionData.LevelResultsData m_currentLevelResults;
	
	/// <summary> Tweening Booleans </summary>
	bool m_IsTweening = false;
	
	/// <summary> Timing for the tweens </summary>
	readonly float TimeToTweenValues = 1.0f;
	/// <summary> Needed value after the first tween completes </summary>
	int m_PartialScoreTotal = 0;
	
	// star improvements
	int m_Star1Score = 0;
	int m_Star2Score = 0;
	int m_Star3Score = 0;
	int m_starCount = 0;
	///<summary>Set by the value from wounds of the player, useful for checking proportions vs the player wounds taken</summary>
	float m_MaxWoundsValue = 0;
	///<summary>Set by the amount of enemies in this level, useful for checking proportions vs the number of enemies</summary>
	int m_MaxKillsValue = 0;
	///<summary>The amount of time that we need to beat to guarantee the challenge for time</summary>
	float m_MinTime = 0;
	///<summary>The maximum time we could take to complete a level, any more than this and the user cannot get points for time</summary>
	float m_MaxTime = 0;
	
	float m_ComboScoreMultiplier = 0;
	
	readonly List<GameTuningData> gtd = RulesManager.Instance().GetAllOfType<GameTuningData>();
	
	
	// reference to leaderboard
	public LeaderboardManager m_leaderboardManager;

	public override void Start ()
	{
		
		base.Start();
				
		// button callbacks
		UIEventListener.Get(ContinueButton.gameObject).onClick += ContinueButtonPress;
	
		counterSFXTriggerRef = RulesManager.Instance().GetByName<SFXTrigger>(counterSFXTrigger, true);
		negativeCounterSFXTriggerRef = RulesManager.Instance().GetByName<SFXTrigger>(negativeCounterSFXTrigger, true);
		
		//Check if the level has complete or the player has failed
        m_IsLevelComplete = m_gameManager.SessionData.levelResultsData.isLevelCompleted; 	
		
		GameObject go = GetElement("ScoreReportLabel");
        if (go != null)
        {
           scoreLabel = go.GetComponent<UILabel>();
        }
	
		go = GetElement("KillsReportLabel");
        if (go != null)
        {
           killsLabel = go.GetComponent<UILabel>();
        }
		
		go = GetElement("CombosReportLabel");
        if (go != null)
        {
           combosLabel = go.GetComponent<UILabel>();
        }
		
		go = GetElement("WoundsReportLabel");
        if (go != null)
        {
           woundsLabel = go.GetComponent<UILabel>();
        }
		
		go = GetElement("TimeReportLabel");
        if (go != null)
        {
           timeLabel = go.GetComponent<UILabel>();
        }
			
		// score tally
 		m_gameManager.SavedData.PersistentPlayerData.lastLevelExitTime = System.DateTime.Now;   

		// save data
		int missionID = (m_gameManager.SessionData.currentNode != null) ? m_gameManager.SessionData.currentNode.id : 0;
		LevelResultsStats lrs = IPlayerData.LevelResults[missionID];
		if (m_IsLevelComplete)
		{
			// Reset the cache for the next mission completion results screen
			IPlayerData.isMissionCacheOpen = false;
			IPlayerData.missionCacheType = SupplyCache.SupplyCacheType.mission;
			m_gameManager.SavedData.PersistentPlayerData.GenerateArmoryItems();
			if(m_gameManager.SessionData.levelResultsData.setBestScore)
			{
				Singleton<GameManager>.Instance.SavedData.SavePlayerData(false);
			}
			
        	if (MissionCompleteTitle != null)
        	{
            	MissionCompleteTitle.SetActive(true);
        	}
        	if (MissionFailTitle != null)
        	{
            	MissionFailTitle.SetActive(false);
        	}

			Singleton<GameManager>.Instance.SavedData.CampaignData.dirty = true;
			Singleton<GameManager>.Instance.SavedData.SaveCampaignData();
		}
		else
		{
        	if (MissionCompleteTitle != null)
        	{
            	MissionCompleteTitle.SetActive(false);
        	}
        	if (MissionFailTitle != null)
        	{
            	MissionFailTitle.SetActive(true);
        	}
		}

		
		m_gameManager.SavedData.SavePlayerRating();

		//// Populate the level results screen elements with the scoreable data
		PopulateWithDefaultData();
				          
        // Sound Effects
		if(SingletonMonoBehaviour<AudioController>.DoesInstanceExist())
		{
			// determine how many stars earned
			if (m_IsLevelComplete) 
			{		        
				int playerScore = Singleton<GameManager>.Instance.SessionData.levelResultsData.levelScore;
						
				if (playerScore >= m_Star3Score)
				{
					m_rulesHandle.FireEvent("play_success_music_3skull", SingletonMonoBehaviour<AudioController>.Instance.gameObject);
					m_starCount = 3;
				}
				else if (playerScore >= m_Star2Score)
				{
					m_rulesHandle.FireEvent("play_success_music_2skull", SingletonMonoBehaviour<AudioController>.Instance.gameObject);
					m_starCount = 2;
				}
				else if (playerScore >= m_Star1Score)
				{
					m_rulesHandle.FireEvent("play_success_music_1skull", SingletonMonoBehaviour<AudioController>.Instance.gameObject);
					m_starCount = 1;
				}
				else
				{
					m_rulesHandle.FireEvent("play_fail_music", SingletonMonoBehaviour<AudioController>.Instance.gameObject);
					m_starCount = 0;
				}
				
				// NOTE : If this song ever plays in another context we need a reset for it
				if (lrs.skullsAwarded > 0)
				{			
					m_rulesHandle.FireEvent("skullAwarded", SingletonMonoBehaviour<AudioController>.Instance.gameObject);
				}
			}
			else
			{
				m_rulesHandle.FireEvent("play_fail_music", SingletonMonoBehaviour<AudioController>.Instance.gameObject);
			}	
		}
         
		// turn off the stars
		if (Star1 != null)
		{
			Star1.SetActive(false);
		}
		if (Star2 != null)
		{
			Star2.SetActive(false);
		}
		if (Star3 != null)
		{
			Star3.SetActive(false);
		}    
		
		//******************
		// FIRETEAM PANEL
		//******************
		FireteamMissionUpdate();
		
		//******************
		// CHALLENGE ICONS
		//******************
		Challenge1Icon.SetActive(false);
		Challenge2Icon.SetActive(false);
		Challenge3Icon.SetActive(false);
		ChallengeFailIcon.SetActive(false);
				
		if(m_IsLevelComplete)
		{
			//Complete the challenge buttons
			switch (Singleton<GameManager>.Instance.SessionData.currentChallengeIndex)
			{
			case 0:
				Challenge1Icon.SetActive(true);
				break;
			case 1:
				Challenge2Icon.SetActive(true);
				break;
			case 2:
				Challenge3Icon.SetActive(true);
				break;
			default:
				ChallengeFailIcon.SetActive(true);
				break;	
			}
		}
		else
		{		
			//Level failed, display challenge failed
			ChallengeFailIcon.SetActive(true);
		}
		
		if(Singleton<OnlineManager>.Instance.SelectSocialNetwork("f") != null && FacebookButton != null)
		{
			UIEventListener.Get(FacebookButton).onClick += FacebookLoginCallback;
		}
		
		GooglePlayButton.SetActive(true);
		GameCenterButton.SetActive(false);
		
		if(Singleton<OnlineManager>.Instance.SelectSocialNetwork("o") != null && GooglePlayButton != null)
		{
			UIEventListener.Get(GooglePlayButton).onClick += GooglePlayButtonCallback;
		}
		
		
 		m_UpdatingWithGameData = true;				
		
		CarnageAnalytics.Screen(Localytics.Instance, "Level Results");
		

		//We are displaying the difficulty setting to the player for readability
		difficultyLabel.text = TalviNia.LocManager.Instance.GetLocString("difficulty_id")+ ": " + Singleton<GameManager>.Instance.SessionData.missionDifficultySetting;
		
		//We are displaying the difficulty color so the user can see what difficulty the are playing on
		difficultyLabel.color = Singleton<GameManager>.Instance.SessionData.missionDifficultyColor;
		
		//**
		//We are displaying the challenge name to the player
		//*
		Rules.Challenge tempChallenge = Singleton<GameManager>.Instance.SessionData.currentMission.challengeList[Singleton<GameManager>.Instance.SessionData.currentChallengeIndex];
		challengeNameLabel.text = LocManager.Instance.GetLocString(tempChallenge.locName.id);	
		
		m_leaderboardManager.Refresh();
        
		
	}	
	
	
    
    
    //*****************************************************
    private void SetupStatsContainer(ModuleContext module, string headerText, string value, string iconState)
    {
        // setup header
        if (!string.IsNullOrEmpty(headerText))
        {
            UILabel headerLabel = module.GetElement<UILabel>("HEADER");
            if (headerLabel != null)
            {
                headerLabel.text += headerText;
            }
        }

        // setup value
        if (!string.IsNullOrEmpty(value))
        {
            UILabel valueLabel = module.GetElement<UILabel>("VALUE");
            if (valueLabel != null)
            {
                valueLabel.text = value;
            }
        }

        // setup sprite
        if (!string.IsNullOrEmpty(iconState))
        {
            SpriteController spriteController = module.GetComponent<SpriteController>();
            if (spriteController != null)
            {
                spriteController.SetSprite(iconState);
            }
        }
    }
    //*****************************************************
	
	/************
	//
	//	Populate the results screen elements with the scoreable data
	//
	//***********/
	private void PopulateWithDefaultData()
	{
		
		// update level results
		m_currentLevelResults = m_gameManager.SessionData.levelResultsData;

		if (combosLabel != null)
		{
			combosLabel.text = "0";
		}
		if (comboCounter != null)
		{
			comboCounter.fillAmount = 0f;
			m_ComboScoreMultiplier = gtd[0].frontEndTuningData.resultsScreenComboScoreMultiplier;
		}
		if (killsLabel != null)
		{
			killsLabel.text = "0";
		}
		if (killCounter != null)
		{
			killCounter.fillAmount = 0f;

			//Find the total number of enemies in this mission to check against with the kills on the level
			foreach (PrefabGroup prefabGroup in Singleton<GameManager>.Instance.SessionData.currentScene.prefabGroupList)
			{
				foreach (PrefabGroup group in prefabGroup.prefabGroupList)
				{
					foreach (Prefab prefab in group.prefabList)
					{
						//Get the last value in the reference split
						String[] prefabs = prefab.reference.Split(new Char[]{'/'});
						//Use the last value in the list as the object we look for within the scene info list
						String searchItem = prefabs[(prefabs.Length - 1)];
						
						SceneInfo info = Singleton<SceneInfoManager>.Instance.Find(searchItem);
						
						//if for some reason the info cannot be found go to the next prefab
						if (info == null) continue;
						if (info.characterList == null) continue;
						if (info.characterList.characterList == null) continue;
						
						//Tally a total amount of kills to count for
						foreach (CharacterStats stats in info.characterList.characterList)
						{
							m_MaxKillsValue += stats.numberInLevel;
						}
					}
				}
			}
		}
		if (scoreLabel != null)
		{
			scoreLabel.text = "0";
		}
		if (scoreCounter != null)
		{
			scoreCounter.fillAmount = 0f;
			
			// noticed these numbers just didn't match up because of rounding, this snaps to increments of 5 points 
			if (Singleton<GameManager>.Instance.SessionData.currentChallenge != null)
			{
				int.TryParse(Singleton<GameManager>.Instance.SessionData.currentChallenge.data.Get("OneStarThreshold"), out m_Star1Score);
				int.TryParse(Singleton<GameManager>.Instance.SessionData.currentChallenge.data.Get("TwoStarThreshold"), out m_Star2Score);
				int.TryParse(Singleton<GameManager>.Instance.SessionData.currentChallenge.data.Get("ThreeStarThreshold"), out m_Star3Score);	
				
				float bestScore = Singleton<GameManager>.Instance.SessionData.BestPossibleMissionScore();
				float TempStar1Score = m_Star1Score * bestScore * 0.01f;
				m_Star1Score = (int)(Mathf.Round(TempStar1Score / 5) * 5);
				float TempStar2Score = m_Star2Score * bestScore * 0.01f;
				m_Star2Score = (int)(Mathf.Round(TempStar2Score / 5) * 5);
				float TempStar3Score = m_Star3Score * bestScore * 0.01f;
				m_Star3Score = (int)(Mathf.Round(TempStar3Score / 5) * 5);				
				
			}
		}
		if (timeLabel != null)
		{
			timeLabel.text = "0";
		}
		if (timeCounter != null)
		{
			timeCounter.fillAmount = 0f;
			
			if (Singleton<GameManager>.Instance.SessionData.currentChallenge != null)
			{
				SessionData tempSessionData = Singleton<GameManager>.Instance.SessionData;
				float bestMissionTime = tempSessionData.BestPossibleMissionTime();
				// get time needed to earn max points
				m_MinTime = (float)Convert.ToDouble(tempSessionData.currentChallenge.data.Get("minTime")) * 0.01f * bestMissionTime;
				// get bad time, max time player can take to get points for this challenge
				m_MaxTime = (float)Convert.ToDouble(tempSessionData.currentChallenge.data.Get("maxTime")) * 0.01f * bestMissionTime;
			}
		}
		if (woundsLabel != null)
		{
			woundsLabel.text = "0";
		}
		if (woundCounter != null)
		{
			woundCounter.fillAmount = 0f;
			int multiplierWounds = gtd[0].frontEndTuningData.resultsScreenWoundsMultiplier;
			CombatData tempData = Singleton<GameManager>.Instance.SessionData.InventoryPlayerObject.GetComponent<CombatData>();
			tempData.Update();
			m_MaxWoundsValue = tempData.m_maxHealthPoints;
		}
	}
	
	
	public void ClaimRewardCallback(System.Object response, int error)
	{
		if(error != 0 || response == null)
		{
			// you have a problem
			return;
		}
	}

	public void Update () 
	{
		if(m_UpdatingWithGameData)
		{
			StartCoroutine(this.UpdateResultsScreenState());
		}
		
		FireteamTimerUpdate();

		#if UNITY_IPHONE		
		if(Input.GetKeyDown(KeyCode.Menu) && !Application.isLoadingLevel )
		#else
		if(Input.GetKeyDown(KeyCode.Escape) && !Application.isLoadingLevel )
		#endif
		{
			this.GoToCampaignScreen();
		}
		
		UpdateSocialHelper("o", GooglePlayButton, GooglePlayEnabled);
		UpdateSocialHelper("f", FacebookButton, FacebookEnabled);
	}
		

	public void RetryLevel()
	{
		m_gameManager.TransitionScene("pre_race_screen", false);
	}
	
	public void GoToCampaignScreen()
	{
		m_gameManager.TransitionScene("campaign_screen", false);
	}
	
	/// <summary>
	/// Tween our score values to make fill amounts.
	/// PASS INT LIKE YOU WANT A FLOAT!
	/// </summary>
	void TweenScoreResults(float startTweenValue, float endTweenValue, float tweenTime, 
		string updateTweenFunctionName, string completeTweenFunctionName)
	{
		Hashtable tweenValue = new Hashtable();
		tweenValue.Add("from", startTweenValue);
		tweenValue.Add("to", endTweenValue);
		tweenValue.Add("time", tweenTime);
		tweenValue.Add("onupdatetarget", gameObject);
		tweenValue.Add("onupdate", updateTweenFunctionName);
		tweenValue.Add("oncomplete", completeTweenFunctionName);
		iTween.ValueTo(gameObject, tweenValue);
		
		m_IsTweening = true;
	}
	
	/// <summary>
	/// Tween our score values to make fill amounts.
	/// PASS INT LIKE INTS STILL!
	/// </summary>
	void TweenScoreResults(int startTweenValue, int endTweenValue, float tweenTime, 
	                       string updateTweenFunctionName, string completeTweenFunctionName)
	{
		TweenScoreResults((float)startTweenValue, (float)endTweenValue, tweenTime, 
			updateTweenFunctionName, completeTweenFunctionName);
	}
	
	
	/// <summary>
	/// Coroutine state machine that takes all our data and plugs them into the 
	/// screen in a logical order.
	/// </summary>
	private IEnumerator UpdateResultsScreenState()
	{
		yield return new WaitForSeconds(0.25f);
		
		switch (m_currentResultsScreenState)
		{
		case ResultsScreenState.ENTERING_SCREEN:
			
			// We just entered the scren and need to state our initial conditions then 
			// slide setup the next tween up
		
			SetNextState ();
			
			break;
		case ResultsScreenState.UPDATING_KILLS:
			
			if(!m_IsTweening)
			{
				TweenScoreResults(0, m_currentLevelResults.killScore, TimeToTweenValues, 
				                  "SetKillValue", "CompleteKillValue");

				// set up total score tween
				m_PartialScoreTotal =  m_currentLevelResults.killScore;
				TweenScoreResults(0, m_PartialScoreTotal, TimeToTweenValues,
				                  "SetScoreKillValue" , "SetNextState");
			}
			break;
		case ResultsScreenState.UPDATING_COMBOS:
			if(!m_IsTweening)
			{
				
				TweenScoreResults(0, m_currentLevelResults.comboScore, TimeToTweenValues, 
				                  "SetComboValue", "CompleteComboValue");

				int previousScoreTotal = m_PartialScoreTotal;
				m_PartialScoreTotal =  m_currentLevelResults.killScore + m_currentLevelResults.comboScore;
				TweenScoreResults(previousScoreTotal, m_PartialScoreTotal, TimeToTweenValues,
				                  "SetScoreComboValue" , "SetNextState");
			}
			break;
		case ResultsScreenState.UPDATING_TIME:
			if(!m_IsTweening)
			{
				if(m_currentLevelResults.levelTime < m_MinTime)
				{
					timeCounter.color = Color.green;	
					timeScoreSign = string.Empty;
				}
				else
				{
					timeCounter.color = Color.red;
					timeScoreSign = "-";
				}
				
				TweenScoreResults(0, Math.Abs (m_currentLevelResults.timeScore), TimeToTweenValues, 
				                  "SetTimeValue", "CompleteTimeValue");
				
				int previousScoreTotal = m_PartialScoreTotal;
				m_PartialScoreTotal =  m_currentLevelResults.killScore 
					+ m_currentLevelResults.comboScore 
						+ m_currentLevelResults.timeScore;
						
				TweenScoreResults(previousScoreTotal, m_PartialScoreTotal, TimeToTweenValues, 
				                  "SetScoreTimeValue", "SetNextState");
			}
			break;
		case ResultsScreenState.UPDATING_WOUNDS:
			if(!m_IsTweening)
			{
				TweenScoreResults(0, m_currentLevelResults.levelDamageTaken * gtd[0].gameplayData.damageTakenScorePercent, TimeToTweenValues, 
				                  "SetWoundsValue", "CompleteWoundValue");
				
				int previousScoreTotal = m_PartialScoreTotal;
				
				m_PartialScoreTotal =  (int)((m_currentLevelResults.killScore 
					+ m_currentLevelResults.comboScore 
						+ m_currentLevelResults.timeScore) - m_currentLevelResults.levelDamageTaken * gtd[0].gameplayData.damageTakenScorePercent);
						
				TweenScoreResults(previousScoreTotal, m_PartialScoreTotal, TimeToTweenValues, 
				                  "SetScoreWoundsValue", "SetNextState");
				
			}
			break;
		case ResultsScreenState.ALL_SCORES_UPDATED:
			
			
			if(m_UpdatingWithGameData)
			{
				SettleAllStars();	
			}
			
			m_UpdatingWithGameData = false;
			break;
		default:
			break;
		}

	}
	
	
	
	/// <summary>
	/// Tween Callback for Kill Value
	/// </summary>
	public void SetKillValue(int val)
	{
		if (killCounter != null)
		{		
			
			// get sum of all scores
			float totalScore = m_currentLevelResults.killScore 
					 			+ m_currentLevelResults.comboScore 
					 			+ Mathf.Abs (m_currentLevelResults.timeScore)
								+ m_currentLevelResults.levelDamageTaken * gtd[0].gameplayData.damageTakenScorePercent;
			
			if (totalScore != 0)
			{
				killCounter.fillAmount = (val / totalScore);
			}
			else
			{
				killCounter.fillAmount = val;
			}
		}
		
		// set the number of kills
		if (killsLabel != null)
		{
			if (m_currentLevelResults.killScore != 0)
			{
				int numberOfKills = (int)(((float)val / m_currentLevelResults.killScore) * m_currentLevelResults.levelKills);
				killsLabel.text = numberOfKills.ToString();
			}
			else
			{
				killsLabel.text = "0";
			}
			
		}
		
		//play the score ticking noise
		if (killValueSoundPlaying == false)
		{
			killValueSound = Singleton<Audio.AudioManager>.Instance.PlaySFX(counterSFXTriggerRef,null,null, counterSFXTriggerRef.sfxAlterList);
			killValueSoundPlaying = true;
		}
	}
	public void CompleteKillValue()
	{
		if(killValueSound)
		{
			killValueSound.Stop();
		}
		killValueSoundPlaying = false;
	}

	
	/// <summary>
	/// Tween Callback for Combo Value
	/// </summary>
	public void SetComboValue(int val)
	{
		if (combosLabel != null)
		{
			combosLabel.text = val.ToString();
		}
		if (comboCounter != null)
		{
			float totalScore = m_currentLevelResults.killScore 
				+ m_currentLevelResults.comboScore 
					+ Mathf.Abs (m_currentLevelResults.timeScore)
						+ m_currentLevelResults.levelDamageTaken * gtd[0].gameplayData.damageTakenScorePercent;
			
			if (totalScore != 0)
			{
				comboCounter.fillAmount = (val / totalScore);
			}
			else
			{
				comboCounter.fillAmount = val;
			}
		}	
		
		//play the score ticking noise
		if (comboValueSoundPlaying == false)
		{
			comboValueSound = Singleton<Audio.AudioManager>.Instance.PlaySFX(counterSFXTriggerRef,null,null, counterSFXTriggerRef.sfxAlterList);
			comboValueSoundPlaying = true;
		}	
	}
	public void CompleteComboValue()
	{
		if(comboValueSound)
		{
			comboValueSound.Stop();
		}
		comboValueSoundPlaying = false;
	}
	
	/// <summary>
	/// Tween Callback for Time
	/// </summary>
	public void SetTimeValue(float val)
	{
		if (timeLabel != null)
		{
			if (m_currentLevelResults.timeScore != 0)
			{
				float convTime = (val / Mathf.Abs (m_currentLevelResults.timeScore)) * m_currentLevelResults.levelTime;
				// display 2 decimals
				timeLabel.text = (0.01 * (int)(100 * convTime)).ToString();
			}
			else
			{
				timeLabel.text = m_currentLevelResults.levelTime.ToString();
			}
		}
		if (timeCounter != null)
		{
			float totalScore = m_currentLevelResults.killScore 
				+ m_currentLevelResults.comboScore 
					+ Mathf.Abs (m_currentLevelResults.timeScore)
						+ m_currentLevelResults.levelDamageTaken * gtd[0].gameplayData.damageTakenScorePercent;
			
			if (totalScore != 0)
			{
				timeCounter.fillAmount = (val / totalScore);
			}
			else
			{
				timeCounter.fillAmount = val;
			}
		}	
		
		//play the score ticking noise
		if (timeValueSoundPlaying == false)
		{
			timeValueSound = Singleton<Audio.AudioManager>.Instance.PlaySFX(counterSFXTriggerRef,null,null, counterSFXTriggerRef.sfxAlterList);
			timeValueSoundPlaying = true;
		}		
	}
	public void CompleteTimeValue()
	{
		if(timeValueSound)
		{
			timeValueSound.Stop();
		}
		timeValueSoundPlaying = false;
	}
	
	/// <summary>
	/// Tween Callback for wOUNDS
	/// </summary>
	public void SetWoundsValue(float val)
	{
		float wounds = m_currentLevelResults.levelDamageTaken * gtd[0].gameplayData.damageTakenScorePercent;
		
		if (woundsLabel != null)
		{
			if (wounds != 0)
			{
				int numberofWounds = (int)((val / wounds) * m_currentLevelResults.levelDamageTaken);
				woundsLabel.text = numberofWounds.ToString();
			}
			else
			{
				woundsLabel.text = "0";
			}
		}
		if (woundCounter != null)
		{
			float totalScore = m_currentLevelResults.killScore 
				+ m_currentLevelResults.comboScore 
					+ Mathf.Abs (m_currentLevelResults.timeScore)
						+ wounds;
			
			if (totalScore != 0)
			{
				woundCounter.fillAmount = (val / totalScore);
			}
			else
			{
				woundCounter.fillAmount = val;
			}
			
		}	
		
		//play the score ticking noise
		if (woundValueSoundPlaying == false)
		{
			woundValueSound = Singleton<Audio.AudioManager>.Instance.PlaySFX(negativeCounterSFXTriggerRef,null,null, negativeCounterSFXTriggerRef.sfxAlterList);
			woundValueSoundPlaying = true;
		}	
	}
	public void CompleteWoundValue()
	{
		if(woundValueSound)
		{
			woundValueSound.Stop();
		}
		woundValueSoundPlaying = false;
	}

	/// <summary>
	/// Tween Callback for adding the Kill value to the score
	/// </summary>
	public void SetScoreKillValue(int val)
	{	
		if (scoreLabel != null)
		{
			scoreLabel.text = val.ToString();
		}
		if (scoreCounter != null)
		{
		    scoreCounter.fillAmount = CalculateScoreFillAmount(val);	
		}
	}
	
	/// <summary>
	/// Tween Callback for adding the Combo value to the score
	/// </summary>
	public void SetScoreComboValue(int val)
	{
		if (scoreLabel != null)
		{
			scoreLabel.text = val.ToString();
		}
		if (scoreCounter != null)
		{ 					
			scoreCounter.fillAmount = CalculateScoreFillAmount(val);			
		}
	}
	
	
	/// <summary>
	/// Tween Callback for adding the Time value to the score
	/// </summary>
	public void SetScoreTimeValue(int val)
	{
		if (this.scoreLabel != null)
		{
			if(val < 0)
				val = 0;
			scoreLabel.text = val.ToString();
		}
		if (scoreCounter != null)
		{			
			scoreCounter.fillAmount = CalculateScoreFillAmount(val);
		}
	}
	
	/// <summary>
	/// Tween Callback for adding the Wound value to the score
	/// </summary>
	public void SetScoreWoundsValue(int val)
	{
		if (this.scoreLabel != null)
		{
			if(val < 0)
				val = 0;
			scoreLabel.text = val.ToString();
		}
		if (scoreCounter != null)
		{			
			scoreCounter.fillAmount = CalculateScoreFillAmount(val);
		}
	}

	private float CalculateScoreFillAmount(int currentScore)
	{
		float fill = 0f;
		if (currentScore < m_Star1Score)
		{
			StopPlayingStarAnimation(Star1);
			StopPlayingStarAnimation(Star2);
			StopPlayingStarAnimation(Star3);
			fill = ((float)currentScore / (float)m_Star1Score) * 0.355f;
		}
		else
		{
			StartPlayingStarAnimation(Star1);
			if (currentScore < m_Star2Score)
			{
				StopPlayingStarAnimation(Star2);
				StopPlayingStarAnimation(Star3);
				int scoreDelta = currentScore - m_Star1Score;
				int starDelta = m_Star2Score - m_Star1Score;
				fill = ((float)scoreDelta / (float)starDelta) * 0.355f + 0.355f;
			}
			else
			{
				StartPlayingStarAnimation(Star2);
				int scoreDelta = currentScore - m_Star2Score;
				int starDelta = m_Star3Score - m_Star2Score;	
				fill = ((float)scoreDelta / (float)starDelta) * 0.29f + 0.71f;

				if (currentScore < m_Star3Score)
				{
					StopPlayingStarAnimation(Star3);
				}
				else
				{
					StartPlayingStarAnimation(Star3);
				}
			}	
		}
		return fill;
	}

	void SetCurrentResultsState (ResultsScreenState newState)
	{
		m_currentResultsScreenState = newState;
	}
	public void SetNextState()
	{
		switch (m_currentResultsScreenState)
		{
		case ResultsScreenState.ENTERING_SCREEN:
			SetCurrentResultsState (ResultsScreenState.UPDATING_KILLS);
			break;
		case ResultsScreenState.UPDATING_KILLS:
			SetCurrentResultsState (ResultsScreenState.UPDATING_COMBOS);
			break;
		case ResultsScreenState.UPDATING_COMBOS:
			SetCurrentResultsState (ResultsScreenState.UPDATING_TIME);
			break;
		case ResultsScreenState.UPDATING_TIME:
			SetCurrentResultsState (ResultsScreenState.UPDATING_WOUNDS);
			break;
		case ResultsScreenState.UPDATING_WOUNDS:
			SetCurrentResultsState (ResultsScreenState.ALL_SCORES_UPDATED);
			break;
		case ResultsScreenState.ALL_SCORES_UPDATED:
			// do nothing at the end
			break;
		default:
			break;
			
		}
		// signal next animation
		m_IsTweening = false;
	}	
	
/// <summary>
/// Start playing the Star Animation, (most likely start of level score results)
/// </summary>
/// <param name="star">
/// A <see cref="GameObject"/>
/// </param>
	private void StartPlayingStarAnimation(GameObject star)
	{
		star.SetActive(true);
		Animation starAnim = star.GetComponent<Animation>();
		if (!starAnim.isPlaying)
		{
			starAnim.Play("StarIn");
			starAnim.Play("StarIdle");
		}
	}
/// <summary>
/// Stop Playing Star Animation (I.E. User lost a star after is was already earned)
/// </summary>
/// <param name="star">
/// A <see cref="GameObject"/>
/// </param>
	private void StopPlayingStarAnimation(GameObject star)
	{
		Animation starAnim = star.GetComponent<Animation>();
		if (starAnim.isPlaying)
		{
			starAnim.Play ("StarOut");
			
			// BEGIN: get sfx trigger
			Rules.SFXTrigger sfxTrigger = Rules.RulesManager.Instance().GetByName<Rules.SFXTrigger>(
						  "Results_StarLoss", true);
			        if (sfxTrigger != null)
	                    Singleton<Audio.AudioManager>.Instance.QueueSFX(sfxTrigger,null,null, sfxTrigger.sfxAlterList);
			// END: get sfx trigger
		}		
		StartCoroutine(HideStar(star));
	}
	
	// NOTE : Wait for the animation to end, then loop through the particle systems
	private IEnumerator HideStar(GameObject star)
	{
		Animation starAnim = star.GetComponent<Animation>();
		if (starAnim.isPlaying)
		{
			yield return new WaitForSeconds(starAnim.clip.length);		
			ParticleSystem[] particleSystems = star.GetComponentsInChildren<ParticleSystem>();
			foreach(ParticleSystem ps in particleSystems)
			{
				if (ps.name == "out_Particle System")
				{
					ps.enableEmission = true;
					ps.Play();
					yield return new WaitForSeconds(ps.duration);
					star.SetActive(false);
				}
			}
		}
	}
	
/// <summary>
/// Star Celebration animation (cleanup after the animation is done)
/// </summary>
/// <param name="star">
/// A <see cref="GameObject"/>
/// </param>
	private void SettleStar(GameObject star)
	{		
		Animation starAnim = star.GetComponent<Animation>();
		if (starAnim.isPlaying)
		{
			starAnim.wrapMode = WrapMode.Once;
			starAnim.PlayQueued("StarSettle");
	
			Rules.SFXTrigger sfxTrigger = Rules.RulesManager.Instance().GetByName<Rules.SFXTrigger>(
				      "Results_StarShimmer", true);
	        if (sfxTrigger != null)
                Singleton<Audio.AudioManager>.Instance.QueueSFX(sfxTrigger,null,null, sfxTrigger.sfxAlterList);

			StartCoroutine(SettleStarPSEffect(star));
		}
	}

	
	// NOTE: Wait for the settle animation to reach 60% of its length, then loop through all the child particle systems,
	// the parent particle system holds the animation key for when the effect will be played
	private IEnumerator SettleStarPSEffect(GameObject star)
	{
		Animation starAnim = star.GetComponent<Animation>();
		if (starAnim.isPlaying)
		{
			yield return new WaitForSeconds((starAnim.clip.length) * .6f);
			ParticleSystem[] particleSystems = star.GetComponentsInChildren<ParticleSystem>();
			foreach(ParticleSystem ps in particleSystems)
			{
				if (ps.name == "settle_Particle System")
				{
					ps.enableEmission = true;
					ps.Play();
				}
			}
		}
	}
	private void SettleAllStars()
	{
		SettleStar(Star1);
		SettleStar(Star2);
		SettleStar(Star3);
	}
	// END: star improvements

	//*****************************
	// #region CONTROLS
	// #start region management
	public void ContinueButtonPress(GameObject go)
	{
		
		if(Singleton<GameManager>.Instance.SessionData.GoToCharaterScreenFromResultsScreen)
		{
			Singleton<GameManager>.Instance.TransitionScene("purchase_character_screen", false);		
			Singleton<GameManager>.Instance.SessionData.GoToCharaterScreenFromResultsScreen = false;
		}
		else
		{
			Singleton<GameManager>.Instance.TransitionScene("inventory_screen", false);
		}
	}
	
	
	public void FacebookLoginCallback(GameObject go)
	{
		
		if(!Singleton<OnlineManager>.Instance.SocialNetworkConnected("f"))
		{
			Singleton<OnlineManager>.Instance.Login("f");
		}
	}
	
	public void GooglePlayButtonCallback(GameObject go)
	{
		if(!Singleton<OnlineManager>.Instance.SocialNetworkConnected("o"))
		{
			Singleton<OnlineManager>.Instance.Login("o");
		}
	}
	
	public void GameCenterButtonCallback(GameObject go)
	{
		if(!Singleton<OnlineManager>.Instance.SocialNetworkConnected("G"))
		{
			Singleton<OnlineManager>.Instance.Login("G");
		}
	}
	
	public void ActivateFireteamPanel(GameObject panel)
	{
		connectWithFacebookPanel.SetActive(panel == connectWithFacebookPanel);
		unlockFireteamPanel.SetActive(panel == unlockFireteamPanel);
		avaiableFireteamPanel.SetActive(panel == avaiableFireteamPanel);
		fireteamStatusPanel.SetActive(panel == fireteamStatusPanel);
		inProgressFireteamPanel.SetActive(panel == inProgressFireteamPanel);
	}
	
	
	public void FireteamMissionUpdate()
	{
		if(!Singleton<OnlineManager>.Instance.SocialNetworkConnected())
		{
			ActivateFireteamPanel(connectWithFacebookPanel);
		}
		else
		{
			
			int activeMissionID = m_gameManager.SessionData.currentMission.id;
			int activeChallengeIndex = m_gameManager.SessionData.currentChallengeIndex;
			
			if (Singleton<FireteamManager>.Instance.IsActiveFireteamMission(activeMissionID, activeChallengeIndex))
			{
				ActivateFireteamPanel(fireteamStatusPanel);
				FireteamProgressUpdate(Singleton<FireteamManager>.Instance.ActiveFireteamMission);

			}
			else if (Singleton<FireteamManager>.Instance.IsPendingFireteamMission(activeMissionID, activeChallengeIndex))
			{
				ActivateFireteamPanel(inProgressFireteamPanel);
			}
			else if (Singleton<FireteamManager>.Instance.m_playerStars < 3 && m_starCount > 2)
			{
				ActivateFireteamPanel(avaiableFireteamPanel);
			}
			else if (Singleton<FireteamManager>.Instance.m_playerStars > 2)
			{
				ActivateFireteamPanel(avaiableFireteamPanel);
			}
			else if (m_starCount < 3)
			{
				ActivateFireteamPanel(unlockFireteamPanel);
			}
			else{
				ActivateFireteamPanel(unlockFireteamPanel);
			}
		}

		if (Singleton<FireteamManager>.Instance.ActiveFireteamMission != null)
		{
			Singleton<FireteamManager>.Instance.SetMissionComplete();
		}
	}
	
	private void FireteamProgressUpdate(FireteamManager.FireteamMissionData missionData)
	{

		if (missionData == null)
		{
			return;
		}
		
		int fullBar = missionData.m_goal;
		
		float globalProgress = 0f;
		float playerProgress = 0f;

		if (fullBar > 0)
		{
			globalProgress = (float)Singleton<FireteamManager>.Instance.m_globalStats / fullBar;
			playerProgress = (float)Singleton<FireteamManager>.Instance.m_playerStats / fullBar;
		}

		CompanyChallengeManager.FireteamChallenge activeFireteamChallenge = Singleton<CompanyChallengeManager>.Instance.FindFireteamChallenge(missionData.m_missionName);
		
		if (fireteamGlobalProgress != null)
		{
			fireteamGlobalProgress.fillAmount = globalProgress;
		}
		
		if (fireteamPlayerProgress != null)
		{
			fireteamPlayerProgress.fillAmount = globalProgress + playerProgress;
		}
		
		if (fireteamObjectiveResults != null)
		{
			string localizedMissionName = LocManager.Instance.GetLocString(activeFireteamChallenge.locTitle.id);
			int fireTeamTotal = Singleton<FireteamManager>.Instance.m_globalStats + Singleton<FireteamManager>.Instance.m_playerStats;
			
			if (fireTeamTotal > Singleton<FireteamManager>.Instance.m_currentGoal)
			{
				fireTeamTotal = Singleton<FireteamManager>.Instance.m_currentGoal;

			}

			
			fireteamObjectiveResults.text = Rules.RulesManager.Instance().callbacks.GetDisplayNumber(fireTeamTotal);
		}
	
		// fireteamStartingValue is left out
		if (fireteamObjectiveValue != null)
		{ 
			fireteamObjectiveValue.text = Rules.RulesManager.Instance().callbacks.GetDisplayNumber(Singleton<FireteamManager>.Instance.m_currentGoal);
		}
		
		
		if (fireteamMissionStatus != null)
		{
			fireteamMissionStatus.text = StringVariableDecoder.Substitute( LocManager.Instance.GetLocString(activeFireteamChallenge.locDescription.id) );
		}
		
		if (fireteamTimeRemaining != null)
		{
			fireteamTimeRemaining.text = "0:00:00";
		
		}
	}
	
	private void FireteamTimerUpdate()
	{

		if (fireteamStatusPanel.activeSelf)
		{
			fireteamTimeRemaining.text = Singleton<FireteamManager>.Instance.TimeRemainingString();
		}
	}
	
	private bool UpdateSocialHelper(string label, GameObject button, GameObject enabled)
	{
		bool toggled = false;
		SocialWrapper.ISocialNetwork social = Singleton<OnlineManager>.Instance.SelectSocialNetwork(label);
		
		bool exists = (social != null);
		if(button != null)
		{
			button.SetActive(exists);
		}
		if(enabled != null)
		{
			enabled.SetActive(exists);
		}
		if(exists && enabled != null)
		{
			toggled = true;
			GameObject g = enabled.transform.FindChild("Connected").gameObject;
			g.SetActive( social.Status == SocialWrapper.SocialNetworkStatus.LOGGED_IN_WITH_ACCESS);
			
			g = enabled.transform.FindChild("notConnected").gameObject;
			g.SetActive( social.Status != SocialWrapper.SocialNetworkStatus.LOGGED_IN_WITH_ACCESS);
		}
		
		return toggled;	
	}
	
	public void OnDestroy()
	{
		// Stop the sounds if for some reason we left the screen instead of letting it expire
		if (killValueSound)
		{
			killValueSound.Stop();
		}
		if(comboValueSound)
		{
			comboValueSound.Stop();
		}
		if(timeValueSound)
		{
			timeValueSound.Stop();
		}
		if(woundValueSound)
		{
			woundValueSound.Stop();
		}
	}
	
	
	bool killValueSoundPlaying = false;
	bool comboValueSoundPlaying = false;
	bool timeValueSoundPlaying = false;
	bool woundValueSoundPlaying = false;
	AudioObject killValueSound = null;
	AudioObject comboValueSound = null;
	AudioObject timeValueSound = null;
	AudioObject woundValueSound = null;
}
