/*
 * Records a player's inputs, jump preparations and checkpoints as level events on the
 * LevelEventTracker. Each event carries a progress distance and a metadata dictionary of speed,
 * time score and spline percentage. Start must run before any of these calls, because it caches
 * the sibling components. The stat tracker is always taken from the main player, so every player's
 * events carry the main player's time score. RestoreGameplay re-enables movement and then fires
 * the restore_progress rules event.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameplayLogicHandler : MonoBehaviour
{
	private MovementController m_movementController;
	private LevelEventTracker m_levelEventTracker;
	private SpeedModel m_speedModel;
	private PlayerHUD m_playerHUD;
	private RulesHandle m_rulesHandle;
	private GameplayStatTracker m_gameplayStatTracker;
	private MovementController m_ghostMovementController;
	private GearTracker m_gearTracker;


	public int PerfectRunBoosts = 0;
	private bool m_perfectTurnActive = false;

	public void Awake()
	{
	}
	
	public void Start()
	{
		m_movementController = gameObject.GetComponent<MovementController>();
		m_levelEventTracker = gameObject.GetComponent<LevelEventTracker>();
		m_speedModel = gameObject.GetComponent<SpeedModel>();
		m_playerHUD = null;
		m_ghostMovementController = null;
		// HUD and ghost lookups happen only for the main player; other players keep both null,
		// which makes DisplayPopup do nothing for them.
		if( Singleton<LevelManager>.Instance.MainPlayer == gameObject )
		{
			m_playerHUD = FindObjectOfType(typeof(PlayerHUD)) as PlayerHUD;
			foreach (GameObject go in Singleton<LevelManager>.Instance.Players)
			{
				if (go != gameObject)
				{
					// The ghost is the first entry in Players that is not this object.
					m_ghostMovementController = go.GetComponent<MovementController>();
					break;
				}
			}
		}
		
		m_rulesHandle = gameObject.GetComponent<RulesHandle>();
		// Taken from the main player rather than this object, so events recorded by any player
		// read the main player's time score.
		m_gameplayStatTracker = Singleton<LevelManager>.Instance.MainPlayer.GetComponent<GameplayStatTracker>();
		m_gearTracker = gameObject.GetComponent<GearTracker>();
	}
	
	/// <summary>
	/// Runs the popup and then the hint, skipping either one when null; nothing runs at all when no
	/// HUD was found.
	/// </summary>
	private void DisplayPopup(Rules.Popup popup, Rules.Popup hint = null)
	{
		if(m_playerHUD != null)
		{
			if (popup != null)
			{
				popup.Execute(null, null);
			}
			if (hint != null)
			{
				hint.Execute(null, null);
			}
		}
	}

	private EventNode FetchEventNode(GameObject jumpObj)
	{
		EventNode eventNode = jumpObj.GetComponent<EventNode>();
		if (eventNode == null)
		{
			return null;
		}
		return eventNode;
	}
	
	private void AddInputLevelEvent(string eventName)
	{
		// Appending Time.frameCount keeps IDs apart across frames, e.g. OTFA on frame 1200 gives
		// iOTFA_1200; two calls with the same name in one frame produce the same ID.
		string id = "i" + eventName + "_" + Time.frameCount;
		float progress = (float)m_movementController.TotalDistanceTravelled;
		Dictionary<string, object> metaData = new Dictionary<string, object>();
		metaData.Add("IE", eventName);
		metaData.Add("SMCS", m_speedModel.GetCurrentSpeed());
		metaData.Add("CT", m_gameplayStatTracker.GetTimeScore());
		// Distance covered since the current scene node began, converted to a percentage along its
		// spline; e.g. travelled 150 with a node distance of 100 gives an offset of 50.
		float distoffset = m_movementController.TotalDistanceTravelled - (float)m_movementController.m_sceneNode.DistanceValue;
		metaData.Add("CSP", m_movementController.SplinePath.GetPercentage(distoffset));
		m_levelEventTracker.AddLevelEvent(id, progress, metaData);
	}
	
	private void AddGameLevelEvent(string ID, float progress, Dictionary<string, object> metaData)
	{
		m_levelEventTracker.AddLevelEvent(ID, progress, metaData);
	}
	
	
	public void HandlePrepForJump(GameObject jumpObj)
	{
		EventNode eventNode = FetchEventNode(jumpObj);
		float nodeProgress = Singleton<LevelManager>.Instance.GetDistOfEventNode(eventNode);
		float currentProgress = m_movementController.TotalDistanceTravelled;
		// Distance still to go before the event node; it is positive while the node lies ahead.
		float jumpPreperationDist = nodeProgress - currentProgress;

		AddInputLevelEvent("OTFA");
		Dictionary<string, object> metaData = new Dictionary<string, object>();
		metaData.Add("JPE", jumpPreperationDist);
		// This game event is keyed by the node's ID and placed at the node's own distance, while
		// the input event above is placed at the player's current distance.
		AddGameLevelEvent(eventNode.m_ID.ToString(), nodeProgress, metaData);
	}
	
	public void RecordCheckpoint()
	{
		// The ID embeds the current distance, so checkpoints recorded at different distances get
		// different IDs.
		string id = "checkpoint_" + m_movementController.TotalDistanceTravelled;
		float progress = m_movementController.TotalDistanceTravelled;
		Dictionary<string, object> metaData = new Dictionary<string, object>();

		float distoffset = m_movementController.TotalDistanceTravelled - (float)m_movementController.m_sceneNode.DistanceValue;
		metaData.Add("CKSP", m_movementController.SplinePath.GetPercentage(distoffset));
		metaData.Add("CKT", m_gameplayStatTracker.GetTimeScore());
		metaData.Add("CS", m_movementController.SpeedModel.GetCurrentSpeed());

		AddGameLevelEvent(id, progress, metaData);
	}
	
	public void RestoreGameplay()
	{
		m_movementController.EnableMovementController();
		// This object is passed as both the source and the target of the event.
		SceneController.Instance.RulesHandle.FireEvent("restore_progress", this.gameObject, this.gameObject);
		
	}
}
