/// <summary>
/// Touch and gesture events the input receiver dispatches; each value indexes a slot of
/// EasyTouchInputReceiver.GameplayActions, so there are exactly as many values as slots (23).
/// </summary>
public enum ControlEvents
{
    NONE,
    SWIPE,
    SWIPE_UP,
    SWIPE_DOWN,
    SWIPE_LEFT,
    SWIPE_RIGHT,
    SWIPE_OTHER,
    TAP_RIGHT,
    TAP_LEFT,
    TAP_ANYWHERE,
    TOUCH_RIGHT,
    TOUCH_LEFT,
    TOUCH_START,
    TOUCH_DOWN,
    TOUCH_UP,
    TOUCH_LONG_UP,
    DRAG,
    DRAG_END,
    PINCH_IN,
    PINCH_OUT,
    PINCH_END,
    TWIST,
    TWIST_END
}
