using System;
using UnityEngine;
using Rules;

/// <summary>
/// Flying behavior
/// </summary>
public class MovementFlying : MovementBehaviour
{
    /// <summary>
    /// Hover behavior parameters
    /// </summary>
    public MovementHover hoverBehavior;

    /// <summary>
    /// Phase of the hover bob, in degrees.
    /// </summary>
    private float m_SinWavePosition;
    private float m_lastGroundHit;
    private float m_StepSizeMin = 1.0f;

    /// <summary>
    /// MovementFlying
    /// </summary>
    public MovementFlying()
        : base()
    {
    }

    /// <summary>
    /// OnEnterBehaviour
    /// </summary>
    /// <param name="controller"></param>
    public override void OnEnterBehaviour(CommonMovementController controller)
    {
        base.OnEnterBehaviour(controller);

        m_SinWavePosition = 0.0f;
    }


    /// <summary>
    /// CalculateVelocityAndHeading
    /// </summary>
    /// <param name="velocity"></param>
    /// <param name="heading"></param>
    public override void CalculateVelocityAndHeading(ref Vector3 velocity, ref Vector3 heading)
    {
        MovementController movementController = (MovementController)m_controller;
        Vector3 dir = Vector3.zero;
        if(movementController != null)
        {
            if(hoverBehavior != null)
            {
                // if you don't hover close to the ground, you're doomed. Hover as close to the ground as
                // possible, but do NOT collide with it.

                if (movementController.GroundHit != null)
                {
                    // The last known ground height is kept, so the hover height stays put over
                    // gaps where no ground is hit.
                    m_lastGroundHit = movementController.GroundHit.Value.y;
                }

                // Target height is ground plus offset, plus a bob between 0 and 2 × amplitude (sin
                // + 1).
                dir.y = m_lastGroundHit + hoverBehavior.groundHeightOffset;

                dir += (Mathf.Sin((Mathf.PI / 180.0f) * m_SinWavePosition) + 1.0f) * hoverBehavior.amplitude * m_controller.transform.up;

                // Subtracting the current height turns the target into a correction: the gap to
                // the target is used directly as vertical speed.
                dir.y -= m_controller.transform.position.y;

                // The phase advances by a random step between 1 and noise, scaled by speed, so the
                // bob is irregular.
                m_SinWavePosition += UnityEngine.Random.Range(m_StepSizeMin, hoverBehavior.noise) * hoverBehavior.speed * Time.deltaTime;
                
            }
        }

        float speed = MovementController.GetForwardSpeed(m_controller);
        Vector3 v = m_controller.transform.forward * speed;

        velocity = v + dir + velocity;
        heading = velocity.normalized;
    }
}
