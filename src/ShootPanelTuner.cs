using UnityEngine;

public class ShootPanelTuner : EasyTouchPanelTuner 
{
	/// <summary>
	/// Exposed for tuning in the inspector.
	/// </summary>
	public float PanelRange = 200f;
	public float MaxAngle = 75f;
	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
	}
}
