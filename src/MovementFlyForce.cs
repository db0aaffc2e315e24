using UnityEngine;

/// <summary>
/// Fly force behavior - pushes the controller along a direction without gravity, e.g. an enemy
/// blasted into the air.
/// </summary>
public class MovementFlyForce : MovementBehaviour
{
    /// <summary>
    /// direction
    /// </summary>
    public Vector3 direction;

    /// <summary>
    /// speed
    /// </summary>
    public float speed = 1.0f;

    /// <summary>
    /// duration
    /// </summary>
    public float duration = 1.0f;

    /// <summary>
    /// MovementFlyForce
    /// </summary>
    public MovementFlyForce()
        : base()
    {
    }

    /// <summary>
    /// Update behavior
    /// </summary>
    public override void UpdateBehaviour()
    {
        base.UpdateBehaviour();

        if (m_activeTimer >= duration)
        {
            OnBehaviourFinish.Invoke();
        }
    }

    /// <summary>
    /// Calculate the velocvity and heading for the controller
    /// </summary>
    /// <param name="velocity">Desired velocity that will be applied to controller</param>
    /// <param name="heading">Desired heading that will be applied to controller</param>
    public override void CalculateVelocityAndHeading(ref Vector3 velocity, ref Vector3 heading)
    {
        velocity = direction.normalized * speed;
        heading = m_controller.transform.forward;
    }
}
