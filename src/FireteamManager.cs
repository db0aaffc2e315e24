/*
 * Keeps the player's fireteam missions from the online service and decides which of them can be
 * played, joined, or queued for rewards. RefreshFireteamMissions stores a one-shot delegate and
 * sends a request. Its callback rebuilds m_currentMissions, leaves out collected missions, calls
 * the delegate, and then runs TestAllMissionsForCompletion. That test queues expired or fully
 * finished missions in m_checkForRewardsList. For a completed mission whose remaining-player count
 * is still unknown, it sends one status request at a time; the status callback fills in the count
 * and runs the test again. Other methods derive a mission goal from scene content, send play
 * stats, measure time left in a 24-hour window, and roll currency rewards from a loot table.
 */
using System;
using System.Collections.Generic;
using TalviNia;
using UnityEngine;
using Rules;

public class FireteamManager : Singleton<FireteamManager>
{
    public string m_fmid = string.Empty;
    /// <summary>
    /// Goal value shown through the FIRETEAM string variables. GetRandomFireteamMission sets it,
    /// and it falls back to 99 when no challenge is accepted.
    /// </summary>
    public int m_currentGoal = 99;
    /// <summary>
    /// Missions from the last refresh with collected ones removed. The refresh callback clears it
    /// before checking for errors, so a failed refresh leaves it empty.
    /// </summary>
    public List<FireteamMissionData> m_currentMissions = new List<FireteamMissionData>();
    public delegate void FireteamResponseDelegate();
    /// <summary>
    /// Mission being played now. UpdateFireteamChallengeStats reports against it, and
    /// SetMissionComplete clears it.
    /// </summary>
    private FireteamMissionData m_activeFireteamMission = null;
    public Dictionary<string, FireteamMissionData> m_generatedMissionDict = new Dictionary<string, FireteamMissionData>();
    /// <summary>
    /// Player's stat from the last UpdateFireteamChallengeStats call; m_globalStats holds the
    /// active mission's m_stats value copied in the same call.
    /// </summary>
    public int m_playerStats = 0;
    public int m_globalStats = 0;
    public int m_playerStars = 0;
    public DateTime m_missionStartTime; // Time set is UTC - make sure all references are the same
    /// <summary>
    /// One-shot callback for RefreshFireteamMissions. It is called once after a successful response
    /// and then nulled. On an error or a non-dictionary response it is nulled without being called.
    /// </summary>
    public FireteamResponseDelegate fireteamOneTimeDelegate = null; 
    /// <summary>
    /// One-shot callback for the invitee request. It is called and nulled only when the response
    /// has no error; on an error it stays set.
    /// </summary>
    public FireteamResponseDelegate fireteamInviteListDelegate;
    public List<FireteamMissionData> m_missionInvitees = new List<FireteamMissionData>();
    /// <summary>
    /// Missions ready for a reward check. Entries are added only when not already present, so each
    /// mission appears at most once.
    /// </summary>
    public List<FireteamMissionData> m_checkForRewardsList = new List<FireteamMissionData>();
    /// <summary>
    /// Busy flag. While a status request from TestAllMissionsForCompletion is outstanding, further
    /// tests return at once, so only one request runs at a time.
    /// </summary>
    private bool m_checkingMissionCompleteStatus;
    /// <summary>
    /// Target mission of the outstanding status request. GetInvitedStatusForMissionCallback writes
    /// its remaining-player data into this object and then clears the field.
    /// </summary>
    private FireteamMissionData m_dataBeingCheckedForComplete;
    /// <summary>
    /// Name of the rules loot table rolled by CalculateReward.
    /// </summary>
    private string m_LootTable = "fireteamChallengeReward";

    public FireteamMissionData ActiveFireteamMission
    {
        get
        {
            return m_activeFireteamMission;
        }
        set { m_activeFireteamMission = value; }
    }

    /// <summary>
    /// Registers VariableDelegate under the "FIRETEAM" prefix, so the string decoder can resolve
    /// FIRETEAM variables to the current goal.
    /// </summary>
    public void Initialize()
    {
        StringVariableDecoder.RegisterVariableDelegate("FIRETEAM", VariableDelegate);
    }

    /// <summary>
    /// For both KILLCOUNT and DAMAGECOUNT it returns m_currentGoal formatted by the rules display
    /// callback. Any other variable name yields an empty string.
    /// </summary>
    public string VariableDelegate(string variableName)
    {
        string value = string.Empty;

        switch (variableName)
        {
            case "KILLCOUNT":
                value = Rules.RulesManager.Instance().callbacks.GetDisplayNumber(m_currentGoal);
                break;
            case "DAMAGECOUNT":
                value = Rules.RulesManager.Instance().callbacks.GetDisplayNumber(m_currentGoal);
                break;
        }

        return value;
    }

    /// <summary>
    /// Builds the key used for created-mission scores; for example, level 12, skull 3 and chapter
    /// "Ch" give "12_3_Ch".
    /// </summary>
    public string GetLevelIdentifier(int levelId, int skullId, string chapterName)
    {
        string identifier = levelId.ToString() + "_" + skullId.ToString() + "_" + chapterName;
        return identifier;
    }

    /// <summary>
    /// Returns true when no mission was recorded under this level/skull/name key. Otherwise it
    /// returns true only if the player's current challenge score on the node beats the score
    /// recorded for that key. For example, with a recorded 500, a current score of 500 gives false
    /// and 501 gives true.
    /// </summary>
    public bool CanCreateMission(int levelId, int skullId, int nodeId, string characterName)
    {
        // The character name fills the chapter part of the key.
        string identifier = GetLevelIdentifier(levelId, skullId, characterName);
        Dictionary<string, int> createdMissionIds = GameManager.Instance.SavedData.fireteamLocalData.createdMissionScores;

        if (createdMissionIds.ContainsKey(identifier))
        {
            // Make sure the game score is greater before creating a new mission
            int challengeScore = 0;
            // A node with no score for this skull counts as 0, and 0 never beats a recorded score
            // of 0 or more.
            if (IPlayerData.LevelResults[nodeId].challengeScores.ContainsKey(skullId))
            {
                challengeScore = IPlayerData.LevelResults[nodeId].challengeScores[skullId];
            }
            if (challengeScore > createdMissionIds[identifier])
            {
                return true;
            }

            return false;
        }

        return true;
    }

    public void RefreshFireteamMissionsCallback(object r, int error)
    {
        m_currentMissions.Clear();

        if (error != 0 || r == null)
        {
            fireteamOneTimeDelegate = null;
            return;
        }

        // A response that is not a dictionary is treated like an error.
        Dictionary<string, object> dict = r as Dictionary<string, object>;
        if (dict == null)
        {
            fireteamOneTimeDelegate = null;
            return;
        }

        if (dict.ContainsKey("fireteammissions"))
        {
            // The missions must arrive as an array of dictionaries. Any other shape skips parsing,
            // but the one-shot delegate and the completion test still run.
            Dictionary<string, object>[] fmlist = dict["fireteammissions"] as Dictionary<string, object>[];
            if (fmlist != null)
            {
                for (int i = 0; i < fmlist.Length; i++)
                {
                    Dictionary<string, object> rdictChild = fmlist[i];
                    FireteamMissionData mData = new FireteamMissionData(rdictChild);
                    // Any mission whose id is in the saved collected list is forced to collected,
                    // so it is dropped below whatever status the server sent.
                    if (GameManager.Instance.SavedData.fireteamLocalData.collectedMissions.Contains(mData.m_fmid))
                    {
                        mData.SetCollected();
                    }
                    // IsCollected means a status above COMPLETE_WITH_OTHERS.
                    if (!mData.IsCollected())
                    {
                        m_currentMissions.Add(mData);
                    }
                }
            }
        }

        // The delegate runs after the list is fully rebuilt and before the completion test, so it
        // sees the new missions.
        if (fireteamOneTimeDelegate != null)
        {
            fireteamOneTimeDelegate();
            fireteamOneTimeDelegate = null;
        }

        // Runs after every successful refresh to queue rewards or start a remaining-player check.
        TestAllMissionsForCompletion();
    }

    public FireteamMissionData GetCurrentNodeFireteamMission()
    {
        SessionData s = GameManager.Instance.SessionData;
        // Uses level id 0 when the session has no current campaign or mission.
        int levelId = (s.currentCampaign != null && s.currentMission != null) ? s.currentMission.id : 0;
        int skullId = GameManager.Instance.SessionData.currentChallengeIndex;
        string characterName = IPlayerData.characterName;

        FireteamMissionData foundMission = FindFireteamMission(levelId, skullId, characterName);
        return foundMission;
    }

    /// <summary>
    /// Among missions matching chapter, level and skull, a completed one replaces an earlier
    /// invite. With equal status, the one with the earlier date wins. For any other status pair,
    /// the match found first is kept; for example, a completed match followed by an invite stays
    /// completed. Returns null when nothing matches.
    /// </summary>
    public FireteamMissionData FindFireteamMission(int levelId, int skullId, string chapterName)
    {
        FireteamMissionData fReturn = null;
        for (int i = 0; i < m_currentMissions.Count; i++)
        {
            FireteamMissionData mData = m_currentMissions[i];
            if (mData.m_chapterName.Equals(chapterName) && mData.m_levelID == levelId && mData.m_skullNumber == skullId)
            {
                if (fReturn != null)
                {
                    if (fReturn.IsInvite() && mData.IsCompleted())
                    {
                        // The completed mission always takes precedence over invitations
                        fReturn = mData;
                    }
                    else if (fReturn.m_status == mData.m_status)
                    {
                        // Convert.ToDateTime parses with the current culture and throws
                        // FormatException on a date string it cannot read.
                        DateTime dtS1 = Convert.ToDateTime(fReturn.m_date);
                        DateTime dtS2 = Convert.ToDateTime(mData.m_date);
                        if (dtS2 < dtS1)
                        {
                            fReturn = mData;
                        }
                    }
                }
                else
                {
                    fReturn = mData;
                }                
            }
        }

        return fReturn;
    }

    public void RefreshFireteamMissions(FireteamResponseDelegate oneTimeCallback)
    {
        // The callback is stored before the request, so a second refresh before the first answers
        // replaces the first caller's callback.
        fireteamOneTimeDelegate = oneTimeCallback;
        CarnageOnlineManager.FRSInstance.GetFireteamMissions(IPlayerData.characterName, RefreshFireteamMissionsCallback);
    }

    /// <summary>
    /// Appends each returned mission to m_missionInvitees. The direct cast throws if the response
    /// is not a dictionary.
    /// </summary>
    public void RefreshFireteamMissionInviteesCallback(object r, int error)
    {
        if (error != 0 || r == null)
        {
            return;
        }

        Dictionary<string, object> dict = (Dictionary<string, object>)r;
        if (dict.ContainsKey("fireteammissions"))
        {
            // An array of another shape returns early, so the invite delegate is not called in
            // that case.
            Dictionary<string, object>[] fmlist = dict["fireteammissions"] as Dictionary<string, object>[];
            if (fmlist == null)
            {
                return;
            }
            for (int i = 0; i < fmlist.Length; i++)
            {
                Dictionary<string, object> rdictChild = fmlist[i];
                FireteamMissionData mData = new FireteamMissionData(rdictChild);
                bool notInvitedList = true;

                if (notInvitedList)
                {
                    m_missionInvitees.Add(mData);
                }
            }
        }

        if (fireteamInviteListDelegate != null)
        {
            fireteamInviteListDelegate();
            fireteamInviteListDelegate = null;
        }
    }

    public void RefreshFireteamMissionInvitees(
        string fmid, string chapter, string creatorId, FireteamResponseDelegate inviteListCallback)
    {
        // Cleared before the request so the callback's appends start from an empty list.
        m_missionInvitees.Clear();
        fireteamInviteListDelegate = inviteListCallback;
        CarnageOnlineManager.FRSInstance.GetFireteamMissionInvites(
            fmid, chapter, creatorId, RefreshFireteamMissionInviteesCallback);
    }

    /// <summary>
    /// Clears the busy flag first, so a new check can start even after a failed request. On failure
    /// the mission keeps m_remainingPlayers at -1, so the next completion test asks again.
    /// </summary>
    public void GetInvitedStatusForMissionCallback(object r, int error)
    {
        m_checkingMissionCompleteStatus = false;
        if (error != 0 || r == null)
        {
            m_dataBeingCheckedForComplete = null;
            return;
        }

        // A request sent by GetInvitedStatusForMission does not set a target mission, so its
        // result stops here after clearing the busy flag.
        if (m_dataBeingCheckedForComplete == null) { return; }

        // The response is expected to be an array of user dictionaries, each with SocialID and
        // Status.
        Dictionary<string, object>[] users = r as Dictionary<string, object>[];

        // Invited and invited but declined users
        int remainingPlayers = 0;

        // The list is rebuilt from scratch on each answer.
        m_dataBeingCheckedForComplete.m_remainingUsers.Clear();
        foreach (Dictionary<string, object> u in users)
        {
            string socialId = u["SocialID"].ToString();
            int status = Convert.ToInt32(u["Status"]);
            // If invited - still to complete
            if (status < CarnageOnlineManager.FireteamMissionStatus.COMPLETE_WITH_OTHERS)
            {
                // Every unfinished invitee is counted, but only those found in the friends
                // dictionary are added to m_remainingUsers. The count can therefore be larger than
                // the list.
                remainingPlayers++;
                if (CarnageOnlineManager.FRSInstance.Friends != null && CarnageOnlineManager.FRSInstance.Friends.ContainsKey(socialId))
                {
                    m_dataBeingCheckedForComplete.m_remainingUsers.Add(CarnageOnlineManager.FRSInstance.Friends[socialId]);
                }
            }
        }
        // Replaces the -1 sentinel with a count of 0 or more, so this mission is not requested
        // again. A count of 0 queues it for rewards in the next test.
        m_dataBeingCheckedForComplete.m_remainingPlayers = remainingPlayers;
        m_dataBeingCheckedForComplete = null;
        // Runs the test again so the next mission still at -1 gets its own request.
        TestAllMissionsForCompletion();
    }

    public void GetInvitedStatusForMission(string fmid, string chapter, string creatorId)
    {
        CarnageOnlineManager.FRSInstance.FireteamMissionGetStatus(fmid, chapter, creatorId,
            GetInvitedStatusForMissionCallback);
    }

    /// <summary>
    /// Checks the missions in order. An expired mission below COLLECTED is queued. A completed
    /// mission with 0 remaining players is queued. A completed mission with -1 starts one status
    /// request and stops the loop. Because expiry is tested first, an expired completed mission is
    /// queued without a request.
    /// </summary>
    public void TestAllMissionsForCompletion()
    {
        if (m_checkingMissionCompleteStatus) { return; }

        for (int i = 0; i < m_currentMissions.Count; i++)
        {
            FireteamMissionData mData = m_currentMissions[i];

            bool missionExpired = MissionExpired(mData);
            if (missionExpired && mData.m_status < CarnageOnlineManager.FireteamMissionStatus.COLLECTED)
            {
                if (!m_checkForRewardsList.Contains(mData))
                {
                    m_checkForRewardsList.Add(mData);
                }
            }
            else if (mData.m_status == CarnageOnlineManager.FireteamMissionStatus.COMPLETE_WITH_OTHERS && 
                mData.m_remainingPlayers == 0)
            {
                if (!m_checkForRewardsList.Contains(mData))
                {
                    m_checkForRewardsList.Add(mData);
                }
            }
            else if (mData.m_status == CarnageOnlineManager.FireteamMissionStatus.COMPLETE_WITH_OTHERS && 
                mData.m_remainingPlayers == -1)
            {
                // The flag and the target must be set before the request, because the callback
                // reads both.
                m_checkingMissionCompleteStatus = true;
                m_dataBeingCheckedForComplete = mData;
                CarnageOnlineManager.FRSInstance.FireteamMissionGetStatus(
                    mData.m_fireteamMissionID, mData.m_chapterName, mData.m_creatorId,
                    GetInvitedStatusForMissionCallback);
                // Stopping here keeps a single request outstanding, since there is only one slot
                // for the target mission.
                break;
            }
        }
    }

    /// <summary>
    /// Sums numberInLevel for scene entries whose rules object has the tag and whose condition
    /// list, if named, evaluates true for the player inventory object. For example, tagged entries
    /// of 3 and 5 where the second condition fails give 3.
    /// </summary>
    public int GetCharacterCount(SceneInfo si, string characterTag)
    {
        int characterCount = 0;

        for (int cs = 0; cs < si.characterList.characterList.Count; cs++)
        {
            CharacterStats c = si.characterList.characterList[cs];
            Rules.Object searchObject = RulesManager.Instance().GetByName<Rules.Object>(c.name);
            // CHeck to see if condition has been met to allow these characters to spawn in the node
            if (searchObject != null && searchObject.tags.Contains(characterTag))
            {
                bool canSpawnCharacter = true;
                if (!string.IsNullOrEmpty(c.condition))
                {
                    Rules.ConditionList conditionList = RulesManager.Instance().GetByName<Rules.ConditionList>(c.condition);
                    GameObject invManager = GameManager.Instance.SessionData.InventoryPlayerObject;
                    // The inventory player object is passed as both arguments of the evaluation.
                    canSpawnCharacter = conditionList.Evaluate("SpawnMarker", invManager, invManager);
                }

                if (canSpawnCharacter)
                {
                    characterCount += c.numberInLevel;
                }
            }
        }

        return characterCount;
    }

    /// <summary>
    /// Searches only prefabs inside groups nested one level under the scene's top-level groups. It
    /// matches the last path segment of each reference; for example, "a/b/Name" looks up "Name".
    /// Returns the first SceneInfo found, or null for a null scene or no match.
    /// </summary>
    public SceneInfo GetCurrentSceneInfo(Rules.Scene sceneDef)
    {
        if (sceneDef != null)
        {
            foreach (Rules.PrefabGroup pg in sceneDef.prefabGroupList)
            {
                foreach (Rules.PrefabGroup ipg in pg.prefabGroupList)
                {
                    foreach (Rules.Prefab p in ipg.prefabList)
                    {
                        string[] tokens = p.reference.Split('/');
                        SceneInfo infoObject = SceneInfoManager.Instance.Find(tokens[tokens.Length - 1]);
                        if (infoObject != null)
                        {
                            return infoObject;
                        }
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Walks the randomized challenge list and returns the first acceptable one, setting
    /// m_currentGoal. If none is accepted, it returns the first entry with goal 99; an empty list
    /// makes that indexing throw.
    /// </summary>
    public CompanyChallengeManager.FireteamChallenge GetRandomFireteamMission()
    {
        List<CompanyChallengeManager.FireteamChallenge> fmList = CompanyChallengeManager.Instance.GetRandomizedFireteamMissionList();
        
        Rules.Scene scene = RulesManager.Instance().GetByName<Rules.Scene>(GameManager.Instance.SessionData.sceneDefinitionName);
        SceneInfo si = this.GetCurrentSceneInfo(scene);
        bool bUseThisMission = true;
        int fmGoal = 0;

        // For example, scene level 3 gives a factor of 5.
        int sceneFactor = 2 + scene.level;
        int defaultFireteamMissionGoal = sceneFactor * 2;

        CompanyChallengeManager.FireteamChallenge fMission = null;
        for (int i = 0; i < fmList.Count; i++)
        {
            CompanyChallengeManager.FireteamChallenge fm = fmList[i];
            string targetItem = fm.target.id;

            // FireteamChallenge currently operates in 2 modes based on the 'id' variable. The modes are
            // KILLCOUNT and DAMAGECOUNT

            switch (fm.type.id.ToUpper())
            {
                case "KILLCOUNT":
                    int kCount = GetCharacterCount(si, targetItem);                    
                    int minKillThreshold = 4;
                    // KILLCOUNT needs at least 4 spawnable targets. For example, 6 targets at
                    // factor 5 give a goal of 30.
                    if (kCount < minKillThreshold)
                    {
                        // If there aren't enough of this item characters to match our goal, reject
                        bUseThisMission = false;
                    }
                    else
                    {
                        bUseThisMission = true;
                        fmGoal = kCount * sceneFactor;
                    }
                    break;
                case "DAMAGECOUNT":
                    bUseThisMission = true;
                    // DAMAGECOUNT is always accepted; for example, player level 10 at factor 5
                    // gives 10 × 100 × 5 = 5000.
                    fmGoal = (IPlayerData.level * 100) * sceneFactor;
                    break;
            }

            if (bUseThisMission)
            {
                fMission = fm;
                break;
            }
        }

        if (fMission != null)
        {
            m_currentGoal = fmGoal;
            return fMission;
        }

        // Default mission - there was no fireteam mission decided
        m_currentGoal = 99;
        return fmList[0];
    }

    /// <summary>
    /// Does nothing without an active mission or a matching challenge. A challenge type other than
    /// DAMAGECOUNT is counted as kills.
    /// </summary>
    public void UpdateFireteamChallengeStats(SessionData.LevelResultsData levelResultsData)
    {
        if (ActiveFireteamMission == null) { return; }

        CompanyChallengeManager.FireteamChallenge fChallenge = CompanyChallengeManager.Instance.FindFireteamChallenge(ActiveFireteamMission.m_missionName);
        if (fChallenge != null)
        {
            int iStat = 0;
            bool bDailyChallengeMission = false;
            switch (fChallenge.type.id.ToUpper())
            {
                case "KILLCOUNT":
                default:
                    // Adds the counts for both values of the daily-challenge flag, so kills or
                    // damage recorded under either flag are included.
                    iStat = CompanyChallengeManager.Instance.GetKillsByCreatureType(levelResultsData, fChallenge.target.id, bDailyChallengeMission);
                    iStat += CompanyChallengeManager.Instance.GetKillsByCreatureType(levelResultsData, fChallenge.target.id, !bDailyChallengeMission);
                    break;
                case "DAMAGECOUNT":
                    iStat = CompanyChallengeManager.Instance.GetDamageByCreatureType(levelResultsData, fChallenge.target.id, bDailyChallengeMission);
                    iStat += CompanyChallengeManager.Instance.GetDamageByCreatureType(levelResultsData, fChallenge.target.id, !bDailyChallengeMission);
                    break;
            }

            // Even if not complete - keep updating status 
            CarnageOnlineManager.FRSInstance.UpdateFireteamMission(ActiveFireteamMission.m_fireteamMissionID,
                IPlayerData.characterName, ActiveFireteamMission.m_creatorId, 
                iStat, null);
            // The global figure is the mission's stats value held locally, not the result of the
            // update call above, which passes no callback.
            m_globalStats = ActiveFireteamMission.m_stats;
            m_playerStats = iStat;
        }
    }

    /// <summary>
    /// Marks the mission completed only on the local copy and clears the active mission; nothing is
    /// sent to the server here.
    /// </summary>
    public void SetMissionComplete()
    {
        if (ActiveFireteamMission != null)
        {
            ActiveFireteamMission.SetCompleted();
            ActiveFireteamMission = null;
        }
    }

    /// <summary>
    /// Uses the first mission matching level, skull and the current character's chapter, with no
    /// status priority. It returns false when the user has no social id. A matching mission is
    /// playable only if it is unexpired, made by a friend, still an invite, and made by someone
    /// else. With no match, a three-star result lets the player create one if CanCreateMission
    /// allows it.
    /// </summary>
    public bool FireteamMissionAvailableToPlay(int levelId, int skullId, int stars, int nodeId)
    {
        FireteamMissionData fData = m_currentMissions.Find(delegate(FireteamMissionData m)
            {
                return ((m.m_levelID == levelId && m.m_skullNumber == skullId) &&
                    m.m_chapterName.Equals(IPlayerData.characterName));
            });

        CarnageOnlineUser carnageUser = CarnageOnlineManager.FRSInstance.User as CarnageOnlineUser;
        if (String.IsNullOrEmpty(carnageUser.socialID))
        {
            return false;
        }

        if (fData != null)
        {
            // Only return this mission if we're the guest and the invitation is still active
            if (MissionExpired(fData) || !OnlineManager.Instance.Friends.ContainsKey(fData.m_creatorId))
            {
                // Mission is done or expired
                return false;
            }
            else if (fData.IsInvite() && fData.m_creatorId != carnageUser.socialID)
            {
                return true;
            }

            return false;
        }

        // Determine whether player 'character' can create the mission with a three star rating
        if (stars == 3 && CanCreateMission(levelId, skullId, nodeId, IPlayerData.characterName))
        {
            return true;
        }

        // Nothing found
        return false;
    }

    /// <summary>
    /// Same match and tests as FireteamMissionAvailableToPlay, but with no match it returns false
    /// instead of offering to create a mission.
    /// </summary>
    public bool FireteamMissionAvailableToJoin(int levelId, int skullId)
    {
        FireteamMissionData fData = m_currentMissions.Find(delegate(FireteamMissionData m)
        {
            return ((m.m_levelID == levelId && m.m_skullNumber == skullId) &&
                m.m_chapterName.Equals(IPlayerData.characterName));
        });

        CarnageOnlineUser carnageUser = CarnageOnlineManager.FRSInstance.User as CarnageOnlineUser;
        if (String.IsNullOrEmpty(carnageUser.socialID))
        {
            return false;
        }

        if (fData != null)
        {
            // Only return this mission if we're the guest and the invitation is still active
            if (MissionExpired(fData) || !OnlineManager.Instance.Friends.ContainsKey(fData.m_creatorId))
            {
                // Mission is done or expired
                return false;
            }
            else if (fData.IsInvite() && fData.m_creatorId != carnageUser.socialID)
            {
                return true;
            }
        }

        // Nothing found
        return false;
    }

    /// <summary>
    /// True only when the active mission's level and skull both match; the chapter is not checked.
    /// </summary>
    public bool IsActiveFireteamMission(int levelId, int skullId)
    {
        if (ActiveFireteamMission != null && ActiveFireteamMission.m_levelID == levelId &&
            ActiveFireteamMission.m_skullNumber == skullId)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Pending means the mission chosen by FindFireteamMission's priority has completed-with-others
    /// status.
    /// </summary>
    public bool IsPendingFireteamMission(int levelId, int skullId)
    {
        FireteamMissionData fData = FindFireteamMission(levelId, skullId, IPlayerData.characterName);
        if (fData != null && fData.m_status == CarnageOnlineManager.FireteamMissionStatus.COMPLETE_WITH_OTHERS)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// One mission record. Its status orders the states: below COMPLETE_WITH_OTHERS is an invite,
    /// equal to it is completed, and above it is collected.
    /// </summary>
    public class FireteamMissionData
    {
        public string m_socialID;
        public string m_fireteamMissionID;
        public string m_chapterName;
        public int m_stats;
        public string m_date;
        public int m_fmid;
        public string m_creatorId;
        public int m_goal;
        public int m_status;
        public int m_rewards;

        // Additional properties parsed out of fireteamMissionID
        public int m_levelID;
        public string m_missionName;
        public int m_skullNumber;
        public int m_dateHash;

        // Additional properties filled in by the mission status check
        public int m_remainingPlayers = -1;
        public List<OnlineUser> m_remainingUsers = new List<OnlineUser>();

        /// <summary>
        /// Set false when the mission id does not split into four parts or one of its numeric parts
        /// fails to parse.
        /// </summary>
        private bool m_validData = true;

        /// <summary>
        /// Builds a mission created locally, dated now in UTC and starting with status 0. The
        /// level, name and skull are parsed from the id.
        /// </summary>
        public FireteamMissionData(string socialID, string fireteamMissionID, string chapterName, int goal)
        {
            m_socialID = socialID;
            m_fireteamMissionID = fireteamMissionID;
            m_chapterName = chapterName;
            m_stats = 0;
            // The date is written with the current culture's default format, which MissionExpired
            // and FindFireteamMission later read back with Convert.ToDateTime.
            m_date = DateTime.UtcNow.ToString();
            m_fmid = 0;
            m_creatorId = socialID;         // You always create your own mission
            m_goal = goal;
            m_status = 0;                   // Invited
            m_dateHash = 0;
            ExtractInfoFromMissionID();
        }

        /// <summary>
        /// Builds a mission from a server dictionary. A missing key throws. Numeric fields go
        /// through Convert.ToInt32, so both numeric values and numeric strings are accepted.
        /// </summary>
        public FireteamMissionData(Dictionary<string, object> rdict)
        {
            m_socialID = (string)rdict["SocialID"];
            m_fireteamMissionID = (string)rdict["FireteamMissionID"];
            m_chapterName = (string)rdict["ChapterName"];
            m_stats = Convert.ToInt32(rdict["Stats"]);
            m_date = (string)rdict["Date"];
            m_fmid = Convert.ToInt32(rdict["FMID"]);
            m_creatorId = (string)rdict["CreatorID"];
            m_goal = Convert.ToInt32(rdict["Goal"]);
            m_status = Convert.ToInt32(rdict["Status"]);
            m_dateHash = 0;
            ExtractInfoFromMissionID();
        }

        public bool ValidData
        {
            get { return m_validData;}
        }

        public bool IsCollected()
        {
            if (m_status > CarnageOnlineManager.FireteamMissionStatus.COMPLETE_WITH_OTHERS)
            {
                return true;
            }

            return false;
        }

        public bool IsCompleted()
        {
            if (m_status == CarnageOnlineManager.FireteamMissionStatus.COMPLETE_WITH_OTHERS)
            {
                return true;
            }

            return false;
        }

        public bool IsInvite()
        {
            if (m_status < CarnageOnlineManager.FireteamMissionStatus.COMPLETE_WITH_OTHERS)
            {
                return true;
            }

            return false;
        }

        public void SetCompleted()
        {
            m_status = CarnageOnlineManager.FireteamMissionStatus.COMPLETE_WITH_OTHERS;
        }

        public void SetCollected()
        {
            m_status = CarnageOnlineManager.FireteamMissionStatus.COLLECTED;
        }

        private void ExtractInfoFromMissionID()
        {
            // For example, "12|Name|3|456" gives level 12, name "Name", skull 3 and hash 456. A
            // part that fails TryParse leaves its field at 0 and marks the data invalid.
            string[] parts = m_fireteamMissionID.Split('|');
            if (parts.Length == 4)
            {
                m_missionName = parts[1];

                if (Int32.TryParse(parts[0], out m_levelID) == false)
                {
                    m_validData = false;
                }

                if (Int32.TryParse(parts[2], out m_skullNumber) == false)
                {
                    m_validData = false;
                }

                if (Int32.TryParse(parts[3], out m_dateHash) == false)
                {
                    m_validData = false;
                }
            }
            else
            {
                m_validData = false;
            }
        }

        public void Dump(string textColor = "orange")
        {
            string line = "<color=" + textColor + ">" + m_socialID + "     " + m_fireteamMissionID + "     " + m_chapterName + "     " +
                m_stats.ToString() + "     " + m_date + "     " + m_fmid.ToString() + "     " + m_creatorId + "     " + m_goal.ToString() + 
                "    status=" + m_status.ToString() +  "     </color>";
        }
    }

    public bool FireteamChallengeResultsAvailable()
    {
        if (m_checkForRewardsList.Count > 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// 86400 seconds, so every mission lasts 24 hours.
    /// </summary>
    private int GetChallengeDuration()
    {
        return 86400;
    }

    /// <summary>
    /// Returns 24 hours minus the time elapsed since m_missionStartTime. The result is negative
    /// once the window has passed; for example, a start 30 hours ago gives -6 hours.
    /// </summary>
    public TimeSpan CurrentMissionTimeSpan()
    {
        int durationInSeconds = GetChallengeDuration();
        TimeSpan endTime = TimeSpan.FromSeconds(durationInSeconds);
        TimeSpan localTime = DateTime.UtcNow - m_missionStartTime;
        localTime = endTime - localTime;
        return localTime;
    }

    /// <summary>
    /// Measured from the mission's own date, not from m_missionStartTime. Remaining time of zero or
    /// less counts as expired, so 23h59m elapsed is not expired and exactly 24h is.
    /// </summary>
    public bool MissionExpired(FireteamMissionData missionData)
    {
        int durationInSeconds = GetChallengeDuration();
        TimeSpan endTime = TimeSpan.FromSeconds(durationInSeconds);
        DateTime dtS1 = Convert.ToDateTime(missionData.m_date);
        TimeSpan localTime = DateTime.UtcNow - dtS1;
        localTime = endTime - localTime;
        return (localTime.TotalSeconds > 0) ? false : true;
    }

    /// <summary>
    /// Removes whole days and formats what is left as hh:mm:ss; for example, 5h 4m 3s gives
    /// "05:04:03". After expiry the parts are negative, so the display clamps to "00:00:00".
    /// </summary>
    public string TimeRemainingString()
    {
        TimeSpan diffRemaining = Singleton<FireteamManager>.Instance.CurrentMissionTimeSpan();
        int days = diffRemaining.Days;

        TimeSpan dDays = TimeSpan.FromDays(days);
        TimeSpan diffLeft = diffRemaining - dDays;

        int hours = diffLeft.Hours;
        int minutes = diffLeft.Minutes;
        int seconds = diffLeft.Seconds;

        if (hours < 0 || minutes < 0 || seconds < 0)
        {
            hours = minutes = seconds = 0;
        }

        string timerString = string.Format("{0:D2}:{1:D2}:{2:D2}", hours, minutes, seconds);

        return timerString;
    }

    /// <summary>
    /// Rolls the loot table at the player's level and, for each result, reads six optional reward
    /// fields. Each currency is base + base × multiplier × level, truncated to int. For example,
    /// base 100, multiplier 0.1 and level 5 give 150.
    /// </summary>
    public void CalculateReward(out int totalCurrency, out int totalPremiumCurrency, out int totalPvPCurrency)
    {
        totalCurrency = 0;
        totalPremiumCurrency = 0;
        totalPvPCurrency = 0;

        Rules.Loot lootTable = Rules.RulesManager.Instance().GetByName<Rules.Loot>(m_LootTable);

        if (lootTable != null)
        {
            List<string> artifacts;
            List<Rules.ComplexLootResult> complexResults;
            lootTable.Execute(IPlayerData.level, GameManager.Instance.SessionData.InventoryPlayerObject,
                out artifacts, out complexResults);

            List<Rules.Wargear> wargearInstances = new List<Rules.Wargear>(); ;
            for (int i = 0; i < artifacts.Count; i++)
            {
                wargearInstances.Add(Rules.RulesManager.Instance().GetByName<Rules.Wargear>(artifacts[i]));
            }

            for (int i = 0; i < complexResults.Count; i++)
            {
                float lootCurrency = 0.0f;
                float lootCurrencyMultiplier = 0.0f;
                float lootPremiumCurrency = 0.0f;
                float lootPremiumCurrencyMultiplier = 0.0f;
                float lootPvPCurrency = 0.0f;
                float lootPvPCurrencyMultiplier = 0.0f;
                string rewardString = null;

                // A field that is missing, or that fails to parse, leaves its value at 0, since
                // TryParse writes 0 on failure.
                if (!string.IsNullOrEmpty(rewardString = complexResults[i].rewards.GetMaybe("Currency")))
                {
                    float.TryParse(rewardString, out lootCurrency);
                }
                if (!string.IsNullOrEmpty(rewardString = complexResults[i].rewards.GetMaybe("CurrencyLevel")))
                {
                    float.TryParse(rewardString, out lootCurrencyMultiplier);
                }
                if (!string.IsNullOrEmpty(rewardString = complexResults[i].rewards.GetMaybe("PremiumCurrency")))
                {
                    float.TryParse(rewardString, out lootPremiumCurrency);
                }
                if (!string.IsNullOrEmpty(rewardString = complexResults[i].rewards.GetMaybe("PremiumCurrencyLevel")))
                {
                    float.TryParse(rewardString, out lootPremiumCurrencyMultiplier);
                }
                if (!string.IsNullOrEmpty(rewardString = complexResults[i].rewards.GetMaybe("PvPCurrency")))
                {
                    float.TryParse(rewardString, out lootPvPCurrency);
                }
                if (!string.IsNullOrEmpty(rewardString = complexResults[i].rewards.GetMaybe("PvPCurrencyLevel")))
                {
                    float.TryParse(rewardString, out lootPvPCurrencyMultiplier);
                }

                totalCurrency = ((int)(lootCurrency + (lootCurrency * lootCurrencyMultiplier * IPlayerData.level)));
                totalPremiumCurrency = ((int)(lootPremiumCurrency + (lootPremiumCurrency * lootPremiumCurrencyMultiplier * IPlayerData.level)));
                totalPvPCurrency = ((int)(lootPvPCurrency + (lootPvPCurrency * lootPvPCurrencyMultiplier * IPlayerData.level)));
            }
        }
    }
}
