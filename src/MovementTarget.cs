/*
 * Walks a gravity-affected controller toward m_target and turns it to face the target each frame.
 * Entry records the starting forward, the squared closing distance and a give-up radius of three
 * times the starting distance. Each frame adds a forward-speed velocity along the target direction
 * to the base gravity velocity unless the controller is within m_closingDistance. It finishes if
 * the target is null or beyond the give-up radius, and exit restores the original facing.
 */
using UnityEngine;
using Utilities;

/// <summary>
/// Target behavior
/// </summary>
public class MovementTarget : MovementGravity
{
    /// <summary>
    /// target transform
    /// </summary>
    public Transform m_target;
    private float m_initialDistance;
    private float m_initialDistanceSqr;
    
    /// <summary>
    /// m_initialForward
    /// </summary>
    public Vector3 m_initialForward = Vector3.zero;

    /// <summary>
    /// m_closingDistance
    /// </summary>
    public float m_closingDistance = 1.0f;
    private float m_closingDistanceSqr = 1.0f;

    /// <summary>
    /// MovementTarget
    /// </summary>
    public MovementTarget()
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

        m_initialForward = m_controller.transform.forward;
        m_closingDistanceSqr = m_closingDistance * m_closingDistance;
        // m_target must be set before entry because it is read here. A target 4 units away gives a
        // give-up radius of 12, squared 144.
        m_initialDistance = (m_target.transform.position - m_controller.transform.position).magnitude * 3.0f;
        m_initialDistanceSqr = m_initialDistance * m_initialDistance;

    }

    /// <summary>
    /// CalculateVelocityAndHeading
    /// </summary>
    /// <param name="velocity"></param>
    /// <param name="heading"></param>
    public override void CalculateVelocityAndHeading(ref Vector3 velocity, ref Vector3 heading)
    {
        Vector3 target = Vector3.zero;
        if(m_target == null)
        {
            OnBehaviourFinish.Invoke();
        }
        else
        {
            Vector3 diff = m_target.transform.position - m_controller.transform.position;
            Vector3 diffn = diff.normalized;

            // Inside the closing distance no speed of its own is added, but the character keeps
            // facing the target and falling, and the behaviour does not finish by itself.
            if(diff.sqrMagnitude < m_closingDistanceSqr)
            {
                // here we hope the next behaviour is set right.
            }
            else
            {
                if (diff.sqrMagnitude > m_initialDistanceSqr)
                {
                    OnBehaviourFinish.Invoke();
                    // Returning skips the base call, so velocity and heading stay as passed in for
                    // this frame.
                    return;
                }

                target = diffn * MovementController.GetForwardSpeed(m_controller);
            }

            m_controller.transform.LookAt(m_controller.transform.position + diffn);
        }

        base.CalculateVelocityAndHeading(ref velocity, ref heading);

        velocity = target + velocity;
        heading = velocity.normalized;
    }

    /// <summary>
    /// OnExitBehaviour
    /// </summary>
    public override void OnExitBehaviour()
    {
        base.OnExitBehaviour();

        m_controller.transform.LookAt(m_controller.transform.position + m_initialForward, m_controller.transform.up);
    }
}
