/*
 * Keeps a character at a horizontal slot beside the main player while the player is in its
 * MovementForce behaviour. On entry the slot is chosen: a character behind the player is placed
 * inFrontOffset units ahead, otherwise its current flat offset is kept, and the "stepback"
 * animation input is forced on. Each frame the velocity steers toward that slot plus the player's
 * force speed along their forward. It finishes once the player leaves MovementForce or the
 * vertical gap exceeds heightDifference, and exit releases the forced input.
 */
using UnityEngine;
using Utilities;

/// <summary>
/// Follow player behavior
/// </summary>
public class MovementFollowPlayer : MovementGravity
{
    private Vector3 relativePosition = Vector3.zero;
    private const float inFrontOffset = 2.0f;
    private const float heightDifference = 1.0f;
    private AnimationController ac;

    /// <summary>
    /// OnEnterBehaviour
    /// </summary>
    /// <param name="controller"></param>
    public override void OnEnterBehaviour(CommonMovementController controller)
    {
        base.OnEnterBehaviour(controller);

        if (Singleton<LevelManager>.Instance.MainPlayer != null)
        {
            MovementController player = Singleton<LevelManager>.Instance.MainPlayer.GetComponent<MovementController>();

            Vector3 additive = controller.transform.position - player.transform.position;
            additive.y = 0;

            // With the character at (-3,0,0) and the player at the origin facing +x, the
            // normalized offset dotted with forward is -1, so the slot becomes (2,0,0), in front.
            if (Vector3.Dot(additive.normalized, player.transform.forward) < 0.0f)
            {
                relativePosition = player.transform.forward * inFrontOffset;
            }
            else
            {
                relativePosition = additive;
            }

            ac = controller.gameObject.GetComponent<AnimationController>();
            if (ac != null)
            {
                ac.ForceInput<bool>("stepback", true);
            }
        }
    }

    /// <summary>
    /// CalculateVelocityAndHeading
    /// </summary>
    /// <param name="velocity"></param>
    /// <param name="heading"></param>
    public override void CalculateVelocityAndHeading(ref Vector3 velocity, ref Vector3 heading)
    {
        base.CalculateVelocityAndHeading(ref velocity, ref heading);

        if (Singleton<LevelManager>.Instance.MainPlayer != null)
        {
            MovementController player = Singleton<LevelManager>.Instance.MainPlayer.GetComponent<MovementController>();
            MovementController orc = (MovementController)m_controller;

            Vector3 additive = (orc.transform.position - player.transform.position);

            MovementForce behaviour = player.GetMovementBehaviour<MovementForce>();
            if (!player.IsCurrentMovementBehaviour<MovementForce>() || Mathf.Abs(additive.y) > heightDifference)
            {
                OnBehaviourFinish.Invoke();
            }
            else
            {
                additive.y = 0;

                // The correction is the gap between the desired and the current flat offset, so it
                // shrinks to zero as the character settles into its slot.
                Vector3 dir = relativePosition - additive;

                float speed = behaviour.speed;

                // This assignment replaces the gravity velocity computed by the base call above
                // rather than adding to it, so no gravity applies while following.
                velocity = dir + player.transform.forward * speed;

                heading = velocity.normalized;
            }
        }
    }

    /// <summary>
    /// OnExitBehaviour
    /// </summary>
    public override void OnExitBehaviour()
    {
        base.OnExitBehaviour();

        if (ac != null)
        {
            ac.ForceInput<bool>("stepback", false);
        }
    }
}
