// Stand-in for the Unity engine's Application and device classes (Screen, SystemInfo, Caching, Handheld, Network, Security): settings the host gives, levels built by registered scene builders.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, OSXDashboardPlayer = 4, WindowsWebPlayer = 5,
		WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17
	}

	public enum SystemLanguage
	{
		Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7, Danish = 8,
		Dutch = 9, English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15, Greek = 16, Hebrew = 17,
		Hugarian = 18, Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22, Korean = 23, Latvian = 24, Lithuanian = 25,
		Norwegian = 26, Polish = 27, Portuguese = 28, Romanian = 29, Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33,
		Spanish = 34, Swedish = 35, Thai = 36, Turkish = 37, Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40,
		ChineseTraditional = 41, Unknown = 42, Hungarian = 18
	}

	public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

	public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

	public sealed class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		internal static string s_LoadedLevelName = "";
		internal static int s_LoadedLevel = -1;
		static LogCallback s_LogCallback;

		public static event LogCallback logMessageReceived;

		public static RuntimePlatform platform { get { return EngineHost.Platform; } }
		public static SystemLanguage systemLanguage { get { return EngineHost.SystemLanguage; } }
		public static bool isEditor { get { return false; } }
		public static bool isWebPlayer { get { return false; } }
		public static bool isMobilePlatform { get { return EngineHost.Platform == RuntimePlatform.Android || EngineHost.Platform == RuntimePlatform.IPhonePlayer; } }
		public static bool isPlaying { get { return true; } }
		// Reports a build altered after it was made; this one is not.
		public static bool genuine { get { return true; } }
		public static bool genuineCheckAvailable { get { return true; } }
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
		public static string version { get { return "1.0"; } }
		public static string unityVersion { get { return "5.6.0f3"; } }
		public static string bundleIdentifier { get { return "com.game.client"; } }
		public static int targetFrameRate { get; set; }
		public static bool runInBackground { get; set; }
		public static ThreadPriority backgroundLoadingPriority { get; set; }

		public static string persistentDataPath
		{
			get { string p = EngineHost.PersistentDataPath; Directory.CreateDirectory(p); return p; }
		}

		public static string temporaryCachePath
		{
			get { string p = Path.Combine(EngineHost.PersistentDataPath, "cache"); Directory.CreateDirectory(p); return p; }
		}

		public static string dataPath { get { return Path.GetDirectoryName(EngineHost.ResourcesRoot); } }
		public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }

		public static int loadedLevel { get { return s_LoadedLevel; } }
		public static string loadedLevelName { get { return s_LoadedLevelName; } }
		public static bool isLoadingLevel { get { return false; } }
		/// <summary>
		/// Fixed at 0 even when scenes are registered; Unity gives the number of scenes in the
		/// build settings.
		/// </summary>
		public static int levelCount { get { return 0; } }

		// A level loads at the start of the next frame: what is not kept is destroyed, then the scene's builder runs.
		public static void LoadLevel(string name) { EngineHost.QueueLevel(name); }
		public static void LoadLevel(int index) { EngineHost.QueueLevel(EngineHost.SceneName(index) ?? index.ToString()); }
		public static AsyncOperation LoadLevelAsync(string levelName) { return EngineHost.QueueLevel(levelName); }
		public static AsyncOperation LoadLevelAsync(int index) { return EngineHost.QueueLevel(EngineHost.SceneName(index) ?? index.ToString()); }

		/// <summary>
		/// Only marks the quit, sends OnApplicationQuit to the scene and saves PlayerPrefs; the
		/// process keeps running, where a Unity player would close.
		/// </summary>
		public static void Quit()
		{
			if (EngineHost.QuitRequested) return;
			EngineHost.QuitRequested = true;
			EngineHost.SendToAll("OnApplicationQuit", null);
			PlayerPrefs.Save();
		}

		/// <summary>
		/// Only records the URL; Unity opens it in the system's browser or handler.
		/// </summary>
		public static void OpenURL(string url) { EngineHost.OpenedUrls.Add(url); }

		public static void RegisterLogCallback(LogCallback handler) { s_LogCallback = handler; }
		public static void RegisterLogCallbackThreaded(LogCallback handler) { s_LogCallback = handler; }

		// As in Unity, a log handler that throws does not stop the script that logged; its exception is kept.
		internal static void CallLogCallback(string condition, string stackTrace, LogType type)
		{
			LogCallback cb = s_LogCallback;
			try { if (cb != null) cb(condition, stackTrace, type); }
			catch (Exception e) { EngineHost.Exceptions.Add(e); }
			LogCallback ev = logMessageReceived;
			if (ev != null) ev(condition, stackTrace, type);
		}

		internal static void ResetState()
		{
			s_LoadedLevelName = "";
			s_LoadedLevel = -1;
			s_LogCallback = null;
			logMessageReceived = null;
			targetFrameRate = 0;
			runInBackground = false;
		}
	}

	public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }
	}

	public sealed class Screen
	{
		public static int width { get { return EngineHost.ScreenWidth; } }
		public static int height { get { return EngineHost.ScreenHeight; } }
		/// <summary>
		/// Fixed, where Unity reports the device's screen density.
		/// </summary>
		public static float dpi { get { return 320f; } }
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
		public static ScreenOrientation orientation { get; set; }
		public static bool fullScreen { get; set; }
		public static bool autorotateToPortrait { get; set; }
		public static bool autorotateToPortraitUpsideDown { get; set; }
		public static bool autorotateToLandscapeLeft { get; set; }
		public static bool autorotateToLandscapeRight { get; set; }
		public static Resolution currentResolution { get { Resolution r = new Resolution(); r.width = width; r.height = height; r.refreshRate = 60; return r; } }

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			EngineHost.ScreenWidth = width;
			EngineHost.ScreenHeight = height;
			fullScreen = fullscreen;
		}
	}

	public sealed class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }

	/// <summary>
	/// Every value here except processorCount is fixed, while Unity reads them from the device.
	/// </summary>
	public sealed class SystemInfo
	{
		public static string deviceUniqueIdentifier { get { return "0123456789abcdef0123456789abcdef"; } }
		public static string deviceModel { get { return "Stand-in Device"; } }
		public static string deviceName { get { return "Stand-in"; } }
		public static DeviceType deviceType { get { return DeviceType.Handheld; } }
		public static string operatingSystem { get { return "Android OS 7.0 / API-24"; } }
		public static int systemMemorySize { get { return 2048; } }
		public static int graphicsMemorySize { get { return 512; } }
		public static int processorCount { get { return Environment.ProcessorCount; } }
		public static string graphicsDeviceName { get { return "Stand-in"; } }
		public static bool supportsVibration { get { return false; } }
	}

	public sealed class Caching
	{
		public static long maximumAvailableDiskSpace { get; set; }
		public static int expirationDelay { get; set; }
		public static bool ready { get { return true; } }
		public static bool enabled { get; set; }
		public static long spaceOccupied { get { return 0; } }
		/// <summary>
		/// Clears nothing and reports success; Unity deletes the cached asset bundles.
		/// </summary>
		public static bool CleanCache() { return true; }
		/// <summary>
		/// Always false; Unity answers whether that URL and version are in the cache.
		/// </summary>
		public static bool IsVersionCached(string url, int version) { return false; }
	}

	public enum FullScreenMovieControlMode { Full = 0, Minimal = 1, CancelOnInput = 2, Hidden = 3 }
	public enum FullScreenMovieScalingMode { None = 0, AspectFit = 1, AspectFill = 2, Fill = 3 }

	// Movies are not played; a played movie ends at once.
	public sealed class Handheld
	{
		public static bool PlayFullScreenMovie(string path) { return true; }
		public static bool PlayFullScreenMovie(string path, Color bgColor) { return true; }
		public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode) { return true; }
		public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode) { return true; }
		/// <summary>
		/// Does nothing; Unity vibrates the device.
		/// </summary>
		public static void Vibrate() { }
		public static void StartActivityIndicator() { }
		public static void StopActivityIndicator() { }
		public static void ClearShaderCache() { }
	}

	public sealed class Network
	{
		// Seconds since the start, from the frame clock.
		public static double time { get { return Time.realtimeSinceStartup; } }
	}

	public sealed class Security
	{
		/// <summary>
		/// Reports success without contacting the host; Unity fetches the socket policy from it.
		/// </summary>
		public static bool PrefetchSocketPolicy(string ip, int atPort) { return true; }
		public static bool PrefetchSocketPolicy(string ip, int atPort, int timeout) { return true; }
	}
}
