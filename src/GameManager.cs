using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TalviNia;

/// <summary>
/// Owns the session and saved data and moves the game between scenes. A transition leaves the
/// current scene for the transition screen, which fetches what the next scene needs and then calls
/// SignalBeginLevelLoad and TransitionNextScene; OnPostTransitionScene fires once the next scene
/// is up.
/// </summary>
public class GameManager : Singleton<GameManager>
{
	public const string TRANSITION_SCENE = "transition_screen";
	public const string TRANSITION_WIPE_PREFAB = "Prefabs/TransitionWipe";

	public delegate void TransitionSceneEventHandler();
	public delegate void ClearSavedDataEventHandler();

	public event TransitionSceneEventHandler OnPreTransitionScene;
	public event TransitionSceneEventHandler OnTransitionScene;
	public event TransitionSceneEventHandler OnPostTransitionScene;
	public event ClearSavedDataEventHandler ClearSavedData;

	public DebugSettings m_debug = new DebugSettings();

	/// <summary>
	/// The scene that was showing when the last transition started.
	/// </summary>
	public string lastSceneName = string.Empty;

	private SessionData m_sessionData;
	private SavedData m_savedData;
	private GameObject m_transitionWipe;
	private string m_nextSceneName = string.Empty;
	private string m_previousSceneName = string.Empty;
	private bool m_waitingForNextScene = false;
	private Coroutine m_gameSpeedEvent;
	private Dictionary<string, object> m_interfaces = new Dictionary<string, object>();

	public SessionData SessionData { get { return m_sessionData; } }
	public SavedData SavedData { get { return m_savedData; } }
	public GameObject TransitionWipe { get { return m_transitionWipe; } }
	public DebugSettings Debug { get { return m_debug; } }

	public float GameSpeed
	{
		get { return Time.timeScale; }
		set { Time.timeScale = value; }
	}

	public override void Awake()
	{
		base.Awake();
		m_sessionData = new SessionData();
		m_savedData = new SavedData();

		m_transitionWipe = (GameObject)Instantiate(Resources.Load(TRANSITION_WIPE_PREFAB));
		m_transitionWipe.name = "TransitionWipe";
		DontDestroyOnLoad(m_transitionWipe);
	}

	void Update()
	{
		// The scene asked for in TransitionNextScene has replaced the transition screen.
		if (m_waitingForNextScene && Application.loadedLevelName == m_nextSceneName)
		{
			m_waitingForNextScene = false;
			m_transitionWipe.GetComponent<TransitionMonitor>().OnSceneLoaded();
			if (OnPostTransitionScene != null)
			{
				OnPostTransitionScene();
			}
		}
	}

	public void TransitionScene(string sceneName)
	{
		TransitionScene(sceneName, true);
	}

	/// <summary>
	/// play_intro lets the wipe cover the old scene while transitions are enabled.
	/// </summary>
	public void TransitionScene(string sceneName, bool play_intro)
	{
		if (OnPreTransitionScene != null)
		{
			OnPreTransitionScene();
		}

		lastSceneName = Application.loadedLevelName;
		if (lastSceneName != TRANSITION_SCENE)
		{
			m_previousSceneName = lastSceneName;
		}
		m_nextSceneName = sceneName;
		m_waitingForNextScene = false;

		m_transitionWipe.GetComponent<TransitionMonitor>().StartExit(play_intro);
		Application.LoadLevel(TRANSITION_SCENE);
	}

	public void TransitionToPreviousScene()
	{
		TransitionToPreviousScene(true);
	}

	public void TransitionToPreviousScene(bool play_intro)
	{
		TransitionScene(m_previousSceneName, play_intro);
	}

	public string GetNextSceneName()
	{
		return m_nextSceneName;
	}

	/// <summary>
	/// Called by the transition screen once its downloads are done, just before the next scene loads.
	/// </summary>
	public void SignalBeginLevelLoad()
	{
		if (OnTransitionScene != null)
		{
			OnTransitionScene();
		}
	}

	public void TransitionNextScene()
	{
		m_sessionData.currentSceneName = m_nextSceneName;
		m_waitingForNextScene = true;
		Application.LoadLevel(m_nextSceneName);
	}

	/// <summary>
	/// Writes the player, campaign and transaction data, then flushes the persistence cache.
	/// </summary>
	public void Save()
	{
		m_savedData.SavePlayerData();
		m_savedData.SaveCampaignData();
		m_savedData.StoredTransactionData.AttemptSave();
		PersistenceManager.Instance.SaveCachedData();
	}

	/// <summary>
	/// Sets the game speed for duration real-time seconds, then goes to postSpeed, or back to the
	/// speed before the event when postSpeed is negative. A new event replaces a running one.
	/// </summary>
	public void ExecuteGameSpeedEvent(float speed, float duration, float postSpeed)
	{
		if (m_gameSpeedEvent != null)
		{
			StopCoroutine(m_gameSpeedEvent);
		}
		m_gameSpeedEvent = StartCoroutine(GameSpeedEvent(speed, duration, postSpeed));
	}

	private IEnumerator GameSpeedEvent(float speed, float duration, float postSpeed)
	{
		float restoreSpeed = postSpeed < 0f ? GameSpeed : postSpeed;
		GameSpeed = speed;
		float endTime = Time.realtimeSinceStartup + duration;
		while (Time.realtimeSinceStartup < endTime)
		{
			yield return null;
		}
		GameSpeed = restoreSpeed;
		m_gameSpeedEvent = null;
	}

	/// <summary>
	/// Makes a service reachable by its interface name, e.g. typeof(ISparkleManager).Name.
	/// </summary>
	public void RegisterInterface(string interfaceName, object implementation)
	{
		m_interfaces[interfaceName] = implementation;
	}

	public T GetInterface<T>() where T : class
	{
		object implementation;
		m_interfaces.TryGetValue(typeof(T).Name, out implementation);
		return implementation as T;
	}
}
