using UnityEngine;

/// <summary>
/// One way of moving: the controller enters it, updates it and asks it for a velocity and heading
/// every frame, and leaves it when another behaviour is set.
/// </summary>
public abstract class MovementBehaviour
{
    public delegate void BehaviourFinishHandler();

    /// <summary>
    /// Raised by the behaviour when it is done; starts with an empty handler so it can always be
    /// raised.
    /// </summary>
    public BehaviourFinishHandler OnBehaviourFinish = delegate { };

    protected CommonMovementController m_controller;

    /// <summary>
    /// Seconds spent in this behaviour since it was entered.
    /// </summary>
    protected float m_activeTimer = 0.0f;

    public MovementBehaviour()
    {
    }

    public virtual void OnEnterBehaviour(CommonMovementController controller)
    {
        m_controller = controller;
        m_activeTimer = 0.0f;
    }

    public virtual void UpdateBehaviour()
    {
        m_activeTimer += Time.deltaTime;
    }

    /// <summary>
    /// Calculate the velocity and heading for the controller
    /// </summary>
    /// <param name="velocity">Desired velocity that will be applied to controller</param>
    /// <param name="heading">Desired heading that will be applied to controller</param>
    public virtual void CalculateVelocityAndHeading(ref Vector3 velocity, ref Vector3 heading)
    {
        // A behaviour that moves nothing holds the controller in place, facing forward.
        velocity = Vector3.zero;
        heading = m_controller.transform.forward;
    }

    public virtual void OnExitBehaviour()
    {
        m_activeTimer = 0.0f;
    }

    /// <summary>
    /// Drops the controller when the entity is recycled.
    /// </summary>
    public virtual void CleanUp()
    {
        m_controller = null;
        m_activeTimer = 0.0f;
    }
}
