using UnityEngine;

/// <summary>
/// Dying behavior
/// </summary>
public class MovementDying : MovementGravity
{
    /// <summary>
    /// MovementDying
    /// </summary>
    public MovementDying() : base()
    {
    }

    /// <summary>
    /// CalculateVelocityAndHeading
    /// </summary>
    /// <param name="velocity"></param>
    /// <param name="heading"></param>
    public override void CalculateVelocityAndHeading(ref Vector3 velocity, ref Vector3 heading)
    {
        // Horizontal motion is zeroed so only gravity acts. The base overwrites velocity and sets
        // heading only when falling.
        velocity = Vector3.zero;
        heading = m_controller.transform.forward;

        base.CalculateVelocityAndHeading(ref velocity, ref heading);
    }
}
