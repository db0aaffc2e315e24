/// <summary>
/// The game loader's debug switches. GameManager starts with these defaults (sound and music on,
/// everything else off); in the editor LoadingScreen replaces them with the loader's own settings.
/// </summary>
[System.Serializable]
public class DebugSettings
{
	public bool debugSkipSplashScreens = false;
	public bool skipTutorial = false;
	public bool debugLoopLevel = false;
	public bool debugRulesLogging = false;
	public bool debugPlaySFX = true;
	public bool debugPlayMusic = true;
	public bool debugDrawSplines = false;
	/// <summary>
	/// Name of the character whose animation events are traced; null traces none.
	/// </summary>
	public string debugEventsOfCharacter = null;
	/// <summary>
	/// Levels added on top of the normal starting level 6 of a new character; 0 leaves it at 6.
	/// </summary>
	public int newCharactersLevel = 0;
	public DebugWargearList newCharactersGear = new DebugWargearList();
	public bool debugStoreOverrideContent = false;
	public string debugStoreLootTable = string.Empty;
}
