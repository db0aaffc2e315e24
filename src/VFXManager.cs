/*
 * Pools effect instances by effect name and plays them on targets or at world points. A request is
 * either played at once through PlayVFX or queued through QueueVFX and later drained by Update,
 * which hands each entry to PlayVFX and returns it to its pool. Handles live in m_vfxTable and,
 * when tied to a status, also in m_vfxByStatuses, so StopVFX can end a status's effects together.
 * Initialize must run first, because it subscribes to scene transitions and reads the history XML.
 * After a level scene loads, the pools are prebuilt from every trigger; before the next
 * transition, busy handles are marked for removal and the tables, the queue and the container are
 * all cleared.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Rules;
using TalviNia;

public class VFXManager : Singleton<VFXManager>
{
	#region statics	
	public const string VFX_HISTORY_XML_NAME = "VFX_HISTORY.xml";
	/// <summary>
	/// Asset folder for effect prefabs, also prefixed to the history file name in Initialize.
	/// </summary>
	public const string VFX_RESOURCE_PATH= @"VFX/";
	#endregion

	#region members
    private VFXHistoryData m_currentVFXHistory;
    private bool m_enableLogging = false;
	private GameObject m_vfxContainer = null;

    /// <summary>
    /// Pool per effect name. GetBestAvailableVFXHandle appends new handles and moves each reused
    /// free handle to the end, so free handles nearer the front are found first on the next search.
    /// </summary>
    public Dictionary<string, List<VFXHandle>> m_vfxTable = new Dictionary<string, List<VFXHandle>>();

    /// <summary>
    /// Handles played for a status, so StopVFX(StatusInstance) can stop them together. A handle
    /// sits in at most one of these lists, because PlayVFX removes it from all of them before
    /// recording it again.
    /// </summary>
    private Dictionary<StatusInstance, List<VFXHandle>> m_vfxByStatuses = new Dictionary<StatusInstance, List<VFXHandle>>();

    #endregion

	#region member_functions
	public VFXManager()
	{
	}

	/// <summary>
	/// Created lazily, and created again after the pre-transition handler destroys it, since a
	/// destroyed Unity object compares equal to null.
	/// </summary>
	private GameObject vfxContainer
	{
		get
		{
			if(m_vfxContainer == null)
			{
				m_vfxContainer = new GameObject("VFXContainer");
			}
			
			return m_vfxContainer;
		}
	}

	/// <summary>
	/// Set once the pools are built for the current level, so the post-transition handler builds
	/// only once and the pre-transition handler only tears down after a build.
	/// </summary>
	private bool m_vfxCacheCreated = false;
    /// <summary>
    /// All loaded history sets: the one Initialize reads from XML, plus an empty General set if
    /// CreateVFXHistory had to make one.
    /// </summary>
    private List<VFXHistoryData> m_vfxHistory = new List<VFXHistoryData>();
	
	/// <summary>
	/// Must run before any scene transition so the handlers below are subscribed; the set read here
	/// is what CreateVFXHistory later searches.
	/// </summary>
	public void Initialize()
	{
        GameManager.Instance.OnPreTransitionScene += new GameManager.TransitionSceneEventHandler(transitionSceneEvent_OnPreTransitionScene);
        GameManager.Instance.OnPostTransitionScene += new GameManager.TransitionSceneEventHandler(transitionSceneEvent_OnPostTransitionScene);
        GameManager.Instance.OnTransitionScene += new GameManager.TransitionSceneEventHandler(transitionSceneEvent_OnTransitionScene);
        m_vfxHistory.Add(XMLReader.ReadXmlFile<VFXHistoryData>(VFX_RESOURCE_PATH + VFX_HISTORY_XML_NAME));
    }

    List<VFXQueueEntry> m_vfxQueue = new List<VFXQueueEntry>();
    /// <summary>
    /// Defers playback to the next Update; if the entry pool yields nothing, the request is dropped
    /// without notice.
    /// </summary>
    public void QueueVFX(VFXTrigger vfxTrigger, Transform target, Vector3 WorldSpaceCoord, StatusInstance status = null)
    {
        VFXQueueEntry queueEntry = VFXQueueEntry.pool.Create();
        if (queueEntry != null)
        {
            queueEntry._vfxTrigger = vfxTrigger;
            queueEntry._target = target;
            queueEntry._status = status;
            queueEntry._WorldSpaceCoord = WorldSpaceCoord;

            m_vfxQueue.Add(queueEntry);
        }
    }

	/// <summary>
	/// Plays at once. It rejects low quality, empty triggers and removed statuses, then takes a
	/// handle and places, scales, orients and attaches it, before marking it occupied and recording
	/// its status.
	/// </summary>
	public void PlayVFX(VFXTrigger vfxTrigger, Transform target, Vector3 WorldSpaceCoord, StatusInstance status = null)
	{
        if (DeviceQualityManager.Exists && DeviceQualityManager.Instance.VFXQualityLevel() == DeviceStats.VFXQuality.low)
            return;

		if(vfxTrigger == null || string.IsNullOrEmpty(vfxTrigger.vfx))
		{
			return;
		}

        if (status != null && status.isRemoved)
            return;

		Log("PLAYVFX : " + vfxTrigger.vfx);

		VFXHandle vfxInstance = GetBestAvailableVFXHandle(vfxTrigger);
		
		if(vfxInstance != null)
		{            
            DeviceStats.VFXQuality vfxQualityLevel = DeviceQualityManager.Instance.VFXQualityLevel();
            // Only the instance's first child tag is checked: below high quality a child tagged
            // VFXHigh, VFXUltra or Gore stops playback, at high only VFXUltra does, and ultra
            // skips the check.
            if (vfxQualityLevel < DeviceStats.VFXQuality.ultra && vfxInstance.transform.childCount > 0)
            {
                Transform child = vfxInstance.transform.GetChild(0);
                if (child != null)
                {
                    if ((child.CompareTag("VFXHigh") && vfxQualityLevel < DeviceStats.VFXQuality.high) ||  
                        (child.CompareTag("VFXUltra") && vfxQualityLevel < DeviceStats.VFXQuality.ultra) ||
                        (child.CompareTag("Gore") && vfxQualityLevel < DeviceStats.VFXQuality.high))
                    {
                        return;
                    }
                }
            }

            // Position comes from the target, or from the bone the trigger resolves on it when one
            // is found, and that bone then also becomes the follow target; with no target, the
            // given world point is used.
            Vector3 spawnPos;
            Transform targetTransform = target;
            if (target != null)
            {
                spawnPos = target.transform.position;
                if (vfxTrigger.bone != null)
                {
                    GameObject boneInstance = vfxTrigger.bone.Execute(target.gameObject);
                    if (boneInstance != null)
                    {
                        spawnPos = boneInstance.transform.position;
                        targetTransform = boneInstance.transform;
                    }
                }
            }
            else
            {
                spawnPos = WorldSpaceCoord;
            }


			vfxInstance.transform.position = spawnPos;
			vfxInstance.m_delay = vfxTrigger.delay;

            if (targetTransform != null)
            {
                // The effect takes the local scale of the first Animator under the target.
                Animator targetAnimator = target.transform.GetComponentInChildren<Animator>();
                if (targetAnimator != null)
                {
                    vfxInstance.transform.localScale = targetAnimator.transform.localScale;
                }

                // Turns the effect's up axis to the surface normal of the target's last collision.
                if (vfxTrigger.useLastCollisionOrientation)
                {
                    CommonMovementController movementController = target.gameObject.GetComponent<CommonMovementController>();
                    if (movementController != null)
                    {
                        vfxInstance.transform.localRotation = Quaternion.FromToRotation(Vector3.up, movementController.m_lastCollisionNormal);
                    }
                }                

                vfxInstance.FollowTargetComponent.Target = vfxTrigger.parent ? targetTransform : null;
                vfxInstance.FollowTargetComponent.OverridePitch = vfxTrigger.overridePitch;
                vfxInstance.FollowTargetComponent.OverrideYaw = vfxTrigger.overrideYaw;
                if(vfxTrigger.parentOverrideRotation)
                {
                    // Rotation can come from the target itself even when the position follows a
                    // bone.
                    vfxInstance.FollowTargetComponent.RotationTarget = target;
                }
                vfxInstance.FollowTargetComponent.SyncToTarget();
            }
            else
            {
                // With no target, any follow target left over from the handle's previous use is
                // cleared.
                vfxInstance.FollowTargetComponent.Target = null;
            }

			vfxInstance.m_forceStop = vfxTrigger.forceStop;
			vfxInstance.m_resetOnStart = vfxTrigger.resetOnStart;
			vfxInstance.m_playType = vfxTrigger.playType;

            vfxInstance.SetOccupied();

            // A reused handle no longer belongs to any status that owned it before.
            foreach (List<VFXHandle> ownedHandles in m_vfxByStatuses.Values)
            {
                ownedHandles.Remove(vfxInstance);
            }

            // The status's list is created on first use.
            if (status != null)
            {
                if (!m_vfxByStatuses.ContainsKey(status))
                {
                    m_vfxByStatuses.Add(status, new List<VFXHandle>());
                }
                m_vfxByStatuses[status].Add(vfxInstance);
            }
		}
	}

    /// <summary>
    /// Passes false to MarkForRemoval, whereas the scene teardown passes true.
    /// </summary>
    public void StopVFX(VFXHandle handle)
    {
        handle.MarkForRemoval(false);
    }


    /// <summary>
    /// Stops every handle recorded for the status and then forgets the status; a status with no
    /// record does nothing.
    /// </summary>
    public void StopVFX(StatusInstance statusInstance)
    {
        if (m_vfxByStatuses.ContainsKey(statusInstance))
        {
            List<VFXHandle> handles = m_vfxByStatuses[statusInstance];
            foreach (VFXHandle handle in handles)
            {
                StopVFX(handle);
            }

            m_vfxByStatuses.Remove(statusInstance);
        }
    }

	/// <summary>
	/// Makes sure a pool exists for the trigger's effect and fills it until it holds at least one
	/// instance. For example, a preloaded pool of 3 gets nothing more, while an empty one gets 1.
	/// The loop stops early if no instance can be made, as when the asset is missing.
	/// </summary>
	public void BuildVFXCache(VFXTrigger vfxTrigger)
    {	
		string vfxName = vfxTrigger.vfx;

		if(!string.IsNullOrEmpty(vfxName))
		{		
			if(!m_vfxTable.ContainsKey(vfxName))
			{				
				Log("Create new vfxEntry : " + vfxTrigger.vfx);
				m_vfxTable.Add(vfxName, new List<VFXHandle>());
			}

			int maxInstanceCount = vfxTrigger.maxInstanceCount;
			if(maxInstanceCount <= 0)
			{
                maxInstanceCount = 1;
			}

			UnityEngine.Object vfxObj = AssetManager.Instance.GetAsset(vfxName, VFX_RESOURCE_PATH);

            maxInstanceCount = 1;
            while (m_vfxTable[vfxName].Count < maxInstanceCount)
            {
                VFXHandle vfxInstance = CreateVFXInstance(vfxObj);
                if (vfxInstance != null)
                {
                    m_vfxTable[vfxName].Add(vfxInstance);
                }
                else
                {
                    break;
                }
            }
		}
  
    }

    /// <summary>
    /// Forgets the pools only; the handle objects are not destroyed here.
    /// </summary>
    public void ClearVFXCache()
    {
        m_vfxTable.Clear();
    }

	/// <summary>
	/// Returns the first free handle after resetting it, else a new instance, else the busy handle
	/// with the largest LifeTimer, reused without a reset. Returns null for an empty name, or when
	/// the pool is empty and nothing can be made.
	/// </summary>
	public VFXHandle GetBestAvailableVFXHandle(VFXTrigger vfxTrigger)
	{
		string vfxName = vfxTrigger.vfx;
		VFXHandle vfxHandle = null;

		if(!string.IsNullOrEmpty(vfxName))
		{
			if(!m_vfxTable.ContainsKey(vfxName))
			{
				Log("Create new vfxEntry : " + vfxTrigger.vfx);
				m_vfxTable.Add(vfxName, new List<VFXHandle>());
			}
			
			List<VFXHandle> vfxHandleList = m_vfxTable[vfxName];
           
			VFXHandle cache = null;			
			foreach(VFXHandle handle in vfxHandleList)
			{
                if(handle != null && handle.Available)
                {
                    vfxHandle = handle;
                    vfxHandle.Reset();
                    break;
                }
                else if(cache == null || handle.LifeTimer > cache.LifeTimer)
                {					
                    cache = handle;
                }
			}
			
			// Moving the chosen handle to the end makes free handles earlier in the list win the
			// next search.
			if(vfxHandle != null)            
			{
                m_vfxTable[vfxName].Remove(vfxHandle);
                m_vfxTable[vfxName].Add(vfxHandle);
			}
			
			if(vfxHandle == null)
			{
				// Growth cap: creation is allowed while the pool holds 30 or fewer handles, so a
				// pool tops out at 31, after which busy handles get reused.
				if(vfxHandleList.Count <= 30)
				{
					UnityEngine.Object vfxObj = AssetManager.Instance.GetAsset(vfxName, VFX_RESOURCE_PATH);	
					vfxHandle = CreateVFXInstance(vfxObj);	

					if(vfxHandle != null)
					{
						m_vfxTable[vfxName].Add(vfxHandle);
					}
				}
			}
			
			// max selection criteria for no better options 
			if(vfxHandle == null && cache != null)
			{
				vfxHandle = cache;
			}
		}

		return vfxHandle;
	}
	
	/// <summary>
	/// Fills only a pool that does not exist yet, which is why the post-transition handler calls
	/// this before BuildVFXCache. The count is capped by maxVFXToSpawn, so 5 buffered with a max of
	/// 3 gives 3 instances. A missing asset leaves no pool, so later calls can still create one.
	/// </summary>
	private void PreloadVFX(string assetName, int numVFXInstances, int maxVFXToSpawn)
	{
		if(!m_vfxTable.ContainsKey(assetName))
		{
			List<VFXHandle> vfx = new List<VFXHandle>();
			UnityEngine.Object vfxObj = AssetManager.Instance.GetAsset(assetName, VFX_RESOURCE_PATH);
			
			if(vfxObj != null)
			{
				if(numVFXInstances > maxVFXToSpawn)
				{
					numVFXInstances = maxVFXToSpawn;
				}
				
				for(int i = 0; i < numVFXInstances; ++i)
				{				
					VFXHandle vfxInstance = CreateVFXInstance(vfxObj);
					
					if(vfxInstance != null)
					{
						vfx.Add(vfxInstance);
					}
				}				

				Log("Preload vfx : " + assetName);
				m_vfxTable.Add(assetName, vfx);
			}	
		}
	}
	
	/// <summary>
	/// Wraps a fresh instance of the prefab in an empty parent of the same name, puts the VFXHandle
	/// on the parent and hangs it under the shared container. PlayVFX reads the instance as the
	/// parent's first child. Returns null for a null prefab.
	/// </summary>
	private VFXHandle CreateVFXInstance(UnityEngine.Object vfxPrefab)
	{
		VFXHandle handle = null;
		if(vfxPrefab != null)
		{				
			GameObject parent = new GameObject();
			GameObject go = UnityEngine.Object.Instantiate(vfxPrefab) as GameObject;
			parent.name = go.name;
			go.transform.parent = parent.transform;		
			go.transform.localPosition = Vector3.zero;
			handle = parent.AddComponent<VFXHandle>();	

            DeviceStats.VFXQuality vfxQualityLevel = DeviceQualityManager.Instance.VFXQualityLevel();
            if (vfxQualityLevel == DeviceStats.VFXQuality.ultra)
            {
                foreach (Transform child in go.GetComponentsInChildren<Transform>(true))
                {
                    if (child != null)
                    {
                        if ((child.CompareTag("VFXHigh") && vfxQualityLevel < DeviceStats.VFXQuality.high) ||
                            (child.CompareTag("VFXUltra") && vfxQualityLevel < DeviceStats.VFXQuality.ultra) ||
                            (child.CompareTag("Gore") && vfxQualityLevel < DeviceStats.VFXQuality.high))
                        {
                            UnityEngine.Object.DestroyImmediate(child.gameObject);
                        }
                    }
                }
            }

			handle.Initialize();
			parent.transform.parent = vfxContainer.transform; 
		}

		return handle;
	}
	
    // Cache VFX only when a new level scene was loaded
	#region event_handlers
    private void transitionSceneEvent_OnPostTransitionScene()
    {        
        // Runs only when a level exists and the pools are not built yet. For each trigger, the
        // history-sized pool is made first, so BuildVFXCache then only tops it up.
        if (LevelManager.Exists && !m_vfxCacheCreated)
        {
            float start = Time.realtimeSinceStartup;

            List<VFXTrigger> vfxTriggers = RulesManager.Instance().GetAllOfType<VFXTrigger>();
            foreach (VFXTrigger vfxTrigger in vfxTriggers)
            {
                // An effect the history names gets the pool it needed in play.
                VFXHistoryData.VFXDataEntry history = GetVFXDataEntryFromCurrentHistory(vfxTrigger.vfx);
                if (history != null)
                {
                    PreloadVFX(history.name, history.numBuffered, history.maxToSpawn);
                }
                VFXManager.Instance.BuildVFXCache(vfxTrigger);
            }

            // Keeps the container and its pooled instances across scene loads, until the
            // pre-transition handler destroys it.
            UnityEngine.Object.DontDestroyOnLoad(vfxContainer);

            m_vfxCacheCreated = true;
        }
    }
	
	private void transitionSceneEvent_OnTransitionScene()
	{
		
	}
	
    /// <summary>
    /// Loads or creates the General history on first use, then returns the first entry whose name
    /// equals the effect name, or null if none matches.
    /// </summary>
    public VFXHistoryData.VFXDataEntry GetVFXDataEntryFromCurrentHistory(string vfxName)
    {
        VFXHistoryData.VFXDataEntry vfxData = null;

        if (m_currentVFXHistory == null)
        {
            CreateVFXHistory();
        }

        Log("<!> VFXLIST COUNT : " + m_currentVFXHistory.vfxList.Count);

        foreach (VFXHistoryData.VFXDataEntry entry in m_currentVFXHistory.vfxList)
        {
            if (entry.name.Equals(vfxName))
            {
                vfxData = entry;
                break;
            }
        }

        return vfxData;
    }

    private void transitionSceneEvent_OnPreTransitionScene()
    {
        // Tears down only after a build. Busy handles are marked for removal with true, while free
        // ones go away with the container, since they are its children.
        if (LevelManager.Exists && m_vfxCacheCreated)
        {
            foreach (KeyValuePair<string, List<VFXHandle>> entry in m_vfxTable)
            {
                var key = entry.Key;
                var handles = entry.Value;
                foreach (VFXHandle handle in handles)
                {
                    if((handle != null) && (!handle.Available))
                    {
                        handle.MarkForRemoval(true);
                    }
                }
            }

            // Status links and queued requests belong to the old scene, so queued entries go back
            // to their pool before the list is cleared.
            m_vfxByStatuses.Clear();

            for (int i = 0; i < m_vfxQueue.Count; i++)
            {
                VFXQueueEntry.pool.Destroy(m_vfxQueue[i]);
            }
            m_vfxQueue.Clear();

            ClearVFXCache();
            // Resetting the flag lets the next level scene rebuild the pools in a new container.
            m_vfxCacheCreated = false;

			if(m_vfxContainer != null)
			{
				UnityEngine.Object.DestroyImmediate(m_vfxContainer);
			}
        }
    }	 
	#endregion
	
	/// <summary>
	/// Returns the first set for the scene: an empty definition accepts any set, otherwise the
	/// set's definition must equal it. For example, when asked for General/GeneralDefinition, a
	/// General set with no definition is passed over.
	/// </summary>
	private VFXHistoryData GetVFXHistoryData(string sceneName, string sceneDefinition)
	{
		VFXHistoryData data = null;
		foreach(VFXHistoryData entry in m_vfxHistory)
		{
			if(entry.scene.Equals(sceneName))
			{
				if(string.IsNullOrEmpty(sceneDefinition) ||
					(!string.IsNullOrEmpty(entry.sceneDefinition) && entry.sceneDefinition.Equals(sceneDefinition)))
				{
					data = entry;
					break;
				}
			}
		}
		
		return data;
	}
	
	/// <summary>
	/// Falls back to an empty General set and adds it to the history list so later lookups find it;
	/// its empty list means no effect gets preloaded from history.
	/// </summary>
	private void CreateVFXHistory()
    {
        string scene = "General";
        string definition = "GeneralDefinition";

        m_currentVFXHistory = GetVFXHistoryData(scene, definition);

        if (m_currentVFXHistory == null)
        {
            m_currentVFXHistory = new VFXHistoryData();
            m_currentVFXHistory.scene = scene;
            m_currentVFXHistory.sceneDefinition = definition;
            m_vfxHistory.Add(m_currentVFXHistory);
        }

        UnityEngine.Object.DontDestroyOnLoad(vfxContainer);
    }

    private void ExportVFXHistory()
    {       
    }

    private void Log(string text)
    {
        if (m_enableLogging)
        {
        }
    }

    /// <summary>
    /// Plays queued requests in order, at most m_numNewVFXPerFrame per frame, returning each entry
    /// to its pool. The processed block is then removed in one step.
    /// </summary>
    public void Update()
    {
        if (m_vfxQueue.Count > 0)
        {
            int entriesToProcess = m_vfxQueue.Count < m_numNewVFXPerFrame ? m_vfxQueue.Count : m_numNewVFXPerFrame;
            for (int i = 0; i < entriesToProcess; i++)
            {
                VFXQueueEntry entry = m_vfxQueue[i];
                PlayVFX(entry._vfxTrigger, entry._target, entry._WorldSpaceCoord, entry._status);
                VFXQueueEntry.pool.Destroy(entry);
            }
            m_vfxQueue.RemoveRange(0, entriesToProcess);
        }
    }
    /// <summary>
    /// Per-frame cap on queued plays; int.MaxValue lets every queued request play in the same
    /// frame.
    /// </summary>
    private int m_numNewVFXPerFrame = int.MaxValue;
	#endregion		       
}
