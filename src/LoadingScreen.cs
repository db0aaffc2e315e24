/*
 * Drives a loading screen that runs a queue of loading jobs one after another while cycling
 * through background images. StartLoading stores the jobs and starts the first one. Update then
 * polls the current job every frame, either stepping an XML read or watching a coroutine's
 * progress, and starts the next job once one reports done. Each job owns a share of the progress
 * bar: finished shares add up in jobStartPercentageComplete, and the running job adds its partial
 * share on top. The done callback fires only after the last job finishes and every background
 * image has been shown.
 */
using System;
using System.Collections;
using UnityEngine;
using Prime31;
using Rules;
using GARLETOR;
using TalviNia;
using Utilities;

/// <summary>
/// One loading step: its kind, optional data (for XML reads, the argument handed to the reader) and
/// the fraction of the progress bar it fills when complete.
/// </summary>
public class AsyncLoadingJob
{
    private AsyncLoadingJobType type;
    private string jobData;
    private float totalBarPercentage;

    public AsyncLoadingJob(AsyncLoadingJobType _type, string _jobData, float _barPercentage)
    {
        this.type = _type;
        this.jobData = _jobData;
        this.totalBarPercentage = _barPercentage;
    }

    public AsyncLoadingJob(AsyncLoadingJobType _type, float _barPercentage)
    {
        this.type = _type;
        this.totalBarPercentage = _barPercentage;
    }

    public AsyncLoadingJobType Type
    {
        get { return type; }
    }

    public string JobData
    {
        get { return jobData; }
    }

    public float TotalBarPercentage
    {
        get { return totalBarPercentage; }
    }
}

public class LoadingScreen : MonoBehaviour
{
    public UISlider loadBarSlider;
    public GameObject[] loadingBg;
    public float[] loadingBGStartPercentage;
    /// <summary>
    /// Seconds each background image stays up before the next one replaces it, unless a touch, a
    /// left click or the space key skips ahead.
    /// </summary>
    public float minDelay = 3.0f;
    /// <summary>
    /// -1 means no image has been shown yet, and Update activates image 0 on its first frame. Once
    /// the index reaches loadingBg.Length the cycle is over, and the done callback waits for that.
    /// </summary>
    private int currentLoadingImageIndex = -1;

    private DateTime lastUpdateTime;

    public delegate void LoadingDoneCallback();

    private XMLReader reader;
    private IEnumerator readInProgress;
    private LoadingDoneCallback loadingDoneCallback;
    private AsyncLoadingJob[] loadingJobs;
    private int currentJobIndex;
    /// <summary>
    /// Sum of the bar shares of all finished jobs; the slider shows this plus the running job's
    /// partial share.
    /// </summary>
    private float jobStartPercentageComplete;
    private float percentDone;
    private GameLoader m_gameloader;

	public void Start()
	{
		Json.useSimpleJson = true;

        LocManager.Create();
        LocManager.Instance.Initialize();
	}

    /// <summary>
    /// Precondition: jobs must hold at least one job, because jobs[0] is started straight away.
    /// </summary>
    public void StartLoading(AsyncLoadingJob[] jobs, LoadingDoneCallback callback, GameLoader gl)
    {
        m_gameloader = gl;
        loadingJobs = jobs;
        loadingDoneCallback = callback;
        currentJobIndex = 0;

        StartJob(jobs[currentJobIndex], 0.0f);
    }

    public void StartLoading(AsyncLoadingJob job, LoadingDoneCallback callback, GameLoader gl)
    {
        loadingJobs = new AsyncLoadingJob[] {job};
        this.StartLoading( loadingJobs, callback, gl );

    }

    /// <summary>
    /// Resets percentDone before dispatching, so a Create or Initialize coroutine counts from zero.
    /// StartCoroutine runs the coroutine up to its first yield at once, so Creating has already
    /// added 0.36 by the time this returns.
    /// </summary>
    private bool StartJob(AsyncLoadingJob currentJob, float currentPercentageComplete)
    {
        bool jobStartSucceeded = false;
        percentDone = 0.0f;

        switch (currentJob.Type)
        {
            case AsyncLoadingJobType.XMLReader:
                jobStartSucceeded = StartXMLRead(currentJob);
            break;

            case AsyncLoadingJobType.Create:
                StartCoroutine(Creating());
                jobStartSucceeded = true;
            break;

            case AsyncLoadingJobType.Initialize:
                StartCoroutine(Initializing());
                jobStartSucceeded = true;
            break;
        }
        return jobStartSucceeded;
    }

    private bool jobDone = false;

    void Update()
    {
        float currentPercentageComplete = 0.0f;

        int totalJobCount = 0;
        if (loadingJobs != null)
        {
            totalJobCount = loadingJobs.Length;
        }

        // Image cycle: show the first image on the first frame, then on each timeout or input hide
        // the current image and show the next. The last image stays visible, but the index still
        // moves past it to mark the cycle finished.
        int totalBGImages = loadingBg.Length;
        if (currentLoadingImageIndex < totalBGImages)
        {
            if (currentLoadingImageIndex == -1)
            {
                currentLoadingImageIndex = 0;
                lastUpdateTime = DateTime.UtcNow;
                loadingBg[currentLoadingImageIndex].SetActive(true);
            }

            TimeSpan ts = DateTime.UtcNow - lastUpdateTime;
            if (ts.TotalSeconds > minDelay || Input.touchCount > 0 || Input.GetMouseButtonDown(0) || Input.GetKey(KeyCode.Space))
            {
                lastUpdateTime = DateTime.UtcNow;
                
                if (currentLoadingImageIndex < totalBGImages - 1)
                {
                    loadingBg[currentLoadingImageIndex].SetActive(false);
                    loadingBg[currentLoadingImageIndex + 1].SetActive(true);
                }
                currentLoadingImageIndex++;
            }
        }

        if (currentJobIndex < totalJobCount)
        {
            AsyncLoadingJob currentJob = loadingJobs[currentJobIndex];
            switch (currentJob.Type)
            {
                case AsyncLoadingJobType.XMLReader:
                    jobDone = UpdateReadXML(currentJob, out currentPercentageComplete);
                break;

                case AsyncLoadingJobType.Create:
                    jobDone = UpdateRoutinePercent(currentJob, out currentPercentageComplete);
                break;

                case AsyncLoadingJobType.Initialize:
                    jobDone = UpdateRoutinePercent(currentJob, out currentPercentageComplete);
                break;
            }
            // Example: with finished shares of 0.5 and the running job at 40% of a 0.25 share, the
            // slider shows 0.5 + 0.1 = 0.6.
            loadBarSlider.sliderValue = currentPercentageComplete + jobStartPercentageComplete;
        }

        if (jobDone)
        {
            currentJobIndex++;

            if (currentJobIndex >= totalJobCount)
            {
                // The final progress bar is 100, so let everything on this play out first.
                if (currentLoadingImageIndex >= totalBGImages)
                {
                    if (loadingDoneCallback != null)
                    {
                        loadingDoneCallback();
                        // Pins the stored total at 1.0 and clears jobDone, so the callback is not
                        // invoked again on later frames.
                        jobStartPercentageComplete = 1.0f;
                        jobDone = false;
                    }
                }
            }
            else
            {
                StartJob(loadingJobs[currentJobIndex], currentPercentageComplete);
            }
        }
    }

    /// <summary>
    /// Only creates the XML read as an enumerator. UpdateReadXML advances it by hand, one step per
    /// frame, instead of running it as a Unity coroutine. Returns false if the reader hands back no
    /// enumerator.
    /// </summary>
    private bool StartXMLRead(AsyncLoadingJob currentJob)
    {
        reader = new XMLReader();
        readInProgress = reader.ReadXMLCoroutine(currentJob.JobData, typeof(GameData));
        return readInProgress != null;
    }

    private bool UpdateReadXML(AsyncLoadingJob currentJob, out float percentComplete)
    {
        percentComplete = 0.0f;
        if (readInProgress != null)
        {
            // returns true when moving to the next item.
            if (readInProgress.MoveNext())
            {
                // Example: the reader at 50% in a job with a 0.6 share gives a partial of 0.3.
                percentComplete = reader.GetPercentComplete() * currentJob.TotalBarPercentage;
            }
            else
            {
                // XML reading is done so setup for the next job.
                jobStartPercentageComplete += currentJob.TotalBarPercentage;
                readInProgress = null;

                // Rebuild the cache after XML files are in memory.
                ReflectionCache.Destroy();
                ReflectionCache.Create();

                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Serves both Create and Initialize jobs. While percentDone is below 1, it reports percentDone
    /// times the job's share. At exactly 1 it adds the share to the total and reports done. A value
    /// outside 0 to 1 reports 0 and not done.
    /// </summary>
    private bool UpdateRoutinePercent(AsyncLoadingJob currentJob, out float percentComplete)
    {
        percentComplete = 0.0f;
        if (percentDone <= 1.0f && percentDone >= 0.0f)
        {
            if (percentDone < 1.0f)
            {
                percentComplete = percentDone * currentJob.TotalBarPercentage;
            }
            else
            {
                jobStartPercentageComplete += currentJob.TotalBarPercentage;
                return true;
            }
        }
        return false;
    }

	/// <summary>
	/// Creates services in three batches, with a frame yield between them so the bar can redraw.
	/// percentDone goes 0.36, 0.45, 0.53, then jumps to 1.0 once the rules callbacks are set up.
	/// With a 0.5 share the bar part reads 0.18, 0.225, 0.265, and then the full 0.5 is added.
	/// </summary>
	private IEnumerator Creating()
	{
        Singleton<TalviNia.DeviceQualityManager>.Create();
        Singleton<MemoryManager>.Create();
        percentDone += (float)(.36f);
        yield return new WaitForEndOfFrame();
        Singleton<AssetManager>.Create();
        Singleton<VFXManager>.Create();
        Singleton<Audio.AudioManager>.Create();

        GameManager gMan  = Singleton<GameManager>.Create();
        // Editor only: copies the GameLoader's debug settings into GameManager, so StartLoading
        // must already have set m_gameloader.
        if (Application.isEditor)
        {
            gMan.m_debug = m_gameloader.m_debugSettings;
        }

        percentDone += (float)(.09f);
		yield return new WaitForEndOfFrame();
        Singleton<ResourceTransactionManager>.Create();
        Singleton<OnlineManager>.Create();
        CarnageOnlineManager.HijackCreate();
        Singleton<CarnageAssetBundleManager>.Create();
        Singleton<EntityObjectManager>.Create();
        Singleton<CommonInventoryManager>.Create();
        PopupManager.Create();
        Singleton<UserPictureDownloader>.Create();
        PersistenceManager.Create();
        Singleton<SearchManager>.Create();
        Singleton<StoreManager>.Create();
        Singleton<SceneInfoManager>.Create();
        Singleton<CompanyChallengeManager>.Create();
        Singleton<GuildManager>.Create();
        Singleton<FireteamManager>.Create();
        Singleton<OnboardingManager>.Create();
        percentDone += (float)(.08f);
		yield return new WaitForEndOfFrame();
        RulesSystemCallbacks.Init();
        percentDone = 1.0f;
        
    }
    
    /// <summary>
    /// Initializes the services Creating made, then ends on exactly 1.0.
    /// </summary>
    private IEnumerator Initializing()
    {
        // All of this runs on the frame the job starts, and percentDone reaches 1.0 before the
        // coroutine ends, so the next Update reports the job done. The audio manager's pool
        // settings come from the GameLoader passed to StartLoading.
        PopupManager.Instance.Initialize();
        VFXManager.Instance.Initialize();
        Audio.AudioManager.Instance.Initialize(m_gameloader.m_soundAlterPoolEnabled, m_gameloader.m_prebufferedAlterPoolCount);
        SearchManager.Instance.Initialize();
        SceneInfoManager.Instance.Initialize();
        CompanyChallengeManager.Instance.Initialize();
        GuildManager.Instance.Initialize();
        FireteamManager.Instance.Initialize();
        CarnageAssetBundleManager.Instance.Initialize();
        percentDone = 1.0f;
        yield break;

    }
}
