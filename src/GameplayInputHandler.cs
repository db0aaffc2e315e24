/*
 * Turns player input into actions on the main player, from two sources that drive the same
 * movement controller, entity events and rules events. Touch gestures arrive as
 * EasyTouchInputReceiver delegates, which Start wires up per InputMapping rule, and each handler
 * first checks the gesture's picked object against its mapping. Keyboard and joystick input is
 * polled once per Update, through the button and axis bindings, into a key-state array whose
 * frame-to-frame edges act as press and release events. Both paths share the block, ranged,
 * melee-charge and accelerator flags. Update reads and then clears the accelerator latch, and it
 * also advances the melee hold timer that turns a held melee into a charge.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Rules;

public class GameplayInputHandler : MonoBehaviour
{
    /// <summary>
    /// Filled in Start from LevelManager.Instance.MainPlayer's components; most handlers then use
    /// these without a null check.
    /// </summary>
    private GameObject m_player = null;
    private MovementController m_playerMovementController = null;
    private CombatData m_playerCombatData = null;
    private RulesHandle m_playerRulesHandle = null;
    /// <summary>
    /// Found by name in Awake and may be null; ExecuteMeleeAttack moves it only when present but
    /// passes it as the target either way.
    /// </summary>
    private GameObject m_rangeAttackAimer = null;
    private EntityController m_playerEntityController = null;
 
    /// <summary>
    /// Filled in Start, one entry per parsed action. A second rule for the same action makes Add
    /// throw ArgumentException, which Start's catch swallows, so that rule's delegate is never
    /// registered.
    /// </summary>
    private Dictionary<GameplayAction, InputMapping> m_inputMappingByAction = new Dictionary<GameplayAction, InputMapping>();
 
    /// <summary>
    /// Read only by HandleEndOfPlay, which acts only while this is false.
    /// </summary>
    private bool m_isPlayerAlive = true;
    /// <summary>
    /// Reset and recomputed from the key state on every UpdateUnityInput, so a true set by a
    /// gesture handler lasts only until that next poll; exposed through IsKeyPressed.
    /// </summary>
    private bool m_isKeyPressed = false;

    /// <summary>
    /// Holds the Y of the first touch seen by EndRangedAttack; the flag stops later calls from
    /// overwriting it until the shoot panel resets it.
    /// </summary>
    private class TouchDownTracker
    {
        public bool m_touchDown = false;
        public float m_touchDownY;
    }

    /// <summary>
    /// Logical keys that GetVirtualKey maps input actions onto; Invalid covers every action with no
    /// case there.
    /// </summary>
    private enum VirtualKeys
    {
        Invalid,
        Run_Forward,
        Run_Backward,
        Block,
        Jump,
        Ranged,
        Melee,
        Rage,
        Grenade,
        HealthPack
    }

    private TouchDownTracker m_touchDownTracker = new TouchDownTracker();
    private bool chargeMeleeAttack = false; // set to true when it's time to start charging the melee attack
    private bool waitingForMeleeChargeDelay = false; // set to true when waiting for the delay needed before a hold action is treated as a charge
    private float chargeTimeDelay = 0.5f; // time in seconds required for a hold to be registered as a charge
    /// <summary>
    /// Accumulates Time.deltaTime in Update while waitingForMeleeChargeDelay is set, and is zeroed
    /// by StartMeleeChargeDelay.
    /// </summary>
    private float meleeChargeTimer; // timer that tracks when the melee charge time has advanced far 
    /// <summary>
    /// Overwritten in Start from tuning data; PerformMeleeCharge fires the charge event only when
    /// the remaining resource is at least this.
    /// </summary>
    private float secondaryResourceUseMin = 20.0f; // minimum amount of secondary resource required to perform a secondary attack
    private float rangeChargeTimeDelay = 0.1f; // time in seconds required for the panel to register a ranged attack
    /// <summary>
    /// Stops OnRangedAttack from firing again on every frame or touch event of one hold; cleared
    /// when the ranged input is released.
    /// </summary>
    private bool rangeAttackActive = false;
    /// <summary>
    /// One-frame latch: input handlers set it and Update reads it and then clears it, so
    /// acceleration needs input on every frame.
    /// </summary>
    private bool acceleratorDown = false;
    /// <summary>
    /// Set only by StartBlockInputState and cleared only by EndBlockInputState; while true, Update
    /// will not accelerate and PerformMeleeCharge will not charge.
    /// </summary>
    private bool blockInputActive = false;
    
    /// <summary>
    /// This and the other swipe defaults below are overwritten in Start from the first
    /// GameTuningData entry.
    /// </summary>
    private float swipeJumpAngle = 30.0f;  ///< in degrees, with 0 as a flat horizontal swipe, and 90 as a vertical attack.
    private float swipeSpeedThreshold = 0.1f;
    private bool useSwipeVelocity = true;
    private float swipeDistanceMin = 1.0f;
    private float swipeDistanceMax = 90.0f;

    /// <summary>
    /// One table reused for every melee attack: ExecuteMeleeAttack clears it before filling it, so
    /// whoever receives it sees its contents change on the next attack.
    /// </summary>
    private Hashtable dataContext = new Hashtable();
    /// <summary>
    /// Horizontal drag offsets, taken as current minus start x, that switch blocking in
    /// AcceleratorDown. With -25 and -15, dragging 30 left starts a block, and the block ends only
    /// once the offset rises above -15; offsets between the two keep the current state.
    /// </summary>
    private float blockSwipeLeftStart = -25.0f;
    private float blockSwipeRightStart = -15.0f;
    
    /// <summary>
    /// GameplayInputHandler is the consumer of the events sent by 
    /// EasyTouchInputReceiver and handles the events in the context
    /// of the game.
    /// </summary>
    public void Awake()
    {
        // Launch controller check routine.
        StartCoroutine(CheckForControllers());

        // Find the object tracking which primary target we are shooting at
        m_rangeAttackAimer = GameObject.Find("RangeAttackAimer");
        
        // Create Easy Touch GameLoop instance
        EasyTouchInputReceiver.Create();
        // Called right after Create so that the Instance used below and in Start is the
        // initialized one.
        Singleton<EasyTouchInputReceiver>.Instance.Initialize();
        
        // Needs a PlayerHUD in the scene; the camera found under its root object is the one given
        // to EasyTouch.
        PlayerHUD playerHUD = (PlayerHUD)FindObjectOfType(typeof(PlayerHUD));
        GameObject rootGameObject = playerHUD.gameObject.transform.root.gameObject;
        Camera worldCamera = rootGameObject.GetComponentInChildren<Camera>();
        // The same camera is passed for both camera parameters.
        EasyTouch easyTouch = Singleton<EasyTouchInputReceiver>.Instance.EnableEasyTouch( worldCamera, worldCamera ) ;
        // Sets the GUI layer to the index of the "FrontEnd" layer.
        easyTouch.nGUILayers = LayerMask.NameToLayer( "FrontEnd" ) ; // no GUI
    }
    
    /// <summary>
    /// Start this instance.  GameplayInputHandler sets up its event
    /// listeners and sub-components in Start() to ensure all other
    /// MonoBehaviours have completed their Awake() methods.
    /// </summary>
    public void Start()
    {
        // Runs in Start and not in Awake, so the receiver created in Awake already exists.
        EasyTouchInputReceiver instance = Singleton<EasyTouchInputReceiver>.Instance;
        
        List<InputMapping> inputs = RulesManager.Instance().GetAllOfType<InputMapping>();
        foreach ( InputMapping input in inputs )
        {
            try {
                // Enum.Parse throws ArgumentException when the rule's text names no
                // GameplayAction; the catch below skips that rule and moves on to the next one.
                GameplayAction gameplayAction 
                    = (GameplayAction)Enum.Parse( typeof(GameplayAction),
                                                  input.gameplayAction );
                // Stored before the switch, so an action with no case below is still available to
                // CheckIfActionMeetsRequiredObject but gets no handler.
                m_inputMappingByAction.Add( gameplayAction, input );
                switch ( gameplayAction )
                {
                case GameplayAction.MoveUpRail:
                    // Delegates are added with +=, so several actions mapped to the same
                    // controlEvent all run on that event.
                    instance.GameplayActions[(int)input.controlEvent] += new EasyTouchInputReceiver.GameplayAction( MoveUpRail );
                    break;
                case GameplayAction.MoveDownRail:
                    instance.GameplayActions[(int)input.controlEvent] += new EasyTouchInputReceiver.GameplayAction( MoveDownRail );
                    break;
                case GameplayAction.PerformBackAttack:
                    instance.GameplayActions[(int)input.controlEvent] += new EasyTouchInputReceiver.GameplayAction( ExecuteBackAttack );
                    break;
                case GameplayAction.PerformMeleeAttack:
                    instance.GameplayActions[(int)input.controlEvent] += new EasyTouchInputReceiver.GameplayAction( PerformMeleeAttack );
                    break;
                case GameplayAction.EndMeleeAttack:
                    instance.GameplayActions[(int)input.controlEvent] += new EasyTouchInputReceiver.GameplayAction( EndMeleeAttack );
                    break;
                case GameplayAction.PerformRangedAttack:
                    instance.GameplayActions[(int)input.controlEvent] += new EasyTouchInputReceiver.GameplayAction( PerformRangedAttack );
                    break;
                case GameplayAction.EndRangedAttack:
                    instance.GameplayActions[(int)input.controlEvent] += new EasyTouchInputReceiver.GameplayAction( EndRangedAttack );
                    break;
                case GameplayAction.PerformBlock:
                    instance.GameplayActions[(int)input.controlEvent] += new EasyTouchInputReceiver.GameplayAction( PerformBlock );
                    break;
                case GameplayAction.EndBlock:
                    instance.GameplayActions[(int)input.controlEvent] += new EasyTouchInputReceiver.GameplayAction( EndBlock );
                    break;
                case GameplayAction.HandleEndOfPlay:
                    instance.GameplayActions[(int)input.controlEvent] += new EasyTouchInputReceiver.GameplayAction( HandleEndOfPlay );
                    break;
                case GameplayAction.AcceleratorDown:
                    instance.GameplayActions[(int)input.controlEvent] += new EasyTouchInputReceiver.GameplayAction( AcceleratorDown );
                    break;
                case GameplayAction.AcceleratorUp:
                    instance.GameplayActions[(int)input.controlEvent] += new EasyTouchInputReceiver.GameplayAction( AcceleratorUp );
                    break;
                case GameplayAction.MoveRightAcceleratorDown:
                    instance.GameplayActions[(int)input.controlEvent] += new EasyTouchInputReceiver.GameplayAction( MoveRightAcceleratorDown );
                    break;
                case GameplayAction.MoveRightAcceleratorUp:
                    instance.GameplayActions[(int)input.controlEvent] += new EasyTouchInputReceiver.GameplayAction( MoveRightAcceleratorUp );
                    break;
                case GameplayAction.MoveLeftAcceleratorDown:
                    instance.GameplayActions[(int)input.controlEvent] += new EasyTouchInputReceiver.GameplayAction( MoveLeftAcceleratorDown );
                    break;
                case GameplayAction.MoveLeftAcceleratorUp:
                    instance.GameplayActions[(int)input.controlEvent] += new EasyTouchInputReceiver.GameplayAction( MoveLeftAcceleratorUp );
                    break;
                case GameplayAction.JumpUp:
                    instance.GameplayActions[(int)input.controlEvent] += new EasyTouchInputReceiver.GameplayAction( JumpUp );
                    break;
                case GameplayAction.JumpOff:
                    instance.GameplayActions[(int)input.controlEvent] += new EasyTouchInputReceiver.GameplayAction( JumpOff );
                    break;
                }
            } catch ( ArgumentException ) {
                //ignore nonmatching gameplay action, probably for another platform
            }
        }
        // The components are cached here once, so a player swapped later is not picked up.
        m_player = LevelManager.Instance.MainPlayer;
        m_playerMovementController = m_player.GetComponent<MovementController>();
        m_playerCombatData = m_player.GetComponent<CombatData>();
        m_playerRulesHandle = m_player.GetComponent<RulesHandle>();
        m_playerEntityController = m_player.GetComponent<EntityController>();
        
        // Only the first tuning entry is read; an empty list makes the indexing below throw.
        List<GameTuningData> gameTuningDataList = RulesManager.Instance().GetAllOfType<GameTuningData>();
        swipeJumpAngle = gameTuningDataList[0].inputData.SwipeJumpAngle;
        swipeSpeedThreshold = gameTuningDataList[0].inputData.SwipeSpeedThreshold;
        useSwipeVelocity = gameTuningDataList[0].inputData.UseSwipeVelocity;
        swipeDistanceMin = gameTuningDataList[0].inputData.SwipeDistanceMin;
        swipeDistanceMax = gameTuningDataList[0].inputData.SwipeDistanceMax;
        blockSwipeLeftStart = gameTuningDataList[0].inputData.BlockSwipeLeftStart;
        blockSwipeRightStart = gameTuningDataList[0].inputData.BlockSwipeRightStart;

        chargeTimeDelay = gameTuningDataList[0].secondaryChargeDelay;
        secondaryResourceUseMin = gameTuningDataList[0].secondaryResourceUseMin;
        
        // Until this runs the binding arrays are null, and UpdateKeyState's loops over them would
        // fail.
        m_keyBindings = gameTuningDataList[0].inputData.button.ToArray();
        m_axisBindings = gameTuningDataList[0].inputData.axis.ToArray();
        axisDeadZone = gameTuningDataList[0].inputData.InputAxisDeadZone;
    }

    /// <summary>
    /// Returns whether a controller is currently plugged in.
    /// </summary>
    /// <returns><c>true</c>, if a controller is connected, <c>false</c> otherwise.</returns>
    public bool IsControllerConnected()
    {
        // Updated only by the CheckForControllers coroutine, so the value can lag by up to one
        // polling interval.
        return isControllerConnected;
    }

    /// <summary>
    /// Checks to see if a controller is connected.
    /// </summary>
    /// <returns>iterator token</returns>
    IEnumerator CheckForControllers() {
        // Loops for the life of the coroutine, comparing the joystick name count with the cached
        // flag every 5 seconds; a connect or disconnect between polls shows up only at the next
        // one.
        while (true) {
            string[] controllers = Input.GetJoystickNames();
            if (!isControllerConnected && controllers.Length > 0) {
                isControllerConnected = true;
            } else if (isControllerConnected && controllers.Length == 0) {
                isControllerConnected = false;
            }
            yield return new WaitForSeconds(5.0f);
        }
    }

    private bool isControllerConnected = false;

    /// <summary>
    /// Handles all key binding
    /// </summary>
    private bool[] m_previousKeystate = new bool[10];
    /// <summary>
    /// Both arrays are indexed by the integer value of the bound InputAction, so each action's
    /// value must be below 10. Comparing the previous and current arrays is what yields press and
    /// release edges.
    /// </summary>
    private bool[] m_keystate = new bool[10];
    private InputButton[] m_keyBindings;
    private InputAxis[] m_axisBindings;
    float axisDeadZone = 0.0f;

    /// <summary>
    /// Moves the current state into the previous array and clears it, then sets slots from the axes
    /// and then the buttons. Bindings only ever set slots, so several bindings on one action
    /// combine as OR. With a dead zone of 0.2, an axis at 0.5 sets actionPositive, at -0.5 sets
    /// actionNegative and at 0.1 sets neither; a value exactly at the dead zone counts as released.
    /// </summary>
    private void UpdateKeyState()
    {
        // Save key state
        for ( int i = 0; i < m_keystate.Length; ++i )
        {
            m_previousKeystate[i] = m_keystate[i];
            m_keystate[i] = false;
        }
        

        float value = 0.0f;
        foreach ( InputAxis axis in m_axisBindings )
        {
            value = Input.GetAxis(axis.binding);
            if ( value > axisDeadZone )
            {
                m_keystate[(int)axis.actionPositive] = true;
            }
            else if ( value < -axisDeadZone )
            {
                m_keystate[(int)axis.actionNegative] = true;
            }
        }

        foreach ( InputButton button in m_keyBindings )
        {
            if ( Input.GetKey(button.binding) )
            {
                m_keystate[(int)button.action] = true;
            }
        }
    }
    
    /// <summary>
    /// Returns the virtual key linked to the corresponding hard key defined in the input bindings
    /// </summary>
    /// <returns>The virtual key.</returns>
    /// <param name="key">Key.</param>
    private VirtualKeys GetVirtualKey( InputButton.InputAction key )
    {
        // Each listed action maps to its own virtual key; any other value, including one not
        // covered here, maps to Invalid and so never matches a real key in the checks below.
        switch ( key  )
        {
        case InputButton.InputAction.HORIZONTAL_RIGHT:
            return VirtualKeys.Run_Forward;
        case InputButton.InputAction.HORIZONTAL_LEFT:
            return VirtualKeys.Run_Backward;
        case InputButton.InputAction.BUTTON_FIRE_RANGED:
            return VirtualKeys.Ranged;
        case InputButton.InputAction.BUTTON_FIRE_MELEE:
            return VirtualKeys.Melee;
        case InputButton.InputAction.BUTTON_USE_RAGE:
            return VirtualKeys.Rage;
        case InputButton.InputAction.BUTTON_USE_GRENADE:
            return VirtualKeys.Grenade;
        case InputButton.InputAction.BUTTON_USE_HEALTH_PACK:
            return VirtualKeys.HealthPack;
        case InputButton.InputAction.BUTTON_JUMP:
            return VirtualKeys.Jump;
        case InputButton.InputAction.BUTTON_BLOCK:
            return VirtualKeys.Block;
        default:
            return VirtualKeys.Invalid;
        }
    }

    /// <summary>
    /// Key state is stored per InputAction, not per virtual key, so this scans every slot and casts
    /// its index back to an action. It is true if any action mapped to the key was down last poll
    /// and is up now.
    /// </summary>
    private bool IsVirtualKeyUpEvent( VirtualKeys key )
    {
        // Release key if not pressed
        for ( int i = 0; i < m_previousKeystate.Length; i++ )
        {
            if(GetVirtualKey((InputButton.InputAction)i) == key)
            {
                if(m_previousKeystate[i] == true && m_keystate[i] == false)
                {
                    return true;
                }
            }
        }
        return false;
    }
    
    /// <summary>
    /// Same scan as IsVirtualKeyUpEvent, but it is true only on the poll where a mapped action goes
    /// from up to down, so a held key reports it once.
    /// </summary>
    private bool IsVirtualKeyDownEvent( VirtualKeys key )
    {
        // press key
        for ( int i = 0; i < m_previousKeystate.Length; i++ )
        {
            if(GetVirtualKey((InputButton.InputAction)i) == key)
            {
                if(m_previousKeystate[i] == false && m_keystate[i] == true)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// True on every poll in which any mapped action is down, with no regard to the previous state.
    /// </summary>
    private bool IsVirtualKeyCurrentlyDown( VirtualKeys key )
    {
        // Check if key is hold or pressed
        for ( int i = 0; i < m_previousKeystate.Length; i++ )
        {
            if(GetVirtualKey((InputButton.InputAction)i) == key)
            {
                if(m_keystate[i] == true)
                {
                    return true;
                }
            }
        }
        return false;
    }
    
    /// <summary>
    /// Polls the bindings and then applies every virtual key in a fixed order; Update calls it
    /// first so the accelerator latch set here is read in the same frame.
    /// </summary>
    private void UpdateUnityInput()
    {
        // Update key state with registred key bindings
        UpdateKeyState();

        // A keyboard press makes this true for the frame, and IsKeyPressed reports it along with
        // gesture input.
        m_isKeyPressed = false;
        for ( int i = 0; i < m_keystate.Length; ++i )
        {
            if ( m_keystate[i] ) 
            {
                m_isKeyPressed = true;
                break;
            }
        }

        // Accelerate forward
        if ( IsVirtualKeyCurrentlyDown(VirtualKeys.Run_Forward) )
        {
            // If forward and backward are both held, the backward branch runs second, so
            // SetDirectionBackwards is the direction left in place.
            acceleratorDown = true;
            m_playerMovementController.SetDirectionForward();
        }
        
        // Accelerate backward
        if ( IsVirtualKeyCurrentlyDown(VirtualKeys.Run_Backward) && LevelManager.Exists && !LevelManager.Instance.IsChaseLevel)
        {
            acceleratorDown = true;
            m_playerMovementController.SetDirectionBackwards();
        }
        
        // Start/End "Block" state
        if ( IsVirtualKeyDownEvent(VirtualKeys.Block) && !blockInputActive)
        {
            // Uses press and release edges, guarded by the flag, so holding block fires
            // block_request only once.
            StartBlockInputState();
        }
        else if ( IsVirtualKeyUpEvent(VirtualKeys.Block) && blockInputActive)
        {
            EndBlockInputState();
        }

        // Jump up
        if ( IsVirtualKeyDownEvent(VirtualKeys.Jump))
        {
            m_playerMovementController.jumpPressed = true;
            // The vector's magnitude is 100, so the jump passes 100 with the same flag as the
            // touch JumpUp handler; jumping also ends any active block.
            Vector3 magnitudeVector = new Vector3(0.0f, 100.0f, 0.0f);
            m_playerMovementController.MoveUpRail(Vector3.Magnitude(magnitudeVector), true);
            if(blockInputActive)
            {
                EndBlockInputState();
            }
        }
        
        // Jump off
        if ( IsVirtualKeyUpEvent(VirtualKeys.Jump))
        {
            m_playerMovementController.jumpPressed = false;
        }
        
        // Perform ranged attack
        if ( IsVirtualKeyCurrentlyDown(VirtualKeys.Ranged) )
        {  
            // Fires OnRangedAttack only on the first held poll; rangeAttackActive then blocks
            // repeats until release.
            if (rangeAttackActive == false && LevelManager.Exists && LevelManager.Instance.MainPlayer != null)
            {
                m_playerEntityController.OnEvent(m_playerEntityController.OnRangedAttack, null);
                rangeAttackActive = true;
            }
        }
        else if ( IsVirtualKeyUpEvent(VirtualKeys.Ranged) )
        {
            // Reached on the release poll, because the key is no longer currently down there.
            m_playerRulesHandle.FireEvent("ranged_attack_request_end");
            rangeAttackActive = false;
        }

        // Read straight from the keyboard, so it bypasses the configured bindings.
        if (Input.GetKeyUp(KeyCode.T))
        {
            debugTetherEnabled = !debugTetherEnabled;
            m_playerMovementController.TetherMode(debugTetherEnabled);
        }
            
        // Perform melee
        if ( IsVirtualKeyCurrentlyDown(VirtualKeys.Melee) )
        {
            // On the first held poll this fires the basic melee attack and starts the hold timer
            // that Update advances.
            if (chargeMeleeAttack == false && waitingForMeleeChargeDelay == false)
            {
                // Execute a the basic melee attack
                ExecuteMeleeAttack();
                // then start the delay as to whether the melee attack should charge for a secondary attack
                StartMeleeChargeDelay();
            }

            // Unlike the touch path, this becomes true on the first held poll, so the release
            // check below depends only on the charge having reached
            // PLAYER_CHARGE_WEAPON_THRESHOLD.
            chargeMeleeAttack = true;
            m_playerCombatData.IsMeleeAttackCharge = true;
        }
        if (IsVirtualKeyUpEvent(VirtualKeys.Melee))
        {
            // The secondary attack fires only when the stored charge is at least 100; the charge
            // is cleared and all melee flags reset whether or not it fired.
            if (chargeMeleeAttack == true && m_playerCombatData.secondaryAttackCharge >= PLAYER_CHARGE_WEAPON_THRESHOLD)
            {
                ExecuteMeleeSecondaryAttack();
            }

            m_playerEntityController.OnEvent(m_playerEntityController.OnWeaponChargeClear, null);
            chargeMeleeAttack = false;
            m_playerCombatData.IsMeleeAttackCharge = false;
            waitingForMeleeChargeDelay = false;
        }
        
        // Boost Resources
        if ( IsVirtualKeyDownEvent(VirtualKeys.Rage) )
        {
            // The boosts fire on the press edge only, once per press.
            BoostCombatHelpers.TriggerRageBoost();
        }

        if ( IsVirtualKeyDownEvent(VirtualKeys.Grenade) )
        {
            BoostCombatHelpers.TriggerGrenadeBoost();
        }

        if ( IsVirtualKeyDownEvent(VirtualKeys.HealthPack) )
        {
            BoostCombatHelpers.TriggerHealthPackBoost();
        }
    }

    bool debugTetherEnabled = false;
    
    /// <summary>
    /// Charge level that secondaryAttackCharge must reach for a release to fire the secondary
    /// attack, on both input paths.
    /// </summary>
    const float PLAYER_CHARGE_WEAPON_THRESHOLD = 100.0f;
    
    /// <summary>
    /// Perform other update actions.
    /// </summary>
    public void Update()
    {
        UpdateUnityInput();
        
        // Turn off the accelerator if the player is not pressing it or if the player is blocking
        if (m_playerMovementController.m_endOfLevel || (acceleratorDown && !blockInputActive))
        {
            m_playerMovementController.Accelerate(true);
        }
        else
        {
            m_playerMovementController.Accelerate(false);
        }
        // Cleared each frame, so acceleration continues only while a key or touch handler keeps
        // setting it again.
        acceleratorDown = false;

        // if the melee charge delay is active
        if (waitingForMeleeChargeDelay == true)
        {
            // count up on the timer
            meleeChargeTimer += Time.deltaTime;
            // if the player has held the button down long enough
            if (meleeChargeTimer >= chargeTimeDelay)
            {
                // then charge the melee weapon
                PerformMeleeCharge();
            }
        }
    }

    /// <summary>
    /// An empty requirement matches only when no object was picked, and a named requirement matches
    /// only a picked object with exactly that name; a mismatch either way fails. Indexing the
    /// dictionary throws if the action never got a mapping, for example when its rule failed to
    /// parse.
    /// </summary>
    private bool CheckIfActionMeetsRequiredObject( GameObject pickedObject, GameplayAction action )
    {
        InputMapping mapping = m_inputMappingByAction[action];
        if ( mapping != null )
        {
            String requiredInputObject = mapping.requiredInputObject;

            if ( String.IsNullOrEmpty(requiredInputObject) && pickedObject == null )
            {
                return true;
            }
            else if ( String.IsNullOrEmpty(requiredInputObject) || pickedObject == null )
            {
                return false;
            }
            else
            {
                return requiredInputObject.Equals(pickedObject.name);
            }
        }

        return false;
    }

    ///
    /// Easy Touch event handlers
    /// 
    /// 
    
    /// <summary>
    /// Moves the up rail.
    /// </summary>
    private void MoveUpRail( object notused, Gesture gesture )
    {
        // The tuning flag chooses between the speed-based and the distance-based swipe rules; both
        // split the swipe into jump, drop, melee or back attack.
        GameObject pickedObject = gesture.pickObject;
        if ( !CheckIfActionMeetsRequiredObject(pickedObject, GameplayAction.MoveUpRail) ) 
        {
            return;
        }

        m_isKeyPressed = true;
        
        if ( m_playerMovementController != null )
        {
            if (useSwipeVelocity)
            {
                ApplySwipeVelocity(notused, gesture);
            }
            else
            {
                ApplySwipeDisplacement(notused, gesture);
            }
        }
    }
    
    /// <summary>
    /// Moves the down rail.
    /// </summary>
    private void MoveDownRail( object notused, Gesture gesture )
    {
        GameObject pickedObject = gesture.pickObject;
        if ( !CheckIfActionMeetsRequiredObject(pickedObject, GameplayAction.MoveDownRail) ) 
        {
            return;
        }
        
        m_isKeyPressed = true;

        if ( m_playerMovementController != null )
        {
            // Unlike a rail-up swipe, this ignores the gesture's direction and size.
            m_playerMovementController.MoveDownRail();
        }
    }

    ///
    /// Executable methods
    /// 
    /// 

    /// <summary>
    /// Starts the melee charge delay, and sets up the timer for the hold time required to register a charge.
    /// </summary>
    private void StartMeleeChargeDelay()
    {
        // Zeroing the timer here means each new press waits the full chargeTimeDelay again.
        waitingForMeleeChargeDelay = true;
        meleeChargeTimer = 0f;
    }

    /// <summary>
    /// Performs the melee charge the delay time has passed.
    /// </summary>
    private void PerformMeleeCharge()
    {
        // Runs once, since it clears the waiting flag. With a minimum of 20 and 15 remaining, no
        // charge event fires, yet chargeMeleeAttack is still set, so release will still check
        // secondaryAttackCharge.
        if (m_playerCombatData.secondaryResourceRemaining >= secondaryResourceUseMin && blockInputActive == false)
        {
            m_playerEntityController.OnEvent(m_playerEntityController.OnWeaponCharge, null);

            m_playerCombatData.IsMeleeAttackCharge = true;
            
            Singleton<OnboardingManager>.Instance.RunMeleeWeaponChargingEvent();
        }
        
        chargeMeleeAttack = true;
        waitingForMeleeChargeDelay = false;
    }
    
    /// <summary>
    /// Performs the block start action.
    /// </summary>
    public void StartBlockInputState()
    {
        // The modifier is looked up on this component's own GameObject; a positive JumpDisable
        // value returns early and leaves blockInputActive false.
        RulesMixin rulesMixin = RulesSystemCallbacks.Instance.GetRulesMixin(gameObject);
        if (rulesMixin.GetModifier(ModifierType.JumpDisable) > 0.0f)
        {
            return;
        }
        
        m_playerRulesHandle.FireEvent("block_request");

        Singleton<OnboardingManager>.Instance.RunBlockButtonEvent();
        
        blockInputActive = true;
    }
    
    /// <summary>
    /// Perform the block end action.
    /// </summary>
    public void EndBlockInputState()
    {
        // Fires with no check of blockInputActive, so callers that want it only while blocking
        // must check that first.
        m_playerRulesHandle.FireEvent("end_block_request");
        
        blockInputActive = false;
    }
    
    /// <summary>
    /// Executes the melee attack.
    /// </summary>
    void ExecuteMeleeAttack()
    {
        // Puts the aimer 100 units ahead along the player's forward axis; a player at (0,0,0)
        // facing +z places it at (0,0,100), and it is then passed as the attack target.
        Vector3 meleeAttackDirection = m_player.transform.position;
        meleeAttackDirection += (m_player.transform.forward * 100.0f);
        
        if (m_rangeAttackAimer != null)
        {
            m_rangeAttackAimer.transform.position = meleeAttackDirection;
        }
        
        dataContext.Clear();
        dataContext.Add(EntityEventData.ENTITY_DATA_TARGET, m_rangeAttackAimer);
        m_playerEntityController.OnEvent(m_playerEntityController.OnMeleeAttack, dataContext);
    }
    
    /// <summary>
    /// Executes the melee secondary attack.
    /// </summary>
    void ExecuteMeleeSecondaryAttack()
    {
        // Called only after a caller has found secondaryAttackCharge at or above the threshold.
        m_playerEntityController.OnEvent(m_playerEntityController.OnMeleeSecondaryAttack, null);
    }

    /// <summary>
    /// Performs the melee attack.
    /// </summary>
    private void PerformMeleeAttack( object data, Gesture gesture )
    {
        if ( m_player == null ) return;

        GameObject pickedObject = gesture.pickObject;
        if ( !CheckIfActionMeetsRequiredObject(pickedObject, GameplayAction.PerformMeleeAttack) ) 
        {
            return;
        }

        m_isKeyPressed = true;
        
        // Holding or pressing again while charging or waiting does nothing, so one touch gives one
        // basic attack.
        if ( LevelManager.Exists && LevelManager.Instance.MainPlayer != null && chargeMeleeAttack == false && waitingForMeleeChargeDelay == false)
        {
            // Execute a the basic melee attack
            ExecuteMeleeAttack();
            // then start the delay as to whether the melee attack should charge for a secondary attack
            StartMeleeChargeDelay();
            
            Singleton<OnboardingManager>.Instance.RunMeleeButtonEvent();
        }
    }
    
    /// <summary>
    /// Ends the melee attack.
    /// </summary>
    private void EndMeleeAttack( object data, Gesture gesture )
    {
        if ( m_player == null ) return;

        GameObject pickedObject = gesture.pickObject;
        // The pick is matched against the PerformMeleeAttack mapping, so the release is accepted
        // on the same required object as the press.
        if ( !CheckIfActionMeetsRequiredObject(pickedObject, GameplayAction.PerformMeleeAttack) ) 
        {
            return;
        }

        if ( chargeMeleeAttack == true && LevelManager.Exists && LevelManager.Instance.MainPlayer != null )
        {
            CombatData playerCombatData = LevelManager.Instance.MainPlayer.GetComponent<CombatData>();
            if ( playerCombatData.secondaryAttackCharge >= PLAYER_CHARGE_WEAPON_THRESHOLD)
            {
                ExecuteMeleeSecondaryAttack();
            }
        }
        
        // The charge is cleared and the flags reset even when no secondary attack fired, so the
        // next touch starts a fresh basic attack.
        m_playerEntityController.OnEvent(m_playerEntityController.OnWeaponChargeClear, null);
        chargeMeleeAttack = false;
        waitingForMeleeChargeDelay = false;
        
        m_playerCombatData.IsMeleeAttackCharge = false;
    }

    /// <summary>
    /// Performs the back attack.
    /// </summary>
    public void ExecuteBackAttack( object data, Gesture gesture )
    {
        // Also called with null arguments from both swipe handlers, so it must not read data or
        // gesture.
        m_isKeyPressed = true;
    }

    /// <summary>
    /// Ends the range attack.
    /// </summary>
    private void EndRangedAttack( object data, Gesture gesture )
    {
        if ( m_player == null ) return;

        GameObject pickedObject = gesture.pickObject;
        if ( !CheckIfActionMeetsRequiredObject(pickedObject, GameplayAction.PerformRangedAttack) ) 
        {
            return;
        }
        
        if ( !CheckIfActionMeetsRequiredObject(pickedObject, GameplayAction.PerformRangedAttack) ) 
        {
            return;
        }

        // data must be a boxed Vector2. Only the first call after a reset records its Y, because
        // the tracker flag blocks later overwrites.
        Vector2 pos = (Vector2)data;
        if ( m_touchDownTracker.m_touchDown == false )
        {
            m_touchDownTracker.m_touchDownY = pos.y;
            m_touchDownTracker.m_touchDown = true;
        } 
        // The ranged attack ends and the tracker resets only when the picked object's tuner is a
        // ShootPanelTuner; otherwise the recorded Y and rangeAttackActive stay as they are.
        ShootPanelTuner shootPanelTuner = (ShootPanelTuner) pickedObject.GetComponent<EasyTouchPanelTuner>();
        if ( shootPanelTuner == null )
        {
            return;
        } 
        
        m_playerRulesHandle.FireEvent("ranged_attack_request_end");
        rangeAttackActive = false;
        m_touchDownTracker.m_touchDown = false;
    }

    /// <summary>
    /// Executes the range attack.
    /// </summary>
    private void PerformRangedAttack( object data, Gesture gesture )
    {
        if ( m_player == null ) return;

        GameObject pickedObject = gesture.pickObject;
        if ( !CheckIfActionMeetsRequiredObject(pickedObject, GameplayAction.PerformRangedAttack) ) 
        {
            return;
        }

        m_isKeyPressed = true;

        // rangeAttackActive makes the OnRangedAttack event and the onboarding step fire once per
        // hold.
        if (rangeAttackActive == false && LevelManager.Exists && LevelManager.Instance.MainPlayer != null)
        {
            m_playerEntityController.OnEvent(m_playerEntityController.OnRangedAttack, null);

            Singleton<OnboardingManager>.Instance.RunRangeButtonEvent();
            rangeAttackActive = true;
        }
    }

    private void HandleEndOfPlay( object data, Gesture gesture )
    {
        GameObject pickedObject = gesture.pickObject;
        if ( !CheckIfActionMeetsRequiredObject(pickedObject, GameplayAction.HandleEndOfPlay) ) 
        {
            return;
        }

        // Acts only while the player is marked dead and the debug loop option is on; it then
        // reloads the current scene.
        if ( m_isPlayerAlive == false )
        {
            GameManager gameManager = Singleton<GameManager>.Instance;
            if ( gameManager.Debug.debugLoopLevel ) 
            {
                gameManager.TransitionScene( gameManager.SessionData.currentSceneName, false );
            }
        }
    }
    
    /// <summary>
    /// Performs the block attack.
    /// </summary>
    private void PerformBlock( object data, Gesture gesture )
    {
        GameObject pickedObject = gesture.pickObject;
        if ( !CheckIfActionMeetsRequiredObject(pickedObject, GameplayAction.PerformBlock) ) 
        {
            return;
        }

        // The guard stops a repeated touch from firing block_request again while blocking.
        if (blockInputActive == false)
        {
            StartBlockInputState();
        }
    }
    
    /// <summary>
    /// Ends the block attack.
    /// </summary>
    private void EndBlock( object data, Gesture gesture )
    {
        GameObject pickedObject = gesture.pickObject;
        if ( !CheckIfActionMeetsRequiredObject(pickedObject, GameplayAction.EndBlock) ) 
        {
            return;
        }
        
        m_isKeyPressed = true;

        // Ending only when active keeps end_block_request from firing without a matching start.
        if (blockInputActive == true)
        {
            EndBlockInputState();
        }
    }

    private void AcceleratorDown( object data, Gesture gesture )
    {
        GameObject pickedObject = gesture.pickObject;
        if ( !CheckIfActionMeetsRequiredObject(pickedObject, GameplayAction.AcceleratorDown) ) 
        {
            return;
        }

        // The latch lasts one frame, so Update accelerates only while this handler keeps being
        // called, and not at all while a block is active.
        if ( m_playerMovementController != null )
        {
            acceleratorDown = true;
        }
        
        m_isKeyPressed = true;
        
        if (blockInputActive == false)
        {
            // Horizontal drag sets the block state. Starting at x 200, a touch at 170 gives -30,
            // below -25, so blocking starts; once blocking, dragging back to 190 gives -10, above
            // -15, and ends it.
            float magnitudeMove = gesture.position.x - gesture.startPosition.x;
            if (magnitudeMove < blockSwipeLeftStart)
            {
                StartBlockInputState();
            }
        }
        else
        {
            float magnitudeMove = gesture.position.x - gesture.startPosition.x;
            if (magnitudeMove > blockSwipeRightStart)
            {
                EndBlockInputState();
            }
        }

        Singleton<OnboardingManager>.Instance.RunLocomotionButtonEvent();
    }
    
    private void AcceleratorUp( object data, Gesture gesture )
    {
        GameObject pickedObject = gesture.pickObject;
        if ( !CheckIfActionMeetsRequiredObject(pickedObject, GameplayAction.AcceleratorUp) ) 
        {
            return;
        }

        m_isKeyPressed = true;

        // Lifting the accelerator touch always ends a block started by dragging it.
        if (blockInputActive == true)
        {
            EndBlockInputState();
        }
    }
    
    private void MoveRightAcceleratorDown( object data, Gesture gesture )
    {
        GameObject pickedObject = gesture.pickObject;
        if ( !CheckIfActionMeetsRequiredObject(pickedObject, GameplayAction.MoveRightAcceleratorDown) ) 
        {
            return;
        }

        if ( m_playerMovementController != null )
        {
            acceleratorDown = true;
        }
        
        m_isKeyPressed = true;

        // Sets forward direction with no check for a level type, unlike the left-side handler.
        m_playerMovementController.SetDirectionForward();

        Singleton<OnboardingManager>.Instance.RunLocomotionButtonEvent();
    }
    
    private void MoveRightAcceleratorUp( object data, Gesture gesture )
    {
        GameObject pickedObject = gesture.pickObject;
        if ( !CheckIfActionMeetsRequiredObject(pickedObject, GameplayAction.MoveRightAcceleratorUp) ) 
        {
            return;
        }

        m_isKeyPressed = true;
    }
    
    private void MoveLeftAcceleratorDown( object data, Gesture gesture )
    {
        GameObject pickedObject = gesture.pickObject;
        if ( !CheckIfActionMeetsRequiredObject(pickedObject, GameplayAction.MoveLeftAcceleratorDown) ) 
        {
            return;
        }

        // As with the keyboard path, backward movement is refused in chase levels, and then the
        // input is not even counted as pressed.
        if(LevelManager.Exists && !LevelManager.Instance.IsChaseLevel)
        {
            if ( m_playerMovementController != null )
            {
                acceleratorDown = true;
            }
            
            m_isKeyPressed = true;

            m_playerMovementController.SetDirectionBackwards();

            Singleton<OnboardingManager>.Instance.RunLocomotionButtonEvent();
        }
    }
    
    private void MoveLeftAcceleratorUp( object data, Gesture gesture )
    {
        GameObject pickedObject = gesture.pickObject;
        if ( !CheckIfActionMeetsRequiredObject(pickedObject, GameplayAction.MoveLeftAcceleratorUp) ) 
        {
            return;
        }

        m_isKeyPressed = true;
    }

    /// <summary>
    /// Applies a velocity delta to the movement controller (forward and back).
    /// </summary>
    private void ApplySwipeVelocity(object data, Gesture gesture)
    {
        // Speed-based swipe classification. With swipeJumpAngle 30, the test value is sin 30° =
        // 0.5. A delta of (1, 0.4) gives a ratio of 0.4, so it counts as horizontal and, with x >
        // 0, fires a melee attack. A delta of (1, 0.6) gives 0.6, counts as a jump and calls
        // MoveUpRail with its magnitude of about 1.17.
        Vector3 delta = GestureHandler.GestureDeltaVelocity(gesture);
        float deltaMag = Vector3.Magnitude(delta);
        float threshold = swipeSpeedThreshold;
        // Strictly greater, so a zero delta never gets here and the division below cannot be by
        // zero.
        if (deltaMag > threshold)
        {
            Vector3 norm = delta/deltaMag;
            float normAngleTest = Mathf.Sin(swipeJumpAngle * Mathf.Deg2Rad);
            bool validJumpAngle = true;
            // Only swipes more horizontal than vertical get the angle test; a swipe at 45° or
            // steeper always counts as vertical.
            if (Mathf.Abs(norm.y) < Mathf.Abs(norm.x))
            {
                // check angle
                float ratio = Mathf.Abs(norm.y)/Mathf.Abs(norm.x);
                if (ratio < normAngleTest)
                {
                    validJumpAngle = false;
                }
            }
            
            if (validJumpAngle)
            {
                // A component exactly zero on the chosen axis matches neither branch, and the
                // swipe does nothing.
                if (delta.y > 0.0f)
                {
                    m_playerMovementController.MoveUpRail(Vector3.Magnitude(delta), true);
                }
                else if (delta.y < 0.0f)
                {
                    m_playerMovementController.MoveDownRail();
                }
            }
            else
            {
                if (delta.x > 0.0f)
                {
                    ExecuteMeleeAttack();
                }
                else if (delta.x < 0.0f)
                {
                    ExecuteBackAttack(null, null);
                }
            }
        }
    }

    /// <summary>
    /// Applies a displacement delta to the movement controller (forward and back).
    /// </summary>
    private void ApplySwipeDisplacement(object data, Gesture gesture)
    {
        // Same classification as ApplySwipeVelocity but on position change, with swipeDistanceMin
        // as the cutoff.
        Vector3 delta = GestureHandler.GestureDeltaPosition(gesture);
        float deltaMag = Vector3.Magnitude(delta);
        float threshold = swipeDistanceMin;
        if (deltaMag > threshold)
        {
            Vector3 norm = delta/deltaMag;
            float normAngleTest = Mathf.Sin(swipeJumpAngle * Mathf.Deg2Rad);
            bool validJumpAngle = true;
            if (Mathf.Abs(norm.y) < Mathf.Abs(norm.x))
            {
                // check angle
                float ratio = Mathf.Abs(norm.y)/Mathf.Abs(norm.x);
                if (ratio < normAngleTest)
                {
                    validJumpAngle = false;
                }
            }
            
            if (validJumpAngle)
            {
                if (delta.y > 0.0f)
                {
                    // Jump strength is scaled by distance and not capped: with min 1 and max 90, a
                    // 46-unit swipe gives (46-1)/90 = 0.5 and a 181-unit swipe gives 2.0. It
                    // passes false where the velocity path passes true.
                    float magnitude = (deltaMag - swipeDistanceMin)/swipeDistanceMax;
                    m_playerMovementController.MoveUpRail(magnitude, false);
                }
                else if (delta.y < 0.0f)
                {
                    m_playerMovementController.MoveDownRail();
                }
            }
            else
            {
                if (delta.x > 0.0f)
                {
                    ExecuteMeleeAttack();
                }
                else if (delta.x < 0.0f)
                {
                    ExecuteBackAttack(null, null);
                }
            }
        }
    }
    
    private void JumpUp( object data, Gesture gesture )
    {
        // jumpPressed is cleared only by JumpOff or the keyboard release, so repeated touch-down
        // events during one hold do not jump again.
        if (m_playerMovementController.jumpPressed == false)
        {
            GameObject pickedObject = gesture.pickObject;
            if ( !CheckIfActionMeetsRequiredObject(pickedObject, GameplayAction.JumpUp) ) 
            {
                return;
            }
            
            m_isKeyPressed = true;
            
            m_playerMovementController.jumpPressed = true;
            Vector3 magnitudeVector = new Vector3(0.0f, 100.0f, 0.0f);
            m_playerMovementController.MoveUpRail(Vector3.Magnitude(magnitudeVector), true);
            // Called with no check of blockInputActive, so every touch jump fires
            // end_block_request.
            EndBlockInputState();

            Singleton<OnboardingManager>.Instance.RunJumpButtonEvent();
        }
    }
    
    private void JumpOff( object data, Gesture gesture )
    {
        // Does no picked-object check, so any touch mapped to JumpOff clears the jump hold.
        m_isKeyPressed = true;
        
        m_playerMovementController.jumpPressed = false;
    }
    
    ///
    /// Method to tell the calling class that all set a valid gesture is detected
    /// 
    /// 
    public bool IsKeyPressed()
    {
        // True if a key was down at the last poll or a gesture handler set it since then.
        return m_isKeyPressed;
    }
}
