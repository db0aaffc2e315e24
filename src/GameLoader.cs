using UnityEngine;
using TalviNia;

/// <summary>
/// The game loader scene's driver. Start hands LoadingScreen the jobs (read the rules, create the
/// managers, initialize them); when they are done the saves are loaded and the online login
/// started, and Ready turns true for GameLoaderScreen.
/// </summary>
public class GameLoader : MonoBehaviour
{
	public const string RULES_PATH = "Rules/rules";

	/// <summary>
	/// Copied into GameManager.m_debug in the editor only.
	/// </summary>
	public DebugSettings m_debugSettings = new DebugSettings();
	public float m_rulesShare = 0.5f;
	public float m_createShare = 0.3f;
	public bool m_soundAlterPoolEnabled = true;
	public int m_prebufferedAlterPoolCount = 2;

	private static bool s_ready = false;

	public static bool Ready
	{
		get { return s_ready; }
	}

	void Start()
	{
		s_ready = false;
		AsyncLoadingJob[] jobs = new AsyncLoadingJob[]
		{
			new AsyncLoadingJob(AsyncLoadingJobType.XMLReader, RULES_PATH, m_rulesShare),
			new AsyncLoadingJob(AsyncLoadingJobType.Create, m_createShare),
			new AsyncLoadingJob(AsyncLoadingJobType.Initialize, 1.0f - m_rulesShare - m_createShare)
		};
		FindObjectOfType<LoadingScreen>().StartLoading(jobs, LoadingDone, this);
	}

	private void LoadingDone()
	{
		PelreTor.Analytics.Create();
		PelreTor.Analytics.Instance.StartEngines();

		GameManager.Instance.SavedData.Initialize();
		// Saving the player needs the inventory player; a fresh save has already made it.
		if (GameManager.Instance.SessionData.InventoryPlayerObject == null)
		{
			GameManager.Instance.SessionData.Initialize();
		}
		OnboardingManager.Instance.Initialize();

		// Version check, then the analysis of the social networks, which logs in.
		OnlineManager.Instance.Initialize();
		OnlineManager.Instance.AnalyzeSocialNetworks();

		// Cancelling the notifications saves the player, which needs the user Initialize made.
		Singleton<NotificationManager>.Create();
		GameManager.Instance.SessionData.InitializeGameSideNotifications();

		s_ready = true;
	}
}
