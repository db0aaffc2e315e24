/*
 * Works as a switch between alternative visuals: it shows the entries whose ID matches the
 * requested one and hides all the others.
 */
using System;
using UnityEngine;

public class SpriteController : MonoBehaviour {
	[Serializable]
	public class SpriteEntry
	{
		public string spriteID;
		public GameObject spriteObject;
	}

	public SpriteEntry[] spriteEntries = new SpriteEntry[0];
	
	public void SetSprite(string spriteID)
	{
		foreach(SpriteEntry entry in spriteEntries)
		{
			// The comparison is ordinal and case-sensitive, and an ID that matches no entry hides
			// every entry.
			if (entry.spriteID.Equals(spriteID, StringComparison.Ordinal))
			{
				entry.spriteObject.SetActive(true);
			}
			else
			{
				entry.spriteObject.SetActive(false);
			}
		}
	}
	
	public void HideAllSprites()
	{
		foreach(SpriteEntry entry in spriteEntries)
		{
			entry.spriteObject.SetActive(false);
		}
	}
}
