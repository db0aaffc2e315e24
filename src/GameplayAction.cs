/// <summary>
/// Player actions an input mapping can bind to a control event, named as in the rules data.
/// </summary>
public enum GameplayAction
{
    MoveUpRail,
    MoveDownRail,
    JumpUp,
    JumpOff,
    AcceleratorDown,
    AcceleratorUp,
    MoveLeftAcceleratorDown,
    MoveLeftAcceleratorUp,
    MoveRightAcceleratorDown,
    MoveRightAcceleratorUp,
    PerformMeleeAttack,
    EndMeleeAttack,
    PerformRangedAttack,
    EndRangedAttack,
    PerformBlock,
    EndBlock,
    PerformBackAttack,
    HandleEndOfPlay
}
