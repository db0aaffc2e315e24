/*
 * Builds the per-level results leaderboard in three chained asynchronous steps. Refresh clears the
 * old rows and requests friend scores for the current node; LeaderboardCallback stores them and
 * then asks for challenges; RetrieveChallengesCallback updates challenge data and then calls
 * CreatedSortedLeaderboard, which adds the player's own score, sorts and builds one prefab row per
 * entry. Entries wait in m_items between steps, so rows appear only once both requests succeed.
 * Each row shows the first word of the name, the score, a rank and medals from matching friend
 * challenges.
 */
using P31RestKit;
using TalviNia;
using Rules;
using JsonFx.Json;
using static SocialWrapper;

using System;
using System.Collections.Generic;

using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

public class ChallengeResultsManager : MonoBehaviour
{
	public GameObject m_challengeResultsPrefab;
	
	public class LeaderboardItem
	{
		public readonly string identifier;
		public readonly int score;
		public readonly bool self;
		/// <summary>
		/// Null until CreatedSortedLeaderboard creates the row for this entry.
		/// </summary>
		public GameObject itemGo;
		public readonly CarnageOnlineUser user;
		
		public LeaderboardItem(string identifier, int score, bool self, CarnageOnlineUser user)
		{
			this.identifier = identifier;
			this.score = score;
			this.self = self;
			this.itemGo = null;
			this.user = user;
		}
	}
	
	private ScrollViewModule m_scrollViewModule;
	/// <summary>
	/// Cleared only by Refresh, filled by LeaderboardCallback and the self entry, then turned into
	/// rows.
	/// </summary>
	private List<LeaderboardItem> m_items = new List<LeaderboardItem>();
	public GameObject m_verticalScrollView;
	
	// Use this for initialization
	void Awake()
	{
		m_scrollViewModule = m_verticalScrollView.GetComponent<ScrollViewModule>();
	}
	void OnDestroy()
	{
	}
	
	public void Refresh()
	{
		// When offline, nothing is cleared, so the previous rows stay on screen.
		if(OnlineManager.Instance.ServerConnected()) {
			m_items.Clear();
			m_scrollViewModule.RemoveAll();
			CarnageOnlineManager.FRSInstance.GetLeaderboard(GameManager.Instance.SessionData.currentNode.id, LeaderboardCallback);
		}
	}
	
	void RetrieveChallengesCallback(object r, int error)
	{
		// On an error or a null response no rows are built, and the entries from the leaderboard
		// step stay in m_items.
		if(error != 0 || r == null) {
			return;
		}
		CarnageOnlineManager.FRSInstance.UpdateChallengeData(r);
		// Challenge data must be updated first, because the row loop reads FriendChallenges to set
		// medals.
		CreatedSortedLeaderboard();
	}
	
	void LeaderboardCallback(object response, int error)
	{
		if (response != null && error == 0)
	    {
	        // A response of any other shape adds no entries, but challenges are still requested
	        // below.
	        Dictionary<string, object>[] items = response as Dictionary<string, object>[];
			if(items != null) {
				for(int i = 0; i < items.Length; i++) {
					Dictionary<string, object> item = items[i];
					string identifier = item["SocialID"] as string;
		            // Convert.ToInt32 accepts whatever numeric type the parsed response boxed the
		            // score as.
		            int userLevel = Convert.ToInt32(item["Score"]);
					
					AddLeaderboardItem(identifier, userLevel, false, CarnageOnlineManager.FRSInstance.Friends[identifier] as CarnageOnlineUser);
				}
			}
			
			// Challenges are fetched only after scores arrive, so both are ready when rows are
			// built.
			if(CarnageOnlineManager.FRSInstance.ServerConnected()) {
				CarnageOnlineManager.FRSInstance.GetChallenges(RetrieveChallengesCallback);
			}
	    }
	}
	
	
	public void AddLeaderboardItem(string identifier, int score, bool self, CarnageOnlineUser user)
	{
		LeaderboardItem item = new LeaderboardItem(identifier, score, self, user);
		m_items.Add(item);
	}
	
	/// <summary>
	/// Sorts in descending order of score: the higher score comes first, and equal scores compare
	/// as 0.
	/// </summary>
	static int Comparison(LeaderboardItem x, LeaderboardItem y)
	{
		if(x.score < y.score) {
			return 1;
		} else if(x.score > y.score) {
			return -1;
		} else {
			return 0;
		}
	}
	
	
	public void CreatedSortedLeaderboard()
	{
		LevelResultsStats stats = IPlayerData.LevelResults[GameManager.Instance.SessionData.currentNode.id];
		
		// CAUTION:
		// storing friend scores with the identifier "Self" will cause a degenerate case where "Self" conflicts with the friends stored identifier.
		
		// self first
		if(stats.challengeScores[GameManager.Instance.SessionData.currentChallengeIndex] != int.MinValue) {
			// int.MinValue marks that the player has no score for the current challenge, so no
			// self entry is added then.
			AddLeaderboardItem("Self", stats.challengeScores[GameManager.Instance.SessionData.currentChallengeIndex] , true, OnlineManager.Instance.User as CarnageOnlineUser);
		}
		if(m_items.Count == 0) {
			// With no entries, no rows are created and Reposition is not called.
			return;
		}
		// List.Sort is not stable, so the order of tied scores is not fixed.
		m_items.Sort(Comparison);
		
		Dictionary<string, OnlineUser> onlineFriends = CarnageOnlineManager.FRSInstance.Friends;
		
		// Convert to objects
		int currentRank = 1;
		for(int i = 0; i < m_items.Count; i++) {
			LeaderboardItem item = m_items[i];
			
			GameObject displayLeaderboardItemGo = m_scrollViewModule.AddItem(m_challengeResultsPrefab);
			item.itemGo = displayLeaderboardItemGo;
			
			ChallengeResultsInfo leaderboardItem = displayLeaderboardItemGo.GetComponent<ChallengeResultsInfo>();
			
			// Kept when no social network is connected, or when a non-self identifier lacks the f:
			// prefix.
			string userName = "Missing";
			
			if(OnlineManager.Instance.SocialNetworkConnected()) {
				if(item.self == true) {
					CarnageOnlineUser onlineUser = OnlineManager.Instance.User as CarnageOnlineUser;
					userName = onlineUser.username;
					onlineUser.GetPicture(leaderboardItem.portrait);
				} else if(item.identifier.StartsWith("f:")){
					OnlineUser friendData = onlineFriends[item.identifier];
					userName = friendData.username;
					friendData.GetPicture(leaderboardItem.portrait);
				}
			}
			// Only the first word is shown. Example: a two-word name shows just its first word.
			string[] splitName = userName.Split(new char[]{' '});
			leaderboardItem.challengerName.text = splitName[0];
			leaderboardItem.score.text = item.score.ToString();
			leaderboardItem.rank.text = currentRank.ToString();
			// Both medals are hidden first; only a matching challenge for this level turns one on.
			leaderboardItem.medalWin.gameObject.SetActive(false);
			leaderboardItem.medalLose.gameObject.SetActive(false);
			
			// Set only for a waiting challenge, which hides both medals and stops the search;
			// other states let the loop continue.
			bool break1 = false;
			foreach(ChallengeData challengeData in CarnageOnlineManager.FRSInstance.FriendChallenges) {
				if(challengeData.otherSocialID == item.identifier && challengeData.challengeLevelID == GameManager.Instance.SessionData.currentNode.id) {
					switch(challengeData.status) {
						case ChallengeData.ChallengeState.NewChallengeWaiting:
						leaderboardItem.medalWin.gameObject.SetActive(false);
						leaderboardItem.medalLose.gameObject.SetActive(false);
						break1 = true;
						break;
						
						case ChallengeData.ChallengeState.YouLost:
						leaderboardItem.medalWin.gameObject.SetActive(true);
						break;
						
						case ChallengeData.ChallengeState.YouWon:
						leaderboardItem.medalLose.gameObject.SetActive(true);
						break;
					}
					
					if(break1) break;
				}
			}
			currentRank++;
		}
		// Called once after all rows are added, so the scroll view lays them out together.
		m_scrollViewModule.Reposition();
	}
}
