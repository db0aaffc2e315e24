/*
 * Drives the end-of-level popup as a per-frame state machine. Enabling the object hides the HUD,
 * turns off auto-pause and flags looping music to stop. Update then steps through panels: the
 * mission result, an optional fire-team unlock and the spoils, or a checkpoint panel on tutorial
 * levels. Each stage waits on the Animator's "PlayFull" bool and the "AnimatoinNotPlaying" state
 * tag, and each Init method shows its own widgets while hiding the others. A click after the first
 * stage jumps straight to the results scene, and every path that leaves the scene sets
 * stopLoopingMusic back to false.
 */
using UnityEngine;

public class LevelEndPopupManager : MonoBehaviour
{
	public Animator LevelEndPopupAnimation;
	public GameObject[] LevelStarResults;
	/// <summary>
	/// Gates PlayStarSFX. It is set on each enable and cleared by the Init methods of the
	/// fire-team, loot and spoils panels, so star sounds stop once the star view is replaced.
	/// </summary>
	public bool canStarsPlayTheirSoundPlease;
	public GameObject FireTeamUnlockedDetails;
	public GameObject ItemParent;
	public UILabel ItemNameLabel;
	public GameObject ScoreParent;
	public UILabel ScoreAmountLabel;
	public GameObject SpoilsParent;
	public UILabel SpoilsAmountLabel;
	public GameObject ChallengeIconParent;
	public GameObject[] ChallengeIcon;
	public GameObject FireTeamIcon;
	public GameObject CurrencyIconParent;
	public GameObject GearIconParent;
	public UISprite GearIconSprite;
	public GameObject ItemLabelParent;
	public GameObject FireTeamUnlockedTitle;
	public GameObject RetryContinueParent;
	public GameObject RetrySellDetails;
	public UILabel CacheAmountLabel;
	public UIButton ContinueButton;
	public UIButton RetryButton;
	public GameObject SpoilsLabelParent;
	public GameObject MissionCompleteTitleLabelParent;
	public GameObject CheckpointCompleteParent;
	public GameObject[] HideHud;
	/// <summary>
	/// Update relies on this declared order. The skip check compares states numerically, so only
	/// states declared after WaitForCheckpointReachedEnd, other than Complete, can be skipped by a
	/// click.
	/// </summary>
	public enum LevelEndPopupStates
	{
		Inactive,
		StartMissionComplete,
		WaitForCheckpointReachedEnd,
		WaitToStartFireTeamUnlocked,
		WaitToStartWargear,
		WaitToStartContinue,
		WaitToFreezeContinue,
		SkipThisAnimationIDontLike,
		Complete
	}

	/// <summary>
	/// Reset to StartMissionComplete on every enable and to Inactive on disable. Inactive falls to
	/// the default case, so Update does nothing while disabled.
	/// </summary>
	private LevelEndPopupStates currentLevelEndState;
	SessionData sessionData;

	/// <summary>
	/// Index into levelLootRewards read by InitWargear; reset to -1 on each enable.
	/// </summary>
	private int lootIndex = -1;

	/// <summary>
	/// sessionData is refreshed on every enable, so the Init methods and the retry payout read the
	/// current session's level results.
	/// </summary>
	void OnEnable()
	{
		sessionData = Singleton<GameManager>.Instance.SessionData;
		lootIndex = -1;
		currentLevelEndState = LevelEndPopupStates.StartMissionComplete;	//start off the animation

		//init button onClick callbacks
		canStarsPlayTheirSoundPlease = true;
		// These handlers are removed again in OnDisable. Keeping the add and remove in pairs stops
		// them stacking up, which would fire a transition more than once per click after the popup
		// is re-enabled.
		UIEventListener.Get(ContinueButton.gameObject).onClick	+= ContinueButtonClick;
		UIEventListener.Get(RetryButton.gameObject).onClick		+= RetryButtonClick;

		//turn off hud
		for( int i = 0; i < HideHud.Length; ++i )
		{
			HideHud[i].SetActive( false );
		}

		//stop the level update
		if( Singleton<SceneController>.Exists )
		{
			Singleton<SceneController>.Instance.AutoPauseEnabled = false;
		}

		Singleton<Audio.AudioManager>.Instance.stopLoopingMusic = true;	//stop the looping audio since the level ended

	}
	/// <summary>
	/// Undoes OnEnable by turning the HUD objects back on and restoring auto-pause. The music flag
	/// is left alone here; each transition path clears it instead.
	/// </summary>
	void OnDisable()
	{
		currentLevelEndState = LevelEndPopupStates.Inactive;
		//remove button onClick callbacks
		UIEventListener.Get(ContinueButton.gameObject).onClick	-= ContinueButtonClick;
		UIEventListener.Get(RetryButton.gameObject).onClick		-= RetryButtonClick;

		//turn on hud
		for( int i = 0; i < HideHud.Length; ++i )
		{
			HideHud[i].SetActive( true );
		}

		//restart the level update
		if( Singleton<SceneController>.Exists )
		{
			Singleton<SceneController>.Instance.AutoPauseEnabled = true;
		}

	}

	/// <summary>
	/// This is the same exit as the skip state and the end of the spoils stage: load the results
	/// scene and let looping music play again.
	/// </summary>
	void ContinueButtonClick( GameObject go )
	{
		Singleton<GameManager>.Instance.TransitionScene( "level_results_screen", false );
		Singleton<Audio.AudioManager>.Instance.stopLoopingMusic = false;
	}
	/// <summary>
	/// Sums the sell price of every loot reward; for example, two items worth 40 and 25 give 65. A
	/// positive total is credited as currency, a total of zero or less gives nothing, and then the
	/// "1. prototype_level" scene is reloaded. The total must match the one InitContinueRetry shows
	/// in CacheAmountLabel.
	/// </summary>
	void RetryButtonClick( GameObject go )
	{
		// add to wallet
		int sellResult = 0;
		for( int i = 0; i < sessionData.levelResultsData.levelLootRewards.Count; ++i )
		{
			PlayerData.StoreItem item = sessionData.levelResultsData.levelLootRewards[i];
			Rules.Wargear gear = Rules.RulesManager.Instance().GetByName<Rules.Wargear>( item.itemName );
			sellResult += GameLogicFunctions.GenerateItemSellPrice( item.itemLevel, gear);
		}
		if( sellResult > 0 )
		{
			// The ("mission", "reward") key pair tags the award before the amount is appended and
			// passed to GiveCurrency.
			var gameplayCurrencyAward = new Rules.KeyValueData( "mission", "reward" );
			GameLogicFunctions.AppendCurrencyToKeyValueData( ref gameplayCurrencyAward, sellResult );
			GameLogicFunctions.GiveCurrency( gameplayCurrencyAward, true );
		}

		Singleton<GameManager>.Instance.TransitionScene( "1. prototype_level", false );
		Singleton<Audio.AudioManager>.Instance.stopLoopingMusic = false;
	}

	/// <summary>
	/// Lights only the star object whose index equals levelStars. For example, levelStars 2
	/// activates LevelStarResults[2] and hides the others. Only the ChallengeIcon at
	/// currentChallengeIndex is shown in the same way, and an out-of-range value leaves every entry
	/// off.
	/// </summary>
	void InitMissionComplete()
	{
		for(int i = 0; i < LevelStarResults.Length; ++i )
		{
			if( i == sessionData.levelResultsData.levelStars )
			{
				LevelStarResults[i].SetActive( true );
			}
			else
			{
				LevelStarResults[i].SetActive( false );
			}
		}
		ScoreParent.SetActive( true );
		ScoreAmountLabel.text = sessionData.levelResultsData.levelScore.ToString();

		ChallengeIconParent.SetActive( true );
		for(int i = 0; i < ChallengeIcon.Length; ++i )
		{
			if( i == sessionData.currentChallengeIndex )
			{
				ChallengeIcon[i].SetActive( true );
			}
			else
			{
				ChallengeIcon[i].SetActive( false );
			}
		}
		MissionCompleteTitleLabelParent.SetActive( true );

		FireTeamUnlockedDetails.SetActive( false );
		FireTeamIcon.SetActive( false );
		FireTeamUnlockedTitle.SetActive( false );
		ItemParent.SetActive( false );
		GearIconParent.SetActive( false );
		ItemLabelParent.SetActive( false );
		SpoilsParent.SetActive( false );
		CurrencyIconParent.SetActive( false );
		SpoilsLabelParent.SetActive( false );
		RetryContinueParent.SetActive( false );
		RetrySellDetails.SetActive( false );
		CheckpointCompleteParent.SetActive( false );
	}
	/// <summary>
	/// Shows the fire-team unlock widgets and hides the rest. Update calls it once the mission
	/// result animation has finished, when unlockedFireTeamMission is set.
	/// </summary>
	void InitFireTeamUnlocked()
	{
		FireTeamUnlockedDetails.SetActive( true );
		FireTeamIcon.SetActive( true );
		FireTeamUnlockedTitle.SetActive( true );
		for(int i = 0; i < LevelStarResults.Length; ++i )
		{
			LevelStarResults[i].SetActive( false );
		}
		canStarsPlayTheirSoundPlease = false;
		ScoreParent.SetActive( false );
		ChallengeIconParent.SetActive( false );
		MissionCompleteTitleLabelParent.SetActive( false );
		ItemParent.SetActive( false );
		GearIconParent.SetActive( false );
		ItemLabelParent.SetActive( false );
		SpoilsParent.SetActive( false );
		CurrencyIconParent.SetActive( false );
		SpoilsLabelParent.SetActive( false );
		RetryContinueParent.SetActive( false );
		RetrySellDetails.SetActive( false );
		CheckpointCompleteParent.SetActive( false );
	}
	/// <summary>
	/// Shows one loot reward: its name is localised through gear.locName and coloured from
	/// rarityColors.nameColorEntries indexed by gear.rarity. The icon sprite is "iconS_" plus
	/// gear.icon, so icon "axe" gives "iconS_axe". Returns early, leaving the panels unchanged,
	/// when lootIndex is at or past the end of the list.
	/// </summary>
	void InitWargear()
	{
		if( sessionData.levelResultsData.levelLootRewards.Count <= lootIndex )
		{
			return;
		}
		PlayerData.StoreItem item = sessionData.levelResultsData.levelLootRewards[lootIndex];
		Rules.Wargear gear = Rules.RulesManager.Instance().GetByName<Rules.Wargear>( item.itemName );
		ItemParent.SetActive( true );
		ItemNameLabel.text = TalviNia.LocManager.Instance.GetLocString( gear.locName.id );
		ItemNameLabel.color = sessionData.rarityColors.nameColorEntries[ gear.rarity ].color;
		string iconString = "iconS_" + gear.icon;
		GearIconSprite.spriteName = iconString;
		GearIconParent.SetActive( true );
		ItemLabelParent.SetActive( true );
		for(int i = 0; i < LevelStarResults.Length; ++i )
		{
			LevelStarResults[i].SetActive( false );
		}
		canStarsPlayTheirSoundPlease = false;
		ScoreParent.SetActive( false );
		ChallengeIconParent.SetActive( false );
		MissionCompleteTitleLabelParent.SetActive( false );
		FireTeamUnlockedDetails.SetActive( false );
		FireTeamIcon.SetActive( false );
		FireTeamUnlockedTitle.SetActive( false );
		SpoilsParent.SetActive( false );
		CurrencyIconParent.SetActive( false );
		SpoilsLabelParent.SetActive( false );
		RetryContinueParent.SetActive( false );
		RetrySellDetails.SetActive( false );
		CheckpointCompleteParent.SetActive( false );
	}
	/// <summary>
	/// Shows levelRewardCurrency in the spoils label with its currency icon and hides every other
	/// panel.
	/// </summary>
	void InitSpoils()
	{
		SpoilsAmountLabel.text = sessionData.levelResultsData.levelRewardCurrency.ToString();
		SpoilsParent.SetActive( true );
		CurrencyIconParent.SetActive( true );
		SpoilsLabelParent.SetActive( true );
		for(int i = 0; i < LevelStarResults.Length; ++i )
		{
			LevelStarResults[i].SetActive( false );
		}
		canStarsPlayTheirSoundPlease = false;
		ScoreParent.SetActive( false );
		ChallengeIconParent.SetActive( false );
		MissionCompleteTitleLabelParent.SetActive( false );
		FireTeamUnlockedDetails.SetActive( false );
		FireTeamIcon.SetActive( false );
		FireTeamUnlockedTitle.SetActive( false );
		ItemParent.SetActive( false );
		GearIconParent.SetActive( false );
		ItemLabelParent.SetActive( false );
		RetryContinueParent.SetActive( false );
		RetrySellDetails.SetActive( false );
		CheckpointCompleteParent.SetActive( false );
	}
	/// <summary>
	/// Computes the same sell total that RetryButtonClick pays out and shows it in
	/// CacheAmountLabel. The sell details stay hidden when the total is zero or less.
	/// </summary>
	void InitContinueRetry()
	{
		int sellSum = 0;
		for( int i = 0; i < sessionData.levelResultsData.levelLootRewards.Count; ++i )
		{
			PlayerData.StoreItem item = sessionData.levelResultsData.levelLootRewards[i];
			Rules.Wargear gear = Rules.RulesManager.Instance().GetByName<Rules.Wargear>( item.itemName );
			sellSum += GameLogicFunctions.GenerateItemSellPrice( item.itemLevel, gear);
		}
		if( sellSum <= 0 )
		{
			RetrySellDetails.SetActive( false );
		}
		else
		{
			CacheAmountLabel.text = sellSum.ToString();
			RetrySellDetails.SetActive( true );
		}

		RetryContinueParent.SetActive( true );
		for(int i = 0; i < LevelStarResults.Length; ++i )
		{
			LevelStarResults[i].SetActive( false );
		}
		ScoreParent.SetActive( false );
		ChallengeIconParent.SetActive( false );
		MissionCompleteTitleLabelParent.SetActive( false );
		FireTeamUnlockedDetails.SetActive( false );
		FireTeamIcon.SetActive( false );
		FireTeamUnlockedTitle.SetActive( false );
		ItemParent.SetActive( false );
		GearIconParent.SetActive( false );
		ItemLabelParent.SetActive( false );
		SpoilsParent.SetActive( false );
		CurrencyIconParent.SetActive( false );
		SpoilsLabelParent.SetActive( false );
		CheckpointCompleteParent.SetActive( false );
	}
	/// <summary>
	/// Shown only on tutorial levels: turns on CheckpointCompleteParent and hides every other
	/// widget.
	/// </summary>
	void InitCheckpointReached()
	{
		CheckpointCompleteParent.SetActive( true );
		for(int i = 0; i < LevelStarResults.Length; ++i )
		{
			LevelStarResults[i].SetActive( false );
		}
		ScoreParent.SetActive( false );
		ChallengeIconParent.SetActive( false );
		MissionCompleteTitleLabelParent.SetActive( false );
		FireTeamUnlockedDetails.SetActive( false );
		FireTeamIcon.SetActive( false );
		FireTeamUnlockedTitle.SetActive( false );
		ItemParent.SetActive( false );
		GearIconParent.SetActive( false );
		ItemLabelParent.SetActive( false );
		SpoilsParent.SetActive( false );
		CurrencyIconParent.SetActive( false );
		SpoilsLabelParent.SetActive( false );
		RetryContinueParent.SetActive( false );
		RetrySellDetails.SetActive( false );
	}

	void Update()
	{
		// A press only counts once the popup is past the checkpoint wait. The first stage and the
		// tutorial wait always run to completion.
		if( Input.GetMouseButtonDown(0) ) // skip the animations
		{
			if( currentLevelEndState != LevelEndPopupStates.Complete &&
				currentLevelEndState > LevelEndPopupStates.WaitForCheckpointReachedEnd )
			{
				currentLevelEndState = LevelEndPopupStates.SkipThisAnimationIDontLike;
			}
		}
		switch( currentLevelEndState )
		{
			// Runs once per enable. It picks the tutorial checkpoint path or the mission result
			// path, chooses the next wait state from unlockedFireTeamMission, and raises
			// "PlayFull" to start the animation.
			case LevelEndPopupStates.StartMissionComplete:
				if( Singleton<LevelManager>.Exists && Singleton<LevelManager>.Instance.IsTutorialLevel )
				{
					InitCheckpointReached();
					currentLevelEndState = LevelEndPopupStates.WaitForCheckpointReachedEnd;
				}
				else
				{
					InitMissionComplete();
					if( sessionData.levelResultsData.unlockedFireTeamMission )
					{
						currentLevelEndState = LevelEndPopupStates.WaitToStartFireTeamUnlocked;
					}
					else
					{
						currentLevelEndState = LevelEndPopupStates.WaitToStartWargear;
					}
				}
				LevelEndPopupAnimation.SetBool( "PlayFull", true );
				break;
			// Each stage uses a two-phase wait. While "PlayFull" is true, it waits until the
			// layer-0 state no longer carries the "AnimatoinNotPlaying" tag, meaning the animation
			// has begun, and then clears the bool. It then waits for the tag to return. Without
			// the first phase the tag would still read idle right after SetBool, and the stage
			// would end at once.
			case LevelEndPopupStates.WaitForCheckpointReachedEnd:
				if( LevelEndPopupAnimation.GetBool( "PlayFull" ))
				{
					if( !LevelEndPopupAnimation.GetCurrentAnimatorStateInfo(0).tagHash.Equals( Animator.StringToHash( "AnimatoinNotPlaying" ) ) )
					{
						LevelEndPopupAnimation.SetBool( "PlayFull", false );
					}
				}
				else if( LevelEndPopupAnimation.GetCurrentAnimatorStateInfo(0).tagHash.Equals( Animator.StringToHash( "AnimatoinNotPlaying" ) ) )
				{
						// Tutorial exit: makes "marineTutorial" the host character, whether or not
						// the "host" key already exists, and equips its creation loot before the
						// naming screen loads.
						var GameData = Singleton<GameManager>.Instance.SessionData.characterData;
					if( GameData.ContainsKey( "host" ) )
					{
						Singleton<GameManager>.Instance.SessionData.characterData["host"] = "marineTutorial";
					}
					else
					{
						Singleton<GameManager>.Instance.SessionData.characterData.Add( "host", "marineTutorial" );
					}
						System.Collections.Generic.List<string> linked;
						System.Collections.Generic.List<Rules.ComplexLootResult> nonLinked;
					var gear = Rules.RulesManager.Instance().GetByName<Rules.Object>( "marineTutorial" );
						WargearManager wargearManager = Singleton<GameManager>.Instance.SessionData.InventoryPlayerObject.GetComponent<WargearManager>();
					// Calls lootOnCreation.Execute with 1 and the tutorial object; its linked and
					// nonLinked outputs are not used here.
					var tutorialGear = gear.lootOnCreation.Execute( 1, gear, out linked, out nonLinked );
						// Adds one level per returned item so EquipWargear receives two lists of
						// the same length; three items give levels [99, 99, 99].
						System.Collections.Generic.List<int> levels = new System.Collections.Generic.List<int>();
						for( int j = 0; j < tutorialGear.Count; ++j )
						{
							levels.Add( 99 );
						}
						wargearManager.EquipWargear( tutorialGear, levels );
					Singleton<GameManager>.Instance.TransitionScene( "NameSpaceMarineScreen", false );
					Singleton<Audio.AudioManager>.Instance.stopLoopingMusic = false;
					// Complete ends processing, and clicks no longer switch the state to skip.
					currentLevelEndState = LevelEndPopupStates.Complete;
					CarnageAnalytics.LevelStarted( PelreTor.Localytics.Instance, true );
				}
				break;
			// After the unlock panel is set up, "PlayFull" is raised again so the same two-phase
			// wait runs for the next stage.
			case LevelEndPopupStates.WaitToStartFireTeamUnlocked:
				if( LevelEndPopupAnimation.GetBool( "PlayFull" ))
				{
					if( !LevelEndPopupAnimation.GetCurrentAnimatorStateInfo(0).tagHash.Equals( Animator.StringToHash( "AnimatoinNotPlaying" ) ) )
					{
						LevelEndPopupAnimation.SetBool( "PlayFull", false );
					}
				}
				else if( LevelEndPopupAnimation.GetCurrentAnimatorStateInfo(0).tagHash.Equals( Animator.StringToHash( "AnimatoinNotPlaying" ) ) )
				{
					InitFireTeamUnlocked();
					currentLevelEndState = LevelEndPopupStates.WaitToStartWargear;
					LevelEndPopupAnimation.SetBool( "PlayFull", true );
				}
				break;
			// The panel set up when this wait ends is spoils; the continue stage then waits on
			// that animation.
			case LevelEndPopupStates.WaitToStartWargear:
				if( LevelEndPopupAnimation.GetBool( "PlayFull" ))
				{
					if( !LevelEndPopupAnimation.GetCurrentAnimatorStateInfo(0).tagHash.Equals( Animator.StringToHash( "AnimatoinNotPlaying" ) ) )
					{
						LevelEndPopupAnimation.SetBool( "PlayFull", false );
					}
				}
				else if( LevelEndPopupAnimation.GetCurrentAnimatorStateInfo(0).tagHash.Equals( Animator.StringToHash( "AnimatoinNotPlaying" ) ) )
				{
					InitSpoils();
					currentLevelEndState = LevelEndPopupStates.WaitToStartContinue;
					LevelEndPopupAnimation.SetBool( "PlayFull", true );
				}
				break;
			// When the spoils animation ends, the popup loads the results scene by itself, without
			// waiting for a button press.
			case LevelEndPopupStates.WaitToStartContinue:
				if( LevelEndPopupAnimation.GetBool( "PlayFull" ))
				{
					if( !LevelEndPopupAnimation.GetCurrentAnimatorStateInfo(0).tagHash.Equals( Animator.StringToHash( "AnimatoinNotPlaying" ) ) )
					{
						LevelEndPopupAnimation.SetBool( "PlayFull", false );
					}
				}
				else if( LevelEndPopupAnimation.GetCurrentAnimatorStateInfo(0).tagHash.Equals( Animator.StringToHash( "AnimatoinNotPlaying" ) ) )
				{
					Singleton<GameManager>.Instance.TransitionScene( "level_results_screen", false );
					Singleton<Audio.AudioManager>.Instance.stopLoopingMusic = false;
					currentLevelEndState = LevelEndPopupStates.Complete;
				}
				break;
			// Uses "PlayShort" instead of "PlayFull": clears it if set and completes as soon as
			// the layer reports the idle tag.
			case LevelEndPopupStates.WaitToFreezeContinue:
				if( LevelEndPopupAnimation.GetBool( "PlayShort" ))
				{
					LevelEndPopupAnimation.SetBool( "PlayShort", false );
				}
				if( LevelEndPopupAnimation.GetCurrentAnimatorStateInfo(0).tagHash.Equals( Animator.StringToHash( "AnimatoinNotPlaying" ) ) )
				{
					currentLevelEndState = LevelEndPopupStates.Complete;
				}
				break;
			// Set by a click earlier in this same Update call, so the results scene is loaded in
			// the frame of the click.
			case LevelEndPopupStates.SkipThisAnimationIDontLike:
				Singleton<GameManager>.Instance.TransitionScene( "level_results_screen", false );
				Singleton<Audio.AudioManager>.Instance.stopLoopingMusic = false;
				currentLevelEndState = LevelEndPopupStates.Complete;
				break;
			default:
				break;
		}
	}
	/// <summary>
	/// Looks up the SFX trigger by name, passing true as GetByName's second argument, and plays it
	/// through the audio manager.
	/// </summary>
	public void PlaySFX( string triggerString )
	{
		var trigger = Rules.RulesManager.Instance().GetByName<Rules.SFXTrigger>( triggerString, true );

		Singleton<Audio.AudioManager>.Instance.PlaySFX( trigger );
	}
	/// <summary>
	/// Plays the star sound for starNumber only while the star view is up and the level earned at
	/// least that many stars. With levelStars 2, stars 1 and 2 play and star 3 stays silent.
	/// </summary>
	public void PlayStarSFX( int starNumber )
	{
		if(	canStarsPlayTheirSoundPlease &&
			sessionData.levelResultsData.levelStars >= starNumber )
		{
			var trigger = Rules.RulesManager.Instance().GetByName<Rules.SFXTrigger>( "levelEndStar" );
			
			Singleton<Audio.AudioManager>.Instance.PlaySFX( trigger );
		}
	}
}
