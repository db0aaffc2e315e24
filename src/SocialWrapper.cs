using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Security.Cryptography;

#if UNITY_WP8
using Microsoft.Phone.Tasks;
#endif

public class SocialWrapper : MonoBehaviour {

	public enum OnlineState
	{
		NONE,
		INITIALIZED,
		ANALYZING_NETWORKS,
		LOGGING_INTO_SOCIALNETWORK,
		LOGGING_INTO_ROADHOUSE,
		NEW_USER,
		MISSING_NETWORKS,
		ONLINE,
		OFFLINE
	};
	
	public interface ISocialNetwork
	{
		event FriendListHandler FriendListReady;
		event BooleanEvent NetworkTested;
		event BooleanEvent LoggedIn;
		event BooleanEvent LoggedOut;
		
		#region Initializing
		bool HasAuthentication();
		bool HasAchievements();
		bool HasFriends();
		bool HasLeaderboards();
		void Initialize(WWWCallHelper callHelper, OnlineUserFactory onlineUserFactory);
		void Destroy();
		#endregion
		
		#region Informtion
		string Identifier { get; }
		string UserID { get;  }
		string AccessToken { get;  }
		int Index { get; set; }
		SocialNetworkStatus Status { get; }
		OnlineUser GetOnlineUser { get; }
		#endregion
		
		#region Authentification
		IEnumerator CheckLoggedInAndPermitted(string debugAccessToken = "");
		IEnumerator DoLogin(string debugAccessToken = "");
		void RetrieveFriends();
		void PackFriendIntoOnlineUser(OnlineUser user, object userInfo);
		void DoLogout();
		#endregion
		
		void PostMessage(string title, string contents, string imageURL, OnlineUser user = null);

		void ReportAchievementProgress(Achievement.AchievementInstance achievement);
		void ReportLeaderboardScore(string id, string value);
		void ShowAchievementUI();
		void ShowLoaderboardUI();
	}
	
	public enum SocialNetworkStatus
	{
		LOGGED_OUT,
		LOGGED_IN,
		LOGGED_IN_WITH_ACCESS,
		REAUTHORIZING,
		NONE
	};
	
	public delegate void BooleanEvent(ISocialNetwork me, bool success);
	public delegate void FriendListHandler(ISocialNetwork me, Dictionary<string,OnlineUser> friendsWithGameMap, Dictionary<string,object> allFriendsMap);
    public delegate OnlineUser OnlineUserFactory();
}
