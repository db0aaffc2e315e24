using UnityEngine;

/// <summary>
/// Designed to trigger the language manager when the specific game object is clicked and the Trigger component
/// is activated.  Change the language definition on this component in the inspector window.
/// </summary>
public class LanguageSelectClick : MonoBehaviour 
{
	public string Language = string.Empty; //language in format "en", "de", etc
	
	public void OnLanguageClick()
	{
		// The code is passed on unchecked; an empty value reaches the language manager as is.
		LanguageSwitcherManager.Instance.OnSelectLanguage(Language);	
	}
}
