using UnityEngine;
using Rules;

/// <summary>
/// One camera policy in use: how the camera frames (the rules policy), whom it frames, and the
/// camera region that switched to it, if any.
/// </summary>
public class SingleCameraPolicyManager
{
    private CameraPolicy m_cameraPolicy;
    private GameObject m_target;

    /// <summary>
    /// The trigger area that set this policy, so the area can tell whether it still owns the
    /// camera when the player leaves it.
    /// </summary>
    public GameObject m_cameraRegion = null;

    /// <summary>
    /// The status whose camera policy this is, for policies raised by gameplay events.
    /// </summary>
    public StatusInstance m_statusInstance = null;

    public SingleCameraPolicyManager(CameraPolicy cameraPolicy, GameObject target)
    {
        m_cameraPolicy = cameraPolicy;
        m_target = target;
    }

    public CameraPolicy CameraPolicy
    {
        get { return m_cameraPolicy; }
    }

    public GameObject Target
    {
        get { return m_target; }
        set { m_target = value; }
    }

    /// <summary>
    /// Where the camera should be this frame: a FOLLOW policy keeps the offset from its target, a
    /// FIXED policy holds the camera where it is.
    /// </summary>
    public Vector3 GetDesiredPosition(Vector3 cameraPosition, Vector3 followOffset)
    {
        if (m_cameraPolicy.policyType == CameraPolicyType.FIXED || m_target == null)
        {
            return cameraPosition;
        }
        return m_target.transform.position + followOffset;
    }
}
