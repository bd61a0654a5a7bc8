/*
 * Downloads, caches and holds Unity asset bundles. It also serves asset lookups that try each
 * loaded bundle first and then fall back to Resources. Init must run first: it sets cache limits,
 * finds or creates the persistent GameObject carrying this component, and subscribes
 * HandleBundleComplete. StartupDownload or DownloadExtensionPack then read server and version data
 * through LoadBundleInfor, pick a pack list by screen size, and start download coroutines through
 * DownloadBundles. Each pack passes through _DownloadBundle, which raises OnProgress, OnError and
 * OnBundleComplete. HandleBundleComplete counts finished packs down and, once none remain, sets
 * IsLoaded and fires OnComplete.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using System.Collections;

public class BundleManager : MonoBehaviour
{
    /// <summary>
    /// Key in BundleInfors for the base server URL. LoadBundleInfor fills it with
    /// PUBLIC_BUNDLE_SERVER when the info text lacks it.
    /// </summary>
    private const string KEY_URL = "base_url";             //生成UPK时，不用ftp:// ; 使用http://
    /// <summary>
    /// Filled with pack name, then platform string: pack "audio" on Android gives the key
    /// "audio_Android_version", which GetPackVersion parses as an int.
    /// </summary>
    public const string KEY_VERSION = "{0}_{1}_version";
    /// <summary>
    /// Same key pattern for the pack size, which GetPackSize parses as a long.
    /// </summary>
    public const string KEY_SIZE = "{0}_{1}_size";
    private const string KEY_PRELOAD = "{0}_{1}_preload";  // 暂时没用
	/// <summary>
	/// Filled by GetPackUrl with the base URL, pack, version and platform: "audio", version 3 on
	/// Android gives "{base}/audio_3_Android.upk".
	/// </summary>
	private const string URL_FORMAT = "{0}/{1}_{2}_{3}.upk";
    /// <summary>
    /// Has no {0}, so formatting it with the same four arguments as URL_FORMAT yields only the
    /// file-name part.
    /// </summary>
    public const string FILENAME_FORMAT = "{1}_{2}_{3}.upk";
    private const string DOWNLOAD_FORMAT = "Download {0} of {1}: {2}% - ({3})";

    /// <summary>
    /// Found and cached by the startup progress handler the first time the splash screen shows
    /// progress.
    /// </summary>
    private Transform progressBar;
    private UILabel percentLabel;

    /// <summary>
    /// Pack names of the current batch in download order; a pack's position here is its slot in
    /// progresses.
    /// </summary>
    private static List<string> downloadList;
    /// <summary>
    /// Starts as a copy of the same names. HandleBundleComplete removes each finished pack, so an
    /// empty list means the batch is done.
    /// </summary>
    private static List<string> downloadedList;
	private const int NUM_THREADS = 2;

	/// <summary>
	/// Set when a startup or extension batch starts, and reset by that batch's OnComplete handler.
	/// </summary>
	public static bool downloadingBundles = false;
	public const string PUBLIC_BUNDLE_SERVER = "http://bundles.example";
	private static bool downloadingExtension = false;

    #region Static
    // Thread安全的关键字
    private static readonly object _Lock = new object();

    /// <summary>
    /// Holds the outcome of the most recently finished pack. _DownloadBundles resets it when a run
    /// starts.
    /// </summary>
    public static bool LastError { get; private set; }
    /// <summary>
    /// Set true when downloadedList empties. When true, Init returns early and StartupDownload does
    /// nothing; _DownloadBundle with waitforinit waits for it.
    /// </summary>
    public static bool IsLoaded { get; set; }
	
	/// <summary>
	/// The UHD lists are chosen when either screen side is at least 2048 pixels, so a 2048x1536
	/// screen gets UHD_PACKS and a 1920x1080 screen gets HD_PACKS.
	/// </summary>
	private static readonly string[] HD_PACKS = { "audio","hdui", "hdres01","hdres02","hdres03","hdres04"};
	
	public static readonly string[] HD_FULL_PACKS = { "audio","hdui", "hdres01","hdres02","hdres03","hdres04"};
	
	/// <summary>
	/// Packs fetched by DownloadExtensionPack, a subset of the full lists.
	/// </summary>
	private static readonly string[] HD_XPACKS = { "hdres02", "hdres04"};
	
	private static readonly string[] UHD_PACKS = { "audio","uhdui", "uhdres01","uhdres02","uhdres03","uhdres04"};
	
	public static readonly string[] UHD_FULL_PACKS = { "audio","uhdui", "uhdres01","uhdres02","uhdres03","uhdres04"};
	
	private static readonly string[] UHD_XPACKS = { "uhdres02", "uhdres04"};

    /// <summary>
    /// Loaded bundles keyed by pack name. The Load methods search them in dictionary order, and the
    /// first hit wins.
    /// </summary>
    private static readonly Dictionary<string, AssetBundle> Bundles = new Dictionary<string, AssetBundle>();
    // 关于服务器及版本的信息，包含所有的
    private static readonly Dictionary<string, string> BundleInfors = new Dictionary<string, string>();

    private static BundleManager _Instance = null;

    /// <summary>
    /// Pack count of the current batch, used as the divisor when averaging progresses.
    /// </summary>
    private static int numDownloads = 0;
    /// <summary>
    /// One fraction from 0 to 1 per pack in downloadList, kept in the same order.
    /// </summary>
    private static List<float> progresses = new List<float>();
    private static float currentProgress = 0f;

    /// <summary>
    /// Locked accessor over _Instance, which Init assigns and Cleanup clears.
    /// </summary>
    public static BundleManager Instance
    {
        get
        {
            lock (_Lock)
            {
                return _Instance;
            }
        }
        set
        {
            lock (_Lock)
            {
                _Instance = value;
            }
        }
    }

    /// <summary>
    /// Does all its work inside the lock before the first yield, so the coroutine finishes on its
    /// first step. It resets state, hooks the splash-screen handlers, picks the pack list and
    /// starts the downloads.
    /// </summary>
    private IEnumerator _StartupDownload()
    {
        lock (_Lock)
        {
            LastError = false;
            LoadBundleInfor();
            OnProgress += new EventHandler((object sender, EventArgs e) =>
            {
                EventProgressArg arg = e as EventProgressArg;
                string packageName = arg.PackageName;
                // Packs not in downloadList leave the average unchanged. With 6 packs and one at
                // 0.5, the sum is 0.5, so currentProgress is 0.5 / 6 ≈ 0.083.
                int index = downloadList.IndexOf(packageName);
                if (index != -1)
                {
                    progresses[index] = arg.Progress;
                    float sum = 0f;
                    for (int i = 0; i < progresses.Count; i++)
                    {
                        sum += progresses[i];
                    }
                    currentProgress = sum / numDownloads;
                }
                // The splash screen shows half of the batch progress, so 0.083 becomes a fill of
                // about 0.042.
                if (Director.Instance.IsSplashScreen() && e != null)
                {
                    Director.Instance.currentScreen.UpdateLoadingBombProgress(currentProgress * 0.5f);
                    UIVariables.AddVar("packetName", GetCurrentPacketName(packageName));
                    (Director.Instance.currentScreen as SplashScreen).downloadingBarText.text = StringProcessor.GetProcessString("LoadingBarText", true);
                    if (progressBar == null && Director.Instance.currentScreen != null)
                    {
                        // The child path is searched only while progressBar is still null, so the
                        // lookup runs once per instance.
                        progressBar = Director.Instance.currentScreen.transform.Find("Loading/Camera/Anchor/Panel/Bottom/ProgressBar/Foreground");
                    }
                    if (progressBar != null)
                    {
                        UISprite sprite = progressBar.GetComponent<UISprite>();
                        if (sprite != null)
                        {
                            sprite.fillAmount = currentProgress * 0.5f;
                        }
                    }
                }
            });
            // OnError is cleared so only the handler below reacts to failures, while OnProgress
            // keeps any handlers added earlier.
            OnError = null;
            // 下载过程中发生错误的回调
            OnError += new EventHandler((object sender, EventArgs e) =>
            {
                EventProgressArg arg = e as EventProgressArg;
                // An alert is shown only on Android while the splash screen is up, and only for
                // messages other than the "same name already loaded" one. Its button quits the
                // application.
                if (Director.Instance.IsSplashScreen()
                    && (arg.ErrorMessage == null || !arg.ErrorMessage.Contains("A file of the same name is already loaded from another AssetBundle"))
                    && Application.platform == RuntimePlatform.Android)
                {
                    CustomAlertManager.alertButtonClickedEvent += new Action<string>((string button) =>
                    {
                        Application.Quit();
                    });
                    MyAndroidPlugins.ShowAlert("Error", "Download failed. Please check your internet connection and try again.", "Exit");
                }
            });
            string[] downloads = null;
            // ChapterManager.IsFirstStart picks between the plain and the FULL list for the same
            // resolution tier.
            if (ChapterManager.IsFirstStart)
            {
                downloads = (Screen.width >= 2048 || Screen.height >= 2048) ? UHD_PACKS : HD_PACKS;
            }
            else
            {
                downloads = (Screen.width >= 2048 || Screen.height >= 2048) ? UHD_FULL_PACKS : HD_FULL_PACKS;
            }
            // Two separate copies are kept: downloadList keeps its order for progress slots, while
            // downloadedList shrinks as packs finish.
            downloadList = new List<string>(downloads);
            downloadedList = new List<string>(downloads);
            numDownloads = downloadList.Count;
            progresses.Clear();
            for (int i = 0; i < downloadList.Count; i++)
            {
                progresses.Add(0f);
            }
            currentProgress = 0f;
            // Keeps the screen awake while downloading; the OnComplete handler below restores the
            // system setting.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            // One coroutine fetches the packs in order. preload is true, so each bundle is kept in
            // Bundles; exitiferror is false, so a failure does not stop the later packs.
            DownloadBundles(1, downloads, true, false, 0.1f, ThreadPriority.Low);
            downloadingBundles = true;
            // OnComplete is raised by HandleBundleComplete after the last pack of this batch
            // reports completion.
            OnComplete += new EventHandler((object sender, EventArgs e) =>
            {
                Screen.sleepTimeout = SleepTimeout.SystemSetting;
                downloadingBundles = false;
            });
        }
        yield break;
    }

    /// <summary>
    /// Follows the startup flow but first clears OnProgress, OnError and OnComplete, so no
    /// splash-screen UI handlers run. It uses the XPACKS lists for the current resolution tier.
    /// </summary>
    private IEnumerator _DownloadExtensionPacks()
    {
        lock (_Lock)
        {
            LastError = false;
            LoadBundleInfor();
            OnProgress = null;
            OnError = null;
            OnComplete = null;
            string[] downloads = null;
            downloads = (Screen.width >= 2048 || Screen.height >= 2048) ? UHD_XPACKS : HD_XPACKS;
            downloadList = new List<string>(downloads);
            downloadedList = new List<string>(downloads);
            numDownloads = downloadList.Count;
            progresses.Clear();
            for (int i = 0; i < downloadList.Count; i++)
            {
                progresses.Add(0f);
            }
            currentProgress = 0f;
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            DownloadBundles(1, downloads, true, false, 0.1f, ThreadPriority.Low);
            downloadingBundles = true;
            OnComplete += new EventHandler((object sender, EventArgs e) =>
            {
                Screen.sleepTimeout = SleepTimeout.SystemSetting;
                downloadingBundles = false;
            });
        }
        yield break;
    }

    /// <summary>
    /// Maps a pack code to a localized label. "audio" and the two UI packs have their own labels;
    /// any other code gets the resources label.
    /// </summary>
    private string GetCurrentPacketName(string packetCode)
    {
        switch (packetCode)
        {
            case "audio":
                return Localization.instance.Get("DOWNLOADING_PACKET_AUDIO");
            case "hdui":
            case "uhdui":
                return Localization.instance.Get("DOWNLOADING_PACKET_UI");
            default:
                return Localization.instance.Get("DOWNLOADING_PACKET_RESOURCES");
        }
    }
    /// <summary>
    /// Destroying the component unloads every bundle it holds.
    /// </summary>
    void OnDestroy()
    {
        lock (_Lock)
        {
            Cleanup();
        }
    }

    void OnApplicationQuit()
    {
        lock (_Lock)
        {
            // 需要删除所有bundle
            Cleanup();
        }
    }

    #endregion

    #region Interface

    /// <summary>
    /// Unload(true) also destroys objects already loaded from each bundle. _Instance is cleared, so
    /// a later Init finds or creates the component again.
    /// </summary>
    private void Cleanup()
    {
        lock (_Lock)
        {
            _Instance = null;
            // 需要删除所有bundle
            if (Bundles != null)
            {
                foreach (string name in Bundles.Keys)
                {
                    Bundles[name].Unload(true);
                }
                Bundles.Clear();
            }
        }
    }

    /// <summary>
    /// Clears all five events before checking IsLoaded, so even an early return leaves every
    /// handler unsubscribed.
    /// </summary>
    public static void Init()
    {
        {
            OnProgress = null;
            OnError = null;
            OnComplete = null;
            OnAllBundleComplete = null;
            OnBundleComplete = null;
            lock (_Lock)
            {
                if (IsLoaded)
                {
                    // 确保仅被执行一次
                    return;
                }
                if (Screen.width >= 2048 || Screen.height >= 2048)
                {
                    // 800 * 1024 * 1024 = 838,860,800 bytes of cache on UHD screens, half that
                    // otherwise.
                    Caching.maximumAvailableDiskSpace = 800 * 1024 * 1024;
                }
                else
                {
                    Caching.maximumAvailableDiskSpace = 400 * 1024 * 1024;
                }
                IsLoaded = false;
                // 3600 * 24 * 15 = 1,296,000 seconds, so cached bundles unused for 15 days may
                // expire.
                Caching.expirationDelay = 3600 * 24 * 15;

                if (_Instance == null)
                {
                    // Reuses a scene object named "BundleManager" if one exists; otherwise it
                    // creates one with this component and keeps it across scene loads.
                    GameObject go = GameObject.Find(typeof(BundleManager).Name);
                    if (go == null)
                    {
                        go = new GameObject(typeof(BundleManager).Name, typeof(BundleManager));
                        DontDestroyOnLoad(go);
                    }
                    _Instance = go.GetComponent<BundleManager>();
                }

                // OnBundleComplete was cleared above, so this is the only handler Init leaves on
                // that event.
                OnBundleComplete += new EventHandler(HandleBundleComplete);
            }
        }
    }

    /// <summary>
    /// OnBundleComplete is raised for failed packs too, so a failure still counts as finished here.
    /// Names not in downloadedList, such as packs fetched by LoadBundle or a second completion of
    /// the same pack, are ignored.
    /// </summary>
    static void HandleBundleComplete(object sender, EventArgs e)
    {
        EventProgressArg arg = (e as EventProgressArg);
        int index = downloadedList.IndexOf(arg.PackageName);
        if (index != -1)
        {
            downloadedList.RemoveAt(index);
            if (downloadedList.Count == 0)
            {
                IsLoaded = true;
                if (OnComplete != null) OnComplete(null, null);
            }
        }
    }

    public static void StartupDownload()
    {
        // Does nothing until Init has created Instance, or once the packs are loaded.
        if (Instance != null && !IsLoaded) Instance.StartCoroutine(Instance._StartupDownload());
    }

    public static void DownloadExtensionPack()
    {
        if (Instance != null) Instance.StartCoroutine(Instance._DownloadExtensionPacks());
    }

	public static void StopAllDownloadPacks()
	{
		// Stops every coroutine on the component, including pack downloads. The current batch then
		// never empties downloadedList, so OnComplete is not raised.
		if (Instance != null) Instance.StopAllCoroutines();
	}
	
    // 直接返回包内的object
    public static UnityEngine.Object[] LoadAll(string bundle)
    {
        lock (_Lock)
        {
            return Bundles.ContainsKey(bundle) ? Bundles[bundle].LoadAllAssets() : null;
        }
    }

    /// <summary>
    /// Asks each loaded bundle in turn for the path and returns the first non-null asset. Otherwise
    /// it uses Resources.Load with the same path, which gives null when nothing matches.
    /// </summary>
    public static UnityEngine.Object Load(string path)
    {
        lock (_Lock)
        {
            UnityEngine.Object asset = null;
            foreach (string bundle in Bundles.Keys)
            {
                asset = Bundles[bundle].LoadAsset(path);
                if (asset != null)
                {
                    return asset;
                }
            }
            asset = Resources.Load(path);
            return asset;
        }
    }
    /// <summary>
    /// Same search as Load, restricted to assets of the given type.
    /// </summary>
    public static UnityEngine.Object Load(string path, Type type)
    {
        lock (_Lock)
        {
            UnityEngine.Object asset = null;
            foreach (string bundle in Bundles.Keys)
            {
                asset = Bundles[bundle].LoadAsset(path, type);
                if (asset != null)
                {
                    return asset;
                }
            }
            asset = Resources.Load(path, type);
            return asset;
        }
    }
    /// <summary>
    /// A bundle counts as a hit only when it returns a non-empty array. Otherwise Resources.LoadAll
    /// is called with the path.
    /// </summary>
    public static UnityEngine.Sprite[] LoadWithSubAssets(string path)
    {
        lock (_Lock)
        {
            UnityEngine.Sprite[] asset = null;
            foreach (string bundle in Bundles.Keys)
            {
                asset = Bundles[bundle].LoadAssetWithSubAssets<UnityEngine.Sprite>(path);
                if (asset != null && asset.Length > 0)
                {
                    return asset;
                }
            }
            asset = Resources.LoadAll<UnityEngine.Sprite>(path);
            return asset;
        }
    }

    /// <summary>
    /// Starts an async load only from a bundle that reports it contains the path; otherwise it
    /// starts Resources.LoadAsync. Either request is returned wrapped.
    /// </summary>
    public static AsyncRequestResult LoadAsync(string path, Type type)
    {
        lock (_Lock)
        {
            AssetBundleRequest request = null;
            foreach (string bundle in Bundles.Keys)
            {
                if (Bundles[bundle].Contains(path))
                {
                    request = Bundles[bundle].LoadAssetAsync(path, type);
                    if (request != null)
                    {
                        return new AsyncRequestResult(request);
                    }
                }
            }
            ResourceRequest resourceRequest = Resources.LoadAsync(path, type);
            return new AsyncRequestResult(resourceRequest);
        }
    }

    /// <summary>
    /// Wraps whichever single request LoadAsync started, so callers poll one object for both
    /// sources.
    /// </summary>
    public sealed class AsyncRequestResult
    {
        private readonly AssetBundleRequest _AssetBundleRequest;
        private readonly ResourceRequest _ResourceRequest;

        public AsyncRequestResult(AssetBundleRequest assetBundleRequest)
        {
            this._AssetBundleRequest = assetBundleRequest;
        }

        public AsyncRequestResult(ResourceRequest resourceRequest)
        {
            this._ResourceRequest = resourceRequest;
        }

        #region Properties

        public AssetBundleRequest bundleRequest
        {
            get
            {
                return _AssetBundleRequest;
            }
        }

        public ResourceRequest resourceRequest
        {
            get
            {
                return _ResourceRequest;
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Reports done when neither request is set.
        /// </summary>
        public bool isDone
        {
            get
            {
                if (_AssetBundleRequest != null) return _AssetBundleRequest.isDone;
                if (_ResourceRequest != null) return _ResourceRequest.isDone;
                return true;
            }
        }

        /// <summary>
        /// Gives null until the wrapped request is done.
        /// </summary>
        public UnityEngine.Object asset
        {
            get
            {
                if (!isDone) return null;
                if (_AssetBundleRequest != null) return _AssetBundleRequest.asset;
                if (_ResourceRequest != null) return _ResourceRequest.asset;
                return null;
            }
        }
        #endregion
    }

    /// <summary>
    /// Each property locks on the instance. For Data, the lock covers only reading the dictionary
    /// reference.
    /// </summary>
    private class AsyncResult
    {
        private float _progress;
        private bool _isDone;

        private readonly Dictionary<string, object> _Data;

        public AsyncResult(Dictionary<string, object> data)
        {
            _Data = data;
        }

        public float progress
        {
            get
            {
                lock (this)
                {
                    return _progress;
                }
            }
            internal set
            {
                lock (this)
                {
                    _progress = value;
                }
            }
        }

        public bool isDone
        {
            get
            {
                lock (this)
                {
                    return _isDone;
                }
            }
            internal set
            {
                lock (this)
                {
                    _isDone = value;
                }
            }
        }

        public Dictionary<string, object> Data
        {
            get
            {
                lock (this)
                {
                    return _Data;
                }
            }
        }
    }

    /// <summary>
    /// Splits packs into contiguous runs, and the last run takes the remainder. With 6 packs and 4
    /// threads, step is 1: runs 0–2 get one pack each and run 3 gets packs 3 to 5. numThreads must
    /// be at least 1. With fewer packs than threads, step is 0 and only the last run gets packs.
    /// The runs are coroutines on the same component, so they progress frame by frame side by side.
    /// </summary>
    public static void DownloadBundles(int numThreads, string[] packs, bool preload = false, bool exitiferror = false, float sleep = 0.1f, ThreadPriority priority = ThreadPriority.Normal)
    {
        if (Instance != null)
        {
            int step = packs.Length / numThreads;
            for (int thread = 0; thread < numThreads; thread++)
            {
                List<string> list = new List<string>();
                if (thread != numThreads - 1)
                {
                    for (int i = 0; i < step; i++)
                    {
                        list.Add(packs[thread * step + i]);
                    }
                }
                else
                {
                    for (int i = thread * step; i < packs.Length; i++)
                    {
                        list.Add(packs[i]);
                    }
                }
                Instance.StartCoroutine(Instance._DownloadBundles(list, preload, exitiferror, sleep, priority));
            }
        }
    }

    /// <summary>
    /// Starts a download only for a pack not already in Bundles. It waits until IsLoaded, keeps the
    /// bundle, and uses index 0 of 1, so overall progress equals the request progress. Returns null
    /// when the pack is loaded or there is no Instance.
    /// </summary>
    public static Coroutine LoadBundle(string packname, ThreadPriority priority = ThreadPriority.Normal)
    {
        lock (_Lock)
        {
            if (!Bundles.ContainsKey(packname))
            {
                if (Instance != null)
                {
                    return Instance.StartCoroutine(Instance._DownloadBundle(packname, true, true, 0.05f, 0, 1, priority));
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Removes the entry before unloading, so lookups never see a bundle being unloaded.
    /// </summary>
    public static void UnloadBundle(string packname)
    {
        lock (_Lock)
        {
            if (Bundles.ContainsKey(packname))
            {
                AssetBundle bundle = Bundles[packname];
                Bundles.Remove(packname);
                bundle.Unload(true);
            }
        }
    }

    /// <summary>
    /// OnProgress is read once at the start, so handlers added later get no progress for this pack.
    /// The pack's share of a run is index / total: pack 2 of 6 gives overall 0.333 and step 0.1667,
    /// so request progress 0.5 reports 0.333 + 0.083 = 0.417.
    /// </summary>
    private IEnumerator _DownloadBundle(string packname, bool load, bool waitforinit, float sleep, int index, int total, ThreadPriority priority = ThreadPriority.Normal)
    {
        EventHandler onprogress = OnProgress;

        if (waitforinit)
        {
            while (!IsLoaded)
            {
                if (onprogress != null) onprogress(null, new EventProgressArg(packname, 0, 0, 0, 0, false, 0, false, null));
                yield return null;
            }
        }

        float overall = (float)index / total;
        float overallstep = 1.0f / total;

        bool error = false;
        string errormessage = null;

        // Falls back to version 1 and size -1 when BundleInfors has no usable entry.
        int version = GetPackVersion(packname);
        long size = GetPackSize(packname);
        string url = GetPackUrl(packname, version);

        // GetPackUrl returns null when the base URL is empty, and the pack is then skipped without
        // raising any event.
        if (url == null)
        {
            Debug.Log(string.Format("Invalid URL for bundle: '{0}', version '{1}'!", packname, version));
            yield break;
        }

        DateTime begin = DateTime.Now;
        Debug.Log(string.Format("Download bundle '{0}', version '{1}' from '{2}'", packname, version, url));
        UnityEngine.WWW www = null;
        // Stays true only when the request is already done at the first check, so no frame had to
        // be waited.
        bool loadcached = true;
        try
        {
			// Unity's cache is keyed by URL and version, so raising the version in the info text
			// forces a fresh download.
			www = WWW.LoadFromCacheOrDownload(url, version);
            www.threadPriority = priority;
        }
        catch (Exception ex)
        {
            Debug.Log(string.Format("Failed to download bundle '{0}', version '{1}'\n Error: {2}", packname, version, ex.Message));
            yield break;
        }

        float progress = 0.0f;
        while (!www.isDone)
        {
            loadcached = false;
            if (onprogress != null)
            {
                progress = www.progress;
                onprogress(null, new EventProgressArg(packname, overall + progress * overallstep, progress, index, total, loadcached, size, false, null));
            }
            yield return null;
        }
        // Check errors
        if (www.isDone && string.IsNullOrEmpty(www.error))
        {
            AssetBundle bundle = null;
            try
            {
                // Get the bundle out
                bundle = www.assetBundle;

                // A finished download with no error can still yield no bundle; that case is
                // treated as a failure.
                if (bundle!=null )
                {
                    if (load)
                    {
                        // Dictionary.Add throws if the name is already present, and the catch
                        // below turns that into an error for this pack.
                        Bundles.Add(packname, bundle);
                        Debug.Log(string.Format("Bundle '{0}', version '{1}' downloaded & loaded in '{2}' seconds.", packname, version, DateTime.Now - begin));
                    }
                    else
                    {
                        // When load is false the pack is only put into the cache, and the bundle
                        // is unloaded at once.
                        bundle.Unload(true);
                        Debug.Log(string.Format("Bundle '{0}', version '{1}' downloaded in '{2}' seconds.", packname, version, DateTime.Now - begin));
                    }
                    error = false;
                }
                else
                {
                    error = true;
                    Debug.Log(string.Format("Failed to load bundle '{0}', version '{1}'.", packname, version));
                }
            }
            catch (Exception ex)
            {
                // If an old assetbundle (for android) was already loaded, sometimes it will throw an exception here!
                error = true;
                errormessage = ex.Message;
                Debug.Log(string.Format("Failed to load bundle '{0}', version '{1}'\n Error: '{2}'", packname, version, ex.Message));
            }
        }
        else
        {
            error = true;
            errormessage = www.error;
            Debug.Log(string.Format("Failed to download bundle '{0}', version '{1}'\n Error: '{2}'", packname, version, www.error));
        }
        LastError = error;

        if (error)
        {
            EventHandler onerror = OnError;
            if (onerror != null)
            {
                // Waits one frame before raising OnError.
                yield return null;
                onerror(null, new EventProgressArg(packname, overall, progress, index, total, loadcached, size, error, errormessage));
            }
        }

        // Completion is raised for failures as well, with the error flag and message, and always
        // reports progress 1.0.
        EventHandler onbundlecomplete = OnBundleComplete;
        if (onbundlecomplete != null)
        {
            yield return null;
            onbundlecomplete(null, new EventProgressArg(packname, overall, 1.0f, index, total, loadcached, size, error, errormessage));
        }
    }

    /// <summary>
    /// Fetches packs one after another, each with its index and total within this run. With
    /// exitiferror, the first failure ends the run, and OnAllBundleComplete is not raised.
    /// </summary>
    private IEnumerator _DownloadBundles(List<string> packs, bool load, bool exitiferror, float sleep, ThreadPriority priority = ThreadPriority.Normal)
    {
        LastError = false;
        for (int i = 0, l = packs.Count; i < l; i++)
        {
            string packname = packs[i];
            yield return StartCoroutine(_DownloadBundle(packname, load, false, sleep, i, l, priority));
            if (LastError && exitiferror) yield break;
        }

        EventHandler onbundlecomplete = OnAllBundleComplete;
        // The event is cleared before it is invoked, so its handlers run once. With several runs,
        // only the first to finish sees them.
        OnAllBundleComplete = null;
        if (onbundlecomplete != null)
        {
            yield return null;
            onbundlecomplete(null, null);
        }

        yield return null;
    }

    #endregion

    #region Events

    public static event EventHandler OnComplete;

    public static event EventHandler OnBundleComplete;

    public static event EventHandler OnError;

    public static event EventHandler OnProgress;

    public static event EventHandler OnAllBundleComplete;
    #endregion

    #region Utils
    /// <summary>
    /// OSXEditor maps to "Android", so the editor on macOS uses Android bundles; any platform not
    /// listed uses "WebPlayer".
    /// </summary>
    public static string GetPlatformString()
    {
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
		    case RuntimePlatform.OSXEditor:
                return "Android";
            case RuntimePlatform.IPhonePlayer:
                return "iPhone";
            default:
                return "WebPlayer";
        }
    }

    public static string GetPackUrl(string packname, int version)
    {
        // The indexer throws if LoadBundleInfor has not yet stored KEY_URL.
        string baseUrl = BundleInfors[KEY_URL];
        if (!string.IsNullOrEmpty(baseUrl))
        {
            if (baseUrl.EndsWith("/"))
            {
                // Only one trailing slash is removed before URL_FORMAT inserts its own.
                baseUrl = baseUrl.Substring(0, baseUrl.Length - 1);
            }
            return string.Format(URL_FORMAT, baseUrl, packname, version.ToString(), GetPlatformString());
        }
        return null;

    }

    /// <summary>
    /// Returns 1 when the key is missing or its value is not an integer.
    /// </summary>
    public static int GetPackVersion(string packname)
    {
        string key = string.Format(KEY_VERSION, packname, GetPlatformString());
        if (BundleInfors.ContainsKey(key))
        {
            int version;
            if (int.TryParse(BundleInfors[key], out version))
            {
                return version;
            }
        }

        // 1 is given by default !
        return 1;
    }
    /// <summary>
    /// Returns -1 when the key is missing or its value is not a long.
    /// </summary>
    private static long GetPackSize(string packname)
    {
        string key = string.Format(KEY_SIZE, packname, GetPlatformString());
        if (BundleInfors.ContainsKey(key))
        {
            long size;
            if (long.TryParse(BundleInfors[key], out size))
            {
                return size;
            }
        }

        // -1 is given by default !
        return -1;
    }

    /// <summary>
    /// Reads the text file "Bundles" through TextFileManager if it exists, and otherwise falls back
    /// to the Resources asset "Datafiles/Bundles". ByteReader.ReadDictionary parses the text.
    /// Parsed entries overwrite matching keys in BundleInfors, and keys not in the text keep their
    /// old values.
    /// </summary>
    public static void LoadBundleInfor()
    {
        string bundleInfoText = null;
        try
        {
            if (TextFileManager.Exist("Bundles"))
            {
                bundleInfoText = TextFileManager.LoadFromFile("Bundles");
            }
        }
        catch (Exception ex) //文件存在的获取失败
        {
            bundleInfoText = null;
            Utils.Log(string.Format("Failed to load bundle infor from: '{0}'", "Bundles") + ex.Message);
        }
        if (string.IsNullOrEmpty(bundleInfoText))
        {
            TextAsset asset = Resources.Load("Datafiles/Bundles") as TextAsset;
            if (asset != null)
            {
                bundleInfoText = asset.text;
            }
        }
        Dictionary<string, string> bundleInfors = null;

        if (!string.IsNullOrEmpty(bundleInfoText))
        {
            try
            {
                ByteReader reader = new ByteReader(Encoding.UTF8.GetBytes(bundleInfoText));
                bundleInfors = reader.ReadDictionary();
            }
            catch (Exception ex)
            {
                Debug.Log(string.Format("Failed to parse bundle infor from: '{0}'", "Bundles") + ex.Message);
            }
        }
        else
        {
            bundleInfors = new Dictionary<string, string>();
            Debug.Log(string.Format("Failed to parse bundle infor! " + bundleInfoText));
        }
        if (bundleInfors != null)
        {
            foreach (string key in bundleInfors.Keys)
            {
                BundleInfors[key] = bundleInfors[key];
            }
        }
        if (!BundleInfors.ContainsKey(KEY_URL))
        {
            BundleInfors[KEY_URL] = PUBLIC_BUNDLE_SERVER;
        }

        // GPU extensions are tested in order, and only the first match applies. ATC and ASTC
        // append a subfolder to the current base URL; PVRTC and the DXT5 fallback leave it
        // unchanged.
        if (MyAndroidPlugins.GPUInfo().Contains("GL_AMD_compressed_ATC_texture"))
        {
            Debug.Log("ATC");
            BundleInfors[KEY_URL] += "ATC/";
        }
        else if (MyAndroidPlugins.GPUInfo().Contains("GL_KHR_texture_compression_astc_ldr"))
        {
            Debug.Log("ASTC");
            BundleInfors[KEY_URL] += "ASTC/";
        }
        else if (MyAndroidPlugins.GPUInfo().Contains("GL_IMG_texture_compression_pvrtc"))
        {
            Debug.Log("PVRTC");
        }
        else
        {
            Debug.Log("DXT5");
        }
    }
    #endregion
}
