/*
 * Shows one star reward: fills the labels, colours the description and icon background from
 * rarity-indexed colour tables, sets the icon and frame, then queues the "levelEndStar" sound if
 * that rule exists. rarity must be a valid index into both colour entry lists; StarRewards passes
 * the rarity minus one.
 */
using UnityEngine;

public class StarRewardPopup : MonoBehaviour
{
	public UILabel rewardName;
	public UILabel rewardDescription;
	public UILabel rewardValue;
	public UISprite rewardIcon;
	public UISprite rewardFrame;
	public UISprite rewardIconBackground;


	public void PopUp(string rewardNameText, string rewardDescriptionText, string rewardValueText, string iconReference, RarityFrameColors rarityColors, int rarity)
	{
		gameObject.SetActive(true);

		rewardName.text = rewardNameText;
		rewardDescription.text = rewardDescriptionText;
		rewardDescription.color = rarityColors.nameColorEntries[rarity].color;
		rewardValue.text = rewardValueText;

		WargearIconHelper.SetIcon(rewardIcon, iconReference);
		WargearIconHelper.SetFrameBorder(rewardFrame, rarity);
		rewardIconBackground.color = rarityColors.frameColorEntries[rarity].color;

		Rules.SFXTrigger trigger = Rules.RulesManager.Instance().GetByName<Rules.SFXTrigger>("levelEndStar", true);
		if (trigger != null) {
			Singleton<Audio.AudioManager>.Instance.QueueSFX(trigger, null, null, trigger.sfxAlterList);
		}
	}

	
}
