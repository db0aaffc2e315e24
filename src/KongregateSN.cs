/*
 * Adapts Kongregate to SocialWrapper.ISocialNetwork through plain HTTP calls to its user_info API,
 * which are keyed only by a user id. There is no real authentication: CheckLoggedInAndPermitted
 * always reports success. DoLogin adopts the debug id when none is set, then fetches the profile
 * and raises LoggedIn. Friends come from the same endpoint with friends=true, and every listed
 * friend is treated as an app user. Status is never assigned here.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;
using JsonFx.Json;

public class KongregateSN : SocialWrapper.ISocialNetwork
{
	public event SocialWrapper.FriendListHandler FriendListReady;
    public event SocialWrapper.BooleanEvent LoggedIn;
	public event SocialWrapper.BooleanEvent LoggedOut;
	public event SocialWrapper.BooleanEvent NetworkTested;

    SocialWrapper.OnlineUserFactory mOnlineUserFactory;
    OnlineUser mUser;
	
    string mUserID = string.Empty;
	WWWCallHelper mParentCallHelper;
	
	int mIndex;
	
	SocialWrapper.SocialNetworkStatus mStatus;

    // application constructor
    public KongregateSN()
    {
    }
	
	public void Initialize(WWWCallHelper callHelper, SocialWrapper.OnlineUserFactory onlineUserFactory)
    {
		mParentCallHelper = callHelper;
		mOnlineUserFactory = onlineUserFactory;
		mUser = onlineUserFactory();
	}
	public void Destroy()
	{		
	}
	
	#region ISocialNetwork interface implementation
	public string Identifier { get { return "k"; } }
	public string UserID { get { return mUserID; } }
    /// <summary>
    /// No separate token exists, so the user id doubles as the access token.
    /// </summary>
    public string AccessToken { get { return mUserID; } }
	public int Index { 
		get { return mIndex; }
		set { mIndex = value; }
		}
	public SocialWrapper.SocialNetworkStatus Status { get { return mStatus; } }
	public OnlineUser GetOnlineUser { get { return mUser; } }
	
	public bool HasAuthentication() { return false;  }
	public bool HasAchievements() { return false; }
	public bool HasFriends() { return true; }
	public bool HasLeaderboards() { return false; }
	
	public void ReportAchievementProgress(Achievement.AchievementInstance achievement) {} // we use custom badge system
	public void ReportLeaderboardScore(string id, string value) {}
	
	public void ShowAchievementUI() {} // we use custom badge system
	public void ShowLoaderboardUI() {}

    /// <summary>
    /// Reports true whether or not a user id is known.
    /// </summary>
    public IEnumerator CheckLoggedInAndPermitted(string debugAccessToken = "")
    {
        if (mUserID.Length == 0)
        {
            mUserID = debugAccessToken;
        }
	
        NetworkTested(this, true);
        yield return true;
    }
	
	public IEnumerator DoLogin(string debugAccessToken = "")
    {
        if (mUserID.Length == 0)
        {
            mUserID = debugAccessToken;
        }
        

		// This class is not a MonoBehaviour, so it borrows the OnlineManager singleton to run the
		// coroutine; yielding on it waits for the profile request.
		yield return Singleton<OnlineManager>.Instance.StartCoroutine(GetBasicUserInfo());
		
		yield return true;
	}
	
	/// <summary>
	/// Logging out changes nothing, including Status.
	/// </summary>
	public void DoLogout()
	{
		
	}
	
	#endregion

	#region ISocialNetwork pre-launch REGIONAL CODE

    /// <summary>
    /// Success needs a top-level "user_id", yet the profile fields are read from the nested
    /// "user_vars" object. Any request error raises LoggedIn false.
    /// </summary>
    IEnumerator GetBasicUserInfo()
	{
		string url = "http://www.kongregate.com/api/user_info.json?user_id=" + mUserID;
		url = CarnageOnlineManager.ServerURL(url);
		
		WWW www = new WWW(url);
		
		// Wait until the request is done
		yield return www;
		
		// Deserialize 
		if(www.error != null)
		{
			LoggedIn(this, false);
			yield break; // error
		}
		else
		{
			Debug.Log(www.text);
			JsonReader reader = new JsonReader(new StringReader(www.text));
			Dictionary<string, object> json = (Dictionary<string, object>)reader.Deserialize();
			if(json.ContainsKey("user_id")) 
			{
                PackFriendIntoOnlineUser(mUser, json);                
			   LoggedIn(this, true);
			}
			else
			{
			   LoggedIn(this, false);
			}
        }
	}
	#endregion
	
	
	#region ISocialNetwork FRIENDS INTERFACE
	public void RetrieveFriends()
	{
        mParentCallHelper.Call(
            CarnageOnlineManager.ServerURL("http://www.kongregate.com/api/user_info.json?friends=true&user_id=" + mUserID),
            handleFriendList);
	}

    /// <summary>
    /// Expects "friend_ids" to be an array of objects. For example, two entries give two entries in
    /// both dictionaries. With an error or no "friend_ids", listeners get an empty appFriends and a
    /// null friendsIDs.
    /// </summary>
    private void handleFriendList(object r, int error)
    {
        Dictionary<string, OnlineUser> appFriends = new Dictionary<string, OnlineUser>();
        Dictionary<string, object> friendsIDs = null;
        if (error == WWWCallHelper.ERR_NONE)
        {
            Dictionary<string, object> result = (Dictionary<string, object>)r;
            if (result.ContainsKey("friend_ids"))
            {
                Dictionary<string, object>[] data = (Dictionary<string, object>[])result["friend_ids"];

                friendsIDs = new Dictionary<string, object>(data.GetLength(0));
                appFriends = new Dictionary<string, OnlineUser>(data.GetLength(0));

                foreach (Dictionary<string, object> d in data)
                {
                    // The key uses each entry's top-level "user_id", while socialID comes from
                    // user_vars.user_id; both get the "k:" prefix.
                    friendsIDs["k:" + (string)d["user_id"]] = d; // all friends

                    OnlineUser friend = mOnlineUserFactory();
                    PackFriendIntoOnlineUser(friend, d);
                    appFriends[friend.socialID] = friend;
					friend.GetPicture(null); // start download of picture ASAP
                }
            }
        }
        FriendListReady(this, appFriends, friendsIDs);
    }

    /// <summary>
    /// Reads user_id, username and avatar_url from the "user_vars" object; a missing key throws
    /// KeyNotFoundException.
    /// </summary>
    public void PackFriendIntoOnlineUser(OnlineUser user, object userInfo)
    {
        Dictionary<string, object> dict = (Dictionary<string, object>)userInfo;
        dict = (Dictionary<string, object>)dict["user_vars"];
        user.socialID = "k:" + (string)dict["user_id"];
        user.username = (string)dict["username"];
        user.PictureURL = (string)dict["avatar_url"];
    }
	#endregion

    #region ISocialNetwork MESSAGING INTERFACE
    public void PostMessage(string title, string contents, string imageURL, OnlineUser user = null)
    {

    }
    #endregion
}
