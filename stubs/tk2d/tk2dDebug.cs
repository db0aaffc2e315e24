// Stand-in for 2D Toolkit's tk2dDebug (logging helper): hands on to Unity's Debug.
public static class tk2dDebug
{
	public static void LogError(string message)
	{
		UnityEngine.Debug.LogError(message);
	}
}
