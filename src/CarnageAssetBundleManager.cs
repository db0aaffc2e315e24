/*
 * Downloads Unity asset bundles from a server into three type-keyed caches (prefab, character,
 * level) and serves assets from them. Callers call Initialize and then OnCheckVersionComplete to
 * build the server path. They queue bundles with DownloadInitialBundles, or with
 * EnqueueAssetBundle followed by DownloadQueued, and poll DownloadsComplete, CurrentProgress and
 * Error. One coroutine drains the queue: it fetches the platform's Versions.json once, then for
 * each bundle fetches its asset list (non-level bundles only, when needed) and the bundle itself
 * through Unity's cache, checked against the CRC from Versions.json. Those asset lists let
 * GetFromBundle find which loaded bundle holds a named asset, and the UnloadUneededAssets
 * overloads release bundles.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class CarnageAssetBundleManager : Singleton<CarnageAssetBundleManager>
{

    //----------------------------------------------------------------------------------------------
    public readonly BundleInfo[] InitialBundles = new BundleInfo[] {
		// PREFABS        
		new BundleInfo("PrefabBundle01", BundleInfo.Type.PREFAB),  
		new BundleInfo("Tutorial_01_Prefab_Bundle", BundleInfo.Type.PREFAB),
		new BundleInfo("Tutorial_02_Prefab_Bundle", BundleInfo.Type.PREFAB),
		new BundleInfo("IndustrialCity_Level01_Prefab_Bundle", BundleInfo.Type.PREFAB),
		new BundleInfo("IndustrialCity_Minor_001_Prefab_Bundle", BundleInfo.Type.PREFAB),
		new BundleInfo("IndustrialCity_Minor_002_Prefab_Bundle", BundleInfo.Type.PREFAB),

        // CHARACTERS
        new BundleInfo("UltraMarine", BundleInfo.Type.CHARACTER),
        new BundleInfo("BloodAngel", BundleInfo.Type.CHARACTER),
        new BundleInfo("DarkAngel", BundleInfo.Type.CHARACTER),
        new BundleInfo("SpaceWolf", BundleInfo.Type.CHARACTER),

        // LEVELS
        new BundleInfo("Tutorial_01_Bundle", BundleInfo.Type.LEVEL),
        new BundleInfo("Tutorial_02_Bundle", BundleInfo.Type.LEVEL),
        new BundleInfo("IndustrialCity_Level01_Bundle", BundleInfo.Type.LEVEL),
        new BundleInfo("IndustrialCity_Minor_001_Bundle", BundleInfo.Type.LEVEL),
        new BundleInfo("IndustrialCity_Minor_002_Bundle", BundleInfo.Type.LEVEL)
    };

    /// <summary>
    /// One name list per bundle type, indexed by the type's integer value; the coroutine appends
    /// each bundle name once after loading it, and the unload methods never remove names from these
    /// lists.
    /// </summary>
    private List<string>[] mBundleNames;
    /// <summary>
    /// Loaded bundles per type, keyed by full bundle name; GetBundleDictionaryForType picks one of
    /// these three dictionaries by type.
    /// </summary>
    private Dictionary<string, AssetBundle> mCharacterBundles;
    private Dictionary<string, AssetBundle> mPrefabBundles;
    private Dictionary<string, AssetBundle> mLevelBundles;
    /// <summary>
    /// Maps each asset name listed in a downloaded .manifest file to the bundle that lists it; a
    /// later manifest naming the same asset overwrites the entry, and entries are never removed.
    /// </summary>
    private Dictionary<string, string> mBundleManifest;

    /// <summary>
    /// Bundles waiting for DownloadCoroutine; only EnqueueAssetBundle screens out loaded or already
    /// queued bundles, while DownloadInitialBundles queues its whole list unchecked.
    /// </summary>
    private Queue<BundleInfo> mBundleQueue = new Queue<BundleInfo>();
    /// <summary>
    /// Progress of whichever request is running (Versions.json, a manifest or a bundle), so it
    /// restarts for each request rather than covering the whole queue.
    /// </summary>
    private float mCurrentProgress;
    /// <summary>
    /// Base URL ending in '/', set in OnCheckVersionComplete as server path, then Unity major.minor
    /// version, then platform name.
    /// </summary>
    private string mAssetBundlePath;
    private string mAssetBundleVersion;
    private string mUnityVersion;
    /// <summary>
    /// Starts true, so OnCheckVersionComplete leaves the path unset until Initialize has cleared
    /// this flag.
    /// </summary>
    bool mUseLocalBundles = true;

    //--------------------------------------------------------------
    public CarnageAssetBundleManager()
    {
        // These flags are declared beside the coroutine; all start false, so DownloadsComplete
        // stays false until Versions.json has been fetched.
        mVersionManifestDownloaded = false;
        mDownloadCoroutineActive = false;
        mInitialDownloadComplete = false;

        mCharacterBundles = new Dictionary<string, AssetBundle>();
        mPrefabBundles = new Dictionary<string, AssetBundle>();
        mLevelBundles = new Dictionary<string, AssetBundle>();
        mBundleManifest = new Dictionary<string, string>();
        // Three lists, one per bundle type; GetBundleNamesByType and the coroutine index this
        // array by the type's integer value.
        mBundleNames = new List<string>[3];

        for (int i = 0; i < mBundleNames.Length; ++i)
        {
            mBundleNames[i] = new List<string>();
        }
    }


    //----------------------------------------------------------------------------------------------
    public int PendingDownloads { get { return mBundleQueue.Count; } }
    public float CurrentProgress { get { return mCurrentProgress; } }

    //--------------------------------------------------------------
    public bool DownloadsComplete
    {
        get
        {
            // True only once Versions.json has been parsed, no coroutine is running and the queue
            // is empty; before any download starts it is false even though the queue is empty.
            return mVersionManifestDownloaded && !mDownloadCoroutineActive && 0 == mBundleQueue.Count;
        }
    }
    //--------------------------------------------------------------
    public string Error
    {
        get
        {
            // Error text of the request in flight, which shows errors while the download loops are
            // retrying; null between runs, because the coroutine sets mCurrentDownload to null
            // when it finishes.
            return (null == mCurrentDownload) ? null : mCurrentDownload.error;
        }
    }    

    //--------------------------------------------------------------
    public void Initialize()
    {
        int aVersion = int.MaxValue;
        string aVersionString = PlatformInfo.GetVersionFromFile();

        if (false == string.IsNullOrEmpty(aVersionString) && false == aVersionString.Contains(PlatformInfo.DEVELOPER_BUILD))
            aVersion = (int)System.Convert.ToDouble(aVersionString);        

        // Keeps only the first two dot-separated parts of the engine version, for example
        // "4.6.1f1" becomes "4.6", which OnCheckVersionComplete puts into the download path.
        string[] aVersionArray = Application.unityVersion.Split(new char[] { '.' });

        mUnityVersion = aVersionArray[0] + "." + aVersionArray[1];

        // Clearing this lets OnCheckVersionComplete fill in mAssetBundlePath and
        // mAssetBundleVersion.
        mUseLocalBundles = false;
    }

    //--------------------------------------------------------------
    public void DownloadInitialBundles()
    {
        // The initial list is queued only on the first call; later calls do nothing, even while
        // the first download is still running.
        if (false == mInitialDownloadComplete)
        {
            mInitialDownloadComplete = true;

            foreach (BundleInfo aInfo in InitialBundles)
            {
                mBundleQueue.Enqueue(aInfo);
            }

            // A coroutine that is already running picks up these bundles too, because it loops
            // until the queue is empty.
            if (false == mDownloadCoroutineActive)
            {
                StartCoroutine(DownloadCoroutine());
            }
        }
    }

    //--------------------------------------------------------------
    public void EnqueueAssetBundle(string name, BundleInfo.Type type)
    {
        // Resolves a partial name to the first Versions.json key containing it, ignoring case; a
        // name with no match is dropped without any message.
        string aName = GetMatchingBundleName(name);

        if (null != aName)
        {
            BundleInfo aInfo = new BundleInfo(aName, type);

            // Skips bundles already loaded or already queued; nothing downloads until
            // DownloadQueued is called.
            if (false == HasBundle(aName, type) && false == mBundleQueue.Contains(aInfo))
            {
                mBundleQueue.Enqueue(aInfo);
            }
        }
    }


    //--------------------------------------------------------------
    public void DownloadQueued()
    {
        // Does nothing while a coroutine runs, since that coroutine also drains bundles queued in
        // the meantime.
        if (false == mDownloadCoroutineActive && mBundleQueue.Count > 0)
            StartCoroutine(DownloadCoroutine());
    }

    //--------------------------------------------------------------
    public bool HasBundle(string name, BundleInfo.Type type)
    {
        Dictionary<string, AssetBundle> aBundles = GetBundleDictionaryForType(type);
        // Uses the same partial match as EnqueueAssetBundle: if Versions.json lists SpaceWolf,
        // HasBundle("wolf", type) checks the key SpaceWolf.
        string aName = GetMatchingBundleName(name);

        if (null != aName)
        {
            return aBundles.ContainsKey(aName);
        }

        return false;
    }

    //--------------------------------------------------------------
    public List<string> GetBundleNamesByType(BundleInfo.Type type)
    {
        // Returns the live list, not a copy; it holds every name loaded for the type so far,
        // including bundles unloaded since.
        return mBundleNames[(int)type];
    }

    //--------------------------------------------------------------
    public Dictionary<string, AssetBundle> GetAllByType(BundleInfo.Type type)
    {
        // Also the live dictionary, so callers see later loads and unloads.
        return GetBundleDictionaryForType(type);
    }

    //--------------------------------------------------------------
    public string GetMatchingBundleName(string name)
    {
        string aResult = null;

        // Walks the Versions.json keys in dictionary order and takes the first that contains the
        // argument anywhere; "Tutorial_01" is contained in both Tutorial_01_Bundle and
        // Tutorial_01_Prefab_Bundle, so the result depends on that order. Only works after the
        // coroutine has parsed Versions.json.
        foreach (string aBundleName in mBundleVersions.Keys)
        {
            if (aBundleName.IndexOf(name, System.StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                aResult = aBundleName;
                break;
            }
        }

        return aResult;
    }

    //--------------------------------------------------------------
    private Dictionary<string, AssetBundle> GetBundleDictionaryForType(BundleInfo.Type type)
    {
        Dictionary<string, AssetBundle> aBundles = null;

        // A type not listed here leaves the result null.
        switch (type)
        {
            case BundleInfo.Type.PREFAB:
                {
                    aBundles = mPrefabBundles;
                    break;
                }

            case BundleInfo.Type.LEVEL:
                {
                    aBundles = mLevelBundles;
                    break;
                }

            case BundleInfo.Type.CHARACTER:
                {
                    aBundles = mCharacterBundles;
                    break;
                }
        }

        return aBundles;
    }

    //--------------------------------------------------------------
    public void UnloadUneededAssets(string assetInUse, BundleInfo.Type assetType)
    {
        // Keeps only the bundle matching assetInUse and unloads every other bundle of the type,
        // together with the objects already loaded from it.
        Dictionary<string, AssetBundle> aBundles = GetBundleDictionaryForType(assetType);
        AssetBundle aWantedBundle = null;

        // If nothing matches, aName is null, no key equals it, and every bundle of the type is
        // unloaded.
        string aName = GetMatchingBundleName(assetInUse);

        foreach (KeyValuePair<string, AssetBundle> aBundle in aBundles)
        {
            if (aBundle.Key == aName)
            {
                aWantedBundle = aBundle.Value;
            }

            else
            {
                aBundle.Value.Unload(true);
            }
        }

        // Cleared and rebuilt here because the dictionary cannot be changed while the loop above
        // enumerates it.
        aBundles.Clear();

        if (null != aWantedBundle)
        {
            aBundles.Add(aName, aWantedBundle);
        }
    }

    //--------------------------------------------------------------
    public void UnloadUneededAssets(List<string> assetsInUse, BundleInfo.Type assetType)
    {
        Dictionary<string, AssetBundle> aBundles = GetBundleDictionaryForType(assetType);
        Dictionary<string, AssetBundle> aBundlesInUse = new Dictionary<string, AssetBundle>();

        // Rewrites the caller's list in place, replacing each matching partial name with its full
        // bundle name; unmatched entries stay as given and can then only match an exact,
        // case-sensitive key.
        for (int i = 0; i < assetsInUse.Count; ++i)
        {
            string aName = GetMatchingBundleName(assetsInUse[i]);

            if (null != aName)
            {
                assetsInUse[i] = aName;
            }
        }

        foreach (KeyValuePair<string, AssetBundle> aBundle in aBundles)
        {
            if (assetsInUse.Contains(aBundle.Key))
            {
                aBundlesInUse.Add(aBundle.Key, aBundle.Value);
            }

            else
            {
                aBundle.Value.Unload(true);
            }
        }

        // Cleared and refilled from aBundlesInUse because the dictionary cannot be modified inside
        // the enumeration above.
        aBundles.Clear();

        foreach (KeyValuePair<string, AssetBundle> aBundle in aBundlesInUse)
        {
            aBundles.Add(aBundle.Key, aBundle.Value);
        }
    }

    //--------------------------------------------------------------
    public void UnloadUneededAssets(BundleInfo.Type assetType)
    {
        Dictionary<string, AssetBundle> aBundles = GetBundleDictionaryForType(assetType);

        foreach (KeyValuePair<string, AssetBundle> aBundle in aBundles)
        {
            // Unload(true) also destroys objects already loaded from each bundle.
            aBundle.Value.Unload(true);
        }

        aBundles.Clear();
    }

    //--------------------------------------------------------------
    public string GetSceneNameFromAssetPath(string path)
    {
        // For example "Levels/Tutorial_01" gives "Tutorial_01_Bundle", the form of the level names
        // in InitialBundles.
        return StripPathsFromName(path) + "_Bundle";
    }

    //--------------------------------------------------------------
    public string GetPrefabNameFromAssetPath(string path)
    {
        // For example "Levels/Tutorial_01" gives "Tutorial_01_Prefab_Bundle", the form of the
        // prefab names in InitialBundles.
        return StripPathsFromName(path) + "_Prefab_Bundle";
    }

    //--------------------------------------------------------------
    public string StripPathsFromName(string assetName)
    {
        // Keeps the text after the last '/', so "a/b/Crate" becomes "Crate"; backslashes are not
        // treated as separators.
        if (assetName.Contains("/"))
            assetName = assetName.Substring(assetName.LastIndexOf('/') + 1);

        return assetName;
    }

    //--------------------------------------------------------------
    public AssetBundle GetBundleWithAsset(string asset)
    {
        // Only prefab and character bundles are searched; the coroutine never reads manifests for
        // level bundles. A manifest entry that points at an unloaded bundle gives null.
        if (mBundleManifest.ContainsKey(asset))
        {
            string bundleName = mBundleManifest[asset];

            if (mPrefabBundles.ContainsKey(bundleName))
                return mPrefabBundles[bundleName];
            else if (mCharacterBundles.ContainsKey(bundleName))
                return mCharacterBundles[bundleName];
        }

        return null;
    }

    //--------------------------------------------------------------
    public UnityEngine.Object GetFromBundle(string assetName)
    {
        // The manifest is keyed by bare asset names, so the path is stripped before both the
        // lookup and Load; the result is null if no loaded bundle lists the asset.
        string justName = StripPathsFromName(assetName);

        UnityEngine.Object asset = null;
        AssetBundle bundle = GetBundleWithAsset(justName);

        if (null != bundle)
            asset = bundle.Load(justName);

        return asset;
    }

    //--------------------------------------------------------------
    public static string GetPlatformFileName(string filename)
    {
        // For example on Android "Versions.json" becomes "android-Versions.json".
        return GetPlatformName() + "-" + filename;
    }

    //--------------------------------------------------------------
    public static string GetPlatformName()
    {
        // Every platform other than Android and iPhone, editors included, uses the "pc" files.
        string result = "pc";

        switch (Application.platform)
        {
            case RuntimePlatform.Android: result = "android"; break;
            case RuntimePlatform.IPhonePlayer: result = "iphone"; break;
        }

        return result;
    }

    //--------------------------------------------------------------
    // Returns a Dictionary with all the bundles and their versions
    public static Dictionary<string, uint> ParseVersions(string text)
    {
        Dictionary<string, uint> result = new Dictionary<string, uint>();

        // Expects a JSON object mapping bundle names to numbers; any other JSON value yields an
        // empty dictionary.
        object rawData = JsonFx.Json.JsonReader.Deserialize(text);
        if (null != rawData && rawData is Dictionary<string, object>)
        {
            Dictionary<string, object> data = rawData as Dictionary<string, object>;
            foreach (string key in data.Keys)
            {
                uint version = 0;
                // Values go through ToString, so numbers and numeric strings both parse; negative,
                // fractional or too-large values fail TryParse and are skipped.
                string valString = data[key].ToString();
                if (null != valString && uint.TryParse(valString, out version))
                {
                    result.Add(key, version);
                }
            }
        }
        return result;
    }

    private void ParseAndApplyManifest(string bundle, string manifestText)
    {
        // Splitting on both '\n' and '\r' turns each CRLF into an extra empty entry, which the
        // check below skips; every other line maps to this bundle.
        string[] objects = manifestText.Split(new char[] { '\n', '\r' });

        foreach (string obj in objects)
        {
            if (false == string.IsNullOrEmpty(obj))
            {
                mBundleManifest[obj] = bundle;
            }
        }
    }

    //----------------------------------------------------------------------------------------------
    public void OnCheckVersionComplete()
    {
        if (false == mUseLocalBundles)
        {
            mAssetBundleVersion = Singleton<OnlineManager>.Instance.AssetBundleNumber;
            // For example, with server path P, Unity 4.6 and Android, the result is
            // P/4.6/android/.
            mAssetBundlePath = Singleton<OnlineManager>.Instance.AssetBundlePath + "/" + mUnityVersion + "/" + GetPlatformName() + "/";
        }
    }

    private bool mVersionManifestDownloaded;
    private bool mDownloadCoroutineActive;
    private bool mInitialDownloadComplete;
    private WWW mCurrentDownload;
    /// <summary>
    /// Versions.json contents as bundle name to number; GetMatchingBundleName searches its keys,
    /// and the coroutine passes its values as the CRC for each bundle download.
    /// </summary>
    private Dictionary<string, uint> mBundleVersions;
    IEnumerator DownloadCoroutine()
    {
        // Set before the first yield, so calls to DownloadQueued or DownloadInitialBundles made
        // meanwhile do not start a second coroutine.
        Singleton<CarnageAssetBundleManager>.Instance.mDownloadCoroutineActive = true;

        if (false == mVersionManifestDownloaded)
        {            
            // Retries with a new request until one completes without error; there is no retry
            // limit, so DownloadsComplete stays false while the server cannot be reached.
            do
            {
                mCurrentDownload = new WWW(mAssetBundlePath + GetPlatformFileName("Versions.json"));

                // Polls once per frame and publishes progress; it also exits on an error so the
                // outer loop can retry.
                while (false == mCurrentDownload.isDone && string.IsNullOrEmpty(mCurrentDownload.error))
                {
                    Singleton<CarnageAssetBundleManager>.Instance.mCurrentProgress = mCurrentDownload.progress;
                    yield return new WaitForEndOfFrame();
                }
            }
            while (false == string.IsNullOrEmpty(mCurrentDownload.error));

            Singleton<CarnageAssetBundleManager>.Instance.mVersionManifestDownloaded = true;
            // Parsed once; later runs of the coroutine reuse these versions.
            Singleton<CarnageAssetBundleManager>.Instance.mBundleVersions = CarnageAssetBundleManager.ParseVersions(mCurrentDownload.text);
            mCurrentDownload.Dispose();
        }

        while (mBundleQueue.Count > 0)
        {
            BundleInfo bundle = mBundleQueue.Dequeue();

            uint localCrC = 0;
            // Number saved by the last successful download of this bundle, or 0 when none is
            // recorded.
            if (Singleton<GameManager>.Instance.SavedData.CampaignData.assetBundleVersions.ContainsKey(bundle.mName))
            {
                localCrC = Singleton<GameManager>.Instance.SavedData.CampaignData.assetBundleVersions[bundle.mName];
            }
            // Every queued name must be a key in Versions.json, or the Dictionary indexer throws
            // KeyNotFoundException.
            uint remoteCrC = Singleton<CarnageAssetBundleManager>.Instance.mBundleVersions[bundle.mName];

            int attempt = 0;            

            if (bundle.mType != BundleInfo.Type.LEVEL)
            {
                // The manifest is fetched again when the saved number differs from Versions.json,
                // or when no manifest entry points to this bundle yet, as after a restart, since
                // mBundleManifest lives only in memory.
                if (localCrC != remoteCrC || !mBundleManifest.ContainsValue(bundle.mName))
                {
                    do
                    {
                        attempt++;

                        mCurrentDownload = new WWW(mAssetBundlePath + GetPlatformFileName(bundle.mName + ".manifest"));

                        while (false == mCurrentDownload.isDone && string.IsNullOrEmpty(mCurrentDownload.error))
                        {
                            Singleton<CarnageAssetBundleManager>.Instance.mCurrentProgress = mCurrentDownload.progress;
                            yield return new WaitForEndOfFrame();
                        }
                    }
                    while (false == string.IsNullOrEmpty(mCurrentDownload.error));

                    // Adds this bundle's asset names to mBundleManifest; entries for assets that a
                    // new manifest no longer lists stay.
                    ParseAndApplyManifest(bundle.mName, mCurrentDownload.text);
                    mCurrentDownload.Dispose();
                }
            }

            attempt = 0;
            
            do
            {
                attempt++;

                // The cache version argument is the constant 1, and remoteCrC is passed as the CRC
                // that Unity checks the bundle data against.
                mCurrentDownload = WWW.LoadFromCacheOrDownload(mAssetBundlePath + GetPlatformFileName(bundle.mName + ".unity3d"), 1, remoteCrC);

                while (false == mCurrentDownload.isDone && string.IsNullOrEmpty(mCurrentDownload.error))
                {
                    Singleton<CarnageAssetBundleManager>.Instance.mCurrentProgress = mCurrentDownload.progress;
                    yield return new WaitForEndOfFrame();
                }
            }
            while (false == string.IsNullOrEmpty(mCurrentDownload.error));
            
            // Recorded in memory here; it reaches disk through SaveCampaignData once the whole
            // queue is drained.
            Singleton<GameManager>.Instance.SavedData.CampaignData.SetSceneAssetBundleVersion(bundle.mName, remoteCrC);
            
            Dictionary<string, AssetBundle> aBundles = Singleton<CarnageAssetBundleManager>.Instance.GetBundleDictionaryForType(bundle.mType);
            // Overwrites any earlier entry of the same name, for example a bundle queued again by
            // DownloadInitialBundles.
            aBundles[bundle.mName] = mCurrentDownload.assetBundle;
            aBundles[bundle.mName].name = bundle.mName;

            if (false == mBundleNames[(int)bundle.mType].Contains(bundle.mName))
            {
                mBundleNames[(int)bundle.mType].Add(bundle.mName);
            }

            mCurrentDownload.Dispose();
        }

        // Saved once per coroutine run, after every queued bundle has loaded.
        Singleton<GameManager>.Instance.SavedData.SaveCampaignData();

        mCurrentDownload = null;
        // Cleared last, so DownloadsComplete turns true only after the save above.
        Singleton<CarnageAssetBundleManager>.Instance.mDownloadCoroutineActive = false;
    }
}
