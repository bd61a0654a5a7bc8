// The game's director: owns the one current screen under MiscObjects/Director/Container and drives its frame with the touches.
using System;
using UnityEngine;
using System.Collections;

/// <summary>
/// Awake stores this instance in Instance, so if a second Director wakes, it replaces the first.
/// </summary>
public class Director : MonoBehaviour
{
	// One set of screen ids; the other names below are the same numbers.
	public enum ScreenType
	{
		SPLASH = 0,
		GAME = 1,
		FIGHT = 2,
		VIEW_OTHER = 3,
	}

	/// <summary>
	/// DirectorId and SCREEN have the same values as ScreenType, so casting between them, or to int
	/// for SetScreen, keeps the id.
	/// </summary>
	public enum DirectorId
	{
		LOADING = ScreenType.SPLASH,
		GAME = ScreenType.GAME,
		FIGHT = ScreenType.FIGHT,
		VIEW_OTHER = ScreenType.VIEW_OTHER,
	}

	public enum SCREEN
	{
		SPLASH_SCREEN = ScreenType.SPLASH,
		GAME_SCREEN = ScreenType.GAME,
		FIGHT_SCREEN = ScreenType.FIGHT,
		VIEW_OTHER_SCREEN = ScreenType.VIEW_OTHER,
	}

	public static Director Instance;

	public BaseScreen currentScreen;
	/// <summary>
	/// -1 means no screen; Destroy sets it back to -1.
	/// </summary>
	public int currentScreenId = -1;
	public int previousId = -1;
	/// <summary>
	/// True for one second of game time after the app resumes, until ClearJustBecomeActive runs.
	/// </summary>
	public bool justBecomeActive = false;
	public bool shouldCheckForReload = false;
	public ScreenDim screenDim;

	private Transform container;
	/// <summary>
	/// One buffer shared by Update and FixedUpdate; the screens get this array, not
	/// UniTouch.listActive itself.
	/// </summary>
	private UniTouch[] touches = new UniTouch[UniTouch.MAX_TOUCHES];
	private float pauseStartTime;

	public BaseScreen CurrentScreen
	{
		get { return currentScreen; }
	}

	void Awake()
	{
		Instance = this;
		container = transform.Find("Container");
		if (container == null)
		{
			container = new GameObject("Container").transform;
			container.parent = transform;
		}
		if (screenDim == null)
		{
			screenDim = GetComponentInChildren<ScreenDim>(true);
		}
		if (TouchController.Instance == null)
		{
			gameObject.AddComponent<TouchController>();
		}
	}

	/// <summary>
	/// The splash screen opens only if nothing has set a screen before Start.
	/// </summary>
	void Start()
	{
		if (currentScreen == null)
		{
			SetScreen((int)ScreenType.SPLASH);
		}
	}

	public void SetScreen(SCREEN screenId, params object[] inputs)
	{
		SetScreen((int)screenId, inputs);
	}

	public void SetScreen(int screenId, params object[] inputs)
	{
		// Teardown order: the screen's Destroy, then the interface is parked or dropped, then the
		// old id's atlases are released, then the GameObject is destroyed.
		if (currentScreen != null)
		{
			currentScreen.Destroy();
			if (UIManager.Instance != null && UIManager.Instance.transform.IsChildOf(currentScreen.transform))
			{
				// the fight still reaches the village's interface (UIManager.Instance): it is put away, not destroyed with
				// the village; the village's next start makes a new one
				UIManager.Instance.transform.parent = transform;
				UIManager.Instance.gameObject.SetActive(false);
			}
			else if (screenId == (int)ScreenType.GAME && UIManager.Instance != null && UIManager.Instance.transform.parent == transform)
			{
				Destroy(UIManager.Instance.gameObject);
			}
			if (AtlasManager.Instance != null)
			{
				// currentScreenId still holds the leaving screen's id here.
				AtlasManager.Instance.DestroyWhenSwitchScene((ScreenType)currentScreenId);
			}
			Destroy(currentScreen.gameObject);
			currentScreen = null;
		}

		// These ids and flags change before the id is checked, so an unknown id returns with the
		// old screen gone and no new one; Update and FixedUpdate then do nothing.
		previousId = currentScreenId;
		currentScreenId = screenId;
		Global.isScreenLoaded = false;
		Global.isOnGameScreen = screenId == (int)ScreenType.GAME;
		Global.isOnFightScreen = screenId == (int)ScreenType.FIGHT;

		Type type;
		switch ((ScreenType)screenId)
		{
		case ScreenType.SPLASH:
			type = typeof(SplashScreen);
			break;
		case ScreenType.GAME:
			type = typeof(GameScreen);
			break;
		case ScreenType.FIGHT:
			type = typeof(FightScreen);
			break;
		case ScreenType.VIEW_OTHER:
			type = typeof(ViewOtherScreen);
			break;
		default:
			Debug.LogError("Director: unknown screen id " + screenId);
			return;
		}

		if (AtlasManager.Instance != null)
		{
			AtlasManager.Instance.InitWhenSwitchScene((ScreenType)screenId);
		}

		GameObject screenObject = new GameObject(type.Name);
		screenObject.transform.parent = container;
		screenObject.transform.localPosition = Vector3.zero;
		// Added before AddComponent, so the ChapterManager is already a child when GameScreen's
		// Awake runs.
		if (type == typeof(GameScreen))
		{
			// the village screen holds the chapter runner that GameScreen.InitAfterLoadPrefab starts (the tutorial)
			new GameObject("ChapterManager").AddComponent<ChapterManager>().transform.parent = screenObject.transform;
		}
		// AddComponent runs the screen's Awake, which sets its prefab paths, before Init gets the
		// inputs; null inputs become an empty array.
		currentScreen = (BaseScreen)screenObject.AddComponent(type);
		currentScreen.Init(inputs ?? new object[0]);
	}

	public void SwitchToGameScreen()
	{
		SetScreen((int)ScreenType.GAME);
	}

	public int GetPreviousScreenId()
	{
		return previousId;
	}

	public bool IsSplashScreen()
	{
		return currentScreenId == (int)ScreenType.SPLASH;
	}

	public bool IsGameScreen()
	{
		return currentScreenId == (int)ScreenType.GAME;
	}

	public bool IsFightScreen()
	{
		return currentScreenId == (int)ScreenType.FIGHT;
	}

	public bool IsViewOther()
	{
		return currentScreenId == (int)ScreenType.VIEW_OTHER;
	}

	void Update()
	{
		if (currentScreen == null)
		{
			return;
		}

		float elapsedSeconds = Time.deltaTime;
		int numTouches = CollectTouches(elapsedSeconds);
		// The screen sees this frame's touches before TouchController handles and removes the
		// ended ones.
		currentScreen.DoUpdate(elapsedSeconds, touches, numTouches);
		if (TouchController.Instance != null)
		{
			TouchController.Instance.HandleAndRemoveEndedTouches();
		}
	}

	void FixedUpdate()
	{
		if (currentScreen == null)
		{
			return;
		}

		// The touches are not read again here: the list from the last Update is reused, and
		// nothing is sent while touch updates are off.
		int numTouches = Global.shouldUpdateTouch ? UniTouch.numActive : 0;
		for (int i = 0; i < numTouches; i++)
		{
			touches[i] = UniTouch.listActive[i];
		}
		currentScreen.DoFixedUpdate(Time.fixedDeltaTime, touches, numTouches);
	}

	// Reads the device touches into UniTouch and hands the screen a copy of the active list, which it may shorten.
	private int CollectTouches(float elapsedSeconds)
	{
		if (TouchController.Instance == null)
		{
			return 0;
		}

		TouchController.Instance.DoUpdate();
		UniTouch.UpdateTouch(elapsedSeconds, UniTouch.listActive, UniTouch.numActive);
		// With touch updates off, UniTouch still tracks the fingers, but the screen gets no
		// touches.
		if (!Global.shouldUpdateTouch)
		{
			return 0;
		}

		int numTouches = UniTouch.numActive;
		for (int i = 0; i < numTouches; i++)
		{
			touches[i] = UniTouch.listActive[i];
		}
		// Clears slots left from frames with more fingers, so nothing past numTouches is stale.
		for (int i = numTouches; i < touches.Length; i++)
		{
			touches[i] = null;
		}
		return numTouches;
	}

	void OnApplicationPause(bool pause)
	{
		if (pause)
		{
			// Real time, so time scaling does not count: paused at 100 s and resumed at 160 s, the
			// screen gets SetTimePaused(60).
			pauseStartTime = Time.realtimeSinceStartup;
			Manager.notificationManager.SetupNotifications();
			if (currentScreen != null)
			{
				currentScreen.Pause();
			}
		}
		else
		{
			justBecomeActive = true;
			if (currentScreen != null)
			{
				currentScreen.SetTimePaused(Time.realtimeSinceStartup - pauseStartTime);
			}
			Invoke("ClearJustBecomeActive", 1f);
		}
	}

	private void ClearJustBecomeActive()
	{
		justBecomeActive = false;
	}

	// The player was idle too long: the connection is closed and an alert offers a reload.
	public void DisplayAnyBodyTherePopup()
	{
		if (SFSConnector.Self != null)
		{
			// A restart already waiting or running means the popup is not shown again.
			if (SFSConnector.Self.IsWaitingForRestart() || SFSConnector.Self.IsRestarting())
			{
				return;
			}
			SFSConnector.Self.WaitForRestart();
			SFSConnector.Self.Disconnect();
		}
		// Removing before adding leaves one subscription even when the popup is shown more than
		// once.
		CustomAlertManager.alertButtonClickedEvent -= ScheduleRestartGame;
		CustomAlertManager.alertButtonClickedEvent += ScheduleRestartGame;
		MyAndroidPlugins.ShowAlert(Localization.instance.Get("TextTakeBreak"), Localization.instance.Get("TextOnlineTooLong"), Localization.instance.Get("BtnReload"));
	}

	// Handler of the alert buttons: the reload button restarts the game from the splash scene.
	public void ScheduleRestartGame(string button)
	{
		// It unsubscribes first, so it acts once per popup; the pressed button goes on to
		// RestartGame unchanged.
		CustomAlertManager.alertButtonClickedEvent -= ScheduleRestartGame;
		if (SFSConnector.Self != null)
		{
			SFSConnector.Self.RestartGame(button);
		}
	}

	// Ends the current screen before the game restarts.
	public void Destroy()
	{
		// The same teardown as SetScreen, but the interface and atlases are left alone and no
		// screen follows.
		if (currentScreen != null)
		{
			currentScreen.Destroy();
			Destroy(currentScreen.gameObject);
			currentScreen = null;
		}
		previousId = currentScreenId;
		currentScreenId = -1;
		Global.isOnGameScreen = false;
		Global.isOnFightScreen = false;
		Global.isScreenLoaded = false;
	}
}
