using System;
using System.Collections.Generic;
using Rules;
using TalviNia;
using UnityEngine;

/// <summary>
/// Tracks the campaign map: which nodes are open and done, the node buttons of the current map,
/// the selected mission and the markers of online players. The campaign is played in the order
/// of its node list: a node opens once the node before it for the current character is done;
/// transfer nodes (floor portals) are never played and so are skipped in that chain.
/// </summary>
public class CampaignManager : Singleton<CampaignManager>
{
	/// <summary>
	/// Completion of each mission, by mission name.
	/// </summary>
	public class CampaignProgress
	{
		private Dictionary<string, uint> m_missionProgress = new Dictionary<string, uint>();

		public void SetMissionComplete(string missionName, bool complete)
		{
			m_missionProgress[missionName] = complete ? 1u : 0u;
		}

		public uint GetMissionProgress(string missionName)
		{
			uint progress = 0;
			m_missionProgress.TryGetValue(missionName, out progress);
			return progress;
		}

		public bool IsMissionComplete(string missionName)
		{
			return GetMissionProgress(missionName) > 0;
		}
	}

	/// <summary>
	/// A mission as chosen on the map.
	/// </summary>
	public class MissionDesc
	{
		public Campaign campaign;
		public Node node;
		public Mission mission;
	}

	public CampaignProgress campaignProgress = new CampaignProgress();
	public List<OnlineUser> campaignOnlineUsers = new List<OnlineUser>();

	private CampaignCallbacks m_callbacks;
	private Campaign m_campaign;
	private MissionDesc m_lastSelectedMission = new MissionDesc();
	private Dictionary<string, NodeButton> m_nodeButtons = new Dictionary<string, NodeButton>();

	private UIPanel m_avatarPanel;
	private GameObject m_avatarClusterPrefab;
	private Vector3 m_avatarStartPosition;
	private Dictionary<int, GameObject> m_avatarClusters = new Dictionary<int, GameObject>();

	public MissionDesc LastSelectedMission
	{
		get { return m_lastSelectedMission; }
	}

	/// <summary>
	/// Starts a map: forgets the buttons of the previous one and takes the mission last played,
	/// if any, as the selected one.
	/// </summary>
	public void Initialize(CampaignCallbacks callbacks, string campaignName, CampaignProgress progress)
	{
		m_callbacks = callbacks;
		m_campaign = RulesManager.Instance().GetByName<Campaign>(campaignName);
		campaignProgress = progress;
		m_nodeButtons.Clear();
		m_avatarClusters.Clear();

		SessionData session = Singleton<GameManager>.Instance.SessionData;
		m_lastSelectedMission = new MissionDesc();
		if (session.currentNode != null && session.currentMission != null)
		{
			m_lastSelectedMission.campaign = m_campaign;
			m_lastSelectedMission.node = session.currentNode;
			m_lastSelectedMission.mission = session.currentMission;
		}
	}

	#region Node buttons

	/// <summary>
	/// Called by each button as it starts: the screen styles it and draws the link from the node
	/// before it, and any player marker waiting for this node moves onto it.
	/// </summary>
	public void RegisterNodeButton(NodeButton nodeButton)
	{
		Node node = nodeButton.node;
		m_nodeButtons[node.name] = nodeButton;
		m_callbacks.OnRegisterNodeButton(nodeButton);

		if (node.locName != null)
		{
			nodeButton.SetDescription(LocManager.Instance.GetLocString(node.locName.id));
		}
		m_callbacks.SetupNodeVisually(node, nodeButton.gameObject, nodeButton);

		Node previous = GetPreviousNode(node);
		NodeButton previousButton;
		if (previous != null && m_nodeButtons.TryGetValue(previous.name, out previousButton))
		{
			m_callbacks.SetVisualLink(nodeButton.gameObject, previousButton.GetPosition(), nodeButton.GetPosition());
		}

		GameObject cluster;
		if (m_avatarClusters.TryGetValue(node.id, out cluster))
		{
			cluster.transform.position = nodeButton.GetPosition();
		}
	}

	public void NodeButtonPressed(GameObject buttonObject)
	{
		Node node = GetNodeFromGameObject(buttonObject);
		if (node == null)
		{
			return;
		}

		if (IsNodeAvailable(node))
		{
			SelectMission(node);
		}
		else
		{
			m_callbacks.SelectLockedMission(CreateMissionDesc(node));
		}
	}

	/// <summary>
	/// Selects the node's active mission and hands it to the screen.
	/// </summary>
	public void SelectMission(Node node)
	{
		m_lastSelectedMission = CreateMissionDesc(node);
		m_callbacks.SelectMission(m_lastSelectedMission);
	}

	private MissionDesc CreateMissionDesc(Node node)
	{
		MissionDesc desc = new MissionDesc();
		List<Mission> availableMissions;
		int medalIndex;
		desc.campaign = m_campaign;
		desc.node = node;
		desc.mission = GetActiveMission(node, out medalIndex, out availableMissions);
		return desc;
	}

	public Node GetNodeFromGameObject(GameObject nodeObject)
	{
		NodeButton button = nodeObject != null ? nodeObject.GetComponent<NodeButton>() : null;
		return button != null ? button.node : null;
	}

	public GameObject GetGameObjectFromNode(Node node, out NodeButton nodeButton)
	{
		nodeButton = null;
		if (node == null || !m_nodeButtons.TryGetValue(node.name, out nodeButton) || nodeButton == null)
		{
			return null;
		}
		return nodeButton.gameObject;
	}

	/// <summary>
	/// The node button whose GameObject has the given name, registered or still waiting to start.
	/// </summary>
	public GameObject GetGameObjectFromLocation(string gameObjectName, out NodeButton nodeButton)
	{
		foreach (NodeButton button in m_nodeButtons.Values)
		{
			if (button != null && button.gameObject.name == gameObjectName)
			{
				nodeButton = button;
				return button.gameObject;
			}
		}

		GameObject found = GameObject.Find(gameObjectName);
		nodeButton = found != null ? found.GetComponent<NodeButton>() : null;
		return nodeButton != null ? found : null;
	}

	public Node GetNodeFromMission(Mission mission)
	{
		if (m_campaign != null)
		{
			foreach (Node node in m_campaign.nodeList)
			{
				if (node.missionList.Contains(mission))
				{
					return node;
				}
			}
		}
		return null;
	}

	#endregion

	#region Progress

	/// <summary>
	/// The node's missions are played in order: the active one is the first not yet done, or the
	/// last when all are done. availableMissions holds the done ones and the active one.
	/// </summary>
	public Mission GetActiveMission(Node node, out int medalIndex, out List<Mission> availableMissions)
	{
		medalIndex = 0;
		availableMissions = new List<Mission>();
		Mission active = null;
		for (int i = 0; i < node.missionList.Count; ++i)
		{
			Mission mission = node.missionList[i];
			availableMissions.Add(mission);
			active = mission;
			medalIndex = i;
			if (!campaignProgress.IsMissionComplete(mission.name))
			{
				break;
			}
		}
		return active;
	}

	public bool IsNodeComplete(Node node)
	{
		if (node == null)
		{
			return false;
		}
		foreach (Mission mission in node.missionList)
		{
			if (campaignProgress.IsMissionComplete(mission.name))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// A node of the campaign is open when no node comes before it, or the one before it is done.
	/// </summary>
	public bool IsNodeAvailable(Node node)
	{
		if (node == null || m_campaign == null || !m_campaign.nodeList.Contains(node))
		{
			return false;
		}
		Node previous = GetPreviousNode(node);
		return previous == null || IsNodeComplete(previous);
	}

	/// <summary>
	/// The closest node before this one in the campaign that the current character plays,
	/// transfer nodes left out.
	/// </summary>
	private Node GetPreviousNode(Node node)
	{
		if (m_campaign == null)
		{
			return null;
		}
		string character = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.currentCharacterName;
		for (int i = m_campaign.nodeList.IndexOf(node) - 1; i >= 0; --i)
		{
			Node previous = m_campaign.nodeList[i];
			bool forCharacter = previous.tags.Contains(character) || previous.tags.Contains("allCharacters");
			if (forCharacter && !previous.name.ToLower().Contains("transfer"))
			{
				return previous;
			}
		}
		return null;
	}

	/// <summary>
	/// The time from start to end, in seconds, as hours:minutes:seconds.
	/// </summary>
	public static string GetTimeBetween(uint start, uint end)
	{
		TimeSpan span = TimeSpan.FromSeconds(end > start ? end - start : 0);
		return string.Format("{0:D2}:{1:D2}:{2:D2}", (int)span.TotalHours, span.Minutes, span.Seconds);
	}

	#endregion

	#region Player markers

	public void SetupCampaignAvatarData(List<OnlineUser> users, UIPanel avatarPanel, GameObject avatarClusterPrefab, Vector3 startPosition)
	{
		campaignOnlineUsers = users;
		m_avatarPanel = avatarPanel;
		m_avatarClusterPrefab = avatarClusterPrefab;
		m_avatarStartPosition = startPosition;
		ResetAvatarClusters();
		SetupOnlineUserAvatars();
	}

	/// <summary>
	/// Where the marker of a player at that campaign node goes: on its button, or at the start of
	/// the map while the node has no button.
	/// </summary>
	public Vector3 GetAvatarPosition(int campaignNodeId)
	{
		if (m_campaign != null)
		{
			foreach (Node node in m_campaign.nodeList)
			{
				NodeButton button;
				if (node.id == campaignNodeId && m_nodeButtons.TryGetValue(node.name, out button) && button != null)
				{
					return button.GetPosition();
				}
			}
		}
		return m_avatarStartPosition;
	}

	public void ResetAvatarClusters()
	{
		foreach (GameObject cluster in m_avatarClusters.Values)
		{
			if (cluster != null)
			{
				UnityEngine.Object.Destroy(cluster);
			}
		}
		m_avatarClusters.Clear();
	}

	/// <summary>
	/// One marker for each node players have reached, showing the first player's picture and how
	/// many are there.
	/// </summary>
	public void SetupOnlineUserAvatars()
	{
		if (m_avatarClusterPrefab == null || m_avatarPanel == null)
		{
			return;
		}

		Dictionary<int, List<OnlineUser>> usersByNode = new Dictionary<int, List<OnlineUser>>();
		foreach (OnlineUser user in campaignOnlineUsers)
		{
			if (user == null)
			{
				continue;
			}
			if (!usersByNode.ContainsKey(user.CampaignLevel))
			{
				usersByNode.Add(user.CampaignLevel, new List<OnlineUser>());
			}
			usersByNode[user.CampaignLevel].Add(user);
		}

		foreach (KeyValuePair<int, List<OnlineUser>> entry in usersByNode)
		{
			GameObject cluster = NGUITools.AddChild(m_avatarPanel.gameObject, m_avatarClusterPrefab);
			cluster.transform.position = GetAvatarPosition(entry.Key);

			UILabel countLabel = cluster.GetComponentInChildren<UILabel>();
			if (countLabel != null)
			{
				countLabel.text = entry.Value.Count.ToString();
			}
			UITexture picture = cluster.GetComponentInChildren<UITexture>();
			if (picture != null)
			{
				entry.Value[0].GetPicture(picture);
			}
			m_avatarClusters.Add(entry.Key, cluster);
		}
	}

	#endregion
}
