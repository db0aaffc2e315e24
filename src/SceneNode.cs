using UnityEngine;
using System.Collections.Generic;
using Utilities;
using Rules;
using MovementEffects;

/// <summary>
/// SceneNode
/// </summary>
public class SceneNode : CommonSceneNode
{
    /// <summary>
    /// SceneNode
    /// </summary>
    public SceneNode() : base()
    {
    }

    /// <summary>
    /// AttachCharacter
    /// </summary>
    /// <param name="character"></param>
    public override void AttachCharacter(GameObject character)
    {
        // With no collider, this runs the same lane-path setup as a real landing.
        OnCharacterLand(null, character);
    }

    /// <summary>
    /// Event when a character lands in the collider
    /// </summary>
    /// <param name="collider"></param>
    public override void OnCharacterLand(PlatformCollider collider, GameObject other)
    {
        MovementController orccontroller = other.GetComponent<MovementController>();
        if (orccontroller != null)
        {
            List<Transform> transforms = new List<Transform>();

            // for now just add the path information together
            int laneID = 0; // only do lane 0 for now.
            // Only lane 0 is read, so this node must have at least one lane entry or the indexer
            // throws.
            Spline spline = m_laneData[laneID].splinePath;

            List<Spline> splines = new List<Spline>();

            // add in lookbehind if we can
            if (m_prev != null && laneID < m_prev.GetLaneCount())
            {
                LaneData prevData = m_prev.GetLaneData(laneID);
                if (prevData != null && prevData.splinePath != null)
                {
                    splines.Add(prevData.splinePath);
                }
            }

            // A missing spline on this node leaves only the neighbours' points; the controller
            // still receives this node's null spline.
            if (spline != null)
            {
                splines.Add(spline);
            }

            // add in lookahead if we can
            if (m_next != null && laneID < m_next.GetLaneCount())
            {
                LaneData nextData = m_next.GetLaneData(laneID);
                if (nextData != null && nextData.splinePath != null)
                {
                    splines.Add(nextData.splinePath);
                }
            }

            // Splines are stitched in prev, current, next order. A point is skipped when its
            // position equals the last one added, so shared end points at node seams appear once.
            for (int i = 0; i < splines.Count; i++)
            {
                Spline s = splines[i];

                for (int j = 0; j < s.m_controlPoints.Length; j++)
                {
                    if (transforms.Count == 0 || transforms[transforms.Count - 1].position != s.m_controlPoints[j].position)
                    {
                        transforms.Add(s.m_controlPoints[j]);
                    }
                }
            }

            // Ok, get to running...
            orccontroller.m_sceneNode = this;
            // The lane ID is set before SetSplinePath, and SceneNodeSet is called last, after the
            // path is in place.
            orccontroller.m_currentLaneID = laneID;
            orccontroller.SetSplinePath(spline, transforms.ToArray());

            orccontroller.SceneNodeSet();
        }
    }
}
