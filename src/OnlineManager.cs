/*
 * Runs a player's online session against a PHP server. It checks the client version, asks every
 * registered social network whether it is logged in, sends the logged-in network IDs to the server
 * to learn which game accounts they map to, and then logs in through one network to get a token,
 * player ID, shard and friend data. Every request goes through the WWWCallHelper component added
 * in Initialize, and each reply arrives in a callback that moves state from NONE through
 * ANALYZING_NETWORKS to ONLINE or OFFLINE. When another network logs in while online, its ID is
 * either linked as a sub-account or, if its account's creation date sorts earlier, made primary
 * through a fresh login. Results reach other code through the public events.
 */
using System;
using System.Collections.Generic;
using static SocialWrapper;
using UnityEngine;

/// <summary>
/// Shared through the Singleton base. Initialize must run before any other call, because it creates
/// mWWWHelper, which every request uses.
/// </summary>
public class OnlineManager : Singleton<OnlineManager>
{
  protected string mPlayerSID = string.Empty;
  protected string mPlayerID = string.Empty;
  protected string mShardID = string.Empty;
  protected bool mVerbose = true;
  protected Dictionary<string, OnlineUser> mFriends;
  protected OnlineUser mUser;
  public Dictionary<string, object> mUserRawData;
  public Dictionary<string, object>[] mFriendRawData;
  protected OnlineState state;
  protected WWWCallHelper mWWWHelper;
  /// <summary>
  /// Session token from the login reply. CreateWWWForm sends it as the uat field, and it stays 0
  /// until a login succeeds.
  /// </summary>
  protected int mToken;
  /// <summary>
  /// Countdown of networks still due to report their login check. AnalyzeSocialNetworks sets it to
  /// the list size, and NetworkTestedHandler decrements it and acts only at zero.
  /// socialNetworkSessionOpenedEvent sets it to one when it finds zero, so that a single late login
  /// reruns the analysis.
  /// </summary>
  private int mNumNetworksAnswered;
  /// <summary>
  /// Number of networks logged in with access and authentication at the last analysis. AnalyzeIDs
  /// uses it when the server reports no accounts.
  /// </summary>
  private int mNumNetworksLoggedIn;
  protected OnlineUser.OnlineUserFactory mUserFactory = new OnlineUser.OnlineUserFactory(OnlineUser.Factory);
  public OnlineManager.SocialNetwork m_SocialNetwork = OnlineManager.SocialNetwork.Facebook;
  public string m_SocialNetworkAccessToken;
  /// <summary>
  /// Order matters here: SelectSocialNetwork returns the first network whose Identifier prefixes an
  /// ID, and several loops pick the first logged-in network.
  /// </summary>
  protected List<ISocialNetwork> mSocialNetworkList = new List<ISocialNetwork>(3);
  private ISocialNetwork mLoggedInSocialNetwork;
  /// <summary>
  /// Social ID of the first account in the server's checkids3 reply, which is the account the game
  /// logs into. LinkAccountAnalyzeIDs replaces it when a newly linked account wins
  /// AutoOverwriteAccount.
  /// </summary>
  private string mPrimarySocialNetworkID;
  [HideInInspector]
  public string mFacebookSocialID;
  /// <summary>
  /// Full checkids3 reply. It holds 'accounts', a comma-separated 'list' string of IDs, and, keyed
  /// by social ID, arrays of alias records, each with an 'Alias' field.
  /// </summary>
  private Dictionary<string, object> mAliasMaps;
  /// <summary>
  /// Alias records of the primary social ID, filled by LoginHandler. They decide whether another
  /// network's ID is already linked.
  /// </summary>
  private Dictionary<string, object>[] mMyAliasList;
  private Dictionary<string, object>[] mAccountMap;
  protected string mPHPServer;
  protected string mAssetBundlePath;
  protected string mAssetBundleNumber;
  protected bool m_aliasFound;
  /// <summary>
  /// Previous primary ID, kept during an account overwrite so that OverwriteSubAcountHelper can
  /// link it as a sub-account once the new login succeeds.
  /// </summary>
  private string mLinkedSocialIDToOverwrite = string.Empty;
  protected string mGoogleStorePublicKey;
  /// <summary>
  /// Stays -1 until the version reply carries a client version for the current server type.
  /// </summary>
  public float m_clientVersion = -1f;
  public OnlineManager.ServerType m_Server;

  public OnlineUser User
  {
    get
    {
      return this.mUser;
    }
  }

  public Dictionary<string, OnlineUser> Friends
  {
    get
    {
      return this.mFriends;
    }
  }

  public OnlineState State
  {
    get
    {
      return this.state;
    }
  }

  public WWWCallHelper WWWHelper
  {
    get
    {
      return this.mWWWHelper;
    }
  }

  public string AssetBundlePath
  {
    get
    {
      // For example, a path of "bundles/" and a number of "12" give "bundles/12/".
      return this.mAssetBundlePath + this.mAssetBundleNumber + "/";
    }
  }

  public string AssetBundleNumber
  {
    get
    {
      return this.mAssetBundleNumber;
    }
  }

  public string GoogleStorePublicKey
  {
    get
    {
      return this.mGoogleStorePublicKey;
    }
    set
    {
      this.mGoogleStorePublicKey = value;
    }
  }

  public event System.Action<string> ServerConnectionFailure;

  public event WWWCallHelper.CallResponse loginSucceededEvent;

  public event System.Action<string> loginFailedEvent;

  public event System.Action<string, bool> socialNetworkLogin;

  public event System.Action<string, bool> socialNetworkLogout;

  public event System.Action FriendListUpdated;

  public event System.Action<OnlineState> AnalysisComplete;

  /// <summary>
  /// Sets state NONE, makes the primary user, adds the request helper to this game object and
  /// starts the version check, in that order, because GetVersion needs the helper.
  /// </summary>
  public virtual void Initialize()
  {
    this.state = OnlineState.NONE;
    this.CreatePrimaryUser(false);
    this.mWWWHelper = this.gameObject.AddComponent<WWWCallHelper>();
    this.GetVersion();
  }

  public virtual void GetVersion()
  {
    int num = (int) DataObjectVersions.MasterLocalClientVersion;
    string versionFromFile = PlatformInfo.GetVersionFromFile();
    if (!string.IsNullOrEmpty(versionFromFile) && !versionFromFile.Contains(PlatformInfo.DEVELOPER_BUILD))
      num = (int) Convert.ToDouble(versionFromFile);
    WWWForm form = this.CreateWWWForm("checkversion");
    form.AddField("b", num.ToString());
    this.mWWWHelper.Call(this.mPHPServer, new WWWCallHelper.CallResponse(this.VersionCallback), form, WWWCallHelper.FileType.json, (object) null);
  }

  /// <summary>
  /// Ignores errors, empty replies and replies that are not record arrays. Only the first record is
  /// read.
  /// </summary>
  private void VersionCallback(object r, int error)
  {
    if (error != 0 || r == null)
      return;
    Dictionary<string, object>[] dictionaryArray = r as Dictionary<string, object>[];
    if (dictionaryArray == null)
      return;
    string index = "Playphone";
    // The lookup key depends on m_Server: Eval reads AndroidEvalClientVersion, and every other
    // server type reads AndroidGoogleClientVersion.
    if (this.m_Server == OnlineManager.ServerType.Eval)
      index = "AndroidEval";
    else
      index = "AndroidGoogle";
    string str = index + "ClientVersion";
    // If the key is missing, m_clientVersion keeps its previous value.
    if (dictionaryArray[0].ContainsKey(str))
      this.m_clientVersion = (float) Convert.ToInt32(dictionaryArray[0][str]);
    // The number is stored before the bundle manager is notified, so AssetBundlePath is complete
    // when the manager reacts.
    this.mAssetBundleNumber = (string) dictionaryArray[0]["AssetBundleNumber"];
    Singleton<CarnageAssetBundleManager>.Instance.OnCheckVersionComplete();
  }

  /// <summary>
  /// An existing user is kept unless clearOldUser is true. Users come from mUserFactory, so a
  /// different factory delegate can supply a subclass of OnlineUser.
  /// </summary>
  protected virtual void CreatePrimaryUser(bool clearOldUser = false)
  {
    if (this.mUser != null && !clearOldUser)
      return;
    this.mUser = this.mUserFactory();
  }

  /// <summary>
  /// The countdown is set before any check starts, so early answers cannot reach zero too soon.
  /// With an empty list no handler runs, and state stays ANALYZING_NETWORKS.
  /// </summary>
  public virtual void AnalyzeSocialNetworks()
  {
    this.state = OnlineState.ANALYZING_NETWORKS;
    this.CreatePrimaryUser(false);
    this.mNumNetworksAnswered = this.mSocialNetworkList.Count;
    int num = 0;
    foreach (ISocialNetwork localsn in this.mSocialNetworkList)
    {
      localsn.Index = num++;
      localsn.NetworkTested += new SocialWrapper.BooleanEvent(this.NetworkTestedHandler);
      localsn.LoggedIn += new SocialWrapper.BooleanEvent(this.socialNetworkSessionOpenedEvent);
      localsn.LoggedOut += new SocialWrapper.BooleanEvent(this.socialNetworkLoggedOut);
      localsn.Initialize(this.mWWWHelper, this.mUserFactory);
      // In the editor, the configured m_SocialNetworkAccessToken is passed to the check. On
      // devices an empty string is passed.
      this.StartCoroutine(localsn.CheckLoggedInAndPermitted(!Application.isEditor ? string.Empty : this.m_SocialNetworkAccessToken));
    }
  }

  /// <summary>
  /// Sends the product ID and purchase token with the session fields. The server's reply goes
  /// straight to the caller's handler.
  /// </summary>
  public virtual void ConfirmGooglePurchase(GooglePurchase purchase, WWWCallHelper.CallResponse handler)
  {
    WWWForm form = this.CreateWWWForm("_checkpurchase");
    form.AddField("pi", purchase.productId);
    form.AddField("pt", purchase.purchaseToken);
    this.mWWWHelper.Call(this.mPHPServer, handler, form, WWWCallHelper.FileType.json, (object) null);
  }

  private void NetworkTestedHandler(ISocialNetwork localsn, bool result)
  {
    --this.mNumNetworksAnswered;
    this.DumpSNs();
    // Nothing happens until every network has answered.
    if (this.mNumNetworksAnswered != 0)
      return;
    string idList = string.Empty;
    string separator = string.Empty;
    this.mNumNetworksLoggedIn = 0;
    foreach (ISocialNetwork socialNetwork in this.mSocialNetworkList)
    {
      // Only networks logged in with access and authentication count. Two such networks with IDs A
      // and B give the list "A,B".
      if (socialNetwork.Status == SocialNetworkStatus.LOGGED_IN_WITH_ACCESS && socialNetwork.HasAuthentication())
      {
        idList = idList + separator + socialNetwork.UserID;
        separator = ",";
        ++this.mNumNetworksLoggedIn;
      }
    }
    if (this.mNumNetworksLoggedIn > 0)
    {
      // A plain form is used because no session exists yet. uat is sent as the literal "1".
      WWWForm form = new WWWForm();
      form.AddField("c", "checkids3");
      form.AddField("l", idList);
      form.AddField("uat", "1");
      this.mWWWHelper.Call(this.mPHPServer, new WWWCallHelper.CallResponse(this.AnalyzeIDs), form, WWWCallHelper.FileType.json, (object) null);
    }
    else
    {
      // When no network is logged in, Offline fires loginSucceededEvent with null. The failed
      // session report for the first network then raises loginFailedEvent and
      // socialNetworkLogin(identifier, false).
      this.Offline();
      this.socialNetworkSessionOpenedEvent(this.mSocialNetworkList[0], false);
    }
  }

  protected virtual void AnalyzeIDs(object r, int error)
  {
    // Stays true unless a login request is sent. In that case state becomes OFFLINE at the end;
    // otherwise LoginHandler sets the state later.
    bool flag = true;
    if (error != 0)
    {
      if (this.ServerConnectionFailure != null)
        this.ServerConnectionFailure("Failed to connect to " + this.mPHPServer);
      this.Offline();
    }
    else if (r != null)
    {
      this.mAliasMaps = (Dictionary<string, object>) r;
      this.mAccountMap = this.mAliasMaps["accounts"] as Dictionary<string, object>[];
      if (this.mAccountMap != null && this.mAccountMap.Length > 0)
      {
        this.mPrimarySocialNetworkID = (string) this.mAccountMap[0]["SocialID"];
        ISocialNetwork socialNetwork = this.SelectSocialNetwork(this.mPrimarySocialNetworkID);
        // If the primary ID's network is not logged in, the IDs in 'list' are searched in order
        // for one that appears among the primary's aliases. For example, with list "X,Y" and Y
        // among the aliases, the network matching Y is chosen.
        if (socialNetwork == null || socialNetwork.Status != SocialNetworkStatus.LOGGED_IN_WITH_ACCESS)
        {
          Dictionary<string, object>[] dictionaryArray = (Dictionary<string, object>[]) this.mAliasMaps[this.mPrimarySocialNetworkID];
          string[] strArray = ((string) this.mAliasMaps["list"]).Split(',');
          bool flag2 = false;
          for (int index1 = 0; index1 < strArray.Length && !flag2; ++index1)
          {
            for (int index2 = 0; index2 < dictionaryArray.Length && !flag2; ++index2)
            {
              if (strArray[index1] == (string) dictionaryArray[index2]["Alias"])
              {
                flag2 = true;
                socialNetwork = this.SelectSocialNetwork(strArray[index1]);
              }
            }
          }
        }
        if (this.mAccountMap.Length == 1)
        {
          this.CallLoginCommand(socialNetwork, (Dictionary<string, string>) null);
          flag = false;
        }
        else if (this.mAccountMap.Length > 1)
        {
          if (socialNetwork.Status != SocialNetworkStatus.LOGGED_IN_WITH_ACCESS)
          {
            foreach (ISocialNetwork socialNetwork1 in this.mSocialNetworkList)
            {
              if (socialNetwork1.Status == SocialNetworkStatus.LOGGED_IN_WITH_ACCESS)
              {
                socialNetwork = socialNetwork1;
                break;
              }
            }
          }
          this.CallLoginCommand(socialNetwork, (Dictionary<string, string>) null);
          flag = false;
        }
        else
          this.socialNetworkSessionOpenedEvent((ISocialNetwork) null, false);
      }
      else if (this.mNumNetworksLoggedIn > 0)
      {
        bool flag2 = true;
        foreach (ISocialNetwork socialNetwork in this.mSocialNetworkList)
        {
          this.logSNState(socialNetwork);
          if (flag2 && socialNetwork.HasAuthentication() && socialNetwork.Status == SocialNetworkStatus.LOGGED_IN_WITH_ACCESS)
          {
            flag2 = false;
            this.CallLoginCommand(socialNetwork, (Dictionary<string, string>) null);
            flag = false;
            break;
          }
        }
        if (flag2)
          this.socialNetworkSessionOpenedEvent((ISocialNetwork) null, false);
      }
      else
        this.socialNetworkSessionOpenedEvent((ISocialNetwork) null, false);
    }
    if (flag)
      this.state = OnlineState.OFFLINE;
    // A login request that is still pending has not changed state yet, so listeners get the state
    // from before the login. That state is OFFLINE only when no login was started.
    if (this.AnalysisComplete == null)
      return;
    this.AnalysisComplete(this.State);
  }

  /// <summary>
  /// Fire-and-forget linkaccount request carrying the network's ID and access token plus the
  /// session fields. There is no callback.
  /// </summary>
  private void LinkSubAccount(ISocialNetwork localsn)
  {
    WWWForm form = this.CreateWWWForm("linkaccount");
    form.AddField("nid", localsn.UserID);
    form.AddField("nuat", localsn.AccessToken);
    this.mWWWHelper.Call(this.mPHPServer, (WWWCallHelper.CallResponse) null, form, WWWCallHelper.FileType.json, (object) null);
  }

  /// <summary>
  /// Prefix match, and the first match wins. A network whose Identifier is "X" is returned for
  /// "X123". The result is null when nothing matches, and a null userID throws.
  /// </summary>
  public virtual ISocialNetwork SelectSocialNetwork(string userID)
  {
    for (int index = 0; index < this.mSocialNetworkList.Count; ++index)
    {
      if (userID.StartsWith(this.mSocialNetworkList[index].Identifier))
        return this.mSocialNetworkList[index];
    }
    return (ISocialNetwork) null;
  }

  public void logState()
  {
  }

  public void logSNState(ISocialNetwork sn)
  {
  }

  /// <summary>
  /// Only starts the network's login coroutine. The result arrives through the LoggedIn handler
  /// attached in AnalyzeSocialNetworks, which is socialNetworkSessionOpenedEvent.
  /// </summary>
  public virtual void Login(string identifier)
  {
    ISocialNetwork socialNetwork = this.SelectSocialNetwork(identifier);
    if (socialNetwork != null)
    {
      this.StartCoroutine(socialNetwork.DoLogin(!Application.isEditor ? string.Empty : this.m_SocialNetworkAccessToken));
    }
  }

  public virtual void Logout(string identifier)
  {
    ISocialNetwork socialNetwork = this.SelectSocialNetwork(identifier);
    // Networks still in NONE status are skipped.
    if (socialNetwork != null && socialNetwork.Status != SocialNetworkStatus.NONE)
      socialNetwork.DoLogout();
  }

  public bool NeedToLogin()
  {
    return this.state != OnlineState.ONLINE;
  }

  /// <summary>
  /// Besides answering, this promotes state to ONLINE as soon as any network is logged in with
  /// authentication, even without a server login.
  /// </summary>
  public bool SocialNetworkConnected()
  {
    if (this.state == OnlineState.ONLINE)
      return true;
    using (List<ISocialNetwork>.Enumerator enumerator = this.mSocialNetworkList.GetEnumerator())
    {
      while (enumerator.MoveNext())
      {
        ISocialNetwork current = enumerator.Current;
        if (current.HasAuthentication() && current.Status == SocialNetworkStatus.LOGGED_IN_WITH_ACCESS)
        {
          this.state = OnlineState.ONLINE;
          return true;
        }
      }
      return false;
    }
  }

  public bool SocialNetworkConnected(string identifier)
  {
    ISocialNetwork socialNetwork = this.SelectSocialNetwork(identifier);
    // Needs an exact Identifier match, so a longer ID that only starts with the identifier returns
    // false.
    return socialNetwork != null && socialNetwork.Identifier == identifier && socialNetwork.Status == SocialNetworkStatus.LOGGED_IN_WITH_ACCESS;
  }

  public List<ISocialNetwork> GetAllNetworks()
  {
    return this.mSocialNetworkList;
  }

  public bool ServerConnected()
  {
    return this.state == OnlineState.ONLINE;
  }

  public string GetSocialNetworkID()
  {
    if (this.mPrimarySocialNetworkID == null)
      return string.Empty;
    return this.mPrimarySocialNetworkID;
  }

  protected void AnnounceFriendListUpdated()
  {
    if (this.FriendListUpdated == null)
      return;
    this.FriendListUpdated();
  }

  /// <summary>
  /// Listeners get loginSucceededEvent with a null reply and error 0, which lets them continue in
  /// offline mode.
  /// </summary>
  public virtual void Offline()
  {
    this.logState();
    this.state = OnlineState.OFFLINE;
    if (this.loginSucceededEvent == null)
      return;
    this.loginSucceededEvent((object) null, 0);
  }

  /// <summary>
  /// Before a login succeeds, p, s and m are empty and uat is 0.
  /// </summary>
  protected virtual WWWForm CreateWWWForm(string command)
  {
    WWWForm wwwForm = new WWWForm();
    wwwForm.AddField("c", command);
    wwwForm.AddField("p", this.mPlayerID);
    wwwForm.AddField("s", this.mShardID);
    wwwForm.AddField("uat", this.mToken);
    wwwForm.AddField("m", this.mPlayerSID);
    return wwwForm;
  }

  /// <summary>
  /// Does nothing when offline. The list is sent as given, and there is no callback.
  /// </summary>
  public virtual void AddFriends(string friendList)
  {
    if (this.state == OnlineState.OFFLINE)
      return;
    WWWForm form = this.CreateWWWForm("addfriends");
    form.AddField("f", friendList);
    this.mWWWHelper.Call(this.mPHPServer, (WWWCallHelper.CallResponse) null, form, WWWCallHelper.FileType.json, (object) null);
  }

  public virtual void HideFriends(string friendList)
  {
    if (this.state == OnlineState.OFFLINE)
      return;
    WWWForm form = this.CreateWWWForm("hidefriends");
    form.AddField("f", friendList);
    this.mWWWHelper.Call(this.mPHPServer, (WWWCallHelper.CallResponse) null, form, WWWCallHelper.FileType.json, (object) null);
  }

  /// <summary>
  /// When OFFLINE, success either reruns the full analysis (countdown at zero) or logs in directly
  /// with this network. When ONLINE, success tries to link the network. In NONE or
  /// ANALYZING_NETWORKS, only socialNetworkLogin is raised. On failure me may be null, and an empty
  /// identifier is then reported.
  /// </summary>
  public virtual void socialNetworkSessionOpenedEvent(ISocialNetwork me, bool success)
  {
    if (this.state == OnlineState.OFFLINE)
    {
      if (success)
      {
        if (this.mNumNetworksAnswered == 0)
        {
          this.mNumNetworksAnswered = 1;
          this.NetworkTestedHandler(me, true);
        }
        else
          this.CallLoginCommand(me, (Dictionary<string, string>) null);
      }
      else if (this.loginFailedEvent != null)
        this.loginFailedEvent("socialNetworkSessionOpenedEvent - OFFLINE -  FAIL");
    }
    else if (this.state == OnlineState.ONLINE)
    {
      if (success)
        this.attemptToLinkAnotherSocialNetwork(me);
      else if (this.loginFailedEvent != null)
        this.loginFailedEvent("socialNetworkSessionOpenedEvent - ONLINE -  FAIL");
    }
    if (success)
    {
      if (this.socialNetworkLogin == null)
        return;
      // On success, me must not be null, since its Identifier is read.
      this.socialNetworkLogin(me.Identifier, true);
    }
    else if (this.socialNetworkLogin != null)
      this.socialNetworkLogin(me == null ? string.Empty : me.Identifier, false);
  }

  /// <summary>
  /// A logout from any network resets the whole session through OnPrimaryLogout.
  /// </summary>
  public virtual void socialNetworkLoggedOut(ISocialNetwork me, bool success)
  {
    this.OnPrimaryLogout();
    if (this.socialNetworkLogout == null)
      return;
    this.socialNetworkLogout(me.Identifier, success);
  }

  protected virtual void OnPrimaryLogout()
  {
    this.state = OnlineState.OFFLINE;
    this.CreatePrimaryUser(true);
    this.mFriends.Clear();
    this.mUserRawData = (Dictionary<string, object>) null;
    this.mFriendRawData = (Dictionary<string, object>[]) null;
  }

  /// <summary>
  /// Remembers the network used, so LoginHandler can skip it when linking others. Its user ID
  /// becomes mPlayerSID, and its own access token is sent as uat. Extra fields are appended after
  /// the standard ones.
  /// </summary>
  public virtual void CallLoginCommand(ISocialNetwork me, Dictionary<string, string> additionalFields)
  {
    this.mLoggedInSocialNetwork = me;
    WWWForm form = new WWWForm();
    this.mPlayerSID = me.UserID;
    form.AddField("c", "login");
    form.AddField("m", this.mPlayerSID);
    form.AddField("uat", me.AccessToken);
    if (additionalFields != null)
    {
      foreach (KeyValuePair<string, string> additionalField in additionalFields)
        form.AddField(additionalField.Key, additionalField.Value);
    }
    this.mWWWHelper.Call(this.mPHPServer, new WWWCallHelper.CallResponse(this.LoginHandler), form, WWWCallHelper.FileType.json, (object) null);
  }

  public virtual void LoginHandler(object r, int error)
  {
    this.DumpSNs();
    if (error == 0)
    {
      Dictionary<string, object> dictionary = (Dictionary<string, object>) r;
      // A reply without a token sets OFFLINE and raises neither the succeeded nor the failed
      // event.
      if (dictionary == null || !dictionary.ContainsKey("token"))
      {
        this.state = OnlineState.OFFLINE;
        return;
      }
      else
      {
        // The token must arrive as a boxed int, or the cast throws.
        this.mToken = (int) dictionary["token"];
        object[] objArray = dictionary["user"] as object[];
        // PID and Shard from the first user record are stored for later CreateWWWForm calls.
        this.mUserRawData = (Dictionary<string, object>) objArray[0];
        this.mPlayerID = (string) this.mUserRawData["PID"];
        this.mShardID = (string) this.mUserRawData["Shard"];
        objArray = dictionary["friends"] as object[];
        this.mFriendRawData = objArray.Length <= 0 ? new Dictionary<string, object>[0] : (Dictionary<string, object>[]) objArray;
        this.state = OnlineState.ONLINE;
        object[] objArray1 = (object[]) null;
        // If the alias map has no entry for the primary ID, the previous mMyAliasList is kept.
        if (this.mPrimarySocialNetworkID != null && this.mAliasMaps != null && this.mAliasMaps.ContainsKey(this.mPrimarySocialNetworkID))
          objArray1 = (object[]) this.mAliasMaps[this.mPrimarySocialNetworkID];
        if (objArray1 != null)
          this.mMyAliasList = objArray1.Length <= 0 ? new Dictionary<string, object>[0] : (Dictionary<string, object>[]) objArray1;
        if (this.mAliasMaps != null && this.mMyAliasList != null)
        {
          // Each other network that is authenticated, has a user ID that is not itself a key of
          // the alias map, and is not among the primary's aliases gets linked as a sub-account.
          foreach (ISocialNetwork socialNetwork in this.mSocialNetworkList)
          {
            bool flag1 = this.mLoggedInSocialNetwork.Identifier != socialNetwork.Identifier;
            bool flag2 = socialNetwork.Status == SocialNetworkStatus.LOGGED_IN_WITH_ACCESS && socialNetwork.HasAuthentication();
            bool flag3 = false;
            if (!string.IsNullOrEmpty(socialNetwork.UserID))
              flag3 = !this.mAliasMaps.ContainsKey(socialNetwork.UserID);
            if (flag1 && flag2 && flag3)
            {
              bool flag4 = false;
              foreach (Dictionary<string, object> myAlias in this.mMyAliasList)
              {
                if ((string) myAlias["Alias"] == socialNetwork.UserID)
                  flag4 = true;
              }
              if (!flag4)
                this.LinkSubAccount(socialNetwork);
            }
          }
        }
        if (this.loginSucceededEvent == null)
          return;
        this.loginSucceededEvent(r, error);
      }
    }
    else
    {
      // State is not changed here. Only the remembered network is cleared.
      this.mLoggedInSocialNetwork = (ISocialNetwork) null;
      if (this.loginFailedEvent != null)
        this.loginFailedEvent("Uh-oh.");
    }
    this.DumpSNs();
  }

  /// <summary>
  /// Needs mMyAliasList, which LoginHandler fills. Before that, the loop would throw.
  /// </summary>
  public bool IsAlias(string socialID)
  {
    foreach (Dictionary<string, object> myAlias in this.mMyAliasList)
    {
      if ((string) myAlias["Alias"] == socialID)
        return true;
    }
    return false;
  }

  /// <summary>
  /// The ID counts as known if it is the primary ID or appears in mMyAliasList. A known ID only
  /// reports success. An unknown one is looked up with checkids3.
  /// </summary>
  protected virtual void attemptToLinkAnotherSocialNetwork(ISocialNetwork me)
  {
    this.m_aliasFound = false;
    if (!string.IsNullOrEmpty(this.mPrimarySocialNetworkID) && me.UserID == this.mPrimarySocialNetworkID)
      this.m_aliasFound = true;
    if (this.mMyAliasList != null)
    {
      foreach (Dictionary<string, object> myAlias in this.mMyAliasList)
      {
        if ((string) myAlias["Alias"] == me.UserID)
        {
          this.m_aliasFound = true;
          break;
        }
      }
    }
    if (!this.m_aliasFound)
    {
      this.DumpSNs();
      WWWForm form = new WWWForm();
      form.AddField("c", "checkids3");
      form.AddField("l", me.UserID);
      form.AddField("uat", "1");
      this.mWWWHelper.Call(this.mPHPServer, new WWWCallHelper.CallResponse(this.LinkAccountAnalyzeIDs), form, WWWCallHelper.FileType.json, (object) null);
    }
    else
    {
      if (this.loginSucceededEvent == null)
        return;
      this.loginSucceededEvent((object) null, 0);
    }
  }

  private void DumpSNs()
  {
    string str = "DumpSNs ";
    using (List<ISocialNetwork>.Enumerator enumerator = this.mSocialNetworkList.GetEnumerator())
    {
      while (enumerator.MoveNext())
      {
        ISocialNetwork current = enumerator.Current;
        str = str + "[" + current.Identifier + "=" + current.UserID + "]";
      }
    }
  }

  /// <summary>
  /// If the new ID belongs to a different account and AutoOverwriteAccount agrees, that account
  /// becomes primary and is logged into, and the old primary is queued for linking. A different
  /// account that loses raises loginFailedEvent. No account, or the same account, leads to linking
  /// the ID as a sub-account and reporting success.
  /// </summary>
  protected virtual void LinkAccountAnalyzeIDs(object r, int error)
  {
    this.DumpSNs();
    if (error != 0)
    {
      if (this.ServerConnectionFailure != null)
        this.ServerConnectionFailure("Failed to connect to " + this.mPHPServer);
      if (this.loginFailedEvent == null)
        return;
      this.loginFailedEvent("Uh-oh.");
    }
    else
    {
      if (r == null)
        return;
      Dictionary<string, object> dictionary = (Dictionary<string, object>) r;
      Dictionary<string, object>[] dictionaryArray = dictionary["accounts"] as Dictionary<string, object>[];
      ISocialNetwork sn = this.SelectSocialNetwork(dictionary["list"] as string);
      if (dictionaryArray != null && dictionaryArray.Length > 0 && this.mPrimarySocialNetworkID != (string) dictionaryArray[0]["SocialID"])
      {
        string mPrimarySocialNetworkId = this.mPrimarySocialNetworkID;
        string str = (string) dictionaryArray[0]["SocialID"];
        if (this.AutoOverwriteAccount(sn, dictionary))
        {
          this.mLinkedSocialIDToOverwrite = mPrimarySocialNetworkId;
          this.mPrimarySocialNetworkID = str;
          // This one-shot handler runs after the new login's loginSucceededEvent and removes
          // itself.
          this.loginSucceededEvent += new WWWCallHelper.CallResponse(this.OverwriteSubAcountHelper);
          this.CallLoginCommand(sn, (Dictionary<string, string>) null);
        }
        else if (this.loginFailedEvent != null)
          this.loginFailedEvent("Uh-oh.");
      }
      else
      {
        this.LinkSubAccount(sn);
        if (this.loginSucceededEvent == null)
          return;
        this.loginSucceededEvent((object) null, 0);
      }
    }
  }

  public void OverwriteSubAcountHelper(object r, int error)
  {
    // Unsubscribes first, so the handler runs once even if the link step throws.
    this.loginSucceededEvent -= new WWWCallHelper.CallResponse(this.OverwriteSubAcountHelper);
    if (error != 0 || string.IsNullOrEmpty(this.mLinkedSocialIDToOverwrite))
      return;
    ISocialNetwork socialNetwork = this.SelectSocialNetwork(this.mLinkedSocialIDToOverwrite);
    this.LinkSubAccount(socialNetwork);
  }

  /// <summary>
  /// Returns true only when the new account's DateCreated string sorts before the current
  /// primary's, using string.Compare. Returns false when either value is unavailable.
  /// </summary>
  public virtual bool AutoOverwriteAccount(ISocialNetwork sn, Dictionary<string, object> topLevel)
  {
    Dictionary<string, object>[] accounts = topLevel["accounts"] as Dictionary<string, object>[];
    string newDate = (string) accounts[0]["DateCreated"];
    string currentDate = (string) null;
    if (this.mAccountMap != null)
    {
      for (int index = 0; index < this.mAccountMap.Length; ++index)
      {
        if (this.mAccountMap[index]["SocialID"] == (object) this.mPrimarySocialNetworkID)
        {
          currentDate = (string) this.mAccountMap[0]["DateCreated"];
          break;
        }
      }
      if (currentDate != null && string.Compare(newDate, currentDate) < 0)
        return true;
    }
    return false;
  }

  public virtual void UpdateFriendsData()
  {
    WWWForm form = this.CreateWWWForm("getfriends");
    this.mWWWHelper.Call(this.mPHPServer, new WWWCallHelper.CallResponse(this.HandleUpdateFriendsData), form, WWWCallHelper.FileType.json, (object) null);
  }

  /// <summary>
  /// Errors are ignored. A reply missing 'friends', or with a value that is not an array, leaves
  /// the old friend data in place.
  /// </summary>
  protected virtual void HandleUpdateFriendsData(object r, int error)
  {
    if (error == 0)
    {
      Dictionary<string, object> dictionary = (Dictionary<string, object>) r;
      if (!dictionary.ContainsKey("friends"))
        return;
      object[] objArray = dictionary["friends"] as object[];
      if (objArray == null)
        return;
      this.mFriendRawData = objArray.Length <= 0 ? new Dictionary<string, object>[0] : (Dictionary<string, object>[]) objArray;
    }
  }

  /// <summary>
  /// Reports to every registered network, whatever its login status.
  /// </summary>
  public virtual void ReportAchievementProgress(Achievement.AchievementInstance achievement)
  {
    foreach (ISocialNetwork socialNetwork in this.mSocialNetworkList)
      socialNetwork.ReportAchievementProgress(achievement);
  }

  public virtual void ReportLeaderboardScore(string id, string value)
  {
    foreach (ISocialNetwork socialNetwork in this.mSocialNetworkList)
      socialNetwork.ReportLeaderboardScore(id, value);
  }

  public virtual void ShowAchievementsUI(string identifier)
  {
    // The identifier must match a registered network, or the null result throws.
    ISocialNetwork socialNetwork = this.SelectSocialNetwork(identifier);
    if (socialNetwork.HasAchievements())
    {
      socialNetwork.ShowAchievementUI();
    }
  }

  /// <summary>
  /// Opens the achievements screen of the first logged-in network that has achievements, and only
  /// that one.
  /// </summary>
  public virtual void ShowAchievementsUI()
  {
    foreach (ISocialNetwork socialNetwork in this.mSocialNetworkList)
    {
      if (socialNetwork.Status == SocialNetworkStatus.LOGGED_IN_WITH_ACCESS && socialNetwork.HasAchievements())
      {
        socialNetwork.ShowAchievementUI();
        return;
      }
    }
  }

  public bool HasAchievements()
  {
    foreach (ISocialNetwork socialNetwork in this.mSocialNetworkList)
    {
      if (socialNetwork.Status == SocialNetworkStatus.LOGGED_IN_WITH_ACCESS && socialNetwork.HasAchievements())
        return true;
    }
    return false;
  }

  public enum SocialNetwork
  {
    None,
    Facebook,
    Kongregate,
  }

  /// <summary>
  /// In this class, m_Server only changes which client-version key VersionCallback reads, and only
  /// Eval differs.
  /// </summary>
  public enum ServerType
  {
    MacMini,
    Debug,
    QA,
    Production,
    Eval,
  }
}
