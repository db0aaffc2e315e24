/*
 * Writes the player's saved soft currency into a label every frame, reading the player data cached
 * at Start.
 */
using UnityEngine;


public class PlayerHUDCurrency : MonoBehaviour {
	
	public UILabel softCurrencyValue;
	
	private PlayerData m_playerData;
	
	void Start()
	{
		m_playerData = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData;
	}

	
	void Update()
	{
		if (softCurrencyValue != null)
		{
			softCurrencyValue.text = m_playerData.loot.ToString();
		}	
	}
}
