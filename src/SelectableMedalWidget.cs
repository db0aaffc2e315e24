/*
 * Slides a pointer onto this medal when it is selected. The target, this widget's position plus an
 * offset, is fixed in Start. Select records where the pointer is and works out a travel time from
 * distance and speed. Update interpolates along that line each frame until Deselect stops it.
 */
using TalviNia;

using UnityEngine;

public class SelectableMedalWidget : ModuleContext
{
	public int m_missionID;
	public Vector3 m_pointerOffsetPosition = Vector3.zero;
	public float m_pointerMovementSpeed = 10.0f;
	public GameObject m_pointer;
	private Vector3 m_initialPosition = Vector3.zero;
	private Vector3 m_finalPosition = Vector3.zero;
	private float m_moveTime = 0.0f;
	private float m_moveTimer = 0.0f;
	private bool m_selected = false;
	
	public void Start()
	{
		m_finalPosition = transform.position + m_pointerOffsetPosition;
	}
	
	public void Update()
	{
		if(m_selected)
		{
			m_moveTimer += Time.deltaTime;
			m_pointer.transform.position = Vector3.Lerp(m_initialPosition, m_finalPosition, m_moveTimer / m_moveTime);
		}
	}
	public void Deselect()
	{
		// Stops the movement but leaves the pointer wherever it has reached.
		m_selected = false;
		m_moveTime = 0.0f;
		m_moveTimer = 0.0f;
	}
	
	public void Select()
	{
		// Ignored while already selected, so a repeat Select does not restart the slide from
		// midway.
		if(m_selected == false && m_pointer != null)
		{
			m_selected = true;
			m_initialPosition = m_pointer.transform.position;
			// Example: 5 units at speed 10 give 0.5 seconds. Vector3.Lerp clamps past the end, so
			// the pointer rests on the target.
			m_moveTime = (m_finalPosition - m_initialPosition).magnitude / m_pointerMovementSpeed;
			m_moveTimer = 0.0f;
		}
	}
	
	public void OnDrawGizmos()
	{
		// Editor line from the widget to where the pointer will stop.
		Debug.DrawLine(transform.position, transform.position + m_pointerOffsetPosition);
	}
}
