using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

/// <summary>
/// The game's online manager: logs in to the game server through the social networks the game
/// has, and posts the game's own commands (companies, friend challenges, company challenges,
/// fireteams, scores and saves) the way OnlineManager posts its own, handing each parsed reply to
/// the caller's callback. The server address is a setting: the CARNAGE_SERVER environment
/// variable, by default the server stand-in on this machine.
/// </summary>
public class CarnageOnlineManager : OnlineManager
{
	public const string SERVER_SETTING = "CARNAGE_SERVER";
	public const int DEFAULT_SERVER_PORT = 8470;
	public const string SERVER_DATE_FORMAT = "yyyy-MM-dd HH:mm:ss";

	public static class FRSErrorFlags
	{
		public const int ERR_NONE = WWWCallHelper.ERR_NONE;
		public const int ERR_FAILED = 1;
	}

	/// <summary>
	/// A fireteam member's state in a mission; the order matters, since below COMPLETE_WITH_OTHERS
	/// counts as still invited.
	/// </summary>
	public static class FireteamMissionStatus
	{
		public const int INVITED = 0;
		public const int DECLINED = 1;
		public const int COMPLETE_WITH_OTHERS = 2;
		public const int COLLECTED = 3;
	}

	public carnage.client.CarnageClient lucyClient;

	private List<ChallengeData> mFriendChallenges = new List<ChallengeData>();
	private List<Dictionary<string, object>> mScoresOnLogin;
	private string mTutorialsRawData;
	private SocialWrapper.ISocialNetwork mLoginNetwork;

	public static CarnageOnlineManager FRSInstance
	{
		get { return Singleton<OnlineManager>.Instance as CarnageOnlineManager; }
	}

	public List<ChallengeData> FriendChallenges
	{
		get { return mFriendChallenges; }
	}

	/// <summary>
	/// The game server's base address, always ending in '/'.
	/// </summary>
	public static string ServerAddress()
	{
		string address = Environment.GetEnvironmentVariable(SERVER_SETTING);
		if (string.IsNullOrEmpty(address))
		{
			address = "http://127.0.0.1:" + DEFAULT_SERVER_PORT + "/";
		}
		return address.EndsWith("/") ? address : address + "/";
	}

	/// <summary>
	/// An outside service's address pointed at the game server, which answers for it: e.g.
	/// "https://graph.facebook.com/me?..." becomes the server address + "graph.facebook.com/me?...".
	/// </summary>
	public static string ServerURL(string url)
	{
		return ServerAddress() + url.Substring(url.IndexOf("://") + 3);
	}

	/// <summary>
	/// Replaces the plain OnlineManager that LoadingScreen has just created with this one;
	/// GameLoader starts it once the other managers are up.
	/// </summary>
	public static void HijackCreate()
	{
		Singleton<OnlineManager>.Destroy();
		GameObject go = new GameObject(typeof(CarnageOnlineManager).Name);
		DontDestroyOnLoad(go);
		go.AddComponent<CarnageOnlineManager>();
	}

	public override void Initialize()
	{
		mPHPServer = ServerAddress();
		mAssetBundlePath = mPHPServer + "bundles/";
		mUserFactory = new OnlineUser.OnlineUserFactory(CarnageOnlineUser.Factory);
		if (mFriends == null)
		{
			mFriends = new Dictionary<string, OnlineUser>();
		}
		if (mSocialNetworkList.Count == 0)
		{
			mSocialNetworkList.Add(gameObject.AddComponent<FacebookSN>());
			mSocialNetworkList.Add(new KongregateSN());
		}
		UnityHttpProvider http = Singleton<UnityHttpProvider>.Exists ? Singleton<UnityHttpProvider>.Instance : Singleton<UnityHttpProvider>.Create();
		lucyClient = new carnage.client.CarnageClient(http, mPHPServer + "api/", online.common.ClientType.AndroidGoogle,
			((int)DataObjectVersions.MasterLocalClientVersion).ToString());
		base.Initialize();
	}

	public void ConnectToSocialNetwork(string identifier)
	{
		if (!SocialNetworkConnected(identifier))
		{
			Login(identifier);
		}
	}

	public override void CallLoginCommand(SocialWrapper.ISocialNetwork me, Dictionary<string, string> additionalFields)
	{
		mLoginNetwork = me;
		base.CallLoginCommand(me, additionalFields);
	}

	/// <summary>
	/// The game's part of the login reply (the player's record, friends, scores, tutorials,
	/// companies and the server time) is read before OnlineManager announces the login, so its
	/// listeners find it in place.
	/// </summary>
	public override void LoginHandler(object r, int error)
	{
		Dictionary<string, object> response = r as Dictionary<string, object>;
		bool loggedIn = error == FRSErrorFlags.ERR_NONE && response != null && response.ContainsKey("token");
		if (loggedIn)
		{
			ReadLoginData(response);
		}
		base.LoginHandler(r, error);
		if (loggedIn)
		{
			AnnounceFriendListUpdated();
			RetrieveSocialFriends();
		}
	}

	private void ReadLoginData(Dictionary<string, object> response)
	{
		CarnageOnlineUser me = mUser as CarnageOnlineUser;
		if (mLoginNetwork != null && mLoginNetwork.GetOnlineUser != null)
		{
			OnlineUser networkUser = mLoginNetwork.GetOnlineUser;
			me.username = networkUser.username;
			me.PictureURL = networkUser.PictureURL;
			me.privacySetting = networkUser.privacySetting;
		}
		me.ReadServerData((Dictionary<string, object>)((object[])response["user"])[0]);

		me.GuildStatusByGUID.Clear();
		me.GuildByChapterName.Clear();
		foreach (Dictionary<string, object> row in Rows(response, "playerguilds"))
		{
			string guid = Convert.ToString(row["GUID"]);
			me.GuildStatusByGUID[guid] = Convert.ToInt32(row["Status"]);
			me.GuildByChapterName[Convert.ToString(row["ChapterName"])] = guid;
		}

		mScoresOnLogin = new List<Dictionary<string, object>>(Rows(response, "scores"));
		mTutorialsRawData = response.ContainsKey("tutorials") ? response["tutorials"] as string : null;
		ReadFriends(Rows(response, "friends"));

		if (response.ContainsKey("date") && Singleton<CompanyChallengeManager>.Exists)
		{
			DateTime serverTime = DateTime.ParseExact(Convert.ToString(response["date"]), SERVER_DATE_FORMAT, CultureInfo.InvariantCulture,
				DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
			Singleton<CompanyChallengeManager>.Instance.SetLastLogin(serverTime);
		}
	}

	/// <summary>
	/// The rows of an array in a reply; a missing or null entry gives none.
	/// </summary>
	private static IEnumerable<Dictionary<string, object>> Rows(Dictionary<string, object> response, string key)
	{
		object[] rows = response.ContainsKey(key) ? response[key] as object[] : null;
		if (rows != null)
		{
			foreach (object row in rows)
			{
				yield return (Dictionary<string, object>)row;
			}
		}
	}

	/// <summary>
	/// Rebuilds the friends map in place from server user rows, keeping the user objects already
	/// known so their pictures stay loaded.
	/// </summary>
	private void ReadFriends(IEnumerable<Dictionary<string, object>> rows)
	{
		Dictionary<string, OnlineUser> friends = new Dictionary<string, OnlineUser>();
		foreach (Dictionary<string, object> row in rows)
		{
			string socialID = Convert.ToString(row["SocialID"]);
			OnlineUser friend;
			if (!mFriends.TryGetValue(socialID, out friend))
			{
				friend = mUserFactory();
				friend.FriendType = OnlineUser.eFriendType.GameOnly;
			}
			((CarnageOnlineUser)friend).ReadServerData(row);
			friends[socialID] = friend;
		}
		mFriends.Clear();
		foreach (KeyValuePair<string, OnlineUser> friend in friends)
		{
			mFriends.Add(friend.Key, friend.Value);
		}
	}

	private void RetrieveSocialFriends()
	{
		foreach (SocialWrapper.ISocialNetwork network in mSocialNetworkList)
		{
			if (network.HasFriends() && network.Status == SocialWrapper.SocialNetworkStatus.LOGGED_IN_WITH_ACCESS)
			{
				network.FriendListReady -= SocialFriendListReady;
				network.FriendListReady += SocialFriendListReady;
				network.RetrieveFriends();
			}
		}
	}

	/// <summary>
	/// Social friends who play are added as friends on the server; the friends list is then read
	/// back from it.
	/// </summary>
	private void SocialFriendListReady(SocialWrapper.ISocialNetwork me, Dictionary<string, OnlineUser> friendsWithGameMap, Dictionary<string, object> allFriendsMap)
	{
		if (friendsWithGameMap != null && friendsWithGameMap.Count > 0)
		{
			AddFriends(string.Join(",", friendsWithGameMap.Keys));
			foreach (OnlineUser socialFriend in friendsWithGameMap.Values)
			{
				OnlineUser friend;
				if (mFriends.TryGetValue(socialFriend.socialID, out friend))
				{
					friend.username = socialFriend.username;
					friend.PictureURL = socialFriend.PictureURL;
					friend.FriendType = OnlineUser.eFriendType.Both;
				}
			}
		}
		UpdateFriendsData();
	}

	protected override void HandleUpdateFriendsData(object r, int error)
	{
		base.HandleUpdateFriendsData(r, error);
		if (error == FRSErrorFlags.ERR_NONE && mFriendRawData != null)
		{
			ReadFriends(mFriendRawData);
			AnnounceFriendListUpdated();
		}
	}

	protected override void OnPrimaryLogout()
	{
		base.OnPrimaryLogout();
		mFriendChallenges.Clear();
		mScoresOnLogin = null;
		mTutorialsRawData = null;
	}

	/// <summary>
	/// Posts a command with the session fields and the given name, value pairs. Offline nothing is
	/// sent and the handler is told of the failure at once.
	/// </summary>
	private void Post(string command, WWWCallHelper.CallResponse handler, params object[] fields)
	{
		if (state != SocialWrapper.OnlineState.ONLINE)
		{
			if (handler != null)
			{
				handler(null, FRSErrorFlags.ERR_FAILED);
			}
			return;
		}
		WWWForm form = CreateWWWForm(command);
		for (int i = 0; i + 1 < fields.Length; i += 2)
		{
			form.AddField((string)fields[i], Convert.ToString(fields[i + 1], CultureInfo.InvariantCulture));
		}
		mWWWHelper.Call(mPHPServer, handler, form, WWWCallHelper.FileType.json, null);
	}

	#region Companies
	public void _CreateGuild(string name, string description, string chapterName, string emblem, int recruitment, WWWCallHelper.CallResponse handler)
	{
		Post("createguild", handler, "n", name, "d", description, "ch", chapterName, "e", emblem, "t", recruitment);
	}

	public void _RemoveGuild(string guid, WWWCallHelper.CallResponse handler)
	{
		Post("removeguild", handler, "g", guid);
	}

	public void _LockGuild(string guid, int locked, WWWCallHelper.CallResponse handler)
	{
		Post("lockguild", handler, "g", guid, "t", locked);
	}

	/// <summary>
	/// Asks to join a company with the current character; the player is a recruit until accepted.
	/// </summary>
	public void _PlayerInviteRequest(string guid, WWWCallHelper.CallResponse handler)
	{
		Post("joinrequest", handler, "g", guid, "ch", IPlayerData.characterName);
	}

	public void _JoinGuild(string guid, string socialID, WWWCallHelper.CallResponse handler)
	{
		Post("acceptmember", handler, "g", guid, "f", socialID);
	}

	public void _RejectMember(string guid, string socialID, WWWCallHelper.CallResponse handler)
	{
		Post("rejectmember", handler, "g", guid, "f", socialID);
	}

	public void _LeaveGuild(string guid, string socialID, WWWCallHelper.CallResponse handler)
	{
		Post("leaveguild", handler, "g", guid, "f", socialID);
	}

	public void _PromoteMember(string guid, string socialID, int status, WWWCallHelper.CallResponse handler)
	{
		Post("setmemberstatus", handler, "g", guid, "f", socialID, "st", status);
	}

	/// <summary>
	/// The companies list, and the player's memberships for the current character.
	/// </summary>
	public void _GetGuilds(WWWCallHelper.CallResponse handler)
	{
		Post("getguilds", handler, "ch", IPlayerData.characterName);
	}

	public void _GetGuildMembers(string guid, WWWCallHelper.CallResponse handler)
	{
		Post("getmembers", handler, "g", guid);
	}

	public void PostMessage(string message, string guid, WWWCallHelper.CallResponse handler)
	{
		Post("postmessage", handler, "g", guid, "msg", message);
	}

	/// <summary>
	/// The company's chat messages, oldest first.
	/// </summary>
	public void GetMessages(string guid, WWWCallHelper.CallResponse handler)
	{
		Post("getmessages", handler, "g", guid);
	}
	#endregion

	#region Company challenges
	public void _UpdateDailyChallenge(string guid, int totalDays, string challenge, int result, WWWCallHelper.CallResponse handler)
	{
		Post("updatechallenge", handler, "g", guid, "k", "d" + totalDays, "cn", challenge, "r", result);
	}

	public void _UpdateWeeklyChallenge(string guid, int totalWeeks, string challenge, int result, WWWCallHelper.CallResponse handler)
	{
		Post("updatechallenge", handler, "g", guid, "k", "w" + totalWeeks, "cn", challenge, "r", result);
	}

	public void _GetDailyChallengePlace(string guid, int totalDays, WWWCallHelper.CallResponse handler)
	{
		Post("getchallengeplace", handler, "g", guid, "k", "d" + totalDays);
	}

	public void _GetWeeklyChallengePlace(string guid, int totalWeeks, WWWCallHelper.CallResponse handler)
	{
		Post("getchallengeplace", handler, "g", guid, "k", "w" + totalWeeks);
	}

	public void _GetDailyChallengeWinner(string guid, int day, WWWCallHelper.CallResponse handler)
	{
		Post("getchallengewinner", handler, "g", guid, "k", "d" + day);
	}

	public void _GetWeeklyChallengeWinner(string guid, int week, WWWCallHelper.CallResponse handler)
	{
		Post("getchallengewinner", handler, "g", guid, "k", "w" + week);
	}
	#endregion

	#region Friend challenges and leaderboards
	public void GetChallenges(WWWCallHelper.CallResponse handler)
	{
		Post("getchallenges", handler);
	}

	/// <summary>
	/// Replaces the friend challenges with the rows of a GetChallenges reply.
	/// </summary>
	public void UpdateChallengeData(object r)
	{
		mFriendChallenges.Clear();
		object[] rows = r as object[];
		if (rows != null)
		{
			foreach (object row in rows)
			{
				mFriendChallenges.Add(new ChallengeData(row));
			}
		}
	}

	public void AcceptChallenge(int challengeID, WWWCallHelper.CallResponse handler)
	{
		Post("acceptchallenge", handler, "id", challengeID);
	}

	public void RejectChallenge(int challengeID, string otherSocialID, WWWCallHelper.CallResponse handler)
	{
		Post("rejectchallenge", handler, "id", challengeID, "o", otherSocialID);
	}

	public void WithdrawChallenge(int challengeID)
	{
		Post("withdrawchallenge", null, "id", challengeID);
	}

	public void ClaimAllRewards(List<int> challengeIDs, WWWCallHelper.CallResponse handler)
	{
		Post("claimrewards", handler, "ids", string.Join(",", challengeIDs));
	}

	/// <summary>
	/// The friends' best scores on the level, for the challenge track being played.
	/// </summary>
	public void GetLeaderboard(int levelID, WWWCallHelper.CallResponse handler)
	{
		Post("getleaderboard", handler, "l", levelID, "t", Singleton<GameManager>.Instance.SessionData.currentChallengeIndex);
	}

	/// <summary>
	/// Reports the score of the track played. The friends picked on the leaderboard are challenged
	/// with it, and accepted challenges on the level are decided by it.
	/// </summary>
	public void ReportScore(int levelID, int score, int skulls)
	{
		SessionData session = Singleton<GameManager>.Instance.SessionData;
		Post("reportscore", null, "l", levelID, "t", session.currentChallengeIndex, "sc", score, "sk", skulls,
			"lv", IPlayerData.level, "ch", string.Join(",", session.challengerData.challengers));
	}
	#endregion

	#region Fireteams
	public void GetFireteamMissions(string chapter, WWWCallHelper.CallResponse handler)
	{
		Post("getfireteammissions", handler, "ch", chapter);
	}

	public void GetFireteamMissionInvites(string fmid, string chapter, string creatorId, WWWCallHelper.CallResponse handler)
	{
		Post("getfireteaminvites", handler, "fm", fmid, "ch", chapter, "cr", creatorId);
	}

	public void FireteamMissionGetStatus(string fmid, string chapter, string creatorId, WWWCallHelper.CallResponse handler)
	{
		Post("getfireteamstatus", handler, "fm", fmid, "ch", chapter, "cr", creatorId);
	}

	public void UpdateFireteamMission(string fmid, string chapter, string creatorId, int stats, WWWCallHelper.CallResponse handler)
	{
		Post("updatefireteammission", handler, "fm", fmid, "ch", chapter, "cr", creatorId, "st", stats);
	}

	public void CreateFireteamMissionInvites(string fmid, string chapter, int goal, List<string> friendSocialIDs, WWWCallHelper.CallResponse handler)
	{
		Post("createfireteammission", handler, "fm", fmid, "ch", chapter, "gl", goal, "f", string.Join(",", friendSocialIDs));
	}
	#endregion

	#region Progress and saves
	/// <summary>
	/// Uploads the saved player data as "compressed:" and the base64 of its LZF form, followed by
	/// its length as 4 big-endian bytes, the form SavedData reads back.
	/// </summary>
	public void SaveInventory(string inventory, WWWCallHelper.CallResponse handler)
	{
		byte[] data = Encoding.UTF8.GetBytes(inventory);
		byte[] compressed = new byte[data.Length * 2 + 16];
		int count = new LZF().Compress(data, data.Length, compressed, compressed.Length);
		byte[] length = BitConverter.GetBytes(data.Length);
		if (BitConverter.IsLittleEndian)
		{
			Array.Reverse(length);
		}
		Array.Copy(length, 0, compressed, count, 4);
		Post("saveinventory", handler, "inv", "compressed:" + Convert.ToBase64String(compressed, 0, count + 4));
	}

	public void GetInventory(string socialID, WWWCallHelper.CallResponse handler)
	{
		Post("getinventory", handler, "f", socialID);
	}

	public List<Dictionary<string, object>> GetScoresOnLogin()
	{
		return mScoresOnLogin;
	}

	public string GetTutorialsRawData()
	{
		return mTutorialsRawData;
	}

	public void SaveTutorials(string tutorials)
	{
		mTutorialsRawData = tutorials;
		Post("savetutorials", null, "tut", tutorials);
	}

	/// <summary>
	/// Reads the friends' records again; FriendListUpdated is raised when they arrive.
	/// </summary>
	public void UpdateFriendProgress()
	{
		if (state == SocialWrapper.OnlineState.ONLINE)
		{
			UpdateFriendsData();
		}
	}

	/// <summary>
	/// Reports what was spent of each currency and the balance left.
	/// </summary>
	public void SpendResources(int premiumSpent, int premiumCurrency, int lootSpent, int loot, int pvpSpent, int pvpCurrency, WWWCallHelper.CallResponse handler)
	{
		Post("spend", handler, "ps", premiumSpent, "pc", premiumCurrency, "ls", lootSpent, "lc", loot, "vs", pvpSpent, "vc", pvpCurrency);
	}

	public void SetPlayerLevel(int level)
	{
		((CarnageOnlineUser)mUser).Level = level;
		Post("setlevel", null, "lv", level);
	}

	public void SetCampaignLevel(int campaignLevel)
	{
		Post("setcampaignlevel", null, "cl", campaignLevel);
	}

	public void SavePlayerName(string playerName)
	{
		Post("setname", null, "n", playerName);
	}
	#endregion
}
