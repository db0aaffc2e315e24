/*
 * Forwards EasyTouch gesture callbacks to gameplay code through a table of delegates indexed by
 * ControlEvents value. OnEnable subscribes to the EasyTouch events and OnDisable or OnDestroy
 * removes them. Each handler maps its gesture to a ControlEvents value and calls
 * ProcessControlEvent, which invokes the action in that slot unless input is disabled. Initialize
 * hooks a scene-transition reset that empties the table, so gameplay code must register its
 * actions again after each transition.
 */
using UnityEngine;


public class EasyTouchInputReceiver : Singleton<EasyTouchInputReceiver>
{

    private GameObject m_easyTouch;
	
	public delegate void GameplayAction(object data, Gesture gesture);
	/// <summary>
	/// Slot i holds the action for the ControlEvents value whose integer is i, so every
	/// ControlEvents value used here must cast to an index below 23 or ProcessControlEvent throws
	/// IndexOutOfRangeException. A slot may hold a multicast delegate built with +=.
	/// </summary>
	public GameplayAction[]  GameplayActions = new GameplayAction[23]; //hard-sized to the number of control events

	/// <summary>
	/// Gate read by ProcessControlEvent and On_SwipeEnd. It is declared with new, so setting it
	/// leaves any inherited enabled member alone: the EasyTouch subscriptions stay and only
	/// dispatch is suppressed.
	/// </summary>
	private new bool enabled = true;
	
	public void DisableInput() { enabled = false; }
	public void EnableInput() { enabled = true; }

	/// <summary>
	/// Must run once GameManager.Instance exists; until it does, scene transitions leave the action
	/// table untouched. Each call adds one more subscription.
	/// </summary>
	public void Initialize()
	{				
		GameManager.Instance.OnPreTransitionScene += transitionSceneEvent_OnPreTransitionScene;
	}
	void transitionSceneEvent_OnPreTransitionScene()
	{
		// Reset the input media before changing scenes
	    GameplayActions = null;
	    // A fresh array drops every registered action, so handlers from the old scene are no
	    // longer invoked.
	    GameplayActions = new GameplayAction[23]; //hard-sized to the number of control events
	}
    void OnEnable()
    {
        EasyTouch.On_SimpleTap += On_SimpleTap;

        EasyTouch.On_Swipe += On_Swipe;
        EasyTouch.On_SwipeEnd += On_SwipeEnd;

        EasyTouch.On_TouchDown += On_TouchDown;
        EasyTouch.On_TouchUp += On_TouchUp;

        EasyTouch.On_TouchStart += On_TouchStart;
        EasyTouch.On_LongTapEnd += On_LongTouchUp;

        EasyTouch.On_Drag += On_Drag;
        EasyTouch.On_DragEnd += On_DragEnd;

        EasyTouch.On_PinchIn += On_PinchIn;
        EasyTouch.On_PinchOut += On_PinchOut;
        EasyTouch.On_PinchEnd += On_PinchEnd;

        EasyTouch.On_Twist += On_Twist;
        EasyTouch.On_TwistEnd += On_TwistEnd;

        // Multi touch input
        EasyTouch.On_TouchDown2Fingers += On_TouchDown;
        EasyTouch.On_TouchUp2Fingers += On_TouchUp;
        EasyTouch.On_Swipe2Fingers += On_Swipe;
        EasyTouch.On_SwipeEnd2Fingers += On_SwipeEnd;
        EasyTouch.On_SimpleTap2Fingers += On_SimpleTap;
    }

    void OnDisable()
    {
        UnsubscribeEvent();
    }

    void OnDestroy()
    {
        UnsubscribeEvent();
    }

    /// <summary>
    /// Runs from both OnDisable and OnDestroy; removing a handler that is no longer attached has no
    /// effect, so the second call changes nothing.
    /// </summary>
    void UnsubscribeEvent()
    {
        EasyTouch.On_SwipeEnd -= On_SwipeEnd;
        EasyTouch.On_Swipe -= On_Swipe;

        EasyTouch.On_SimpleTap -= On_SimpleTap;

        EasyTouch.On_TouchDown -= On_TouchDown;
        EasyTouch.On_TouchUp -= On_TouchUp;

        EasyTouch.On_TouchStart -= On_TouchStart;
        EasyTouch.On_LongTapEnd -= On_LongTouchUp;

        EasyTouch.On_Drag -= On_Drag;
        EasyTouch.On_DragEnd -= On_DragEnd;

        EasyTouch.On_PinchIn -= On_PinchIn;
        EasyTouch.On_PinchOut -= On_PinchOut;
        EasyTouch.On_PinchEnd -= On_PinchEnd;

        EasyTouch.On_Twist -= On_Twist;
        EasyTouch.On_TwistEnd -= On_TwistEnd;

        // Multi touch input
        EasyTouch.On_TouchDown2Fingers -= On_TouchDown;
        EasyTouch.On_TouchUp2Fingers -= On_TouchUp;
        EasyTouch.On_Swipe2Fingers -= On_Swipe;
        EasyTouch.On_SwipeEnd2Fingers -= On_SwipeEnd;
        EasyTouch.On_SimpleTap2Fingers -= On_SimpleTap;
    }

    void Start()
    {
    }

    /// <summary>
    /// Builds the EasyTouch object only on the first call, remembered in m_easyTouch; later calls
    /// return null rather than the existing component. With no nguiCam it uses the Camera on the
    /// first UICamera found, and adds no NGUI camera if there is none.
    /// </summary>
    public EasyTouch EnableEasyTouch(Camera nguiCam = null, Camera autoSelectCam = null)
    {
        if (m_easyTouch == null)
        {
            GameObject esTouchGO = new GameObject("EasyTouch");
            //Create the easyTouch instance and automatically enable it
            EasyTouch esTouch = esTouchGO.AddComponent<EasyTouch>();
            esTouch.autoSelect = true;
            // NameToLayer returns -1 for an unknown layer name, and because C# masks the shift
            // count, 1 << -1 gives bit 31.
            esTouch.pickableLayers = 1 << LayerMask.NameToLayer("EasyTouch");
            esTouch.longTapTime = 0.5f;

            esTouch.enabledNGuiMode = true;
            if (nguiCam == null)
            {
                UICamera uiCam = (UICamera)FindObjectOfType(typeof(UICamera));

                if (uiCam != null)
                {
                    Camera cam = uiCam.gameObject.GetComponent<Camera>();
                    if (cam != null)
                    {
                        esTouch.nGUICameras.Add(cam);
                    }
                }
            }
            else
            {
                esTouch.nGUICameras.Add(nguiCam);
            }

            if (autoSelectCam != null)
            {
                esTouch.easyTouchCamera = autoSelectCam;
            }

            esTouch.nGUILayers = 1 << LayerMask.NameToLayer("Default");

            m_easyTouch = esTouchGO;
            return esTouch;
        }
        else
        {
            return null;
        }
    }

    void On_Swipe(Gesture gesture)
    {
        ProcessControlEvent(ControlEvents.SWIPE, null, gesture);
    }

    void On_SwipeEnd(Gesture gesture)
    {
        if (!enabled)
        {
            return;
        }

        ControlEvents returnEvent = ControlEvents.NONE;
        switch (gesture.swipe)
        {
            case EasyTouch.SwipeType.Up:
                returnEvent = ControlEvents.SWIPE_UP;
                break;
            case EasyTouch.SwipeType.Down:
                returnEvent = ControlEvents.SWIPE_DOWN;
                break;
            case EasyTouch.SwipeType.Left:
                returnEvent = ControlEvents.SWIPE_LEFT;
                break;
            case EasyTouch.SwipeType.Right:
                returnEvent = ControlEvents.SWIPE_RIGHT;
                break;
            case EasyTouch.SwipeType.Other:
                returnEvent = ControlEvents.SWIPE_OTHER;
                break;
        }

        // NONE remains only for swipe types outside the five cases, and then no action is invoked.
        if (returnEvent != ControlEvents.NONE)
        {
            ProcessControlEvent(returnEvent, null, gesture);
        }
    }

    void On_SimpleTap(Gesture gesture)
	{
	    // On a 1080-pixel-wide screen, x 700 fires TAP_RIGHT then TAP_ANYWHERE, x 300 fires
	    // TAP_LEFT then TAP_ANYWHERE, and x exactly 540 fires only TAP_ANYWHERE.
	    if (gesture.position.x > Screen.width * 0.5f)
	    {
            ProcessControlEvent(ControlEvents.TAP_RIGHT, gesture.position, gesture);
	    }
        else if (gesture.position.x < Screen.width * 0.5f)
	    {
            ProcessControlEvent(ControlEvents.TAP_LEFT, gesture.position, gesture);
	    }
        ProcessControlEvent(ControlEvents.TAP_ANYWHERE, gesture.position, gesture);
    }

    void On_TouchStart(Gesture gesture)
    {
        if (gesture.position.x > Screen.width * 0.5f)
        {
            ProcessControlEvent(ControlEvents.TOUCH_RIGHT, gesture.position, gesture);
        }
        else if (gesture.position.x < Screen.width * 0.5f)
        {
            ProcessControlEvent(ControlEvents.TOUCH_LEFT, gesture.position, gesture);
        }
        // TOUCH_START always follows the side event, with the same centre-line rule as taps.
        ProcessControlEvent(ControlEvents.TOUCH_START, gesture.position, gesture);
    }

    void On_TouchDown(Gesture gesture)
    {
        ProcessControlEvent(ControlEvents.TOUCH_DOWN, gesture.position, gesture);
    }

    void On_TouchUp(Gesture gesture)
    {
        ProcessControlEvent(ControlEvents.TOUCH_UP, gesture.position, gesture);
    }

    void On_LongTouchUp(Gesture gesture)
    {
        ProcessControlEvent(ControlEvents.TOUCH_LONG_UP, gesture.position, gesture);
    }

    void On_Drag(Gesture gesture)
    {
        ProcessControlEvent(ControlEvents.DRAG, gesture.position, gesture);
    }

    void On_DragEnd(Gesture gesture)
    {
        ProcessControlEvent(ControlEvents.DRAG_END, null, gesture);
    }

    void On_PinchIn(Gesture gesture)
    {
        ProcessControlEvent(ControlEvents.PINCH_IN, gesture.position, gesture);
    }

    void On_PinchOut(Gesture gesture)
    {
        ProcessControlEvent(ControlEvents.PINCH_OUT, gesture.position, gesture);
    }

    void On_PinchEnd(Gesture gesture)
    {
        ProcessControlEvent(ControlEvents.PINCH_END, null, gesture);
    }

    void On_Twist(Gesture gesture)
    {
        ProcessControlEvent(ControlEvents.TWIST, null, gesture);
    }

    void On_TwistEnd(Gesture gesture)
    {
        ProcessControlEvent(ControlEvents.TWIST_END, null, gesture);
    }
	
	/// <summary>
	/// Data is the boxed touch position for tap, touch, drag and pinch in/out events and null for
	/// swipes, ends and twists. Nothing happens when disabled or when the slot is empty.
	/// </summary>
	void ProcessControlEvent(ControlEvents ce, object data, Gesture gesture)
    {
        if (!enabled)
	    {
	        return;
	    }

		if(GameplayActions[(int)ce] != null)
		{
			GameplayActions[(int)ce](data, gesture);
		}
	}	
}
