using UnityEngine;
using Utilities;

/// <summary>
/// Force behavior
/// </summary>
public class MovementForce : MovementGravity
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
    /// MovementForce
    /// </summary>
    public MovementForce()
        : base()
    {
    }

     /// <summary>
    /// Update behavior
    /// </summary>
    public override void UpdateBehaviour()
    {
        base.UpdateBehaviour();

        // m_activeTimer is assumed to advance in the base UpdateBehaviour, so the push lasts about
        // duration seconds.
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
        Vector3 force = Vector3.zero;

        MovementController movementController = m_controller as MovementController;

        // The push is suppressed at either screen edge so a pushed character is not driven off
        // screen. Gravity still applies.
        if (!WorldObjectHelpers.IsOnLeftEdgeOfScreen(movementController.gameObject.transform.position) && !WorldObjectHelpers.IsOnRightEdgeOfScreen(movementController.gameObject.transform.position))
        {
            force = direction * speed;
        }

        base.CalculateVelocityAndHeading(ref velocity, ref heading);

        velocity = force + velocity;
        heading = velocity.normalized;
    }
}
