using System.Collections.Generic;
using UnityEngine;
using Rules;

/// <summary>
/// The gameplay camera: frames its target by the current camera policy. Policies switched to with
/// a history can be returned from; policies of gameplay statuses go on top of the others while
/// their status lasts.
/// </summary>
public class CameraController : MonoBehaviour
{
    /// <summary>
    /// How quickly the camera closes on its framing position, per second.
    /// </summary>
    public float m_followSpeed = 8.0f;

    private SingleCameraPolicyManager m_currentPolicy = null;
    private List<SingleCameraPolicyManager> m_previousCameraStack = new List<SingleCameraPolicyManager>();
    private List<SingleCameraPolicyManager> m_gameplayEventPolicies = new List<SingleCameraPolicyManager>();

    private Vector3 m_followOffset = Vector3.zero;
    private bool m_hasFollowOffset = false;

    /// <summary>
    /// The policy framing the camera now: the latest gameplay event policy, else the current one.
    /// Before any switch this is a FOLLOW policy on the main player.
    /// </summary>
    public SingleCameraPolicyManager GetCurrentCameraPolicy()
    {
        if (m_gameplayEventPolicies.Count > 0)
        {
            return m_gameplayEventPolicies[m_gameplayEventPolicies.Count - 1];
        }
        return GetCurrentBasePolicy();
    }

    /// <summary>
    /// Frames target with the policy. With keepPrevious the policy in use is kept for
    /// SwitchToPreviousCameraPolicy; without it, switching to the policy already in use does
    /// nothing.
    /// </summary>
    public void SwitchToCameraPolicy(CameraPolicy policy, GameObject target, bool keepPrevious)
    {
        SingleCameraPolicyManager current = GetCurrentBasePolicy();
        if (!keepPrevious && current.CameraPolicy == policy && current.Target == target)
        {
            return;
        }

        if (keepPrevious)
        {
            m_previousCameraStack.Add(current);
        }

        m_currentPolicy = new SingleCameraPolicyManager(policy, target);
        SetFollowOffset(target);
    }

    /// <summary>
    /// Goes back to the policy in use before the last kept switch, framing target.
    /// </summary>
    public void SwitchToPreviousCameraPolicy(GameObject target)
    {
        if (m_previousCameraStack.Count == 0)
        {
            return;
        }

        m_currentPolicy = m_previousCameraStack[m_previousCameraStack.Count - 1];
        m_previousCameraStack.RemoveAt(m_previousCameraStack.Count - 1);
        m_currentPolicy.Target = target;
    }

    /// <summary>
    /// Forgets the kept policies a camera region set, so they are never returned to.
    /// </summary>
    public void PreviousCameraStack_RemoveWithRegion(GameObject region)
    {
        m_previousCameraStack.RemoveAll(delegate(SingleCameraPolicyManager manager) { return manager.m_cameraRegion == region; });
    }

    public void AddGameplayEventCameraPolicy(StatusInstance si)
    {
        SingleCameraPolicyManager manager = new SingleCameraPolicyManager(si.status.cameraPolicy, si.target as GameObject);
        manager.m_statusInstance = si;
        m_gameplayEventPolicies.Add(manager);
        SetFollowOffset(manager.Target);
    }

    public void RemoveGameplayEventCameraPolicy(StatusInstance si)
    {
        m_gameplayEventPolicies.RemoveAll(delegate(SingleCameraPolicyManager manager) { return manager.m_statusInstance == si; });
    }

    public void LateUpdate()
    {
        SingleCameraPolicyManager policy = GetCurrentCameraPolicy();
        if (policy.Target == null)
        {
            return;
        }

        SetFollowOffset(policy.Target);
        Vector3 desired = policy.GetDesiredPosition(transform.position, m_followOffset);
        transform.position = Vector3.Lerp(transform.position, desired, Mathf.Clamp01(m_followSpeed * Time.deltaTime));
    }

    private SingleCameraPolicyManager GetCurrentBasePolicy()
    {
        if (m_currentPolicy == null)
        {
            CameraPolicy follow = new CameraPolicy();
            follow.policyType = CameraPolicyType.FOLLOW;
            m_currentPolicy = new SingleCameraPolicyManager(follow, LevelManager.Exists ? LevelManager.Instance.MainPlayer : null);
        }
        return m_currentPolicy;
    }

    /// <summary>
    /// The first framed target fixes the camera's offset: the camera keeps the distance it was
    /// placed at in the level scene.
    /// </summary>
    private void SetFollowOffset(GameObject target)
    {
        if (!m_hasFollowOffset && target != null)
        {
            m_followOffset = transform.position - target.transform.position;
            m_hasFollowOffset = true;
        }
    }
}
