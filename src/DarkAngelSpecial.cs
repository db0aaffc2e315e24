using UnityEngine;

public class DarkAngelSpecial : MonoBehaviour {
		
		void Start()
		{
				// Hides this object for players who already own the spaceWolf character or have
				// not finished the tutorial.
				if(Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.characterDataDict.ContainsKey("spaceWolf") || !Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.completedTutorial)
				{//if they have space wolf or they haven't even gotten far enough in the game, remove the button
						gameObject.SetActive(false);
				}
		}
}
