// ChapterManager's core: its state, the action runner (Init, NextAction, FinishedAction), the saved progress and the buttons and messages no other part handles.
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Boomlagoon.JSON;
using Object = UnityEngine.Object;

public sealed partial class ChapterManager : MonoBehaviour
{
	#region Static state
	public const string TUTORIAL = "Tutorial";
	public const string COMIC = "Comic01";

	public static ChapterManager Instance;
	public static bool IsRunning;
	public static bool IsFirstStart = true;
	public static Action onChapterCompleted;

	public static bool IsLevel01Played;
	public static bool IsLevel02Played;
	public static bool IsLevel3Win;
	public static bool IsLevel3Lose;
	public static bool IsAttackLevel3;
	public static bool IsShowTutorialHand;
	public static bool ShowTrainTroopsHintArrow = true;
	public static TileObject.Type? shopFilter;

	public static JSONObject ChapterManagerData;
	public static JSONObject ChapterManagerTemp;

	public static bool IsTutorialRunning
	{
		// Instance must be set too. After Reset this is false even while a chapter object lingers.
		get { return IsRunning && Instance != null && Instance.ChapterName == TUTORIAL; }
	}

	public static bool IsTutorialCompleted
	{
		get { return IsChapterCompleted(TUTORIAL); }
	}

	public static bool WillChapterManagerLoad
	{
		get { return !IsTutorialCompleted; }
	}

	public static string LastVersion
	{
		get { return ReadKeyString("LastVersion"); }
		set { WriteKeyString("LastVersion", value); }
	}

	// Troops in the camps, and those plus the ones still in the barracks' queues.
	public static int TrainedUnit
	{
		// This is 0 when no screen is shown.
		get { return Director.Instance != null && Director.Instance.CurrentScreen != null ? Director.Instance.CurrentScreen.OcuppiedArmyCampSpace() : 0; }
	}

	public static int TotalUnit
	{
		get { return TrainedUnit + UnitTrainingManager.GetTotalTrainingUnits(); }
	}

	private static readonly Dictionary<string, Action<ChapterManager>> TUTORIAL_FUNCTIONS = new Dictionary<string, Action<ChapterManager>>
	{
		{ "PlayComic", cm => cm.PlayComic() },
		{ "PlayVideo", cm => cm.PlayVideo() },
		{ "PlayerAction", cm => cm.PlayerAction() },
		{ "Tween", cm => cm.Tween() },
		{ "PlayMusic", cm => cm.PlayMusic() },
		{ "ConfimMessage", cm => cm.ConfimMessage() },
		{ "StartFirstBattle", cm => cm.StartFirstBattle() },
		{ "ShowRatePopup", cm => cm.ShowRatePopup() },
		{ "CloseCampaign", cm => cm.StartCoroutine(cm._CloseCampaign(cm.CurrentActionParams.ContainsKey("delay") ? (long)cm.CurrentActionParams["delay"] : 10)) },
	};
	#endregion

	#region Action engine
	public string PrefabPath = "Prefabs/Chapters/";
	public ChapterInfor CurrentChapter;
	public string ChapterName;
	public GameObject ChapterGameObject;
	public List<ActionInfor> Actions;
	public int CurrentAction;
	public string CurrentActionName;
	public Dictionary<string, object> CurrentActionParams = new Dictionary<string, object>();
	public int ResumeChapter = -1;
	public bool IsResuming;
	public float NextActionInvoked = 0.1f;
	private Dictionary<string, Action<ChapterManager>> FunctionTable;
	private Dictionary<string, string> Environments = new Dictionary<string, string>();
	private bool actionFinished;

	public Dictionary<string, GameObject> GOCached = new Dictionary<string, GameObject>();
	public bool isPurchased;
	public UIObjectInfo.ButtonType? buttonFilter;
	public TileObject tileFilter;
	public bool DisableShop;
	private GameObject BtnShop;
	private GameObject BtnAttackObject;
	private UIButtonMessage BtnAttackMessage;
	private string BtnAttackFunction;
	private GameObject btnSkipAction;
	private bool Tween2;
	private bool playingAnimation;
	private UIRoot uiRoot;
	private GameObject MainCamera;

	private int numUnit = 3;
	private UnitTutorial[] units = new UnitTutorial[3];
	private Cannon javelineLauncher;
	#endregion

	#region Comic reader
	private Transform ComicReader, ComicPanel, TextPanel, ComicCamera, TextCamera;
	private UIDraggableCamera DraggableTextCamera;
	private UISprite ComicProgressBar;
	private float ComicTimes, ComicDelay, ComicDistance;
	private string ComicBasePath;
	private int CurrentComic, NextComic, PreviousComic, CurrentText, NextText, PreviousText;
	private Transform CurrentComicPage, NextComicPage, PreviousComicPage, CurrentTextPage, NextTextPage, PreviousTextPage;
	private int TextCount, OverallTextIndex;
	private bool IsCharacter;
	private float BeginComicCameraX, BeginTextCameraX, BeginTouchX, LastTouchX, LastDeltaX, LastPressed;
	private Vector2 lastDelta;
	private bool IsDragging, IsTapping, IsTransition, IsComicCameraChanged, hasDraggedToNextComic, hasMoved;
	private float minSwipe, maxTouch;
	private int CameraWidth, CameraHeight, ImageWidth, ImageHeight, HeadSize;
	private int CurrentMusic;
	private List<ChapterSoundResult> chapterSoundResults = new List<ChapterSoundResult>();
	private bool forcedStopMusic;
	private GameObject btnSkip;
	private float bubbleWaitTime, characterWaitTime;
	private GameObject leftBubble, leftBubbleTall, leftBubbleWhite, leftBubbleTallWhite;
	private GameObject rightBubble, rightBubbleTall, rightBubbleWhite, rightBubbleTallWhite;
	private GameObject leftCharacter, leftCharacter2, leftCharacter3, leftCharacter4;
	private GameObject rightCharacter, rightCharacter2, rightCharacter3;

	// Arabic text runs right to left, so the pages slide the other way.
	private bool IsReversedText
	{
		get { return Localization.instance != null && Localization.instance.currentLanguage == "Arab"; }
	}
	#endregion

	#region Start, run, finish
	/// <summary>
	/// Starts the chapter this screen plays (the opening comic on the splash, the tutorial in the village,
	/// a campaign chapter in a tutorial battle) unless it is done, resuming at the saved action.
	/// </summary>
	public void Init()
	{
		Instance = this;
		if (uiRoot == null) uiRoot = GetComponentInParent<UIRoot>() ?? (UIRoot)Object.FindObjectOfType(typeof(UIRoot));

		string name = TUTORIAL;
		// Inside a fight the chapter comes from the camp type, with two digits: type 3 loads
		// "Campaign03".
		if (Director.Instance != null && Director.Instance.IsSplashScreen()) name = COMIC;
		else if (Director.Instance != null && Director.Instance.IsFightScreen()) name = "Campaign" + FightScreen.campType.ToString("00");

		GameObject prefab = Resources.Load(PrefabPath + name) as GameObject;
		// A done chapter or a missing prefab leaves IsRunning false, so no action ever starts.
		if (IsChapterCompleted(name) || prefab == null)
		{
			IsRunning = false;
			return;
		}

		ChapterName = name;
		CurrentChapter = new ChapterInfor(name, null);
		CurrentChapter.Actions = prefab.GetComponentsInChildren<ActionInfor>(true).ToList();
		CurrentChapter.IsComic = CurrentChapter.Actions.Any(a => a.Name == "PlayComic");
		// "Comic01" gives 1, from the digits after "Comic".
		CurrentChapter.ComicIndex = name.StartsWith("Comic") ? int.Parse(name.Substring(5)) : 0;
		Actions = CurrentChapter.Actions;

		// The save made before the village loaded comes first, when there is one.
		JSONObject data = ChapterManagerTemp ?? ChapterManagerData;
		// The saved index is used only if the save belongs to this same chapter. Otherwise
		// everything runs from the start.
		ResumeChapter = data != null && data.ContainsKey("Chapter") && data.GetString("Chapter") == name ? (int)data.GetNumber("Action") : -1;
		if (data != null && data.ContainsKey("Level01Played"))
		{
			// The flags are OR'd in, so loading a save never clears a level already marked as
			// played.
			IsLevel01Played |= data.GetBoolean("Level01Played");
			IsLevel02Played |= data.GetBoolean("Level02Played");
		}

		IsRunning = true;
		CurrentChapter.RaiseInitEvent();
		StartCoroutine(_StartChapter());
	}

	/// <summary>
	/// Leaves the chapter that runs: the screen that held it is going away, or the game restarts.
	/// </summary>
	public static void Reset()
	{
		IsRunning = false;
		shopFilter = null;
		// This also drops a queued NextAction or FinishedTween, so the old chapter cannot step on
		// after the reset.
		if (Instance != null) Instance.CancelInvoke();
		Instance = null;
	}

	/// <summary>
	/// Runs the current action: its handler is the method of the action's name in FunctionTable.
	/// While resuming, the actions before the saved one only replay the states they leave behind.
	/// </summary>
	public void NextAction()
	{
		lock (this)
		{
			if (!IsRunning || CurrentChapter == null) return;

			while (CurrentAction < Actions.Count)
			{
				ActionInfor action = Actions[CurrentAction];
				CurrentActionName = action.Name;
				CurrentActionParams = action.Params;
				actionFinished = false;
				// Actions before the saved index only replay their InitState and ExitState, so the
				// game is left as if they had run, and none of their handlers start.
				IsResuming = CurrentAction < ResumeChapter;

				if (action.InitState != null) ResetState(action.InitState);
				if (IsResuming)
				{
					if (action.ExitState != null) ResetState(action.ExitState);
					CurrentAction++;
					continue;
				}

				Action<ChapterManager> function;
				// A handler must call FinishedAction itself when it is done, or the chapter stops
				// here. A name with no handler finishes at once.
				if (FunctionTable != null && FunctionTable.TryGetValue(action.Name, out function)) function(this);
				else FinishedAction();
				// One action runs per call. The next call comes from FinishedAction.
				return;
			}

			EndChapter();
		}
	}

	/// <summary>
	/// Ends the current action (once): leaves its exit state, saves the progress and moves on.
	/// </summary>
	public void FinishedAction()
	{
		lock (this)
		{
			if (!IsRunning || CurrentChapter == null || actionFinished || CurrentAction >= Actions.Count) return;
			// The flag makes a second finish of the same action, from a button or a timer, do
			// nothing until NextAction clears it.
			actionFinished = true;
			CancelInvoke("FinishedTween");

			ActionInfor action = Actions[CurrentAction];
			Dictionary<string, bool> exit = action.ExitState;
			// An action with a LoseExitState leaves that state instead when its action-test fails.
			if (action.LoseExitState != null && CurrentActionParams.ContainsKey("action-test") && !ActionTest((string)CurrentActionParams["action-test"]))
				exit = action.LoseExitState;
			if (exit != null) ResetState(exit);

			// The index moves on before saving, so the saved "Action" is the next action to run,
			// and a resume starts there.
			CurrentAction++;
			SaveProgress();
			// The delay, 0.1 seconds by default, runs the next action outside this call.
			Invoke("NextAction", NextActionInvoked);
		}
	}

	private void EndChapter()
	{
		if (CurrentChapter.ExitState != null) ResetState(CurrentChapter.ExitState);
		CurrentChapter.RaiseExitEvent();

		string completed = CompletedChapters();
		// Completed chapters are a comma-separated list. With "Comic01" done, ending the tutorial
		// saves "Comic01,Tutorial".
		SaveProgress(string.IsNullOrEmpty(completed) ? ChapterName : completed + "," + ChapterName);

		ClearHighlightArrow();
		buttonFilter = null;
		tileFilter = null;
		shopFilter = null;
		DisableShop = false;
		if (ObjectManager.Instance != null) EnableMoveTile(true);
		ShowShopButton(true);

		GameObject mainUI = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/MainUI");
		if (mainUI != null) mainUI.layer = (int)Layer.UI;
		GameObject panelChat = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/PanelChat");
		if (panelChat != null) NGUITools.SetLayer(panelChat, (int)Layer.UI);

		if (ChapterGameObject != null) Object.Destroy(ChapterGameObject);
		ChapterGameObject = null;
		CurrentChapter = null;
		// IsRunning goes false before the save and the callback. A handler that starts another
		// chapter then finds none running.
		IsRunning = false;
		if (Manager.gameData != null && Director.Instance != null && Director.Instance.IsGameScreen()) Manager.gameData.Save();

		// The callback fires last, after every filter, arrow and layer the chapter set has been
		// undone.
		if (onChapterCompleted != null) onChapterCompleted();
	}

	/// <summary>
	/// Shows or hides a piece of the game's interface while a chapter holds it.
	/// </summary>
	public void UISetActive(GameObject go, bool state)
	{
		if (go != null) NGUITools.SetActive(go, state);
	}

	private void ShowGooglePlayButton()
	{
		UISetActive(GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/MainUI/TopLeft/BtnGooglePlay"), true);
	}

	private void HideGooglePlayButton()
	{
		UISetActive(GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/MainUI/TopLeft/BtnGooglePlay"), false);
	}
	#endregion

	#region Progress in the game state (key "ChapterManager")
	private static string CompletedChapters()
	{
		JSONObject data = ChapterManagerTemp ?? ChapterManagerData;
		if (data != null && data.ContainsKey("Completed")) return data.GetString("Completed");
		// a returning player whose village was saved before chapters were recorded has done the tutorial
		// (the tutorial clears IsFirstStart as it starts, so while it runs nothing is done yet)
		return IsFirstStart || IsTutorialRunning ? string.Empty : TUTORIAL;
	}

	public static bool IsChapterCompleted(string name)
	{
		// Only exact names between commas count, so "Comic0" never matches "Comic01".
		return CompletedChapters().Split(',').Contains(name);
	}

	private void SaveProgress(string completed = null)
	{
		JSONObject data = new JSONObject();
		data.Add("Completed", completed ?? CompletedChapters());
		data.Add("Chapter", ChapterName);
		data.Add("Action", CurrentAction);
		data.Add("Level01Played", IsLevel01Played);
		data.Add("Level02Played", IsLevel02Played);

		lock (typeof(ChapterManager))
		{
			ChapterManagerData = data;
			// progress made before the village is loaded must outlive the load; progress made after it replaces it (a new
			// player's village loads at the login, before the comic)
			ChapterManagerTemp = Director.Instance == null || Director.Instance.IsSplashScreen() ? data : null;
		}
	}
	#endregion

	#region Buttons and messages
	/// <summary>
	/// The speech bubble's button: closes the talking characters and ends the action.
	/// </summary>
	private void SkipAction()
	{
		// A press during an animation or after the action ended does nothing.
		if (!IsRunning || actionFinished || playingAnimation || CurrentAction >= Actions.Count) return;

		if (Actions[CurrentAction].ExitState != null) StartCoroutine(_DoSkipAction());
		else FinishedAction();
	}

	/// <summary>
	/// The skip button (cheats only): ends the whole chapter at once.
	/// </summary>
	private void SkipAll()
	{
		if (!IsRunning || CurrentChapter == null) return;

		// Pending NextAction and FinishedTween calls are dropped. Moving the index past the end
		// makes any late FinishedAction return.
		CancelInvoke();
		CurrentAction = Actions.Count;
		EnableSkip(false);
		EndChapter();
	}

	/// <summary>
	/// The comic's close button: leaves the comic as its last page does.
	/// </summary>
	private void CloseComic()
	{
		if (!IsRunning || IsTransition) return;

		// The flag keeps a second press, or the last page, from closing the comic twice.
		IsTransition = true;
		FadeOutMusic();
		if (MainCamera != null && MainCamera.GetComponent<Camera>() != null) MainCamera.GetComponent<Camera>().enabled = true;
		OnFadeOutComplete();
	}

	private void OnStoryConfirmYes()
	{
		FinishedAction();
	}

	/// <summary>
	/// The player does not want the story: the comic or video that follows the question is skipped.
	/// </summary>
	private void OnStoryConfirmNo()
	{
		if (!IsRunning || actionFinished) return;

		// The next index is taken before FinishedAction, because FinishedAction moves
		// CurrentAction on and saves. The PlayComic and PlayVideo actions right after it are then
		// stepped over and the save is rewritten. NextAction is only queued through Invoke, so it
		// starts from the index set here. Example: at action 4, with 5 and 6 PlayComic and 7
		// anything else, the chapter goes on at 7.
		int next = CurrentAction + 1;
		FinishedAction();
		while (next < Actions.Count && (Actions[next].Name == "PlayComic" || Actions[next].Name == "PlayVideo")) next++;
		CurrentAction = next;
		SaveProgress();
	}

	private void OnClosePopupTrainTroops(GameObject popup)
	{
		if (!IsRunning || !CurrentActionParams.ContainsKey("player-action")) return;

		switch ((string)CurrentActionParams["player-action"])
		{
			case "train-barbarian":
			case "finish-training-barbarian":
				List<TileObject> barracks = GetTileObjectByType(TileObject.Type.BARRACK);
				if (barracks.Count > 0) barracks[0].ShowBuildingHintArrow(true);
				break;
			case "destroy-army-camp":
			case "show-colonial-fort":
			case "show-revenge":
				// The attack arrow shows only at 20 troops or more, counting those still queued in
				// the barracks.
				if (TotalUnit >= 20) ShowHighlightArrow("attack");
				break;
		}
	}

	/// <summary>
	/// A bought building shows its confirm and cancel buttons: the arrow points at confirm.
	/// </summary>
	private void OnTileObjectShowCancelConfirmButtons(GameObject buttons)
	{
		if (!IsRunning || buttons == null) return;

		ShowHighlightArrow(buttons.name, true, buttons);
	}
	#endregion
}
