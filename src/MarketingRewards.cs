/*
 * Lets the player redeem a product key for star rewards. A code is typed or picked from a dropdown
 * of saved codes, normalized by ConvertToMarketingCode, checked locally for format and signature,
 * and only a valid one is sent through the online client's RedeemProductKey. The success or
 * failure handler detaches both event handlers, hides the loading indicator, and then either sets
 * nextLoot and nextStarReward and opens the inherited reward popup, or shows a localized error.
 * Start first resumes any cached but uncollected reward, then opens code entry when saved
 * redemption codes exist.
 */
using UnityEngine;
using Rules;
using Rules.StarRewards;
using Audio;
using online.common;
using online.common.services.productkey;

using System;
using System.Collections.Generic;

public class MarketingRewards : StarRewards
{
    public GameObject errorPopup;
    public GameObject input;
    public GameObject inputDropDown;
    public UIPopupList inputDropDownPopupList;
    public UILabel errorDescription;

    public GameObject loading;

    /// <summary>
    /// Fetched from the online manager on each valid submit and kept so the handlers can be
    /// detached later from the same client.
    /// </summary>
    private carnage.client.CarnageClient lucyClient;
    private string rewardName = string.Empty;

    /// <summary>
    /// The normalized code of the latest submit; the success handler removes this value from the
    /// saved code list, so it must still match the code that was sent.
    /// </summary>
    private string lastAttemptedCode = string.Empty;

    public override void Start()
    {
        // Cached results mean loot was generated earlier but not collected; needResults makes
        // CollectRewardPopup refill its lists from that cache instead of running the loot again.
        if (IPlayerData.cachedStarRewardComplex.Count > 0 ||
            IPlayerData.cachedStarRewardWargear.Count > 0)
        {
            needResults = true;
            CollectRewardPopup(gameObject);
        }

        // With saved codes pending, PopupInput shows the dropdown when the player is connected, or
        // the not-connected error when not.
        if (Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.marketingRedemptionCodes.Count > 0)
        {
            PopupInput(null);
        }
    }

    public void Update()
    {
    }

    public void OnSubmit(string text)
    {
        text = ConvertToMarketingCode(text);
        lastAttemptedCode = text;

        // The decoded salt is passed with the code to the signature check; the constant is used as
        // it stands.
        byte[] salt = Convert.FromBase64String(ProductKeyHelper.CARNAGE_APP_SALT_BASE64);
        var rltvalid = ProductKeyHelper.IsKeySignatureValid(salt, text);
        // Format and checksum failures show an error without any network call; a result other than
        // these three shows nothing and only hides the inputs.
        if (rltvalid == ProductKeyHelper.ValidationResults.UnknownFormat)
        {
            errorDescription.text = TalviNia.LocManager.Instance.GetLocString("invalidCodeFormat");
            errorPopup.SetActive(true);
        }
        else if (rltvalid == ProductKeyHelper.ValidationResults.InvalidChecksum)
        {
            errorDescription.text = TalviNia.LocManager.Instance.GetLocString("invalidCodeChecksum");
            errorPopup.SetActive(true);
        }
        else if (rltvalid == ProductKeyHelper.ValidationResults.Valid)
        {
            lucyClient = ((CarnageOnlineManager)Singleton<OnlineManager>.Instance).lucyClient;
            // The flag is per instance and both handlers clear it, so only one pair of handlers is
            // attached per request; without it a second submit would run the reward twice.
            if (!lucyCallbacksSet)
            {
                lucyClient.SetPerCallAuthenticator(online.common.Headers.ExternalAuthProvider.Carnage, Singleton<OnlineManager>.Instance.User.socialID, "1");
                lucyClient.OnRedeemProductKeySucceeded += OnRedeemProductKeySucceeded;
                lucyClient.OnRedeemProductKeyFailed += OnRedeemProductKeyFailed;
                lucyCallbacksSet = true;
            }
            lucyClient.RedeemProductKey(text);
            // Stays visible until one of the two handlers hides it.
            loading.SetActive(true);
        }
        // Both inputs are hidden on every outcome, errors included, so the player reopens entry
        // through PopupInput.
        input.SetActive(false);
        inputDropDown.SetActive(false);
    }

    /// <summary>
    /// True while this component's handlers are attached to lucyClient; checked by OnSubmit and
    /// OnDestroy.
    /// </summary>
    bool lucyCallbacksSet = false;

    /// <summary>
    /// Detaches any handlers still attached so the client's events stop referencing this destroyed
    /// component.
    /// </summary>
    void OnDestroy()
    {
        if (lucyCallbacksSet && lucyClient != null)
        {
            lucyClient.OnRedeemProductKeySucceeded -= OnRedeemProductKeySucceeded;
            lucyClient.OnRedeemProductKeyFailed -= OnRedeemProductKeyFailed;
            lucyCallbacksSet = false;
        }
    }

    /// <summary>
    /// Detaching first makes each subscription one-shot, matching the single request sent per
    /// attachment.
    /// </summary>
    void OnRedeemProductKeySucceeded(online.common.services.productkey.RedeemProductKeyResponse response)
    {
        lucyClient.OnRedeemProductKeySucceeded -= OnRedeemProductKeySucceeded;
        lucyClient.OnRedeemProductKeyFailed -= OnRedeemProductKeyFailed;
        lucyCallbacksSet = false;

        loading.SetActive(false);

        if (response.result == online.common.services.productkey.RedeemProductKeyResponse.Result.Success)
        {
            foreach (var productKeyRedemption in response.productKeyRedemptions)
            {
                // The product description is used as the star reward's name in the rules data.
                string starRewardName = productKeyRedemption.product.productDescription;

                StarReward analyticsEventStarReward = RulesManager.Instance().GetByName<StarReward>(starRewardName, false);
                        
                if (analyticsEventStarReward != null)
                {
                    Loot nextLoot = RulesManager.Instance().GetByName<Loot>(analyticsEventStarReward.loot, true);
                    this.nextLoot = nextLoot;
                    nextStarReward = analyticsEventStarReward;

                    // Removing the code keeps it from appearing in the dropdown again.
                    if (Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.marketingRedemptionCodes.Contains(lastAttemptedCode))
                    {
                        Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.marketingRedemptionCodes.Remove(lastAttemptedCode);
                    }

                    // Marks the reward id as collected and saves before the popup is shown.
                    SaveRewardClaimed(analyticsEventStarReward);
                    CollectRewardPopup(gameObject);
                }
                else
                {
                    // The code does not exist in the star rewards definition!
                    string errorDescriptionText = TalviNia.LocManager.Instance.GetLocString("invalidCodeDescription");
                    // The localized text holds a "$" placeholder that is replaced with the unknown
                    // reward name.
                    errorDescription.text = errorDescriptionText.Replace("$", starRewardName);
                    errorPopup.SetActive(true);
                }
            }
        }
        else
        {
            // Result values other than these four cases show no error, but the loading indicator
            // is already hidden.
            switch (response.result)
            {
                case RedeemProductKeyResponse.Result.Failure_KeyExpired:
                    errorDescription.text = TalviNia.LocManager.Instance.GetLocString("codeServerResponseExpired");
                    errorPopup.SetActive(true);
                    break;

                case RedeemProductKeyResponse.Result.Failure_KeyInUse:
                    errorDescription.text = TalviNia.LocManager.Instance.GetLocString("codeServerResponseInUse");
                    errorPopup.SetActive(true);
                    break;

                case RedeemProductKeyResponse.Result.Failure_KeyUnknown:
                    errorDescription.text = TalviNia.LocManager.Instance.GetLocString("codeServerResponseKeyUnknown");
                    errorPopup.SetActive(true);
                    break;

                case RedeemProductKeyResponse.Result.Undefined:
                    errorDescription.text = TalviNia.LocManager.Instance.GetLocString("codeServerResponseKeyUndefined");
                    errorPopup.SetActive(true);
                    break;
            }
        }
    }

    void OnRedeemProductKeyFailed(online.common.ApplicationCode code)
    {
        lucyClient.OnRedeemProductKeySucceeded -= OnRedeemProductKeySucceeded;
        lucyClient.OnRedeemProductKeyFailed -= OnRedeemProductKeyFailed;
        lucyCallbacksSet = false;

        loading.SetActive(false);

        // The application code's name fills the "$" placeholder of the same message used for
        // unknown rewards.
        string errorDescriptionText = TalviNia.LocManager.Instance.GetLocString("invalidCodeDescription");
        errorDescription.text = errorDescriptionText.Replace("$", code.ToString());
        errorPopup.SetActive(true);
    }
   


    public void CloseError()
    {
        errorPopup.SetActive(false);
    }

    /// <summary>
    /// With no saved codes the free-text input opens; otherwise the dropdown of saved codes opens
    /// instead.
    /// </summary>
    public void PopupInput(GameObject button){
        if(Singleton<OnlineManager>.Instance.SocialNetworkConnected())
        {
            if(Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.marketingRedemptionCodes.Count == 0)
            {
                input.SetActive(true);
            }
            else
            {
                DisplayInputDropDown();
            }
        }
        else
        {
            errorDescription.text = TalviNia.LocManager.Instance.GetLocString("codeNotConnected");
            errorPopup.SetActive(true);
        }


    }

    /// <summary>
    /// The list is rebuilt on each display: the localized default entry first, then the saved codes
    /// in stored order.
    /// </summary>
    void DisplayInputDropDown()
    {
        inputDropDown.SetActive(true);

        // Dump the list and replace with the new list
        inputDropDownPopupList.items.Clear();

         // The default option
        string marketingRewardDropDownDefault = TalviNia.LocManager.Instance.GetLocString("marketingRewardDropDownDefault");
        inputDropDownPopupList.items.Add(marketingRewardDropDownDefault);

        for (int i = 0, j = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.marketingRedemptionCodes.Count; i < j; ++i)
        {
            inputDropDownPopupList.items.Add(Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.marketingRedemptionCodes[i]);
        }

        // Selecting the default entry keeps OnSelectionChange from submitting anything.
        inputDropDownPopupList.selection = marketingRewardDropDownDefault;        
    }

    public void OnSelectionChange ()
    {
        string selectedValue = UIPopupList.current.value;
        string defaultValue = TalviNia.LocManager.Instance.GetLocString("marketingRewardDropDownDefault");
        // The localized default entry is the only value never submitted; the comparison is by
        // text.
        if (!selectedValue.Equals(defaultValue)) {
            OnSubmit(selectedValue);
            inputDropDownPopupList.Close();
        }
    }

    public void OnTextInput()
    {
        this.OnSubmit(UIInput.current.value);
        // Clearing the field stops a repeated submit of the same text.
        UIInput.current.value = string.Empty;
    }

    /// <summary>
    /// Text of 14 characters or fewer is returned unchanged. Example: "abcde-fghij-klmno" (17)
    /// becomes "ABCDEFGHIJKLMNO", then "ABCDEFGHIJ-KLMNO", then "ABCDE-FGHIJ-KLMNO"; inserting at
    /// 10 first keeps index 5 valid. Longer text with fewer than 10 characters left after dash
    /// removal makes Insert throw ArgumentOutOfRangeException.
    /// </summary>
    public string ConvertToMarketingCode(string text)
    {
        if(text.Length > 14)
        {
            text = text.Replace("-", string.Empty);
            text = text.ToUpper();
            text = text.Insert(10, "-");
            text = text.Insert(5, "-");
        }

        return text;
    }
}
