/*
 * Spends grenade, rage and health pack boosts for the level's main player. Each trigger method
 * first checks that the player exists and is alive. It then reads the boost count from three
 * places: the persistent saved reserve, the per-level inventory allowance and in-level pickups. If
 * one can be spent, it fires a named rule on the player's RulesHandle and decrements the matching
 * counters. All three share one spend test and one consumption order, and only the grenade has a
 * cooldown, kept in static fields shared by every call.
 */
using UnityEngine;


class BoostCombatHelpers
{
	//Grenade Stuff
	public static float grenadeCooldownTime = 0f;
	/// <summary>
	/// Seconds added to Time.time after each grenade; with 1, a grenade at 10.2 blocks the next
	/// until after 11.2.
	/// </summary>
	public static float grenadeCooldown = 1f;
	
	public static void TriggerGrenadeBoost()
	{
		Rules.GameplayData gameplayData = Rules.RulesManager.Instance().GetByName<Rules.GameTuningData>("GlobalTuningData", true).gameplayData;
	    // The cooldown test is a strict greater-than, so a call at exactly grenadeCooldownTime is
	    // refused.
	    if(Singleton<LevelManager>.Exists && Singleton<LevelManager>.Instance.MainPlayer != null && Time.time > grenadeCooldownTime){
	        RulesHandle rh = Singleton<LevelManager>.Instance.MainPlayer.GetComponent<RulesHandle>(); 
			CombatData cd = Singleton<LevelManager>.Instance.MainPlayer.GetComponent<CombatData>();
			
			// A blocked or jump-disabled player cannot throw, and nothing is spent in that case.
			if(rh != null && cd != null && cd.IsAlive && !rh.HasModifier(Rules.ModifierType.Block) && !rh.HasModifier(Rules.ModifierType.JumpDisable))
			{
				bool purchased = false;
				bool reset = false;
				
				int numReserve, numInventory, numPickedUp;
				// TryGetValue leaves the count at 0 when the key is missing, so an absent boost
				// reads as none.
				Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.boosts.TryGetValue("g", out numReserve);
				cd.inventoryBoostsRemaining.TryGetValue("g", out numInventory);
				cd.pickedUpBoosts.TryGetValue("g", out numPickedUp);
				
				// && binds tighter than ||, so a pickup alone is enough; otherwise reserve and
				// inventory must both be positive. Reserve 3, inventory 0, pickups 0 fails;
				// reserve 0, inventory 0, pickups 1 passes.
				if(numReserve > 0 && numInventory > 0 || numPickedUp > 0)
					purchased = true;
				
								
				if(purchased || reset)
				{		
				    // On chase levels the grenade always goes backwards, whatever way the player
				    // moves.
				    if(Singleton<LevelManager>.Exists && Singleton<LevelManager>.Instance.IsChaseLevel)
					{
						rh.TriggerRule("fireGrenadeBackwards");
					}
					else
					{
						MovementController mc = Singleton<LevelManager>.Instance.MainPlayer.GetComponent<MovementController>();
						if(mc.movingForward)
						{
							rh.TriggerRule("fireGrenade");
						}
						else
						{
							rh.TriggerRule("fireGrenadeBackwards");
						}
					}
					if(purchased) 
					{
						//if we had picked this up in game, don't penalize buying it from inventory
						if(numPickedUp > 0)
						{
							cd.pickedUpBoosts["g"]--;
						}
						else
						{
							//decrement from inventory and the overall boosts 
							if(numInventory > 0)
							{
								cd.inventoryBoostsRemaining["g"]--;
							}
							if(numReserve > 0)
							{
								Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.boosts["g"]--;
							}
						}
					}
						
					// The cooldown is set only after a grenade fires, so a refused attempt does
					// not delay the next one.
					grenadeCooldownTime = Time.time + grenadeCooldown;
				}
			}
		}
    }
	
	
	//Rage Stuff
	public static void TriggerRageBoost()
	{
		Rules.GameplayData gameplayData = Rules.RulesManager.Instance().GetByName<Rules.GameTuningData>("GlobalTuningData", true).gameplayData;
		
		if(Singleton<LevelManager>.Exists && Singleton<LevelManager>.Instance.MainPlayer != null)
		{
			RulesHandle rh = Singleton<LevelManager>.Instance.MainPlayer.GetComponent<RulesHandle>(); 
			CombatData cd = Singleton<LevelManager>.Instance.MainPlayer.GetComponent<CombatData>();
			
			// A player who already has a status tagged raging cannot stack another rage boost.
			if(rh != null && cd != null && cd.IsAlive && !rh.HasStatusWithTag("raging") && !rh.HasModifier(Rules.ModifierType.JumpDisable))
			{
				bool purchased = false;
				bool reset = false;
				
				int numReserve, numInventory, numPickedUp;
				Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.boosts.TryGetValue("r", out numReserve);
				cd.inventoryBoostsRemaining.TryGetValue("r", out numInventory);
				cd.pickedUpBoosts.TryGetValue("r", out numPickedUp);
				
				if(numReserve > 0 && numInventory > 0 || numPickedUp > 0)
					purchased = true;

				if(purchased || reset)
				{		
					// Rage has no cooldown; only the raging status check above limits repeats.
					rh.TriggerRule("rageBoost");
					
					//if we had picked this up in game, don't penalize buying it from inventory
					if(numPickedUp > 0)
					{
						cd.pickedUpBoosts["r"]--;
					}
					else
					{
						//decrement from inventory and the overall boosts 
						if(numInventory > 0)
						{
							cd.inventoryBoostsRemaining["r"]--;
						}
						if(numReserve > 0)
						{
							Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.boosts["r"]--;
						}
					}

				}
			}
		}
		
    }

	public static void TriggerHealthPackBoost()
	{
		if(Singleton<LevelManager>.Exists && Singleton<LevelManager>.Instance.MainPlayer != null)
		{
			RulesHandle rh = Singleton<LevelManager>.Instance.MainPlayer.GetComponent<RulesHandle>(); 
			CombatData cd = Singleton<LevelManager>.Instance.MainPlayer.GetComponent<CombatData>();

			// Health packs are refused at 95 percent health or more.
			if(rh != null && cd != null && cd.IsAlive && cd.CurrentHealthPercent < 95f)
			{
				bool purchased = false;
				
				int numReserve, numInventory, numPickedUp;
				Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.boosts.TryGetValue("hp", out numReserve);
				cd.inventoryBoostsRemaining.TryGetValue("hp", out numInventory);
				cd.pickedUpBoosts.TryGetValue("hp", out numPickedUp);
				
				if(numReserve > 0 && numInventory > 0 || numPickedUp > 0)
					purchased = true;

				if(purchased)
				{		
					rh.TriggerRule("healthPackBoost");
					
					if(purchased) 
					{
						//if we had picked this up in game, don't penalize buying it from inventory
						if(numPickedUp > 0)
						{
							cd.pickedUpBoosts["hp"]--;
						}
						else
						{
							//decrement from inventory and the overall boosts 
							if(numInventory > 0)
							{
								cd.inventoryBoostsRemaining["hp"]--;
							}
							if(numReserve > 0)
							{
								Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.boosts["hp"]--;
							}
						}
					}
				}
			}
		}
		
    }
	
	
	/// <summary>
	/// Counts the boosts usable this level: inventory allowance plus pickups, each 0 when its key
	/// is missing, so inventory 2 and pickups 1 give 3. The saved reserve is not counted.
	/// </summary>
	public static int GetNumInGameBoosts(CombatData cd, string boostKey)
	{
		int numInventory, numPickedUp;
		cd.inventoryBoostsRemaining.TryGetValue(boostKey, out numInventory);
		cd.pickedUpBoosts.TryGetValue(boostKey, out numPickedUp);
		
		return numInventory+numPickedUp;
	}
}
