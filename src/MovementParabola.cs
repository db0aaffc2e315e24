/*
 * Moves the controller's object along an arc for durationEnd seconds, with x advancing by distance
 * and y following a half sine wave up to Height. OnEnterBehaviour records the start and resets the
 * timer before updates run, and each update turns the object toward its latest step.
 */
using UnityEngine;

public class MovementParabola : MovementBehaviour
{
    public float Height;
    public float durationEnd;

    public float durationCurrent;

    public GameObject goTarget;

    public Vector3 startPosition;

    public Vector3 lastPosition;

    public float distance;

	public override void OnEnterBehaviour(CommonMovementController controller)
    {
        goTarget = controller.gameObject;
        startPosition = goTarget.transform.position;
        lastPosition = startPosition;
        durationCurrent = 0;
        base.OnEnterBehaviour(controller);
    }


	public override void UpdateBehaviour()
    {
        durationCurrent += Time.deltaTime;
        float progress = Mathf.Clamp01(durationCurrent/durationEnd);

        // Starts from the current position so z is left unchanged.
        Vector3 newPosition = goTarget.transform.position;
        newPosition.x = startPosition.x + distance* progress;

        // Progress 0 to 1 maps to 0 to 180 degrees; at progress 0.5 with Height 2, y sits 2 above
        // the start.
        float angle = 180 * progress;
        float result = Mathf.Sin(Mathf.Deg2Rad * angle);

        float heightResult = result * Height;

        newPosition.y = startPosition.y + heightResult;

        goTarget.transform.position = newPosition;

        goTarget.transform.forward = goTarget.transform.position - lastPosition;

        lastPosition = goTarget.transform.position;

        if (durationCurrent >= durationEnd)
        {
            OnBehaviourFinish();
        }
	}

	public override void CalculateVelocityAndHeading(ref Vector3 velocity, ref Vector3 heading)
	{
		// The speed comes from the controller and the direction from the facing set in
		// UpdateBehaviour.
		velocity = goTarget.transform.forward * MovementController.GetForwardSpeed(m_controller);
		heading = velocity.normalized;
	}
}
