using UnityEngine;
using Rules;

/// <summary>
/// Advancing behavior - move with gravity
/// </summary>
public class MovementAdvance : MovementGravity
{
    /// <summary>
    /// MovementAdvance
    /// </summary>
    public MovementAdvance() : base()
    {
    }

    /// <summary>
    /// Is there ground behind the orc
    /// </summary>
    public bool IsGroundBehindEntity()
    {
        bool isGround = true;

        // check that there is ground behind us
        Vector3 offset = m_controller.transform.position - (m_controller.transform.forward * 2.0f);
        // These are the same three layers used for ceiling checks in MovementLob.
        int mask = 1 << LayerMask.NameToLayer("Ground") |
                   1 << LayerMask.NameToLayer("PassThrough") |
                   1 << LayerMask.NameToLayer("Breakable");

        // Casts from 2 units behind and 3 units up, 10 units down, so ground up to 7 units below
        // the feet counts.
        Vector3 vofs = new Vector3(0.0f, 3.0f, 0.0f);
        RaycastHit hit;
        if(Physics.Raycast(offset + vofs, -m_controller.transform.up, out hit, 10.0f, mask))
        {
            
        }
        else
        {
            isGround = false;
        }

        return isGround;
    }


    /// <summary>
    /// CalculateVelocityAndHeading
    /// </summary>
    /// <param name="velocity"></param>
    /// <param name="heading"></param>
    public override void CalculateVelocityAndHeading(ref Vector3 velocity, ref Vector3 heading)
    {
        // I don't want you to go away...
        float speed = MovementController.GetForwardSpeed(m_controller);

        // Backward motion is zeroed when there is no ground behind, so the character can't back
        // off a ledge. Forward motion is never blocked here.
        if (speed < 0 && !IsGroundBehindEntity())
        {
            speed = 0;
        }

        Vector3 v = m_controller.transform.forward * speed;

        base.CalculateVelocityAndHeading(ref velocity, ref heading);

        // Forward motion is added on top of the gravity velocity from the base class.
        velocity = v + velocity;
        heading = velocity.normalized;
    }
}
