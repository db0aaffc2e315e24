/*
 * Runs a level's start-up as a state machine, then handles game speed, pausing, quality and
 * quitting. Initialize disables input, caches the rules handle, HUD and campaign data, and
 * subscribes to level completion. Update then advances InitializationUpdate one state at a time
 * once each state's condition holds, ending by enabling input and starting the level. Smooth
 * game-speed changes run through an iTween that calls UpdateAdjustGameSpeed. The
 * m_adjustingGameSpeed flag lets pausing, level completion or an instant change stop an unfinished
 * tween from overwriting the speed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Rules;
using Audio;
using Extensions;
using TalviNia;
using TransitionType = Utilities.Objects.TransitionType;
using Utilities.Objects;
using Elements = Utilities.Objects.ElementsDefinition.Elements;

public class SceneController : Singleton<SceneController> {
	/// <summary>
	/// States are visited in the order declared, at most one step per frame.
	/// </summary>
	public enum InitializationState{Start, WaitingForLevelManager, WaitingForHUD, WaitingForSceneController, WaitingForPlayerSetup, WaitingForTransitionWipe, EnablingInput, Ready}

	/// <summary>
	/// The state machine starts here and stays at Ready once reached.
	/// </summary>
	private InitializationState m_initializationState = InitializationState.Start;
	private bool m_autoPauseEnabled = true;
	
	public RulesHandle RulesHandle{get{return m_rulesHandle;}}
	public bool PauseScreenUp{get{return m_pauseScreenUp;}}
	public bool AutoPauseEnabled{get{return m_autoPauseEnabled;} set{m_autoPauseEnabled = value;}}
	
	private RulesHandle m_rulesHandle;
	
	public PopupUIManager popupUIManager;
	private PlayerHUD m_playerHud;
	
	private GameplayLogicHandler m_gameplayLogicHandler;
	
	private CampaignData m_campaignData;
	
	private bool m_pauseScreenUp;

	/// <summary>
	/// While false, tween updates are ignored even if the tween is still running.
	/// </summary>
	private bool m_adjustingGameSpeed = false;
	/// <summary>
	/// Holds the speed saved when pausing, which PauseGame restores when unpausing.
	/// </summary>
	private float m_cachedGameSpeed = 0f;
	
	/// <summary>
	/// The main player must already exist on LevelManager, since its GameplayLogicHandler is read
	/// here.
	/// </summary>
	public void Initialize(){
		Singleton<EasyTouchInputReceiver>.Instance.DisableInput();
		
		m_rulesHandle = GetComponent<RulesHandle>();
		if(m_rulesHandle == null){
			m_rulesHandle = gameObject.AddComponent<RulesHandle>();
		}
		
		m_playerHud = FindObjectOfType(typeof(PlayerHUD)) as PlayerHUD;
		
		m_gameplayLogicHandler = Singleton<LevelManager>.Instance.MainPlayer.GetComponent<GameplayLogicHandler>();
		m_campaignData = Singleton<GameManager>.Instance.SavedData.CampaignData;
		
		Singleton<LevelManager>.Instance.GetCallbacks<LevelManagerCallbacks>().OnLevelComplete += OnLevelCompleteEvent;
	}
	
	void Update(){
		InitializationUpdate();
	}
	
	void InitializationUpdate(){
		switch(m_initializationState){
			case InitializationState.Start :
				// The first frame only moves on, so the LevelManager check starts one frame later.
				m_initializationState = InitializationState.WaitingForLevelManager;
			
				break;
				
			case InitializationState.WaitingForLevelManager :
				if(Singleton<LevelManager>.Exists && !Singleton<LevelManager>.Instance.SettingUpLevel){
					m_initializationState = InitializationState.WaitingForHUD;
				}
			
				break;

			case InitializationState.WaitingForHUD :			
				// m_playerHud comes from FindObjectOfType in Initialize and is null if no
				// PlayerHUD exists in the scene.
				if(m_playerHud.IsReady){
					m_initializationState = InitializationState.WaitingForSceneController;
				}
			
				break;
				
			case InitializationState.WaitingForSceneController :
				// This state does its work once and advances unconditionally.
				Rules.Status statusToTransistionTo = RulesManager.Instance().GetByName<Rules.Status>("sceneControllerStatus", true);
				m_rulesHandle.RulesMixin.AddStatus(statusToTransistionTo, gameObject, gameObject, -1);
				m_rulesHandle.FireEvent("hud_active", Singleton<LevelManager>.Instance.MainPlayer, Singleton<LevelManager>.Instance.MainPlayer);
				
				RefreshBoostIndicators();
			
				m_initializationState = InitializationState.WaitingForPlayerSetup;
			
				break;
				
			case InitializationState.WaitingForPlayerSetup :
				if(Singleton<LevelManager>.Instance.MainPlayer.GetComponent<CharacterManager>().SetupComplete){
					// Garbage is collected once, after player setup and before the wipe reveals
					// the scene.
					System.GC.Collect();
					m_initializationState = InitializationState.WaitingForTransitionWipe;
				}
			
				break;
				
			case InitializationState.WaitingForTransitionWipe :				
				Singleton<GameManager>.Instance.TransitionWipe.GetComponent<TransitionMonitor>().StartEnter();
				Singleton<GameManager>.Instance.TransitionWipe.GetComponent<TransitionMonitor>().RestoreAutomaticWipeTriggers();
				
				m_initializationState = InitializationState.EnablingInput;
			
				break;
				
			case InitializationState.EnablingInput :
				// This re-enables the input that Initialize disabled. The state becomes Ready
				// before StartLevel runs.
				Singleton<EasyTouchInputReceiver>.Instance.EnableInput();
			
				m_initializationState = InitializationState.Ready;
				Singleton<LevelManager>.Instance.StartLevel();
			
				break;
				
			case InitializationState.Ready :
				break;
		}
	}
	
	public void OpenStartGates(){
	}
	
	/// <summary>
	/// A positive time tweens from the current speed to the target. For example,
	/// AdjustGameSpeed(0.5f) moves from 1 to 0.5 over 0.2 s. A time of zero or less sets the speed
	/// at once and clears the flag, so any running tween stops having an effect.
	/// </summary>
	public void AdjustGameSpeed(float to, float time=0.2f){
		if(time > 0){
			Hashtable iTweenArguments = new Hashtable();
			iTweenArguments.Add("from", Singleton<GameManager>.Instance.GameSpeed);
			iTweenArguments.Add("to", to);
			iTweenArguments.Add("time", time);
			iTweenArguments.Add("onupdatetarget", gameObject);
			iTweenArguments.Add("onupdate", "UpdateAdjustGameSpeed");
			iTween.ValueTo(Singleton<SceneController>.Instance.gameObject, iTweenArguments);
			m_adjustingGameSpeed = true;
		}else{
			Singleton<GameManager>.Instance.GameSpeed = to;
			m_adjustingGameSpeed = false;
		}
	}
	
	public void UpdateAdjustGameSpeed(float val){
		if(m_adjustingGameSpeed){
			Singleton<GameManager>.Instance.GameSpeed = val;
		}
	}
	
	private void OnLevelCompleteEvent(Hashtable data){
		// Level completion restores normal speed and stops any tween from changing it.
		Singleton<GameManager>.Instance.GameSpeed = 1;
		m_adjustingGameSpeed = false;
	}
	
	private void OnApplicationPause(bool pause){
		if(!AutoPauseEnabled){
			return;
		}
		
		// Auto-pauses only when start-up is done, no pause screen is up, and the app is going into
		// the background.
		if(m_initializationState == InitializationState.Ready && !m_pauseScreenUp && pause && Singleton<LevelManager>.Exists){	
			GameObject Player = Singleton<LevelManager>.Instance.MainPlayer;
			if (Player != null){
				RulesHandle _rulesHandle = Player.GetComponent<RulesHandle>();
		
				if(_rulesHandle != null){
					List<StatusInstance> list = new List<StatusInstance>();
					bool hasGamePrep = _rulesHandle.RulesMixin.HasStatusWithTag("gamePrep", ref list);
					bool countdown   = _rulesHandle.RulesMixin.HasStatusWithTag("countdown", ref list);
					bool isActive    = _rulesHandle.RulesMixin.HasStatusWithTag("active", ref list);

					if(isActive){
						//if not in gameprep, or in gameprep but in countdown state
						if(!hasGamePrep || (hasGamePrep && countdown)){
							if(GameplayScreenContext.Instance != null){
								GameplayScreenContext.Instance.PauseGame();
							}
							
							GameObject pauseButton = GameObject.Find("Pause Button");
							if(pauseButton != null){
								ButtonSetWindowsVisibility pauseButtonScript = pauseButton.GetComponent<ButtonSetWindowsVisibility>();
								if(pauseButtonScript != null){
									pauseButtonScript.ButtonPress(gameObject);
									// The flag is set only when the pause button script was found
									// and pressed.
									m_pauseScreenUp = true;
								}
							}
						}
					}
				}
			}
		}
	}
	
	public void ToggleQuality(){
		int qualityLevel = QualitySettings.GetQualityLevel();
		string nextQuality = "Beautiful";
		
		// Switches between two named quality levels and updates the HUD label and the camera's far
		// clip plane to match. From any other level it moves to Beautiful and leaves the label and
		// clip plane as they are.
		if(QualitySettings.names[qualityLevel].Equals("Beautiful")){
			nextQuality = "Fastest";
			m_playerHud.GetElement("Label_temp_quality").GetComponent<UILabel>().text = "SQ";
			Singleton<LevelManager>.Instance.GameplayCamera.camera.farClipPlane = 100;
		} else if(QualitySettings.names[qualityLevel].Equals("Fastest")){
			nextQuality = "Beautiful";
			m_playerHud.GetElement("Label_temp_quality").GetComponent<UILabel>().text = "HQ";
			Singleton<LevelManager>.Instance.GameplayCamera.camera.farClipPlane = 400;
		}
		
		// The level is looked up by name. If no such name exists, the quality stays unchanged.
		for(int i=0; i<QualitySettings.names.Length; i++){
			if(QualitySettings.names[i] == nextQuality){
				QualitySettings.SetQualityLevel(i);
				break;
			}
		}
	}
	
	public void ShowIngameOptions(){
		Rules.Popup popupToOpen = RulesManager.Instance().GetByName<Rules.Popup>("inGameOptions", true);
		popupToOpen.Execute(null, null);
	}

	public void PauseGame(CameraPolicy pauseCam = null){
		// PauseGame toggles, so a call while paused restores the speed cached by the earlier
		// pause.
		if(m_pauseScreenUp){
			AudioManager.Instance.UnPauseMusic();
			//unpausing, so put back the game speed to what it was
			Singleton<GameManager>.Instance.GameSpeed = m_cachedGameSpeed;
			m_cachedGameSpeed = 0;
			m_adjustingGameSpeed = false;
			
			//reset the falling in case we're paused trying to go over an edge
			AnimationController ac = Singleton<LevelManager>.Instance.MainPlayer.GetComponentInChildren<AnimationController>();
			if(ac != null){
				ac.ForceInput("Falling", false);
			}
			
			m_pauseScreenUp = false;
		}else{		
			AudioManager.Instance.PauseMusic();
			m_cachedGameSpeed = Singleton<GameManager>.Instance.GameSpeed;
			Singleton<GameManager>.Instance.GameSpeed = 0;
			m_pauseScreenUp = true;
			m_adjustingGameSpeed = false;

			if(pauseCam != null){
				// Any exception from the camera switch is swallowed, so the game is still paused.
				try{
					Singleton<LevelManager>.Instance.GameplayCamera.SwitchToCameraPolicy(pauseCam, Singleton<LevelManager>.Instance.MainPlayer, true);
				}catch(System.Exception){
				}
			}
		}
		
		SetRestartButtonStatus();
	}
	
	private void SetRestartButtonStatus(){
	}
	
	public void QuitLevel(){
		// PauseGame toggles, so this pauses or unpauses depending on the current state. The speed
		// is then forced to 1 either way before leaving for the campaign screen.
		PauseGame();
		
		Singleton<GameManager>.Instance.GameSpeed = 1;
		m_adjustingGameSpeed = false;
		
		Singleton<GameManager>.Instance.TransitionScene("campaign_screen", false);
	}
	
	public void AttemptRestart(){
	}
	
	public void AttemptFlow(){
	}

	public void AttemptRewind() {
	}
	
	public void RefreshBoostIndicators(){		
	}
	
	public void CloseGameplayPopup(){
		popupUIManager.CloseActivePopupDialog();
	}
	
	public void CloseGameplayPopup(string popupName){
		popupUIManager.ClosePopupDialog(popupName);
	}
}
