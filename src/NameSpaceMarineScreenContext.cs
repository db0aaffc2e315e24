/*
 * Sets up a new marine and asks for its name. Start marks the session host as ultraMarine, equips
 * the creation loot rolled from that rule object, resets persistent data to its defaults, queues
 * looping music and shows the name panel. OnMarineNamed shows a confirmation popup and hooks
 * AdvanceButtonClicked to its OK button. That handler saves the name, marks the tutorial complete
 * and starts the first onboarding level node.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Rules;
using TalviNia;

using Utilities;

public class NameSpaceMarineScreenContext : MonoBehaviour
{
	private string tempPlayerName = string.Empty;
	public GameObject loginPanel;
	public UILabel loginInputLabel;


	private void Start ()
	{
		GameManager.Instance.SessionData.characterData["host"] = "ultraMarine";

		#region gear
		List<string> wargearids;
		List<ComplexLootResult> lootResults;
		Rules.Object Ultramarine = RulesManager.Instance().GetByName<Rules.Object>("ultraMarine");
		WargearManager wargearManager = GameManager.Instance.SessionData.InventoryPlayerObject.GetComponent<WargearManager>();


		// Rolls one execution of the creation loot table, and the returned IDs are equipped
		// directly.
		List<string> gear = Ultramarine.lootOnCreation.Execute(1, Ultramarine, out wargearids, out lootResults);

		wargearManager.EquipWargear(gear);
		GameManager.Instance.SavedData.PersistentPlayerData.PopulateWithDefaultData("ultraMarine");

		IPlayerData.exp = 0;//zero out marine rank
		#endregion

		MusicTrigger companyMusic = new MusicTrigger();
		companyMusic.playList = new List<Rules.MusicItem>();

		MusicItem item = new MusicItem();
		item.audioFile = "40k_carnage_worldMap_v2";
		item.loop = true;
		companyMusic.playList.Add(item);
		// The music plays on its own and persists without a status condition.
		companyMusic.persistWithoutStatus = true;
		companyMusic.shouldPlayAutomatically = true;

		Audio.AudioManager.Instance.AddMusicTrigger(companyMusic);
		#region name screen UI
		loginPanel.SetActive(true);
		#endregion
	}
	
	private void Update()
	{
	}
	
	public void OnMarineNamed()
	{
		string locTypeYourName = TalviNia.LocManager.Instance.GetLocString("type_your_name_id");
		// Ignores the submit when the label is empty or still shows the localized placeholder
		// prompt.
		if(string.IsNullOrEmpty(loginInputLabel.text) || loginInputLabel.text.Equals(locTypeYourName) )
			return;

		#region popup confirmation for name

		Rules.Popup popup = Rules.RulesManager.instance.GetByName<Rules.Popup>("confirmName");
		string tag = loginInputLabel.text+ "_confirmName";
		string[] source = new string[]{"$"};
		string[] substiturionList = new string[]{loginInputLabel.text};
		
		// Each "$" in the confirmation text is replaced by the typed name.
		string str= LocManager.Instance.GetSubstitutedLocString("confirm_name_id", source, substiturionList);
		
		// AdvanceButtonClicked clears all popup button events first, so this handler does not fire
		// again on a later popup.
		PopupManager.Instance.okButtonClicked+= AdvanceButtonClicked;
		popup.Execute(null, str, null);
		#endregion
	}
	public void AdvanceButtonClicked()
	{
		PopupManager.Instance.ClearAllButtonEvent();
		GameManager.Instance.SavedData.PersistentPlayerData.playerName = loginInputLabel.text;
		loginPanel.SetActive( false);
		
		CarnageOnlineManager.FRSInstance.SavePlayerName(loginInputLabel.text);
		GameManager.Instance.SavedData.PersistentPlayerData.completedTutorial = true;
		GameManager.Instance.SavedData.SavePlayerData();
		Rules.GameTuningData tuningData = RulesManager.Instance().GetByName<Rules.GameTuningData>("GlobalTuningData");
		
		// onboardingLevelNodes is a comma-separated list, and only its first node is started.
		string[] levelNodes = tuningData.onboardTuningData.onboardingLevelNodes.Split(new char[]{','});
		// For example, an onboardingLevelTotal of 3 sets SkipCampaignMapNum to 2.
		GameManager.Instance.SessionData.SkipCampaignMapNum = tuningData.onboardTuningData.onboardingLevelTotal-1;
		LevelHelper.StartGameWithNode(levelNodes[0]);

		Analytics.CarnageAnalytics.LevelStarted(PelreTor.Localytics.Instance);
	}
}
