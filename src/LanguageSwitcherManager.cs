using UnityEngine;
using TalviNia;

/// <summary>
/// Switches the game's language: the choice is kept in PlayerPrefs, the strings are reloaded and
/// the current scene is entered again so its labels show the new language.
/// </summary>
public class LanguageSwitcherManager
{
	private static LanguageSwitcherManager s_instance;

	public static LanguageSwitcherManager Instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = new LanguageSwitcherManager();
			}
			return s_instance;
		}
	}

	public void OnSelectLanguage(string language)
	{
		PlayerPrefs.SetString(LocManager.LANGUAGE_PREF, language);
		PlayerPrefs.Save();
		LocManager.Instance.LoadLanguage(language);
		GameManager.Instance.TransitionScene(Application.loadedLevelName, false);
	}
}
