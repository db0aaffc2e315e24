/*
 * Blinks a hazard's renderer: after the initial delay it shows for activeTimer seconds, then hides
 * for idleTimer seconds, repeating, with state 0 hidden and 1 shown.
 */
using UnityEngine;

public class TestHazard : MonoBehaviour {
	public float idleTimer = 2.0f;
	public float activeTimer = 1.5f;
	public float delay = 1.0f;
	
	private Renderer myRenderer;
	private int state;
	private float currentTimer;
	
	void Start()
	{
		myRenderer = (Renderer)gameObject.renderer;
		currentTimer = delay;
	}
	
	void Update()
	{
		currentTimer -= Time.deltaTime;
		
		if(state == 0)
		{
			if(currentTimer <= 0.0f)
				ToggleHazard(true);
		}
		else
		{
			if(currentTimer <= 0.0f)
				ToggleHazard(false);
		}
	}
	
	void ToggleHazard(bool bState)
	{
		if(bState)
		{
			state = 1;
			myRenderer.enabled = true;
			currentTimer = activeTimer;
		}
		else
		{	
			state = 0;
			myRenderer.enabled = false;
			currentTimer = idleTimer;
		}
	}
}
