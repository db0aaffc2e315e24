/*
 * Lets the dead player buy a respawn with premium currency. OnEnable reads the main player's
 * components and prices the respawn from global tuning data and the level's death count. A click
 * checks and applies the cost, revives the player, re-adds statuses, closes the death popup and
 * raises "spawn". Meanwhile Update tints the button background by whether the cost can be paid.
 */
using UnityEngine;
using System.Collections.Generic;

public class RespawnButton : MonoBehaviour
{
	public TalviNia.PopupUIManager popupUIManager;
	public List<GameObject> RespawnShowUIObjects;
	public UILabel respawnCostLabel;
	private int respawnCost;
	public UISprite respawnButtonBackground;
	private CombatData playerCombatData;
	private AnimationController playerAnimationController;
	private MovementController playerMC;
	private Rules.RulesMixin playerRM;
	/// <summary>
	/// Keeps the click handler from being added more than once, since it is never removed across
	/// disable and enable cycles.
	/// </summary>
	private bool initialized = false;

	void OnEnable()
	{
		playerCombatData = Singleton<LevelManager>.Instance.MainPlayer.GetComponent<CombatData>();
		playerAnimationController = Singleton<LevelManager>.Instance.MainPlayer.GetComponent<AnimationController>();
		playerMC = Singleton<LevelManager>.Instance.MainPlayer.GetComponent<MovementController>();
		playerRM = Rules.RulesManager.Instance().callbacks.GetRulesMixin( Singleton<LevelManager>.Instance.MainPlayer );
		GameplayStatTracker stat = Singleton<LevelManager>.Instance.MainPlayer.GetComponent<GameplayStatTracker>();
		Rules.GameplayData gd = Rules.RulesManager.Instance().GetByName<Rules.GameTuningData>( "GlobalTuningData" ).gameplayData;
		// The price grows linearly with deaths. With base 10 and scale 2, the first death costs 10
		// and the third costs 10 + 10*2*2 = 50. The price is recomputed on every enable, so it
		// tracks LevelDeaths.
		respawnCost = gd.respawnInGameCost + gd.respawnInGameCost *(stat.LevelDeaths-1) * gd.respawnInGameCostScalePerUse;
		if( respawnCostLabel != null )
		{
			respawnCostLabel.text = respawnCost.ToString();
		}
		if( !initialized )
		{
			UIEventListener.Get(gameObject).onClick += RespawnPlayer;
			initialized = true;
		}
	}

	/// <summary>
	/// Does nothing when CostCheck fails. After paying, the player is revived, the knock-out input
	/// is cleared, path following is set and collision is restored before statuses are re-added;
	/// "spawn" is raised last.
	/// </summary>
	public void RespawnPlayer( GameObject go )
	{
		var gameplayCost = new Rules.KeyValueData( "cost", "type" );
		GameLogicFunctions.AppendPremiumCurrencyToKeyValueData( ref gameplayCost, respawnCost );
		List<GameLogicFunctions.CostFailType> failTypes;
		if( GameLogicFunctions.CostCheck( gameplayCost, out failTypes ) )
		{
			GameLogicFunctions.ApplyCosts( gameplayCost );

			playerCombatData.Respawn();
			playerAnimationController.ForceInput<bool>( "KnockOut", false );
			playerMC.SetMovementBehaviour<MovementFollowPath>();
			playerMC.GetComponent<Collider>().enabled = true;
			Singleton<GameManager>.Instance.SessionData.levelResultsData.respawnCount++;

			// Only statuses not flagged persistDeath are re-added. They come from the object
			// definition, from each equipped item and from its dedicatedStatus, and gear statuses
			// use the item's level.
			foreach( Rules.Status status in playerCombatData.objectDescription.ObjectDefinitionReference.statusList )
			{
				if( !status.persistDeath )
				{
					playerRM.AddStatus( status, Singleton<LevelManager>.Instance.MainPlayer, Singleton<LevelManager>.Instance.MainPlayer );
				}
			}
			WargearManager mgr = playerCombatData.GetComponent<WargearManager>();
			for( int i = 0, n = mgr.equippedGear.Count; i < n; i++ )
			{
				Rules.WargearInstance gear = mgr.equippedGear[i];
				for( int j = 0, k = gear.desc.statusList.Count; j < k; j++ )
				{
					Rules.Status status = gear.desc.statusList[j];
					if( !status.persistDeath )
					{
						playerRM.AddStatus( status, Singleton<LevelManager>.Instance.MainPlayer, Singleton<LevelManager>.Instance.MainPlayer, gear.level );
					}
				}
				if( gear.desc.dedicatedStatus != null && !gear.desc.dedicatedStatus.persistDeath )
				{
					playerRM.AddStatus( gear.desc.dedicatedStatus, Singleton<LevelManager>.Instance.MainPlayer, Singleton<LevelManager>.Instance.MainPlayer, gear.level );
				}
			}
			// disable pawn from being attacked
			playerRM.OnEvent( "disable_ai", Singleton<LevelManager>.Instance.MainPlayer, Singleton<LevelManager>.Instance.MainPlayer );

			// make pawn temporarily invulnerable
			Rules.Status invulnerableStatus = Rules.RulesManager.Instance().GetByName<Rules.Status>("RespawnTemporaryInvulnerable");
			// This status is optional; if none is found by that name, the respawn goes ahead
			// without it.
			if ( invulnerableStatus != null )
			{
				playerRM.AddStatus(invulnerableStatus, Singleton<LevelManager>.Instance.MainPlayer, Singleton<LevelManager>.Instance.MainPlayer );
			}

			// Hide the popup
			popupUIManager.ClosePopupDialog( "You Are Dead Menu" );
			// Reveal the UI Options
			for( int i = 0; i < RespawnShowUIObjects.Count; i++ )
			{
				RespawnShowUIObjects[i].SetActive( true );
			}
			// Mission Start, Respawn
			playerCombatData.rulesMixin.OnEvent("spawn", playerCombatData.gameObject, playerCombatData.gameObject);
		}
	}
	/// <summary>
	/// Rebuilds the premium cost every frame from respawnCost. The background turns red when
	/// CostCheck passes and white when it fails.
	/// </summary>
	void Update()
	{
		if( respawnButtonBackground != null )
		{
			var gameplayCost = new Rules.KeyValueData( "cost", "type" );
			GameLogicFunctions.AppendPremiumCurrencyToKeyValueData( ref gameplayCost, respawnCost );
			List<GameLogicFunctions.CostFailType> failTypes;
			if( GameLogicFunctions.CostCheck( gameplayCost, out failTypes ) )
			{
				respawnButtonBackground.color = Color.red;
			}
			else
			{
				respawnButtonBackground.color = Color.white;
			}
		}
	}
}
