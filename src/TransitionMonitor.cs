using UnityEngine;

/// <summary>
/// Sits on the persistent transition wipe. StartExit covers the old scene (when transitions are
/// enabled) and shows the loading details when asked; StartEnter uncovers the new scene, either
/// as soon as it loads or, after UseManualStartEnterTrigger, when the scene calls it itself.
/// </summary>
public class TransitionMonitor : MonoBehaviour
{
	public GameObject m_wipe;
	public GameObject m_loadingScreen;
	public GameObject m_noConnectionWarningMessage;
	public GameObject m_lowMemoryWarningMessage;

	public bool TransitionsEnabled = false;
	public bool shouldShowLoadingScreen = false;
	/// <summary>
	/// Set by the transition screen once every bundle for the next scene is downloaded.
	/// </summary>
	public bool clearOfBundleDownloadingPhase = false;

	private bool m_manualStartEnter = false;

	public void StartExit(bool playIntro)
	{
		clearOfBundleDownloadingPhase = false;
		m_wipe.SetActive(TransitionsEnabled && playIntro);
		m_loadingScreen.SetActive(shouldShowLoadingScreen);
	}

	public void OnSceneLoaded()
	{
		if (!m_manualStartEnter)
		{
			StartEnter();
		}
	}

	public void StartEnter()
	{
		m_wipe.SetActive(false);
		m_loadingScreen.SetActive(false);
		shouldShowLoadingScreen = false;
	}

	public void UseManualStartEnterTrigger()
	{
		m_manualStartEnter = true;
	}

	public void RestoreAutomaticWipeTriggers()
	{
		m_manualStartEnter = false;
	}

	/// <summary>
	/// The transition screen waits while the no-connection warning shows; it goes away once the
	/// connection is back.
	/// </summary>
	void Update()
	{
		if (m_noConnectionWarningMessage.activeSelf && LandingScreenContext.IsConnectedToInternet())
		{
			m_noConnectionWarningMessage.SetActive(false);
		}
	}

	/// <summary>
	/// The low-memory warning's OK button.
	/// </summary>
	public void OnDismissLowMemoryWarning()
	{
		m_lowMemoryWarningMessage.SetActive(false);
	}
}
