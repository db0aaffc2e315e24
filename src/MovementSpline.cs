/*
 * Moves a controller along waypoints taken from the children of a spline object, with no gravity.
 * SetSpline fills the list, ordering children by their names read as numbers. Each frame the
 * velocity points straight at the first waypoint at a fixed speed of 30 and is added to the
 * incoming velocity. The waypoint is dropped once its x/y distance falls inside
 * m_closingThreshold. An empty list raises OnBehaviourFinish, and exit clears the list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Utilities;

/// <summary>
/// Follow spline behavior
/// </summary>
public class MovementSpline : MovementBehaviour
{
    /// <summary>
    /// m_pathPosition
    /// </summary>
    public List<Vector3> m_pathPosition = new List<Vector3>();

    private Vector3 m_lastPosition = Vector3.zero;
    /// <summary>
    /// m_closingThreshold
    /// </summary>
    public float m_closingThreshold = 2.0f;
    /// <summary>
    /// Set to m_closingThreshold squared on entry, so a threshold of 2 becomes 4.
    /// </summary>
    private float m_closingThresholdSqr = 2.0f;

    /// <summary>
    /// MovementSpline
    /// </summary>
    public MovementSpline() : base()
    {
    }

    /// <summary>
    /// SetSpline
    /// </summary>
    /// <param name="spline"></param>
    public void SetSpline(GameObject spline)
    {
        // Any previous path is discarded, so each call replaces rather than appends.
        m_pathPosition.Clear();

        List<Transform> transforms = new List<Transform>();
        foreach (Transform child in spline.transform)
        {
            transforms.Add(child);
        }

        transforms.Sort(delegate(Transform t1, Transform t2)
        {
            // Child names must parse as numbers, such as "0", "1" or "2.5"; a name that does not
            // parse makes Convert.ToSingle throw, and the list stays cleared.
            float f1 = System.Convert.ToSingle(t1.name);
            float f2 = System.Convert.ToSingle(t2.name);
            if (f1 < f2)
            {
                return -1;
            }
            else if (f1 > f2)
            {
                return 1;
            }

            return 0;
        });

        for (int i = 0; i < transforms.Count; i++)
        {
            m_pathPosition.Add(transforms[i].transform.position);
        }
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
        speed = 30;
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
            v = diff.normalized;
            // Zeroing z after the direction is taken means only the x/y distance decides arrival,
            // while the motion still heads there on all three axes; diff (1,1,5) gives 2, under 4,
            // so the point counts as reached.
            diff.z = 0;
            if (diff.sqrMagnitude < m_closingThresholdSqr)
            {
                m_lastPosition = m_pathPosition[0];
                m_pathPosition.RemoveAt(0);
            }
        }

        velocity = v * speed + velocity;
        heading = velocity.normalized;
    }

    /// <summary>
    /// OnExitBehaviour
    /// </summary>
    public override void OnExitBehaviour()
    {
        base.OnExitBehaviour();

        m_pathPosition.Clear();
    }
}
