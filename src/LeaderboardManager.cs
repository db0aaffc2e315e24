/*
 * Builds a friends leaderboard for the current level node and turns each row's ready and reject
 * toggles into challenge actions. Refresh clears the list and scroll view, then either asks the
 * online service for scores or goes straight to CreatedSortedLeaderboard when offline. The static
 * LeaderboardCallback adds rows only for known friends. CreatedSortedLeaderboard adds the player's
 * own best score, sorts by score and creates one row per entry. UpdateChallenges later compares
 * each row with the active friend challenges to withdraw, reject, accept or queue challengers. A
 * static instance pointer lets the static callback reach the live component.
 */
using TalviNia;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class LeaderboardManager : MonoBehaviour {
    public delegate void LeaderboardEvent();
    /// <summary>
    /// Starts as an empty delegate so it can be invoked with no subscribers.
    /// </summary>
    public LeaderboardEvent OnLeaderboardPopulated = delegate {};

    public GameObject m_verticalScrollView;
    public GameObject m_leaderboardItemPrefab;
    private ScrollViewModule m_scrollViewModule;

    public GameObject m_facebookModule;
    public PlayerBarModule m_playerBarModule;
    private List<LeaderboardItem> m_items = new List<LeaderboardItem>();
    public List<LeaderboardItem> Items {
        get { return m_items; }
    }

    public bool m_showSelfNew = true;

    private GameObject m_context;
    private string m_callbackName;
    /// <summary>
    /// Set in Awake and cleared in OnDestroy. Callbacks that arrive after the component is
    /// destroyed are then ignored.
    /// </summary>
    private static LeaderboardManager s_leaderboardInstance;
    /// <summary>
    /// Reset to -1 each time CreatedSortedLeaderboard finishes building rows.
    /// </summary>
    public static int acceptedChallengeID = -1;

    void Awake() {
        s_leaderboardInstance = this;

        m_scrollViewModule = m_verticalScrollView.GetComponent<ScrollViewModule>();
    }

    void OnDestroy()
    {
        s_leaderboardInstance = null;
        if (Singleton<OnlineManager>.Exists)
        {
            Singleton<OnlineManager>.Instance.loginSucceededEvent -= ReadyToLoad;
        }
    }

    bool refreshingLeaderboard = false;
    public void Refresh() {
        // Skips the refresh while a server request is in flight or when the scroll view is
        // inactive. Without this guard, overlapping replies could add duplicate entries.
        if (refreshingLeaderboard || !m_scrollViewModule.gameObject.activeInHierarchy) {
            return;
        }

        if (m_playerBarModule != null) {
            m_playerBarModule.AutoPopulate();
        }

        // Entries and rows are cleared first, so the self entry added later is not duplicated.
        m_items.Clear();

        m_scrollViewModule.RemoveAll();
        m_scrollViewModule.Reposition();

        if (Singleton<OnlineManager>.Instance.ServerConnected())
        {
            // LeaderboardCallback clears this flag when the reply arrives.
            refreshingLeaderboard = true;
            CarnageOnlineManager.FRSInstance.GetLeaderboard(Singleton<GameManager>.Instance.SessionData.currentNode.id, LeaderboardCallback);
        }
        else
        {
            // Offline, the list holds at most the player's own personal best.
            CreatedSortedLeaderboard();
        }
    }

    private void AcceptChallengeCallback(System.Object response, int error) {
        if (error != 0 || response == null) {
            return;
        }
    }

    public int GetNumberOfFriends()
    {
        // The count includes the Self entry when one has been added.
        return m_items.Count;
    }

    public int GetNumberOfChallenges()
    {
        int result = 0;

        foreach (ChallengeData cd in CarnageOnlineManager.FRSInstance.FriendChallenges)
        {
            // Counts only active challenges made by others for the current level.
            if (cd.status == ChallengeStatus.Active
                && cd.madeByMe == false 
                && cd.challengeLevelID == Singleton<GameManager>.Instance.SessionData.currentNode.id)
            {
                result++;
            }
        }

        return result;
    }

    public void UpdateChallenges() {
        List<string> challengers = new List<string>();
        for (int i = 0; i < m_items.Count; ++i)
        {
            LeaderboardItem li = m_items[i];
            // itemGo is set only for rows CreatedSortedLeaderboard displayed: a hidden self row, or
            // any row while no social network is connected, has none and is skipped.
            if ((li.self && !m_showSelfNew) || li.itemGo == null)
            {
                continue;
            }

            ChallengerInfo ci = li.itemGo.GetComponent<ChallengerInfo>();
            // A new challenge is queued only if no active challenge with this friend exists on
            // this level.
            bool sendChallenge = true;
            foreach (ChallengeData cd in CarnageOnlineManager.FRSInstance.FriendChallenges)
            {
                if (cd.status == ChallengeStatus.Active)
                {
                    if (cd.otherSocialID == li.identifier && cd.challengeLevelID == Singleton<GameManager>.Instance.SessionData.currentNode.id)
                    {
                        sendChallenge = false;
                    }
                    if (cd.challengeLevelID == Singleton<GameManager>.Instance.SessionData.currentNode.id)
                    {
                        // A row that is not ready withdraws the player's own challenge to this
                        // friend, or rejects the friend's challenge when the row is marked reject.
                        // A ready row accepts the friend's challenge.
                        if (!ci.isReady)
                        {
                            if (cd.madeByMe && cd.otherSocialID == li.identifier)
                            {
                                CarnageOnlineManager.FRSInstance.WithdrawChallenge(cd.challengeID);
                            }
                            else if (ci.reject && cd.otherSocialID == li.identifier)
                            {
                                CarnageOnlineManager.FRSInstance.RejectChallenge(cd.challengeID, cd.otherSocialID, null);
                            }
                        }
                        else if (!cd.madeByMe && cd.otherSocialID == li.identifier)
                        {
                            CarnageOnlineManager.FRSInstance.AcceptChallenge(cd.challengeID, AcceptChallengeCallback);
                        }
                    }
                }
            }

            // Only ready friends without an active challenge on this level end up in the list.
            if (sendChallenge && ci.isReady)
            {
                challengers.Add(li.identifier);
            }
        }

        // This replaces the session's challenger list on every call, so friends who are no longer
        // ready drop out of it.
        Singleton<GameManager>.Instance.SessionData.challengerData.challengers = challengers;
    }

    private static void LeaderboardCallback(System.Object response, int error) {
        if (s_leaderboardInstance == null) {
            return;
        }
        // The flag is cleared before the error check, so a failed request does not block later
        // refreshes.
        s_leaderboardInstance.refreshingLeaderboard = false;
        if (response == null || error != 0) {
            return;
        }
        // The reply must be an array of dictionaries with SocialID and Score keys. Any other shape
        // adds nothing and skips the populated event.
        Dictionary<string, System.Object>[] dicts = response as Dictionary<string, System.Object>[];
        if (dicts != null) {
            for (int i = 0; i < dicts.Length; ++i) { 
                Dictionary<string, System.Object> dict = dicts[i];

                string ident = dict["SocialID"] as string;
                int score = Convert.ToInt32(dict["Score"]);

                // Scores from identifiers not in the Friends dictionary are dropped.
                if (CarnageOnlineManager.FRSInstance.Friends != null && CarnageOnlineManager.FRSInstance.Friends.ContainsKey(ident))
                {
                    s_leaderboardInstance.AddLeaderboardItem(ident, score, false, CarnageOnlineManager.FRSInstance.Friends[ident] as CarnageOnlineUser);
                }
            }

            s_leaderboardInstance.CreatedSortedLeaderboard();
            s_leaderboardInstance.OnLeaderboardPopulated();
        }
    }

    public void AddLeaderboardItem(string identifier, int score, bool self, CarnageOnlineUser user) {
        LeaderboardItem item = new LeaderboardItem(identifier, score, self, user);
        m_items.Add(item);
    }

    public void EnableButtonCallbacks(GameObject context, string callbackName) {
        m_context = context;
        m_callbackName = callbackName;
    }

    /// <summary>
    /// Sorts in descending order, so a score of 300 comes before 120. List.Sort is not stable, so
    /// tied scores may come out in any order.
    /// </summary>
    private static int Comparison(LeaderboardItem x, LeaderboardItem y) {
        if (x.score < y.score) {
            return 1;
        } else if (x.score > y.score) {
            return -1;
        }

        return 0;
    }

    //this needs to happen regardless of social connectivity for the purpose of economics
    public void CreatedSortedLeaderboard() {
        int currentLevel = Singleton<GameManager>.Instance.SessionData.currentNode.id;
        // int.MinValue marks that no score has been recorded for this level and challenge index.
        int personalBest = int.MinValue;
        
        if (IPlayerData.LevelResults.ContainsKey(currentLevel)) {
            int currentChallengeIndex = Singleton<GameManager>.Instance.SessionData.currentChallengeIndex;
            if (IPlayerData.LevelResults[currentLevel].challengeScores.ContainsKey(currentChallengeIndex)) {
                personalBest = IPlayerData.LevelResults[currentLevel].challengeScores[currentChallengeIndex];
            }
        }

        if (personalBest != int.MinValue) {
            // Callers must clear m_items first, as Refresh does, or a second Self entry is
            // appended.
            AddLeaderboardItem("Self", personalBest, true, Singleton<OnlineManager>.Instance.User as CarnageOnlineUser);
        }

        // With no entries, the method returns before building rows or resetting
        // acceptedChallengeID.
        if (m_items.Count == 0) {
            return;
        }

        // Without a social network connection, the entries are kept but no rows are made, so every
        // itemGo stays null.
        if (!Singleton<OnlineManager>.Instance.SocialNetworkConnected()) {
            return;
        }

        m_items.Sort(Comparison);

        Dictionary<string, OnlineUser> frsFriends = CarnageOnlineManager.FRSInstance.Friends;

        // The rank counts only rows actually shown. For example, with scores 500, 400 (a hidden
        // self entry) and 300, the ranks shown are 1 and 2.
        int place = 1;
        for (int i = 0; i < m_items.Count; ++i) { 
            LeaderboardItem item = m_items[i];
            LeaderboardItem nextItem = null;
            if (i < m_items.Count - 1)
            {
                nextItem = m_items[i + 1];
            }

            if (item.self && !m_showSelfNew)
            {
                continue;
            }

            // Entries that are neither self nor prefixed "f:" keep this placeholder name and the
            // 0/0 record.
            string username = "Missing";
            int score = item.score;
            string winLoss = "0/0";
            GameObject itemGo = m_scrollViewModule.AddItem(m_leaderboardItemPrefab);
            item.itemGo = itemGo;
            
            ChallengeResultsInfo cri = itemGo.GetComponent<ChallengeResultsInfo>();
            if (Singleton<OnlineManager>.Instance.SocialNetworkConnected())
            {
                if (item.self)
                {
                    CarnageOnlineUser cou = Singleton<OnlineManager>.Instance.User as CarnageOnlineUser;
                    username = cou.username;
                    winLoss = cou.Wins.ToString() + '/' + cou.Losses.ToString();
                    cou.GetPicture(cri.portrait);
                }
                else if (item.identifier.StartsWith("f:"))
                {
                    CarnageOnlineUser cou = frsFriends[item.identifier] as CarnageOnlineUser;
                    username = cou.username;
                    cou.GetPicture(cri.portrait);
                    winLoss = cou.Wins.ToString() + '/' + cou.Losses.ToString();
                }
            }

            if (!string.IsNullOrEmpty(username))
            {
                // Only the first word of the name is shown, so "Ana Lopez" becomes "Ana".
                string[] usernameSplit = username.Split(' ');
                cri.challengerName.text = usernameSplit[0];
            }
            else
            {
                cri.challengerName.text = username;
            }
            cri.rank.text = place.ToString();
            cri.score.text = score.ToString();
            place++;
        }

        m_scrollViewModule.Reposition();

        acceptedChallengeID = -1;
    }

    /// <summary>
    /// When enabled, every displayed row in Accept mode is switched to Ready.
    /// </summary>
    public void AcceptAll(bool enable) {
        for (int i = 0; i < m_items.Count; ++i) {
            GameObject challengerInfo = m_items[i].itemGo;
            if (challengerInfo != null) {
                ChallengerInfo ci = challengerInfo.GetComponent<ChallengerInfo>();
                if (ci.mode == ChallengerInfo.ButtonModes.Accept) {
                    if (enable) {
                        ci.SetButtonMode(ChallengerInfo.ButtonModes.Ready);
                    } else {
                        // mode keeps the row's own mode, Accept, so disabling shows it again in
                        // place of Ready.
                        ci.SetButtonMode(ci.mode);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Works like AcceptAll, but for rows in Challenge mode.
    /// </summary>
    public void ChallengeAll(bool enable) {
        for (int i = 0; i < m_items.Count; ++i) {
            GameObject challengerInfo = m_items[i].itemGo;
            if (challengerInfo != null) {
                ChallengerInfo ci = challengerInfo.GetComponent<ChallengerInfo>();
                if (ci.mode == ChallengerInfo.ButtonModes.Challenge) {
                    if (enable) {
                        ci.SetButtonMode(ChallengerInfo.ButtonModes.Ready);
                    } else {
                        ci.SetButtonMode(ci.mode);
                    }
                }
            }
        }
    }

    private void FacebookLoginCallback()
    {
        // The handler is subscribed before Login so that it is in place when login succeeds.
        Singleton<OnlineManager>.Instance.loginSucceededEvent += ReadyToLoad;
        Singleton<OnlineManager>.Instance.Login("f");
    }

    private void ReadyToLoad(object response, int error)
    {
        Hashtable hash = new Hashtable();
        hash.Add("pi_name", "ConnectedToSocial");
        PopupManager.PopupInfo pi = new PopupManager.PopupInfo(hash);

        // Unsubscribes so that a later login does not run this setup again.
        Singleton<OnlineManager>.Instance.loginSucceededEvent -= ReadyToLoad;

        Singleton<GameManager>.Instance.SavedData.OnlineManagerInitialize();
        
        StartCoroutine(WaitForFriends());
    }

    public System.Collections.IEnumerator WaitForFriends()
    {
        // Polls once per frame until the friends list exists, then rebuilds the leaderboard.
        while (Singleton<OnlineManager>.Instance.Friends == null)
        {
            yield return new WaitForEndOfFrame();
        }

        Refresh();
        
        yield return null;
    }

    public LeaderboardItem GetLeaderboardItem(int index)
    {
        // Equivalent to a bounds check: any index outside 0..Count-1, negative included, returns
        // null.
        for (int i = 0; i < m_items.Count; ++i)
        {
            if (i == index)
            {
                return m_items[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the zero-based position of the first entry whose identifier matches ordinally, or
    /// -1. The position follows score order only after CreatedSortedLeaderboard has sorted the
    /// list.
    /// </summary>
    public int GetPlacement(string identifier)
    {
        for (int i = 0; i < m_items.Count; ++i)
        {
            if (m_items[i].identifier.Equals(identifier, StringComparison.Ordinal))
            {
                return i;
            }
        }

        return -1;
    }

    public int GetLeaderboardItemsCount()
    {
        return m_items.Count;
    }

    /// <summary>
    /// itemGo is its only mutable field. It stays null until CreatedSortedLeaderboard creates a row
    /// for the entry.
    /// </summary>
    public class LeaderboardItem
    {
        public readonly string identifier;
        public readonly int score;
        public readonly bool self;
        public GameObject itemGo;
        public readonly CarnageOnlineUser user;

        public LeaderboardItem(string identifier, int score, bool self, CarnageOnlineUser user)
        {
            this.identifier = identifier;
            this.score = score;
            this.self = self;
            itemGo = null;
            this.user = user;
        }
    }
}
