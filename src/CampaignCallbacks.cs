using UnityEngine;
using Rules;

/// <summary>
/// What a campaign map screen does for the CampaignManager: it styles each node as it registers,
/// draws the links between nodes and reacts to the player's choices.
/// </summary>
public abstract class CampaignCallbacks : MonoBehaviour
{
	public abstract void OnRegisterNodeButton(NodeButton nodeButton);

	/// <summary>
	/// Styles the node's button for its state; true when the node was set up.
	/// </summary>
	public abstract bool SetupNodeVisually(Node node, GameObject nodeObject, NodeButton nodeButton);

	/// <summary>
	/// Shows the link into node, drawn from the node before it to the node itself.
	/// </summary>
	public abstract void SetVisualLink(GameObject node, Vector3 node1Position, Vector3 node2Position);

	public abstract void SelectMission(CampaignManager.MissionDesc missionDesc);
	public abstract void SelectLockedMission(CampaignManager.MissionDesc missionDesc);
	public abstract void SelectCollectMission(CampaignManager.MissionDesc missionDesc);
	public abstract void OnPlayLevel(GameObject go);
	public abstract void AdvanceToNextCampaign();
	public abstract void ReturnToPreviousCampaign();
	public abstract void ReturnToCampaign(GameObject go);
	public abstract void ReturnToMainMenu();
	public abstract void OpenInventory();
	public abstract void OpenShop();
	public abstract void GoToPvp();
}
