using UnityEngine;

/// <summary>
/// Gravity behavior - apply gravity to the controller
/// </summary>
public class MovementGravity : MovementBehaviour
{
    /// <summary>
    /// how long have we been falling?
    /// </summary>
    protected float m_fallTimer = 0.0f;

    /// <summary>
    /// GravityMovement
    /// </summary>
    public MovementGravity()
        : base()
    {
    }

    /// <summary>
    /// OnEnter
    /// </summary>
    public override void OnEnterBehaviour(CommonMovementController controller)
    {
        base.OnEnterBehaviour(controller);

        m_fallTimer = 0.0f;
    }

    /// <summary>
    /// Calculate the velocvity and heading for the controller
    /// </summary>
    /// <param name="velocity">Desired velocity that will be applied to controller</param>
    /// <param name="heading">Desired heading that will be applied to controller</param>
    public override void CalculateVelocityAndHeading(ref Vector3 velocity, ref Vector3 heading)
    {
        MovementController movementController = (MovementController)m_controller;

        if (m_controller.IsGrounded && !movementController.IsSliding)
        {
            // Grounded, the timer sits at 0.33, so there is always a small downward pull that
            // keeps the character pressed to the ground.
            m_fallTimer = 0.33f;
        }
        else
        {
            m_fallTimer += Time.deltaTime;
            if(movementController.IsSliding)
            {
                // Sliding also holds the timer at 0.33 rather than letting it build up.
                m_fallTimer = 0.33f;
            }
        }

        float gravity = m_controller.m_gravity;

        // Fall speed grows linearly with airtime, v = g·t. For example, g = 30 after 1s gives 30
        // along the gravity direction.
        velocity = -m_controller.m_gravityDirection * (0.0f - (gravity * m_fallTimer));

        // Heading is left alone when velocity is zero, avoiding a zero-length direction.
        if(velocity.magnitude > 0)
        {
            heading = velocity.normalized;
        }
    }
}
