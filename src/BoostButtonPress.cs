/*
 * Maps a clicked UI button to one in-game boost: Start subscribes to this object's click event,
 * and each click calls the BoostCombatHelpers trigger matching the configured BoostButtonType.
 */
using UnityEngine;
using Rules;

public class BoostButtonPress : MonoBehaviour
{
	public enum BoostType
	{
		Rage,
		Grenade,
		HealthPack
	}
	
	public BoostType BoostButtonType;

	// Use this for initialization
	void Start()
	{
		UIEventListener.Get(gameObject).onClick += ButtonClick;
	}

	// Called from a button being pressed
	void ButtonClick(GameObject go)
	{
		switch (BoostButtonType)
		{
			case BoostType.Rage	:
				BoostCombatHelpers.TriggerRageBoost();
				break;
		case BoostType.Grenade:
				BoostCombatHelpers.TriggerGrenadeBoost();
				break;
		case BoostType.HealthPack:
				BoostCombatHelpers.TriggerHealthPackBoost();
				break;
		}
	}
}
