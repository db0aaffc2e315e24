/// <summary>
/// Ids of the strings the code asks for by name.
/// </summary>
public static class LocID
{
	public const string levelFormat = "levelFormat";
}
