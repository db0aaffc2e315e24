/*
 * Runs the transition scene, which matches the loaded asset bundles to the next scene and then
 * loads it. Start either schedules a delayed run when the previous scene is "0. gameloader", or
 * starts the UnloadAssets coroutine. When the low-memory counter has reached annoyanceFrequency,
 * Update shows the low-memory warning first and starts the coroutine once the warning is hidden.
 * UnloadAssets swaps level, prefab and character bundles, unloads unused resources, and flushes
 * queued reports. It then calls Transition, which saves cached data and loads the next scene.
 * Static fields keep queued reports and a currency request across instances, so other screens can
 * set them beforehand.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rules;
using GARLETOR;
using PelreTor;
using TalviNia;

/// <summary>
/// Context for Transition Screen scene
/// When the transition screen is loaded, it should:
///   1. Unload any asset bundles unneeded for the impending scene load
///   2. Queue up the necessary asset bundles required for the impending scene load
///   3. Download the queued up asset bundles
///   4. Call GameManager::TransitionNextScene 
/// </summary>
public class TransitionScreenContext : ScreenContext
{
	public const int annoyanceFrequency = 5;
	
	/// <summary>
	/// Starts one below the threshold, so the first low-memory signal raises it from 4 to 5 and
	/// shows the warning. After the warning is hidden, Update resets it to 0, so the next warning
	/// needs five more signals.
	/// </summary>
	private static int lowMemoryActivatedCounter = annoyanceFrequency-1;
	
	/// <summary>
	/// Set by GiveLevelCurrencyNextScene and consumed once by the next LateUpdate of any instance.
	/// </summary>
	private static bool shouldGiveLevelCurrency = false;
	
	// When we want to send these ASAP, so we don't lose the data possibly
	private static NetworkReportData networkReportData = new NetworkReportData();
	
	/// <summary>
	/// Makes Update activate the warning exactly once, then wait until the warning is no longer
	/// active.
	/// </summary>
	bool showLowMemoryWarning = false;
	
	/// <summary>
	/// Used only on arrival from the game loader: UnloadAssets is deferred until more than minDelay
	/// seconds of UTC time have passed since Start.
	/// </summary>
	bool waitDelayTime = false;              // using to task view transtion
	System.DateTime showingTransitionScreen; // using to task view transtion
	
	float minDelay = 3.0f;                   // using to task view transtion
	
	/// <summary>
	/// Holds a single pending report, so a second QueueNetworkReports call before Update overwrites
	/// the first.
	/// </summary>
	private class NetworkReportData
	{
		public bool sendNetworkReport = false;
		public int levelId;
		public int levelScore;
		public int skullsAwarded;
		public SessionData.LevelResultsData lrd;
		
		public void Update()
		{
			if (sendNetworkReport)
			{
				// The as cast gives null unless OnlineManager.Instance is a CarnageOnlineManager,
				// and the next line relies on it not being null.
				var online = OnlineManager.Instance as CarnageOnlineManager;
				
				online.ReportScore(levelId, levelScore, skullsAwarded);
				FireteamManager.Instance.UpdateFireteamChallengeStats(lrd);
				CompanyChallengeManager.Instance.UpdateChallengeStats(lrd);
                lrd = null;
				
				// Clearing the flag makes each queued report go out once.
				sendNetworkReport = false;
			}
		}
	}

	/// <summary>
	/// Loading/logo screen context start.
	/// This start is handling for transition
	/// </summary>
	public override void Start()
	{
		// On arrival from the loader, memory handling is skipped. After the delay, UnloadAssets
		// skips all bundle work and goes straight to Transition.
		if(GameManager.Instance != null && GameManager.Instance.lastSceneName.Equals("0. gameloader"))
		{
			waitDelayTime = true;
			showingTransitionScreen = DateTime.UtcNow;
		}
		else
		{
            if (MemoryManager.Instance.isLowMemoryWarningMessage)
            {
                MemoryManager.Instance.isLowMemoryWarningMessage = false;
                lowMemoryActivatedCounter += 1;
                showLowMemoryWarning = true;
            }

		    // At the threshold the coroutine is not started here; Update starts it once the
		    // warning has been shown and hidden.
		    if(lowMemoryActivatedCounter < annoyanceFrequency)
		    {
		        StartCoroutine(UnloadAssets());
		    }
		}
	}
	
	private static void  HandleConnectionStatus()
	{
		// Only ever activates the no-connection message; UnloadAssets later waits until that
		// message is inactive.
		if(!LandingScreenContext.IsConnectedToInternet() && !GameManager.Instance.TransitionWipe.GetComponent<TransitionMonitor>().m_noConnectionWarningMessage.activeSelf)
		{
			GameManager.Instance.TransitionWipe.GetComponent<TransitionMonitor>().m_noConnectionWarningMessage.SetActive(true);	
		}
	}
	
	public static IEnumerator UnloadAssets()
	{
		if (!GameManager.Instance.lastSceneName.Equals("0. gameloader"))
		{
			// Playing on offline, the landing screen never started the initial downloads: the version
			// list the bundle lookups below need comes with them.
			CarnageAssetBundleManager.Instance.DownloadInitialBundles();
			// Polled once per frame while checking connectivity, because the bundle lookups below
			// need the initial downloads to be complete.
			while (!CarnageAssetBundleManager.Instance.DownloadsComplete)
			{
				HandleConnectionStatus();
				yield return new WaitForEndOfFrame();
			}

			// get level data
            List<string> prefabLoadList = new List<string>();
			if (!string.IsNullOrEmpty(GameManager.Instance.SessionData.sceneDefinitionName))
			{
				Scene sceneDef = RulesManager.Instance().GetByName<Scene>(GameManager.Instance.SessionData.sceneDefinitionName);
				if (sceneDef != null)
				{
					List<string> levelPrefabAssets = sceneDef.GetStringListOfAllAssets();
                    // Each asset path yields two names. The prefab name is saved in prefabLoadList
                    // for the prefab pass, and the entry is replaced in place by its scene name,
                    // so afterwards the list holds level bundle names.
                    for(int i = 0; i < levelPrefabAssets.Count; i ++)
                    {
                        prefabLoadList.Add(CarnageAssetBundleManager.Instance.GetPrefabNameFromAssetPath(levelPrefabAssets[i]));
                        levelPrefabAssets[i] = CarnageAssetBundleManager.Instance.GetSceneNameFromAssetPath(levelPrefabAssets[i]);
                    }
					// Level bundles are unloaded against the new list before any new level bundle
					// is queued.
					CarnageAssetBundleManager.Instance.UnloadUneededAssets(levelPrefabAssets, BundleInfo.Type.LEVEL);
					// load correct level bundle(s)
					for (int i = 0, len = levelPrefabAssets.Count; i < len; i++)
					{
						string scene = levelPrefabAssets[i];
						// Only level bundles that are not already held get queued.
						if (!CarnageAssetBundleManager.Instance.HasBundle(scene, BundleInfo.Type.LEVEL))
						{
							CarnageAssetBundleManager.Instance.EnqueueAssetBundle(scene, BundleInfo.Type.LEVEL);
						}
					}
				}
				// download all bundles
				CarnageAssetBundleManager.Instance.DownloadQueued();
				while (! CarnageAssetBundleManager.Instance.DownloadsComplete)
				{
					// Check we are still connect to internet
					HandleConnectionStatus();
					
					yield return new WaitForEndOfFrame();
				}
					
				yield return new WaitForEndOfFrame();
				
				// Wait if no connected to internet
				while (GameManager.Instance.TransitionWipe.GetComponent<TransitionMonitor>().m_noConnectionWarningMessage.activeSelf)
				{
					// Blocks the transition for as long as the no-connection message stays
					// visible.
					yield return new WaitForEndOfFrame();
				}
			}
			
			// always load character prefab bundles
            EntityObjectManager.Instance.Reset();
			CarnageAssetBundleManager.Instance.UnloadUneededAssets(BundleInfo.Type.PREFAB);
            // This shared bundle name is added after the level-derived names, so it is requested
            // on every pass, even without a scene definition.
            prefabLoadList.Add("PrefabBundle01");
            foreach (string prefabBundle in prefabLoadList)
            {
                if (!CarnageAssetBundleManager.Instance.HasBundle(prefabBundle, BundleInfo.Type.PREFAB))
                {
                    CarnageAssetBundleManager.Instance.EnqueueAssetBundle(prefabBundle, BundleInfo.Type.PREFAB);
                }
            }
			CarnageAssetBundleManager.Instance.DownloadQueued();
			while (!CarnageAssetBundleManager.Instance.DownloadsComplete)
			{
				// Check we are still connect to internet
				HandleConnectionStatus();
					
				yield return new WaitForEndOfFrame();
			}
			
			yield return new WaitForEndOfFrame();
			
			// The unload is asynchronous and is polled every frame until isDone.
			AsyncOperation aso = Resources.UnloadUnusedAssets();
			while (!aso.isDone)
			{
				yield return new WaitForEndOfFrame();
			}		
			
			yield return new WaitForEndOfFrame();
			
			// always download character if going inventory screen
			if (GameManager.Instance.GetNextSceneName() == InventoryContext.SceneName ||
				GameManager.Instance.GetNextSceneName() == PurchaseContext.SceneName ||
				GameManager.Instance.SessionData.needAllCharactersLoaded)
			{
				// Every character bundle is queued for the inventory or purchase scene, or when
				// needAllCharactersLoaded is set. Otherwise only IPlayerData.characterName is
				// requested.
				foreach (string characterName in CarnageAssetBundleManager.Instance.GetBundleNamesByType(BundleInfo.Type.CHARACTER))
				{
					if (!CarnageAssetBundleManager.Instance.HasBundle(characterName, BundleInfo.Type.CHARACTER))
					{
						CarnageAssetBundleManager.Instance.EnqueueAssetBundle(characterName, BundleInfo.Type.CHARACTER);
					}
				}
				CarnageAssetBundleManager.Instance.DownloadQueued();
				while (!CarnageAssetBundleManager.Instance.DownloadsComplete)
				{
					// Unlike the level and prefab waits, the character download waits do not call
					// HandleConnectionStatus.
					yield return new WaitForEndOfFrame();
				}		
			}
			else if (GameManager.Instance.GetNextSceneName() != InventoryContext.SceneName &&
					GameManager.Instance.GetNextSceneName() != PurchaseContext.SceneName)
			{
				// handle character bundles
				CarnageAssetBundleManager.Instance.UnloadUneededAssets(IPlayerData.characterName, BundleInfo.Type.CHARACTER);
				
				// load correct character bundle
				if (!CarnageAssetBundleManager.Instance.HasBundle(IPlayerData.characterName, BundleInfo.Type.CHARACTER))
				{
					// A download wait happens only when the player's character bundle is not
					// already held.
					CarnageAssetBundleManager.Instance.EnqueueAssetBundle(IPlayerData.characterName, BundleInfo.Type.CHARACTER);
					CarnageAssetBundleManager.Instance.DownloadQueued();
					while (!CarnageAssetBundleManager.Instance.DownloadsComplete)
					{
						yield return new WaitForEndOfFrame();
					}		
				}
			}

			// Reports and resource transactions are flushed only after every bundle download, and
			// never on the loader path.
			networkReportData.Update();
			ResourceTransactionManager.Instance.Update();
		}
		
		// Set on every path, including the loader path where the bundle work above is skipped.
		GameManager.Instance.TransitionWipe.GetComponent<TransitionMonitor>().clearOfBundleDownloadingPhase = true;
		Transition();
	}
	
	public static void QueueNetworkReports(int levelId, int levelScore, int skullsAwarded, SessionData.LevelResultsData lrd)
	{
		networkReportData.sendNetworkReport = true;
		networkReportData.levelId = levelId;
		networkReportData.levelScore = levelScore;
		networkReportData.skullsAwarded = skullsAwarded;
		networkReportData.lrd = lrd;
	}
	
	/// <summary>
	/// Transition now
	/// </summary>
	static void  Transition()
	{
		// Cached data is saved before the level load begins, but only when a PersistenceManager
		// exists.
		if (TalviNia.PersistenceManager.Exists)
			TalviNia.PersistenceManager.Instance.SaveCachedData();
		
		GameManager.Instance.SignalBeginLevelLoad();
		GameManager.Instance.TransitionNextScene();
	}
	
	void  Update()
	{
        // The low-memory branch takes priority over the loader delay.
        if(lowMemoryActivatedCounter >= annoyanceFrequency)
		{
			if(showLowMemoryWarning)
			{
				GameManager.Instance.TransitionWipe.GetComponent<TransitionMonitor>().m_lowMemoryWarningMessage.SetActive(true);
				showLowMemoryWarning = false;
			}
			else if(!GameManager.Instance.TransitionWipe.GetComponent<TransitionMonitor>().m_lowMemoryWarningMessage.activeSelf)
			{
				lowMemoryActivatedCounter = 0;
				StartCoroutine(UnloadAssets());
			}
		}
		else if(waitDelayTime)
		{
			// With minDelay at 3, a Start at t = 0 starts UnloadAssets on the first frame after t
			// = 3.0 s.
			if((DateTime.UtcNow - showingTransitionScreen).TotalSeconds > minDelay)
			{
				waitDelayTime = false;
				StartCoroutine(UnloadAssets());
			}
		}
	}
	
	void LateUpdate()
	{
		if (shouldGiveLevelCurrency)
		{
			// The flag is cleared before the award, so each request assigns currency once.
			shouldGiveLevelCurrency = false;
			GameLogicFunctions.AssignCurrency(true);
		}
	}
	
	public static void GiveLevelCurrencyNextScene()
	{
		shouldGiveLevelCurrency = true;
	}
}
