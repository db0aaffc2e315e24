/*
 * Builds the scrolling list of incoming friend challenges. Refresh empties the list and, when the
 * server is connected, requests challenges. The callback stores the response in the online
 * manager, builds one tile per qualifying challenge and fires OnChallengerListPopulated. Rejecting
 * a challenge goes through the server and, on success, runs Refresh again so the list is rebuilt
 * from fresh data.
 */
using UnityEngine;
using System.Collections.Generic;
using TalviNia;

/// <summary>
/// Challenger list manager.
/// </summary>
public class ChallengerListManager : MonoBehaviour 
{
    public delegate void ChallengerListEvent();
	public GameObject m_verticalScrollView = null;
	public GameObject m_challengeItemPrefab = null;
	private ScrollViewModule m_scrollViewModule;

	/// <summary>
	/// Invoked when data of friends and opponents has been populated into the challenger list.
	/// </summary>
	public ChallengerListEvent OnChallengerListPopulated = delegate(){};

	public void Awake()
	{
		// Cached here because Refresh and CreatedChallengerList both use the module, so Awake must
		// run before either.
		m_scrollViewModule = m_verticalScrollView.GetComponent<ScrollViewModule>();
	}

    public void Refresh()
    {
        // Tiles are cleared before the request goes out, so if the server is disconnected or the
        // request fails, the list stays empty.
        m_scrollViewModule.RemoveAll();
        m_scrollViewModule.Reposition();
        if(CarnageOnlineManager.FRSInstance.ServerConnected())
        {
            CarnageOnlineManager.FRSInstance.GetChallenges(RetrieveChallengesCallback);
        }
    }

	/// <summary>
	/// Callback when challenges have been retrieved.
	/// Sends update data to online manager and creates a challenger list
	/// </summary>
	/// <param name="response">Response.</param>
	/// <param name="error">Error.</param>
	private void RetrieveChallengesCallback(object response, int error)
	{
		// On a failed fetch the list stays as Refresh cleared it, and the populated event does not
		// fire.
		if(response == null || error != 0)
        {
			return;
        }

		CarnageOnlineManager.FRSInstance.UpdateChallengeData(response);

        CreatedChallengerList();

		OnChallengerListPopulated();
	}

	public void RejectChallenge(ChallengeData cd)
	{
        CarnageOnlineManager.FRSInstance.RejectChallenge(cd.challengeID, cd.otherSocialID, RejectCallback);
	}
	
	private void RejectCallback(object response, int error)
	{
	    if (error != 0 || response == null)
		{
			return;
        }

        Refresh();
	}

    /// <summary>
    /// Creates the challenger list.
    /// </summary>
    public void CreatedChallengerList()
    {
        Dictionary<string, OnlineUser> yourFriends = Singleton<OnlineManager>.Instance.Friends;
        foreach(ChallengeData data in CarnageOnlineManager.FRSInstance.FriendChallenges)
        {
            // Only open challenges sent by someone else qualify, and only when the sender is in
            // the player's friend dictionary; others get no tile.
            if (data.status == ChallengeData.ChallengeState.Available && !data.madeByMe)
            {
                OnlineUser ou = null;
                yourFriends.TryGetValue(data.otherSocialID, out ou);
                if( ou != null)
                {
                    string username = "Missing";
                    string winsLosses = "0/0";
                    
					GameObject go = m_scrollViewModule.AddItem(m_challengeItemPrefab);

                    ChallengeTileInfo tileInfo = go.GetComponent<ChallengeTileInfo>();
                    tileInfo.Initialize(this, data);

                    CarnageOnlineUser COU = ou as CarnageOnlineUser;
                     username = ou.username;
                     // Shown as wins slash losses, so 7 wins and 2 losses give "7/2".
                     winsLosses = COU.Wins.ToString() + '/' + COU.Losses.ToString();

					ou.GetPicture(tileInfo.portrait);

                    tileInfo.challengerName.text = username;
                    tileInfo.winsLosses.text = winsLosses;
                    tileInfo.level.text = COU.Level.ToString();

                    tileInfo.challengeID = data.challengeID;

                    // get mission
                    Rules.Node mission = null;
                    GameManager gm = Singleton<GameManager>.Instance;
                    if(gm.SessionData.currentCampaign != null)
                    {
                        // The challenge's level ID is matched against the node IDs of the
                        // session's current campaign. With no campaign or no match, the tile keeps
                        // the prefab's mission text and a null missionNode.
                        foreach(Rules.Node node in gm.SessionData.currentCampaign.nodeList)
                        {
                            if (node.id == data.challengeLevelID)
                            {
                                mission = node;
                                break;
                            }
                        }
                    }

                    if (mission != null)
                    {
                        tileInfo.missionName.text = LocManager.Instance.GetLocString(mission.locName.id);
                        tileInfo.missionNode = mission;
                    }
                }  
            }
        }
        
        // The list is laid out once, after all tiles have been added.
        m_scrollViewModule.Reposition();
    }
}
