using System.Collections.Generic;
using UnityEngine;
using Rules;

/// <summary>
/// One placed track piece of a level layer: its lanes (a spline each, with the event nodes along
/// it), its neighbours in the chain and the spawn and camera policies of its prefab group.
/// </summary>
public class CommonSceneNode : MonoBehaviour
{
    /// <summary>
    /// One lane of the piece: the spline characters run along and the event nodes placed on it.
    /// </summary>
    [System.Serializable]
    public class LaneData
    {
        /// <summary>
        /// An event node on the lane, at a percentage (0 to 100) of the spline's length.
        /// </summary>
        [System.Serializable]
        public class EventNodeData
        {
            public EventNode eventNode;
            public float splinePercentage;
        }

        public Spline splinePath;
        public List<EventNodeData> eventNodes = new List<EventNodeData>();
    }

    public List<LaneData> m_laneData = new List<LaneData>();

    [HideInInspector]
    public CommonSceneNode m_next = null;
    [HideInInspector]
    public CommonSceneNode m_prev = null;
    [HideInInspector]
    public int m_index = 0;
    [HideInInspector]
    public bool m_occupied = false;
    [HideInInspector]
    public PrefabGroupLayer m_layer;

    public PrefabGroup prefabGroupDef = null;
    public MusicTrigger musicTrigger = null;

    /// <summary>
    /// Where this piece starts along the track, in distance travelled.
    /// </summary>
    public float DistanceValue = 0.0f;

    /// <summary>
    /// Codex entries collected on this piece while it is active.
    /// </summary>
    public Dictionary<string, bool> collectables = new Dictionary<string, bool>();

    private List<SpawnPolicy> m_spawnPolicies = new List<SpawnPolicy>();
    private List<CameraPolicy> m_cameraPolicies = new List<CameraPolicy>();

    public List<SpawnPolicy> SpawnPolicies
    {
        get { return m_spawnPolicies; }
    }

    public List<CameraPolicy> CameraPolicies
    {
        get { return m_cameraPolicies; }
    }

    /// <summary>
    /// A piece without lane data takes one lane per child spline, and places each spline's child
    /// event nodes at their closest point along it. The spline is sampled here without filling its
    /// own cache, which it builds once the piece has been placed.
    /// </summary>
    public void Awake()
    {
        if (m_laneData.Count > 0)
        {
            return;
        }

        foreach (Spline spline in GetComponentsInChildren<Spline>(true))
        {
            LaneData lane = new LaneData();
            lane.splinePath = spline;
            List<Vector3> samples = new List<Vector3>();
            for (int i = 0; i <= 100 && spline.m_controlPoints.Length >= 2; ++i)
            {
                samples.Add(iTween.PointOnPath(spline.m_controlPoints, i * 0.01f));
            }
            foreach (EventNode eventNode in spline.GetComponentsInChildren<EventNode>(true))
            {
                int closest = 0;
                for (int i = 1; i < samples.Count; ++i)
                {
                    if ((samples[i] - eventNode.transform.position).sqrMagnitude < (samples[closest] - eventNode.transform.position).sqrMagnitude)
                    {
                        closest = i;
                    }
                }

                LaneData.EventNodeData data = new LaneData.EventNodeData();
                data.eventNode = eventNode;
                data.splinePercentage = samples.Count > 1 ? closest * 100.0f / (samples.Count - 1) : 0.0f;
                lane.eventNodes.Add(data);
            }
            m_laneData.Add(lane);
        }
    }

    public int GetLaneCount()
    {
        return m_laneData.Count;
    }

    public LaneData GetLaneData(int lane)
    {
        if (lane < 0 || lane >= m_laneData.Count)
        {
            return null;
        }
        return m_laneData[lane];
    }

    public Transform GetFirstControlPoint(int lane)
    {
        Transform[] points = m_laneData[lane].splinePath.m_controlPoints;
        return points[0];
    }

    public Transform GetLastControlPoint(int lane)
    {
        Transform[] points = m_laneData[lane].splinePath.m_controlPoints;
        return points[points.Length - 1];
    }

    public void SetSpawnPolicyList(List<SpawnPolicy> spawnPolicies)
    {
        m_spawnPolicies = spawnPolicies != null ? spawnPolicies : new List<SpawnPolicy>();
    }

    public void SetCameraPolicList(List<CameraPolicy> cameraPolicies)
    {
        m_cameraPolicies = cameraPolicies != null ? cameraPolicies : new List<CameraPolicy>();
    }

    /// <summary>
    /// Taken from the pool: the piece's event nodes are armed again and its collectables cleared.
    /// </summary>
    public virtual void Reuse()
    {
        collectables.Clear();
        foreach (LaneData lane in m_laneData)
        {
            if (lane == null)
            {
                continue;
            }
            foreach (LaneData.EventNodeData eventNodeData in lane.eventNodes)
            {
                if (eventNodeData.eventNode != null)
                {
                    eventNodeData.eventNode.ResetTriggers();
                }
            }
        }
    }

    /// <summary>
    /// Back to the pool: the piece forgets its prefab group and policies.
    /// </summary>
    public virtual void Recycle()
    {
        prefabGroupDef = null;
        musicTrigger = null;
        DistanceValue = 0.0f;
        m_spawnPolicies = new List<SpawnPolicy>();
        m_cameraPolicies = new List<CameraPolicy>();
    }

    /// <summary>
    /// Puts a character on this piece without a landing.
    /// </summary>
    public virtual void AttachCharacter(GameObject character)
    {
        OnCharacterLand(null, character);
    }

    /// <summary>
    /// A character landed on one of this piece's platforms: it now runs on this piece.
    /// </summary>
    public virtual void OnCharacterLand(PlatformCollider collider, GameObject other)
    {
        CommonMovementController controller = other.GetComponent<CommonMovementController>();
        if (controller != null)
        {
            controller.m_sceneNode = this;
            controller.SceneNodeSet();
        }
    }
}
