using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Rules;

/// <summary>
/// Lob behavior.
/// </summary>
public class MovementLob : MovementBehaviour
{
    public float m_jumpHeight;
    private float m_initialJumpSpeed;
    private float m_jumpSpeed;
    public bool startedDescent;

    public bool hitInitialJumpHeight;


    public List<Rules.MovementLobTuning> m_lobSettings = new List<Rules.MovementLobTuning>();

    private float jumpPackBoost;

    public float originalHeight;
    public string m_tuningContext;

    /// <summary>
    /// Find the best settings to go with in the case of a lot of options.
    /// </summary>
    /// <returns>Lob setting tuning that would be best</returns>
    public Rules.MovementLobTuning GetBestLobSettings()
    {
        // Always the last entry; the list must be non-empty or this throws.
        return m_lobSettings[m_lobSettings.Count - 1];
    }

    /// <summary>
    /// Find the jump speed given a height. Given the equation Y = X^2/2g, we can use the inverse, aka sqrt, to get what X is.
    /// </summary>
    /// <param name="height"></param>
    /// <returns></returns>
    public float JumpSpeed(float height)
    {
        // Launch speed to reach a height under gravity g: v = sqrt(2gh). For example, g = 20 and h
        // = 5 gives v = sqrt(200) ≈ 14.1.
        return Mathf.Sqrt(2.0f * m_controller.m_gravity * height);
    }

    public override void OnEnterBehaviour(CommonMovementController controller)
    {
        base.OnEnterBehaviour(controller);

        // Ceiling and jump state are reset on every entry so a new lob does not inherit the last
        // one's collision.
        m_ceilingPosition = new Vector3(0, float.MaxValue, 0);

        m_initialJumpSpeed = JumpSpeed(m_jumpHeight);
        m_jumpSpeed = m_initialJumpSpeed;

        originalHeight = m_controller.transform.position.y;

        firstTime = true;

        startedDescent = false;

        hitInitialJumpHeight = false;

        jumpPackBoostAllowed = true;
    }

    private bool firstTime = true;

    protected Vector3 m_ceilingPosition = new Vector3(0, float.MaxValue, 0);
    protected Vector3 m_groundPosition = Vector3.zero;


    /// <summary>
    /// Checks for a ceiling above us and stores the point we hit on the ceiling in m_ceilingPosition. The height is float.MaxValue if there is no ceiling.
    /// </summary>
    protected void UpdateCeilingCollision()
    {
        Vector3 ceilingOffset = Vector3.up * 1.2f;
        Vector3 position = m_controller.transform.position + ceilingOffset;

        int mask = 1 << LayerMask.NameToLayer("Ground") |
                   1 << LayerMask.NameToLayer("PassThrough") |
                   1 << LayerMask.NameToLayer("Breakable");

        RaycastHit hit;

        // -m_gravityDirection is taken to be up. The cast is 3 units from 1.2 above the feet.
        if (Physics.Raycast(position, -m_controller.m_gravityDirection, out hit, 3.0f, mask))
        {
            m_ceilingPosition = hit.point;
        }
        else
        {
            m_ceilingPosition = new Vector3(0, float.MaxValue, 0);
        }

    }

    /// <summary>
    /// Updates m_groundPosition with our current ground collision.
    /// </summary>
    protected void UpdateGroundCollision()
    {
        MovementController mc = m_controller as MovementController;
        if (mc != null && mc.m_groundCast != null)
        {
            m_groundPosition = (Vector3)mc.m_groundCast;
        }
        else
        {
            // With no ground cast, ground is pushed to the float minimum, so the landing check in
            // CalculateVelocityAndHeading never triggers.
            m_groundPosition.y = float.MinValue;
        }
    }

    private bool jumpPackBoostAllowed = true;

    /// <summary>
    /// Update the jump acceleration.
    /// </summary>
    /// <param name="movementLobSettings"></param>
    /// <param name="deltaTime"></param>
    private void UpdateJumpPack(Rules.MovementLobTuning.MovementLob movementLobSettings, float deltaTime)
    {
        if (movementLobSettings.jumpPackEnable)
        {
            MovementController orc = m_controller as MovementController;

            // Releasing jump ends the boost for the rest of the lob, even if jump is pressed
            // again.
            if (!orc.jumpPressed)
            {
                jumpPackBoostAllowed = false;
            }

            // Boost only accumulates while rising; at the apex or on the way down it resets to
            // zero.
            if (m_jumpSpeed > 0.0f && jumpPackBoostAllowed == true)
            {
                jumpPackBoost += movementLobSettings.jumpPackAcceleration * deltaTime;
                if (jumpPackBoost > movementLobSettings.jumpPackMaxVelocity)
                {
                    jumpPackBoost = movementLobSettings.jumpPackMaxVelocity;
                }

                float currentY = m_controller.transform.position.y;
                float currentGain = currentY - originalHeight;

                // Fade the jumpPackBoost above the cutoff height
                if (currentGain > movementLobSettings.jumpPackMaxHeightCutoff)
                {
                    if (currentGain >= movementLobSettings.jumpPackMaxHeight)
                    {
                        jumpPackBoost = 0.0f;
                    }
                    else
                    {
                        // Linear fade between the two heights. For example, cutoff 2 and max 4 at
                        // a gain of 3 gives a ratio of 0.5.
                        float ratio = 1.0f - (currentGain - movementLobSettings.jumpPackMaxHeightCutoff) / (movementLobSettings.jumpPackMaxHeight - movementLobSettings.jumpPackMaxHeightCutoff);
                        jumpPackBoost *= ratio;
                    }
                }
            }
            else
            {
                jumpPackBoost = 0.0f;
            }
        }
    }

    /// <summary>
    /// Calculate the velvocity and heading for the controller while in the Lob state.
    /// </summary>
    /// <param name="velocity">Desired velocity that will be applied to controller</param>
    /// <param name="heading">Desired heading that will be applied to controller</param>
    public override void CalculateVelocityAndHeading(ref Vector3 velocity, ref Vector3 heading)
    {
        // The step is capped at 0.1s so a frame hitch can't overshoot the arc or tunnel through
        // the ground.
        float deltaTime = Mathf.Min(Time.deltaTime, 0.1f);

        // Find the 'best' tuning I can
        Rules.MovementLobTuning.MovementLob settings = null;
        List<Rules.MovementLobTuning.LobSequenceData> dataSetList = null;
        GetBestLobSettings().Execute(m_tuningContext, out settings, out dataSetList);

        // Update jumpPack
        UpdateJumpPack(settings, deltaTime);

        // Update the ground collision
        UpdateGroundCollision();


        // Apply Gravity


        float dropOff = m_controller.m_gravity * deltaTime;

        m_initialJumpSpeed -= dropOff;

        // Once the rise exceeds m_jumpHeight, the launch part is cut to zero once, leaving only
        // the boost to lift further.
        if (m_jumpHeight < m_controller.transform.position.y - originalHeight && !hitInitialJumpHeight)
        {
            m_initialJumpSpeed = 0.0f;
            hitInitialJumpHeight = true;
        }

        // While the launch speed is still near or above zero, it plus boost sets the speed. After
        // it has fallen past one step below zero, the speed integrates on its own.
        if (m_initialJumpSpeed < -dropOff)
        {
            m_jumpSpeed -= dropOff;
            m_jumpSpeed += (jumpPackBoost * deltaTime);
        }
        else
        {
            m_jumpSpeed = m_initialJumpSpeed + (jumpPackBoost * deltaTime);
        }

        // Move forward, or not

        float speed = MovementController.GetForwardSpeed(m_controller);
        MovementController orc = m_controller as MovementController;

        // Forward motion stops when the camera framing blocks it; vertical motion continues.
        if (!orc.CanMoveRelativeToCameraFraming())
        {
            speed = 0;
        }

        Vector3 dir = new Vector3(0.0f, m_jumpSpeed, 0.0f);

        // Check for a ceiling
        Vector3 newPosition = m_controller.transform.position + ((dir + (m_controller.transform.forward * speed)) * deltaTime);
        if (m_jumpSpeed > 0)
        {
            UpdateCeilingCollision();
            // The 3.0 margin is measured from the predicted feet position, so the head is assumed
            // to be about 3 units tall.
            if (newPosition.y + 3.0f > m_ceilingPosition.y)
            {
                // We hit our head on the ceiling, so cut the jump short.

                m_jumpSpeed = 0.0f;
                jumpPackBoost = 0.0f;
                m_initialJumpSpeed = 0.0f;
                jumpPackBoostAllowed = false;
                startedDescent = true;
            }
        }
        else
        {
            // The first frame without upward speed marks the apex; OnHover fires once per lob.
            if (startedDescent == false)
            {
                //Fire Event

                startedDescent = true;
                m_controller.GetEntityController().OnEvent(m_controller.GetEntityController().OnHover, null);
            }

        }

        // Landing is tested on the predicted next position, 0.1 units above ground, and only once
        // descending.
        if (startedDescent == true && newPosition.y <= (m_groundPosition.y + 0.1f))
        {
            //We hit the ground!
            m_jumpSpeed = 0.0f;
            OnBehaviourFinish.Invoke();
        }

        // Falls 1.6× faster than the computed speed and moves forward 1.15× faster, so the arc is
        // lopsided.
        if (!startedDescent)
            dir = new Vector3(0.0f, m_jumpSpeed, 0.0f);
        else
            dir = new Vector3(0.0f, m_jumpSpeed * 1.6f, 0.0f);

        velocity = dir + (m_controller.transform.forward * speed * 1.15f);

        base.UpdateBehaviour();

        firstTime = false;
    }

    /// <summary>
    /// OnExitBehaviour
    /// </summary>
    public override void OnExitBehaviour()
    {
        MovementController mc = m_controller as MovementController;
        // On exit, facing is restored from the stored direction vector, after the lob has moved
        // freely.
        mc.ForceDirectionVector();

        base.OnExitBehaviour();

    }

    public override void CleanUp()
    {
        base.CleanUp();
    }
}
