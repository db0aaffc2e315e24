/*
 * Looks up and reveals medal elements named MEDAL_0 to MEDAL_2.
 */
using UnityEngine;

public class MedalContainerModule : ModuleContext
{
	//passing index 0,1,2
	public GameObject GetMedal(int index)
	{
		// Indices above 2 return before any lookup.
		if(index > 2)
			return null;

		return GetElement("MEDAL_" + index, true);
	}

	//passing index 0,1,2
	public void SetMedalCompleted(int index)
	{
		if(index > 2)
			return;

		UISprite medal = GetSprite("MEDAL_" + index);
		if(medal != null)
		{
			medal.gameObject.SetActive(true);
		}
	}

}
