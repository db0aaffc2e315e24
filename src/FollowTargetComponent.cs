using UnityEngine;

/// <summary>
/// Keeps its object on a target transform every frame, optionally turned like another object;
/// the override flags keep the object's own pitch or yaw instead of the rotation target's.
/// </summary>
public class FollowTargetComponent : MonoBehaviour
{
    public Transform Target = null;
    public Transform RotationTarget = null;
    public bool OverridePitch = false;
    public bool OverrideYaw = false;

    public void LateUpdate()
    {
        SyncToTarget();
    }

    /// <summary>
    /// Moves onto the target now, and turns like the rotation target when there is one.
    /// </summary>
    public void SyncToTarget()
    {
        if (Target != null)
        {
            transform.position = Target.position;
        }

        if (RotationTarget != null)
        {
            Vector3 own = transform.rotation.eulerAngles;
            Vector3 euler = RotationTarget.rotation.eulerAngles;
            if (OverridePitch)
            {
                euler.x = own.x;
            }
            if (OverrideYaw)
            {
                euler.y = own.y;
            }
            transform.rotation = Quaternion.Euler(euler);
        }
    }
}
