/*
 * Steers a gravity-affected controller through a list of world-space waypoints, consumed front to
 * back. Each frame the controller's forward vector takes the z of the direction to the first
 * waypoint, is scaled by the forward speed and is added to the gravity velocity from the base
 * class. A waypoint closer than m_closingThreshold is dropped, and an empty list raises
 * OnBehaviourFinish. OnEnterBehaviour must run first so the squared threshold is current.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Utilities;

/// <summary>
/// Follow path behavior
/// </summary>
public class MovementFollowPath : MovementGravity
{
    /// <summary>
    /// m_pathPosition
    /// </summary>
    public List<Vector3> m_pathPosition = new List<Vector3>();

    private Vector3 m_lastPosition = Vector3.zero;
    /// <summary>
    /// m_closingThreshold
    /// </summary>
    public float m_closingThreshold = 1.0f;
    /// <summary>
    /// Square of m_closingThreshold, recomputed on entry so the per-frame test needs no square
    /// root; a threshold of 1.5 gives 2.25.
    /// </summary>
    private float m_closingThresholdSqr = 1.0f;
    
    /// <summary>
    /// MovementFollowPath
    /// </summary>
    public MovementFollowPath() : base()
    {
    }

    /// <summary>
    /// OnEnterBehaviour
    /// </summary>
    /// <param name="controller"></param>
    public override void OnEnterBehaviour(CommonMovementController controller)
    {
        base.OnEnterBehaviour(controller);
        m_closingThresholdSqr = m_closingThreshold * m_closingThreshold;

        m_lastPosition = controller.transform.position;
    }

    /// <summary>
    /// CalculateVelocityAndHeading
    /// </summary>
    /// <param name="velocity"></param>
    /// <param name="heading"></param>
    public override void CalculateVelocityAndHeading(ref Vector3 velocity, ref Vector3 heading)
    {
        float speed = MovementController.GetForwardSpeed(m_controller);
        Vector3 v = m_controller.transform.forward;

        for (int i = 1; i < m_pathPosition.Count; i++)
        {
            Debug.DrawLine(m_pathPosition[i - 1], m_pathPosition[i]);
        }

        if (m_pathPosition.Count <= 0)
        {
            OnBehaviourFinish.Invoke();
        }
        else
        {
            Debug.DrawLine(m_pathPosition[0], m_controller.transform.position, Color.white);

            Vector3 diff = (m_pathPosition[0] - m_controller.transform.position);
            // Only z is steered toward the waypoint, while x and y stay as the controller's
            // forward; the arrival test below still uses the full 3D distance.
            v.z = diff.normalized.z;
            if (diff.sqrMagnitude < m_closingThresholdSqr)
            {
                m_lastPosition = m_pathPosition[0];
                m_pathPosition.RemoveAt(0);
            }
        }

        base.CalculateVelocityAndHeading(ref velocity, ref heading);

        velocity = v * speed + velocity;
        heading = velocity.normalized;
    }

    /// <summary>
    /// OnExitBehaviour
    /// </summary>
    public override void OnExitBehaviour()
    {
        base.OnExitBehaviour();

        // Clearing on exit means a fresh path must be filled in before the next entry, or the
        // behaviour finishes on its first frame.
        m_pathPosition.Clear();
    }
}
