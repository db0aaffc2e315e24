using UnityEngine;
using TalviNia;

public class LogoutFacebookHelper : MonoBehaviour 
{
	public PopupUIManager m_popupManager;

	/// <summary>
	/// Logs out of Facebook, then re-initialises the online manager and re-scans social networks
	/// before closing. Both paths also deactivate the popup.
	/// </summary>
	private void LogoutConfirmed()
	{
		Singleton<OnlineManager>.Instance.Logout("f");
		Singleton<OnlineManager>.Instance.Initialize();
		Singleton<OnlineManager>.Instance.AnalyzeSocialNetworks();
		m_popupManager.ClosePopupDialog("logout_facebook");
		m_popupManager.GetPopupByName("logout_facebook").SetActive(false);
	}
	
	private void LogoutAborted()
	{
		m_popupManager.ClosePopupDialog("logout_facebook");
		m_popupManager.GetPopupByName("logout_facebook").SetActive(false);

	}

}
