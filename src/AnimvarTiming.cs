/// <summary>
/// When an animation variable is applied: at once, or when the animator enters or leaves its next
/// state. Rules data names these in an AnimationVar's "when".
/// </summary>
public enum AnimvarTiming
{
    IMMEDIATE,
    ON_ENTER_NEXT_STATE,
    ON_EXIT_NEXT_STATE
}
