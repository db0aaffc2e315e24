using UnityEngine;

/// <summary>
/// The colours of item names and icon frames for each rarity, indexed from 0 (rarity 1).
/// </summary>
public class RarityFrameColors : MonoBehaviour
{
	[System.Serializable]
	public class ColorEntry
	{
		public Color color = Color.white;
	}

	public ColorEntry[] nameColorEntries = new ColorEntry[0];
	public ColorEntry[] frameColorEntries = new ColorEntry[0];
}
