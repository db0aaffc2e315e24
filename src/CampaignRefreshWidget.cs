/*
 * Runs a cooldown-limited refresh of friends' campaign progress, and reports success back to the
 * cooldown base when the friend list update arrives. The cooldown timestamp is loaded from session
 * data in Awake and written back on destroy.
 */
using UnityEngine;

public class CampaignRefreshWidget : CooldownWidget
{
    public override void Awake()
    {
        // Set before base.Awake, so the cooldown base starts from the timestamp kept in session
        // data.
        SetCooldownTimeStamp(Singleton<GameManager>.Instance.SessionData.cooldowns.campaignRefreshCooldown);
        base.Awake();

        if (Singleton<OnlineManager>.Instance.ServerConnected() == false)
        {
            gameObject.SetActive(false);
        }
        else
        {
            Singleton<OnlineManager>.Instance.FriendListUpdated += OnFriendsDataUpdated;
        }
    }

    protected override void OnInvoke()
    {
        base.OnInvoke();

        CarnageOnlineManager.FRSInstance.UpdateFriendProgress();
    }

    void OnFriendsDataUpdated()
    {
        OnInvokeSuccessful();
    }

    void OnDestroy()
    {
        Singleton<GameManager>.Instance.SessionData.cooldowns.campaignRefreshCooldown = m_cooldownTimeStamp;
        // Removing the handler is harmless when the offline branch never added it.
        Singleton<OnlineManager>.Instance.FriendListUpdated -= OnFriendsDataUpdated;
    }
}
