/*
 * Drives one challenge tile in the challenger list. The list manager fills its labels and calls
 * Initialize. Start wires the accept and remove buttons, and OnDestroy unwires them. Accepting
 * copies the tile's mission node into the session data, records the accepted challenge and moves
 * to the pre-race scene. Removing hands the tile's challenge data back to the list manager to
 * reject.
 */
using UnityEngine;
using TalviNia;

/// <summary>
/// Challenge tile info.
/// </summary>
public class ChallengeTileInfo : MonoBehaviour
{
    public UILabel challengerName;
    public UILabel winsLosses;
    public UITexture portrait;
    public UILabel level;
    public UILabel missionName;
    public UIButton accept;
    public UIButton remove;

    private ChallengerListManager clm;
    private ChallengeData cd;

    /// <summary>
    /// Stays null when the challenge's level is not found in the current campaign, and then the
    /// accept button does nothing.
    /// </summary>
    public Rules.Node missionNode = null;

    /// <summary>
    /// Starts at -1 until the list manager copies in the server challenge ID; on accept it is
    /// stored in LeaderboardManager.acceptedChallengeID.
    /// </summary>
    public int challengeID = -1;

    /// <summary>
    /// Must run before the remove button is pressed, because RemoveButtonClick uses both stored
    /// references.
    /// </summary>
    public void Initialize(ChallengerListManager clm, ChallengeData cd)
    {
        this.clm = clm;
        this.cd = cd;
    }

	// Use this for initialization
	public void Start () 
	{
        UIEventListener.Get(accept.gameObject).onClick += AcceptButtonClick;
		UIEventListener.Get(remove.gameObject).onClick += RemoveButtonClick;
	}

    public void OnDestroy()
    {
        UIEventListener.Get(accept.gameObject).onClick -= AcceptButtonClick;
        UIEventListener.Get(remove.gameObject).onClick -= RemoveButtonClick;
    }

	/// <summary>
	/// Player presses the accept button on the challenger.
	/// This brings them to the pre-race screen.
	/// </summary>
	/// <param name="go">Go.</param>
	public void AcceptButtonClick(GameObject go)
	{
        if (missionNode != null)
        {
            LeaderboardManager.acceptedChallengeID = challengeID;
            GameManager gm = Singleton<GameManager>.Instance;

            // Get mission
            gm.SessionData.sceneDefinitionName = missionNode.missionList[0].content;
            string campaignName = Singleton<GameManager>.Instance.SessionData.selectedCampaign;
            Rules.Campaign selectedCampaign = Rules.RulesManager.Instance().GetByName<Rules.Campaign>(campaignName);
            gm.SessionData.currentCampaign = selectedCampaign;
            gm.SessionData.currentMission = missionNode.missionList[0];
            gm.SessionData.currentNode = missionNode;
            gm.SessionData.currentNodeID = missionNode.id;

            // Finds the node's position in the campaign and saves it as campaign progress. A node
            // at position 2 gives progress 2; if no node matches, the index ends equal to the node
            // count.
            int index = 0;
            foreach (Rules.Node node in gm.SessionData.currentCampaign.nodeList)
            {
                if (node.id == missionNode.id)
                {
                    break;
                }
                ++index;
            }

            Singleton<GameManager>.Instance.SavedData.CampaignData.myCampaignProgress = index;
            Singleton<GameManager>.Instance.TransitionWipe.GetComponent<TransitionMonitor>().TransitionsEnabled = true;
            Singleton<GameManager>.Instance.TransitionScene("pre_race_screen", false);
        }
	}

	/// <summary>
	/// Player presses the remove button on the challenger.
	/// </summary>
	/// <param name="go">Go.</param>
	public void RemoveButtonClick(GameObject go)
	{
        clm.RejectChallenge(cd);
	}
}
