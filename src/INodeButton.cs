using UnityEngine;
using Rules;

/// <summary>
/// A campaign map button bound by name to a rules Node; the CampaignManager sets its look through
/// these state setters.
/// </summary>
public abstract class INodeButton : MonoBehaviour
{
	/// <summary>
	/// Name of the rules Node this button stands for.
	/// </summary>
	public string nodeName;

	public abstract Vector3 GetPosition();
	public abstract void SetComplete(Mission mission);
	public abstract void SetInProgress(Mission mission);
	public abstract void SetCollect(Mission mission);
	public abstract void SetSelectedComplete(Mission mission);
	public abstract void SetSelectedInProgress(Mission mission);
	public abstract void SetDisabled(Mission mission);
	public abstract void SetCooldown(Mission mission);
	public abstract void SetHidden(Mission mission);
	public abstract void SetDescription(string desc);
}
