/*
 * Runs the challenge screen: it refreshes the challenger list, totals the currency owed for
 * challenges the player has won but not claimed, and claims that currency on request.
 * CalculatePvPCurrency adds its total into pvpRewardCurrency and shows it. The collect button,
 * guarded by m_updating, sends every unclaimed won challenge ID to the server. ClaimRewardCallback
 * then grants the shown amount, resets it to zero and refetches challenges, so the total is
 * recalculated from the server's updated data.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TalviNia;
using PelreTor;

/// <summary>
/// Challenge screen context.
/// </summary>
public class ChallengerScreenContext : ScreenContext 
{
    public ChallengerListManager challengerListManager;
    public GameObject collectWinnings;
    public UILabel winnings;

    /// <summary>
    /// Running total shown in the winnings label and granted on a successful claim; each
    /// calculation adds to it rather than replacing it.
    /// </summary>
    private int pvpRewardCurrency = 0;

    private GameManager gameManager = null;

    /// <summary>
    /// True from the collect click until ClaimRewardCallback runs, so repeated clicks send only one
    /// claim request.
    /// </summary>
    private bool m_updating = false;

    private List<int> challengeIds = new List<int>();

    private string campaignName = string.Empty;

    public void Awake()
    {
        Singleton<CampaignManager>.Create();
    }

    private void CalculatePvPCurrency()
    {
        int challengeCurrency = 0;
        if (Singleton<OnlineManager>.Instance.SocialNetworkConnected())
        {
            CarnageOnlineUser user = Singleton<OnlineManager>.Instance.User as CarnageOnlineUser;
            foreach (ChallengeData challenge in CarnageOnlineManager.FRSInstance.FriendChallenges)
            {
                // Counts a challenge only when the other side is not the player, the player won
                // it, and it has not been claimed. UpdateClaimRewards uses the same test.
                if (challenge.otherSocialID != user.socialID && challenge.status == ChallengeData.ChallengeState.YouWon && !challenge.claimed)
                {
                    float pvpCurrency = 0.0f;
                    float pvpLevel = 0.0f;

                    Rules.Mission challengeMission = null;

                    GameManager gmanager = Singleton<GameManager>.Instance;

                    if (gmanager.SessionData.currentCampaign != null)
                    {
                        // The reward comes from the first mission of the campaign node whose ID
                        // matches the challenge level ID. Without a current campaign or a match,
                        // the challenge adds nothing.
                        foreach (Rules.Node node in gmanager.SessionData.currentCampaign.nodeList)
                        {
                            if (node.id == challenge.challengeLevelID)
                            {
                                challengeMission = node.missionList[0];
                                break;
                            }
                        }
                    }

                    if (challengeMission != null)
                    {
                        string currentRewardString = null;
                        if (!String.IsNullOrEmpty(currentRewardString = challengeMission.rewards.GetMaybe("PvPCurrency")))
                        {
                            float.TryParse(currentRewardString, out pvpCurrency);
                        }
                        if (!String.IsNullOrEmpty(currentRewardString = challengeMission.rewards.GetMaybe("PvPCurrencyLevel")))
                        {
                            float.TryParse(currentRewardString, out pvpLevel);
                        }

                        int challengerLevel = challenge.challengeLevel;

                        // Base reward plus a per-level bonus, truncated to int: a PvPCurrency of
                        // 50, a PvPCurrencyLevel of 0.2 and challenge level 3 give 50 + 50 * 0.2 *
                        // 3 = 80. Missing or unparsable values count as 0.
                        int rewardCurrency = (int)(pvpCurrency + pvpCurrency * pvpLevel * challengerLevel);
                        challengeCurrency += rewardCurrency;
                    }
                }
            }
        }

        pvpRewardCurrency += challengeCurrency;
        if (winnings != null)
        {
            winnings.text = pvpRewardCurrency.ToString();
        }
    }

    public void Start()
    {
        // Start refreshes the list and computes the first total from the challenge data the online
        // manager already holds.
        challengeIds.Clear();
        challengerListManager.Refresh();
        UIEventListener.Get(collectWinnings).onClick += CollectWinningsCallback;
        CalculatePvPCurrency();
    }

    private void CollectWinningsCallback(GameObject go)
    {
        // DO NOT recalculate reward currency here!
        // if i refresh, do update then calculate, then call callback.
        if (!m_updating)
        {
            m_updating = true;
            UpdateClaimRewards();
        }
    }

    private void UpdateClaimRewards()
    {
        if (Singleton<OnlineManager>.Instance.SocialNetworkConnected())
        {
            CarnageOnlineUser user = Singleton<OnlineManager>.Instance.User as CarnageOnlineUser;
            foreach (ChallengeData challenge in CarnageOnlineManager.FRSInstance.FriendChallenges)
            {
                if (challenge.otherSocialID != user.socialID && challenge.status == ChallengeData.ChallengeState.YouWon && !challenge.claimed)
                {
                    challengeIds.Add(challenge.challengeID);
                }
            }

            CarnageOnlineManager carnageOnlineManager = Singleton<OnlineManager>.Instance as CarnageOnlineManager;

            carnageOnlineManager.ClaimAllRewards(challengeIds, ClaimRewardCallback);
        }
    }

    private void RetrieveChallengesCallback(object r, int error)
    {
        if (error != 0 || r == null)
        {
            return;
        }

        CarnageOnlineManager.FRSInstance.UpdateChallengeData(r);
        CalculatePvPCurrency();
    }

    public void ClaimRewardCallback(object response, int error)
    {
        m_updating = false;
        if (error != 0 || response == null)
        {
            return;
        }

        // The reward is granted from pvpRewardCurrency as it stood before the claim. It is then
        // zeroed, so the refetch below starts the next total from nothing.
        Rules.KeyValueData keyValueData = new Rules.KeyValueData("mission", "reward");
        GameLogicFunctions.AppendPvPCurrencyToKeyValueData(ref keyValueData, pvpRewardCurrency);
        GameLogicFunctions.GiveCurrency(keyValueData, true);

        CarnageAnalytics.Rewards(Localytics.Instance, "Challenge Reward", "Red Coins", pvpRewardCurrency);

        pvpRewardCurrency = 0;
        if(CarnageOnlineManager.FRSInstance.ServerConnected())
        {
            CarnageOnlineManager.FRSInstance.GetChallenges(RetrieveChallengesCallback);
        }
    }

    public void ReturnToPreviousScreen()
    {
        Singleton<GameManager>.Instance.TransitionScene("campaign_screen");
    }

}
