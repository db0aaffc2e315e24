/*
 * Connects the game to Facebook on Android through the FacebookAndroid plugin and the Graph API,
 * and presents it as one SocialWrapper.ISocialNetwork. CheckLoggedInAndPermitted first checks for
 * an existing plugin session. It then confirms the token by fetching the user's profile and reads
 * the default posting privacy. It also hooks the plugin's session-opened and login-failed events,
 * which is how the asynchronous result of DoLogin comes back. A successful login runs through
 * CheckToken, which repeats the same validation and privacy steps before raising LoggedIn. Friend
 * lists go through the parent WWWCallHelper and are split into all friends and friends who have
 * the app.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;
using JsonFx.Json;

public class FacebookSN : MonoBehaviour, SocialWrapper.ISocialNetwork
{
	public event SocialWrapper.FriendListHandler FriendListReady;
    public event SocialWrapper.BooleanEvent LoggedIn;
	public event SocialWrapper.BooleanEvent LoggedOut;
	public event SocialWrapper.BooleanEvent NetworkTested;
    public event SocialWrapper.BooleanEvent Initialized;
	
	/// <summary>
	/// Creates the OnlineUser for the local player in Initialize and one per app-using friend in
	/// handleFriendList.
	/// </summary>
	SocialWrapper.OnlineUserFactory mOnlineUserFactory;
	/// <summary>
	/// Set only by IsAccessTokenValid and cleared by DoLogout; while it is true, DoLogin skips the
	/// plugin login prompt.
	/// </summary>
	bool mAccessTokenValid;
	string mAccessToken = string.Empty;
	string mUserID = string.Empty;
	string mMasterAccout = string.Empty;
	WWWCallHelper mParentCallHelper;
	OnlineUser mUser;	
	int mIndex;
	
	SocialWrapper.SocialNetworkStatus mStatus;
	
	enum ePrivacySettingsFB
	{
		EVERYONE,
		FRIENDS_OF_FRIENDS,
		ALL_FRIENDS,
		SOME_FRIENDS,
		SELF,
		NO_FRIENDS,
	};

    public void Initialize(WWWCallHelper callHelper, SocialWrapper.OnlineUserFactory onlineUserFactory)
    {
		mOnlineUserFactory = onlineUserFactory;
		mParentCallHelper = callHelper;
		mUser = onlineUserFactory();

        FacebookAndroid.init(true);

        if (Initialized != null) {
            Initialized(this, true);
        }
    }

	public void Destroy()
	{
	}
	
	#region ISocialNetwork interface implementation
	/// <summary>
	/// Matches the "f:" prefix that PackFriendIntoOnlineUser and handleFriendList put on every
	/// social ID.
	/// </summary>
	public string Identifier { get { return "f"; } }
	public string UserID { get { return mUserID; } }
    public string AccessToken { get { return mAccessToken;} }
	public int Index { 
		get { return mIndex; }
		set { mIndex = value; }
		}
	public SocialWrapper.SocialNetworkStatus Status { get { return mStatus; } }
	public OnlineUser GetOnlineUser { get { return mUser; } }
	
	public bool HasAuthentication() { return true; }
	public bool HasAchievements() { return false; }
	public bool HasFriends() { return true; }
	public bool HasLeaderboards() { return false; }
	
	public void ReportAchievementProgress(Achievement.AchievementInstance achievement) {} // we use custom badge system
	public void ReportLeaderboardScore(string id, string value) {}
	
	public void ShowAchievementUI() {} // we use custom badge system
	public void ShowLoaderboardUI() {}

    /// <summary>
    /// A valid plugin session alone only reaches LOGGED_IN; the Graph check must also succeed to
    /// reach LOGGED_IN_WITH_ACCESS and report true. NetworkTested is raised on every path. The
    /// debug token is adopted only when no token is stored yet.
    /// </summary>
    public IEnumerator CheckLoggedInAndPermitted(string debugAccessToken = "")
    {
        if (mAccessToken.Length == 0)
        {
            mAccessToken = debugAccessToken;
        }

        bool success = false;

        // These handlers must be attached before DoLogin runs, or the login result never reaches
        // CheckToken or facebookLoginFailedEvent.
        FacebookManager.sessionOpenedEvent += facebookSessionOpenedEvent;
        FacebookManager.loginFailedEvent += facebookLoginFailedEvent;

		// new android plugin method
		if(FacebookAndroid.isSessionValid()) 
		{
			// session is valid
			mStatus = SocialWrapper.SocialNetworkStatus.LOGGED_IN;
			
			// Yielding on StartCoroutine waits for the request to finish, so mAccessTokenValid is
			// current when read below.
			yield return StartCoroutine(IsAccessTokenValid());
			
			if(mAccessTokenValid)
			{
				mStatus = SocialWrapper.SocialNetworkStatus.LOGGED_IN_WITH_ACCESS;
				yield return StartCoroutine(DeterminePrivacySetting());
                success = true;
			}
			
		}

        NetworkTested(this, success);
        yield return true;
    }
	
	/// <summary>
	/// Returns as soon as the plugin login is started; the outcome arrives later as LoggedIn,
	/// raised by the event handlers. The empty array requests no extra read permissions.
	/// </summary>
	public IEnumerator DoLogin(string debugAccessToken = "")
    {
        if (mAccessToken.Length == 0)
        {
            mAccessToken = debugAccessToken;
        }

        if (!mAccessTokenValid)
        {
            string[] permissions = new string[] { };
            FacebookAndroid.loginWithReadPermissions(permissions);
            // we need to wait for one of the two callbacks to be called before continuing.
         }
		
        yield return true;
    }
	
	public void DoLogout()
	{
		// The status guard keeps repeated logouts from raising LoggedOut again; mUserID and mUser
		// keep their values.
		if (mStatus != SocialWrapper.SocialNetworkStatus.LOGGED_OUT) 
		{
			FacebookAndroid.logout();	
			mStatus = SocialWrapper.SocialNetworkStatus.LOGGED_OUT;
			mAccessToken = string.Empty;
			mAccessTokenValid = false;
			if (LoggedOut != null)
			LoggedOut(this, true);
		}
	}
	
	/// <summary>
	/// Asks the Graph API for the plugin's current token's own profile. The token counts as valid
	/// only if the reply has an "id". On success it fills mUser, publishes the ID to OnlineManager
	/// and stores the token. On a network error or missing id it only clears the flag.
	/// </summary>
	IEnumerator IsAccessTokenValid() 
	{
		string access = FacebookAndroid.getAccessToken();
		
		string url = "https://graph.facebook.com/me?fields=id,name,picture&access_token=" + access;
		url = CarnageOnlineManager.ServerURL(url);
		
        WWW www = new WWW(url);
		
        yield return www;
        if (!string.IsNullOrEmpty(www.error)) 
		{
			mAccessTokenValid = false;
		} 
		else 
		{
			JsonReader reader = new JsonReader(new StringReader(www.text));
			// Assumes the reply deserializes to a JSON object.
			Dictionary<string, object> json = (Dictionary<string, object>)reader.Deserialize();
			if (json.ContainsKey("id")) 
			{
				mAccessTokenValid = true;
				PackFriendIntoOnlineUser(mUser, json);
				mUserID = mUser.socialID;

                Singleton<OnlineManager>.Instance.mFacebookSocialID = mUserID;
                
				mAccessToken = access;

		    } 
			else
			{
				mAccessTokenValid = false;	
			}
	 	}
	}
	
	/// <summary>
	/// Runs an FQL query for default_stream_privacy and sets mUser.privacySetting to 1 when the
	/// value names SELF or NO_FRIENDS, compared case-insensitively through ToUpper. For example,
	/// "no_friends" matches, while "ALL_FRIENDS" leaves the setting unchanged. Request errors also
	/// leave it unchanged.
	/// </summary>
	IEnumerator DeterminePrivacySetting()
	{
		string access = FacebookAndroid.getAccessToken();
		string url = "https://graph.facebook.com/fql?q=SELECT+value+FROM+privacy_setting+WHERE+name=%27default_stream_privacy%27&access_token=" + access;
		url = CarnageOnlineManager.ServerURL(url);
		
		WWW www = new WWW(url);
		
        yield return www;
        if (!string.IsNullOrEmpty(www.error)) 
		{
			yield break; 
		} 
		else 
		{
			JsonReader reader = new JsonReader(new StringReader(www.text));
			Dictionary<string, object> json = (Dictionary<string, object>)reader.Deserialize();
            if (json.ContainsKey("data"))
            {
                Dictionary<string, object>[] result = (Dictionary<string, object>[])json["data"];
                // Only the first row of the result is read.
                string setting = result[0]["value"] as string;
                if (setting.ToUpper() == ePrivacySettingsFB.SELF.ToString() || setting.ToUpper() == ePrivacySettingsFB.NO_FRIENDS.ToString())
                {
                    mUser.privacySetting = 1;
                }
               
            }

	 	}
	}
	
	void facebookSessionOpenedEvent()
    {
		// An event handler cannot yield, so the validation is run as a coroutine.
		StartCoroutine(CheckToken());
    }
	
	/// <summary>
	/// On an invalid token it closes the plugin session so the status and the plugin stay in step.
	/// On a valid token it mirrors the success path of CheckLoggedInAndPermitted, raising LoggedIn
	/// only after the privacy lookup completes.
	/// </summary>
	IEnumerator CheckToken()
	{
		yield return StartCoroutine(IsAccessTokenValid());
       
		
		if(!mAccessTokenValid) 
		{
			FacebookAndroid.logout();
			mStatus = SocialWrapper.SocialNetworkStatus.LOGGED_OUT;
			if (LoggedIn != null)
				LoggedIn(this, false);
		} 
		else 
		{
			if (mMasterAccout == string.Empty)
			{// Only some authentications can be used as master account!
			}
			
			mStatus = SocialWrapper.SocialNetworkStatus.LOGGED_IN_WITH_ACCESS;
			yield return StartCoroutine(DeterminePrivacySetting());
			if (LoggedIn != null)
				LoggedIn(this, true);			
		}
	}
	
	void facebookLoginFailedEvent(Prime31.P31Error error)
    {
		if (error != null) 
		{
		}
		
		// mAccessTokenValid is left as it was; only the token text and the status are reset.
		mAccessToken = string.Empty;
		mStatus = SocialWrapper.SocialNetworkStatus.LOGGED_OUT;
		if (LoggedIn != null)
			LoggedIn(this, false);
    }
	#endregion
	
	#region ISocialNetwork FRIENDS INTERFACE
	public void RetrieveFriends()
	{
		// The helper calls handleFriendList with the parsed reply and an error code.
		mParentCallHelper.Call(
			CarnageOnlineManager.ServerURL("https://graph.facebook.com/me/friends?fields=name,picture,installed&access_token=" + FacebookAndroid.getAccessToken()), 
			handleFriendList);
	}

    /// <summary>
    /// With an error or no "data", listeners get an empty appFriends and a null friendsIDs.
    /// friendsIDs maps "f:"+id to the raw entry for every friend, and appFriends holds only entries
    /// with an "installed" key, whatever its value. For example, three friends with one installed
    /// give 3 and 1 entries.
    /// </summary>
    private void handleFriendList(object r, int error)
    {
        Dictionary<string, OnlineUser> appFriends = new Dictionary<string, OnlineUser>();
        Dictionary<string, object> friendsIDs = null;
        if (error == WWWCallHelper.ERR_NONE)
        {
            Dictionary<string, object> result = (Dictionary<string, object>)r;
            if (result.ContainsKey("data"))
            {
                Dictionary<string, object>[] data = (Dictionary<string, object>[])result["data"];

                friendsIDs = new Dictionary<string, object>(data.GetLength(0)); // all fb friends more or less
                // The first pass only counts, to size appFriends.
                int length = 0;

                // assign how many friends also use the app
                foreach (Dictionary<string, object> d in data)
                {
                    if (d.ContainsKey("installed"))
                        length++;
                }

                // now get all the detailed friend info of the app-only friends!
                appFriends = new Dictionary<string, OnlineUser>(length);
                foreach (Dictionary<string, object> d in data)
                {
                    // Indexer assignment lets a repeated id overwrite its earlier entry instead of
                    // throwing.
                    friendsIDs["f:" + (string)d["id"]] = d; // all fb friends                    

                    if (d.ContainsKey("installed")) // app-only friends
                    {
                        OnlineUser friend = mOnlineUserFactory();
                        PackFriendIntoOnlineUser(friend, d);
                        appFriends[friend.socialID] = friend;
						friend.GetPicture(null); // start download of picture ASAP

                        friend.FriendType = OnlineUser.eFriendType.SocialOnly;// NOT A MAF USER!
                    }

                }
            }
        }
        FriendListReady(this, appFriends, friendsIDs);
    }

    /// <summary>
    /// Expects "id", "name" and a nested picture.data.url; a missing key throws
    /// KeyNotFoundException.
    /// </summary>
    public void PackFriendIntoOnlineUser(OnlineUser user, object userInfo)
    {
        Dictionary<string, object> dict = (Dictionary<string, object>)userInfo;
        user.socialID = "f:" + (string)dict["id"];
        user.username = (string)dict["name"];        
        dict = (Dictionary<string, object>)dict["picture"];
        dict = (Dictionary<string, object>)dict["data"];       
        user.PictureURL = (string)dict["url"];
    }
	#endregion
	
	#region ISocialNetwork MESSAGING INTERFACE
	public void PostMessage(string title, string contents, string imageURL, OnlineUser user=null)
	{

	}
	#endregion
}
