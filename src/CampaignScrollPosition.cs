using UnityEngine;

/// <summary>
/// Where the campaign map was scrolled to, kept in the session so the map reopens there.
/// </summary>
public class CampaignScrollPosition
{
	public bool hasPosition = false;
	public Vector3 position = Vector3.zero;
}
