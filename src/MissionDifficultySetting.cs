/*
 * Fills a difficulty dropdown with the multipliers unlocked through star rewards and keeps the
 * chosen label and its multiplier in session data. OnEnable builds the list and resyncs the
 * multiplier from the stored label; OnSelectionChange stores a new choice and refreshes the
 * mission details.
 */
using UnityEngine;
using System.Collections.Generic;
public class MissionDifficultySetting : MonoBehaviour
{
	public GameObject[] thingsToTurnOff = new GameObject[0];
	public UIPopupList popupList;
	public UILabel currentDifficultyLabel;
	public MissionDetailsModule missionDetailsModule;

	public GameObject unlockDescriptionButton;

	bool wasUnlockPopupActiveLastFrame = false;
	
	/// <summary>
	/// Maps each dropdown label to its multiplier, for example "400%" to 4.
	/// </summary>
	public static Dictionary<string, float> difficultyLookup = new Dictionary<string, float>()
	{
		{"100%", 1},
		{"150%", 1.5f},
		{"200%", 2},
		{"400%", 4},
		{"800%", 8},
		{"1600%", 16},
	};

	//put these in order, as the dictionary steals the actual ordering, and the scope here is too limited for me to iterate over it.
	static List<string> populateInOrder = new List<string>(){"100%", "150%", "200%", "400%", "800%", "1600%"};
	public void OnEnable ()
	{
		if(RulesSystemCallbacks.HasReceivedStarReward("missionDifficultyUnlock"))
		{
            unlockDescriptionButton.SetActive(false);

            int countToPopulate = 2;
			if(RulesSystemCallbacks.HasReceivedStarReward("missionDifficultyUnlock3"))
			{
				countToPopulate = populateInOrder.Count;
			}else if(RulesSystemCallbacks.HasReceivedStarReward("missionDifficultyUnlock2"))
			{
				countToPopulate = 4;
			}

			popupList.items.Clear();
			// The loop uses <=, so a count of 2 adds three entries (100% to 200%), 4 adds five,
			// and the full count adds all six because the bounds check stops at the last index.
			for(int i = 0, j = countToPopulate; i <= j; ++i)
			{
				if(i < populateInOrder.Count)
				{
					popupList.items.Add(populateInOrder[i]);
				}
			}
			
			float unlockAmount;
			
			// A stored label missing from the lookup falls back to a multiplier of 1.
			if(!difficultyLookup.TryGetValue(Singleton<GameManager>.Instance.SessionData.missionDifficultySetting, out unlockAmount))
			{
				unlockAmount = 1.0f; //default, if we somehow end up with some bad data.
			}
			

			Singleton<GameManager>.Instance.SessionData.missionDifficultyMultiplier = unlockAmount;

			popupList.selection = Singleton<GameManager>.Instance.SessionData.missionDifficultySetting;
	

			for(int i = 0, j = thingsToTurnOff.Length; i < j; ++i)
			{
                if (thingsToTurnOff[i] != null)
				    thingsToTurnOff[i].SetActive(false);
			}
		}else{
            // Without the base unlock the selector hides itself and shows the unlock description
            // instead.
            this.gameObject.SetActive(false);

            unlockDescriptionButton.SetActive(true);
        }
	}

	public void OnSelectionChange()
	{
		Singleton<GameManager>.Instance.SessionData.missionDifficultySetting = UIPopupList.current.value;
		// Every list entry comes from populateInOrder, and each of those is a key here, so the
		// lookup finds a value.
		Singleton<GameManager>.Instance.SessionData.missionDifficultyMultiplier = difficultyLookup[UIPopupList.current.value];

		currentDifficultyLabel.text = UIPopupList.current.value;

		missionDetailsModule.UpdateCurrentChallenge();
	}
}
