using UnityEngine;

namespace Utilities
{
	/// <summary>
	/// Starts mission levels from the session's current selection.
	/// </summary>
	public static class LevelHelper
	{
		public const string LEVEL_SCENE = "1. prototype_level";

		/// <summary>
		/// Plays the session's current mission with the player's current character as host; the
		/// wipe stays up until the level has set itself up.
		/// </summary>
		public static void StartMission()
		{
			GameManager gameManager = GameManager.Instance;
			string characterName = gameManager.SavedData.PersistentPlayerData.currentCharacterName ?? "ultraMarine";
			gameManager.SessionData.ClearCharacterData();
			gameManager.SessionData.SetCharacterData("host", characterName);
			gameManager.SessionData.levelResultsData.Clear();

			TransitionMonitor monitor = gameManager.TransitionWipe.GetComponent<TransitionMonitor>();
			monitor.TransitionsEnabled = true;
			monitor.UseManualStartEnterTrigger();
			gameManager.TransitionScene(LEVEL_SCENE, false);
		}

		/// <summary>
		/// Makes the named campaign node and its first mission current, then starts it.
		/// </summary>
		public static void StartGameWithNode(string nodeName)
		{
			Rules.Node node = Rules.RulesManager.Instance().GetByName<Rules.Node>(nodeName, true);
			SessionData sessionData = GameManager.Instance.SessionData;
			sessionData.currentNode = node;
			sessionData.currentNodeID = node.id;
			sessionData.currentMission = node.missionList[0];
			sessionData.sceneDefinitionName = sessionData.currentMission.content;
			StartMission();
		}
	}
}
