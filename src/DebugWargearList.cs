using System.Collections.Generic;

/// <summary>
/// Gear that new characters start with instead of their loot-on-creation, when useDebugWargear is set.
/// </summary>
[System.Serializable]
public class DebugWargearList
{
	public bool useDebugWargear = false;
	public List<DebugWargearEntry> listOfGear = new List<DebugWargearEntry>();
}
