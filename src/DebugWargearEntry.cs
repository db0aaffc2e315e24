/// <summary>
/// One piece of debug starting gear: the wargear name and its level before the +6 offset new
/// characters get.
/// </summary>
[System.Serializable]
public class DebugWargearEntry
{
	public string type = string.Empty;
	public int level = 0;
}
