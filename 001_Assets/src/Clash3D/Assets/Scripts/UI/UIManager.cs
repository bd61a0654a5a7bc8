/*
 * Drives the main game-screen HUD and the popups layered over it: resource labels and sliders,
 * notice badges, the shop, campaign and edit-village panels, profile views, visits to another
 * player's village, clan create and join results, and linking a Google Play account. Init sets up
 * the player's own village. InitViewOtherPlayer finds the same widgets again under ViewOtherMainUI
 * for a visited village. Both assign the static Instance that other code reaches through. Server
 * requests go through SFSConnector with this GameObject and the success and error callbacks given
 * as method-name strings, so replies arrive by name at methods such as LoadNoticesCallback or
 * LoadDataCallback. Popups are tracked as a two-slot stack in currentPopup and prevPopup through
 * SetPopup, and DisableUI and EnableUI hide and restore the HUD around full-screen panels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using UnityEngine;
using UnityEngine.SocialPlatforms;
using Boomlagoon.JSON;
using Sfs2X.Entities.Data;
using System.Text;
using P31RestKit;
using ProtoBuf;

/// <summary>
/// Sits on the UI root object. Most public widget fields are wired in the Inspector for the home
/// screen; InitViewOtherPlayer overwrites many of them with Find lookups under the visit HUD.
/// Invoke, InvokeRepeating, tween callbacks and server callbacks refer to methods here by string,
/// so renaming any of them silently breaks the call.
/// </summary>
public class UIManager : MonoBehaviour
{
	//SINGLETON
	public static UIManager Instance { get; private set; } //used for static function outside to use
	
	//COMPONENTS
	private UIShopBuilder uiShopBuilder;
	private UIShopTreasure uiShopTreasure;
	public UICampaign uiCampaign;
	private UIFriend uiFriend;
	
	//HANDLER
	private List<string> fullScreenPopup = new List<string>{ "PopupShop", "PopupCampaign", "PopupChosenShop" };
	
	//VARIABLES
	public UIPopup uiPopup;
	
	//SLIDERS
	public UISlider expSlider;
	public UISlider goldSlider;
	public UISlider waterSlider;
	public UISlider darkWaterSlider;	
	
	//LABELS
	public UILabel goldLabel;
	public UILabel gemLabel;
	public UILabel liquidLabel;
	public UILabel darkLiquidLabel;
	public UILabel levelLabel;
	public UILabel levelUsername;
	public UILabel expLabel;
	public UILabel shieldLabel;
	public UILabel trophyLabel;
	public StringProcessor maxGoldLabel;
	public StringProcessor maxWaterLabel;
	public StringProcessor maxDarkWaterLabel;
	public UILabel numBuilderLabel;
	
	//CUSTOM UI ALIGN
	public UITable topRightTable;
	public GameObject darkWaterPrefab;
	
	public Transform inboxNotice;
	public UILabel inboxNoticeNum;
	/// <summary>
	/// Defense and inbox counts last taken from the server notice list; the inbox badge shows their
	/// sum, capped at 99 by DisplayNoticesNumber.
	/// </summary>
	public int numDefenseNotices = 0;
	public int numInboxNotices = 0;
	
	public Transform leagueNotice;
	public UILabel leagueNoticeNum;
	
	public Transform shopNotice;
	public UILabel shopNoticeNum;
	
	public Transform achievementNotice;
	public UILabel achievementNoticeNumLabel;
	
	public TweenScale iconGoldSpriteTween;
	public TweenScale iconWaterSpriteTween;
	public TweenScale iconDarkWaterSpriteTween;
	public TweenScale iconExpSpriteTween;
	public TweenScale iconGemSpriteTween;
	
	public Transform levelUpAnimation;
	public GameObject levelUpSpinBg;
	public UILabel levelUpNumber;
	
	public Transform gainPearlAnimation;
	
	//PANEL
	public GameObject uiPanel;
	public UIPanel panelPopup;
	
	//POPUPS
	public Transform thisTransform;
	
	public GameObject thisPanel;
	/// <summary>
	/// Top of the two-slot popup stack kept by SetPopup; HidePopup and CloseShopOrCampaign drop it
	/// and fall back to prevPopup.
	/// </summary>
	public GameObject currentPopup = null;
	public GameObject secondPopup = null;
	
	//LOADING
	public LoadingSand loadingSand;
	
	//TRANSFORM VARIABLES
	public UIShop uiShop;
	public UIClanChat uiClanChat;
	
	public GameObject thisCamera;
	public GameObject mainUI;
	
	//HANDLER
	private GameObject prevPopup = null;
	private GameObject closeButton;
	
	public GameObject chatContainer = null;
	private UIDraggableChatPanel draggableChatPanel;
	
	private TweenScale panel;
	
	private float scaleDuration = 0.1F;
	private float tweenAlphaDuration = 0.2F;
	private float slideDuration = 0.2F;
	/// <summary>
	/// Repeat interval in seconds for the shield label refresh: 30 normally, set to 1 once less
	/// than 3600 seconds of shield remain.
	/// </summary>
	private int updateShieldTimeSeconds = 30;
	
	private bool animating = false; //Check if animating menu
	public bool hasDarkWater = false;
	
	public bool isShopOpening = false;
	
	private Transform tempUIPrefab;
	
	public UISprite mainBackground;
	
	//GAME OBJECT INFO
	public UIObjectInfo uiObjectInfo;
	
	public Camera gameScreenCamera;
	public Camera mainCamera;
	public bool isViewingOtherPlayer = false;
	public bool isUICampOpen = false;
	
	public GameObject fadePlane;
	
	UISprite btnInfoViewOther;
	
	/// <summary>
	/// Blocks overlapping visit, revenge and clan requests; it is set before a request is sent and
	/// cleared in that request's success or error callback.
	/// </summary>
	public bool isSendingRequest = false;
	/// <summary>
	/// Static so LoadPlayerData can read the target even when it runs later through Invoke.
	/// </summary>
	public static string selectedVisitUserId = string.Empty;
	public static string FAKE_GAME_CENTER_ID = "2000";
	
	GameObject openChatBtn;
	bool isRecording = false;	
	
	public UISprite leagueIcon;
	public UILabel leagueLabel;
	
	public UISprite otherLeagueIcon;
	public UILabel otherLeagueLabel;
	
	public GameObject helpShiftNotice;
	public UILabel helpShiftNoticeLabel;
	public GameObject loadingIndicator;
	
	public UIPopupEditVillage popupEditVillage;
	public EditVillageUI editVillageUI;
	
	/// <summary>
	/// Builds the HUD for the player's own village. Instance is assigned partway through, before
	/// the Instance.DisplayLeagueNoticesNumber call further down, and fakeScreen is looked up here
	/// so DestroyFakeScreen has a texture holder. The Find paths are absolute within the UI
	/// hierarchy; if a path no longer matches, .gameObject or GetComponent on the result throws and
	/// the rest of Init does not run.
	/// </summary>
	public void Init()
	{
		mainCamera = Director.Instance.currentScreen.screenCamera;
		
		isViewingOtherPlayer = false;
		thisTransform = transform;
		// The visit HUD shares this hierarchy, so it is switched off when showing the player's own
		// village.
		Utils.SetActive(thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI").gameObject, false);
		
		Global.isGemOnSale = false;
		
		int[] gemPrices;
		// Any market value other than "en" falls back to the Arabic gem price table.
		if (ServerConfig.Instance.GetMarket() == "en")
		{
			gemPrices = GameConstants.ENGLISH_PURCHASE_GEMS;
		}
		else
		{
			gemPrices = GameConstants.ARABIC_PURCHASE_GEMS;
		}
		
		// Rebuilds the static treasure list on each Init with five gem packs. Pack i reads index i
		// of gemPrices, GEM_SALES, GEM_SALE_PERCENTAGES and InAppBillingAndroid.strGems, so each
		// of those arrays needs at least five entries or this throws IndexOutOfRangeException.
		UIShopTreasure.LIST_ITEMS = new TreasureItem[]{new TreasureItem(TreasureItem.Type.GEM, "ShopTreasure_Pile_Of_Gems", gemPrices[0], "Store_Treasure_Ruby01", 0, 4.99f, GameConstants.GEM_SALES[0], GameConstants.GEM_SALE_PERCENTAGES[0], InAppBillingAndroid.strGems[0]),
											   new TreasureItem(TreasureItem.Type.GEM, "ShopTreasure_Bag_Of_Gems", gemPrices[1], "Store_Treasure_Ruby02", 0, 9.99f, GameConstants.GEM_SALES[1], GameConstants.GEM_SALE_PERCENTAGES[1], InAppBillingAndroid.strGems[1]),
											   new TreasureItem(TreasureItem.Type.GEM, "ShopTreasure_Sack_Of_Gems", gemPrices[2], "Store_Treasure_Ruby03", 0, 19.99f, GameConstants.GEM_SALES[2], GameConstants.GEM_SALE_PERCENTAGES[2], InAppBillingAndroid.strGems[2]),
											   new TreasureItem(TreasureItem.Type.GEM, "ShopTreasure_Box_Of_Gems", gemPrices[3], "Store_Treasure_Ruby04", 0, 49.99f, GameConstants.GEM_SALES[3], GameConstants.GEM_SALE_PERCENTAGES[3], InAppBillingAndroid.strGems[3]),
											   new TreasureItem(TreasureItem.Type.GEM, "ShopTreasure_Chest_Of_Gems", gemPrices[4], "Store_Treasure_Ruby05", 0, 99.99f, GameConstants.GEM_SALES[4], GameConstants.GEM_SALE_PERCENTAGES[4], InAppBillingAndroid.strGems[4]) };
		
		// When the chapter manager is going to load, MainUI is put on layer 20, the same layer the
		// chat panel's children are given further down.
		if (ChapterManager.WillChapterManagerLoad)
		{
			GameObject mainUIObj = thisTransform.Find("Camera/Anchor/Panel/MainUI").gameObject;
			if (mainUIObj != null)
			{
				mainUIObj.layer = 20;
			}
		}
		
		// LoadingSand lives in a separate UIClouds hierarchy and is found by its full scene path.
		loadingSand = GameObject.Find("UIClouds/Camera/Anchor/Panel/LoadingSand").gameObject.GetComponent<LoadingSand>();
		Instance = this;
		uiShop = gameObject.AddComponent<UIShop>();
		// Runs in the background; the coroutine waits a second before touching the pool, so the
		// rest of Init is not held up.
		StartCoroutine(CacheUICampaign());
		
		leagueIcon.gameObject.SetActive(true);
		leagueLabel.gameObject.SetActive(true);
		
		uiObjectInfo = thisTransform.Find("Camera/Anchor/PanelPopup/UIObjectInfoPanel").GetComponent<UIObjectInfo>();
		uiObjectInfo.Init(uiObjectInfo.gameObject);
		
		uiPopup.Init();
		
		if (ChapterManager.WillChapterManagerLoad)
		{
			GameObject uiClanChatObj = thisTransform.Find("Camera/Anchor/PanelChat").gameObject;
			if (uiClanChatObj != null)
			{
				NGUITools.SetChildLayer(uiClanChatObj.transform, 20);
			}
		}
		
		uiClanChat.Init();
		
		Utils.SetActive(levelUpAnimation.gameObject, false);
		Utils.SetActive(gainPearlAnimation.gameObject, false);
		
		HideNoticesNumber();
		HideShopNoticesNumber();
		// The achievement badge starts visible only if at least one achievement is waiting to be
		// claimed.
		if (UIAchievements.CountClaimAchievement() > 0)
		{
			DisplayAchievementNumber();
		}
		else
		{
			HideAchievementNoticesNumber();
		}
		
		HUDUser.Instance.Init();        
		
		LoadNotices();
		
		// When the previous screen id is 0, the loading transition is switched off directly here.
		if (Director.Instance.GetPreviousScreenId() == 0)
		{
			LoadingTransition.Instance.SetUnactive();
		}
		
		// The DAU report goes out five seconds after setup, through Invoke by method name.
		Invoke("SendDAUToServer", 5f);
		
		UIAchievements.UpdateLeagueAchievement(17, HUDUser.Instance.GetLeagueType(HUDUser.Instance.currentLeague));
		
		// Checked only on the player's own game screen, and not while moving to a fight, so a
		// visited village's trophies are not used.
		if (Global.isOnGameScreen && !Global.isViewingOther && !Global.isMovingToFightScreen && HUDUser.Instance != null)
		{
			UIAchievements.UpdateTrophyBuildingAchievement(7, HUDUser.Instance.GetTrophies());
		}
		
		ClearHelpShiftNotify();
		MyHelpshift.Instance.QueryNotificationCount(true);
		
		HideLoadingIndicator();
		
		// Check IAP
		PurchaseManager.Check();
		
		Instance.DisplayLeagueNoticesNumber();
		
		fakeScreen = transform.Find("Camera/Anchor/PanelPopup/DimPanel/FakeScreen").GetComponent< UITexture >();
		
		CONTINUE_AUTO_TAP_CHECK = true;
		// Starts a new online-time window when none exists yet, or when the player was offline at
		// least MIN_SECONDS_TO_RESET_CHECK_ONLINE. Otherwise the earlier start point carries over,
		// so time from before a short break still counts toward the long-play prompt.
		if (!AccountManager.checkOnlinePointTime.HasValue || AccountManager.offlineDurationSeconds >= GameConstants.MIN_SECONDS_TO_RESET_CHECK_ONLINE)
		{
			AccountManager.SetCheckOnlinePoint(SFSConnector.GetCurrentServerTime());
		}
		
		if (GameConstants.ENABLE_AUTOTAP_CHECK && !Global.isCheat)
		{
			// First check after 15 seconds, then one every 5 seconds until DoReturnHome cancels
			// it.
			InvokeRepeating("AutoTapCheckOnlineTime", 15f, 5f);
		}
	}
	
	/// <summary>
	/// Authenticates only when a retry is pending and the device is connected. The sign-in reminder
	/// is dropped for this session while the tutorial is unfinished. Once the tutorial is done, it
	/// is shown only to players who are not connected, and each showing raises a counter kept in
	/// PlayerPrefs (for example, 2 stored becomes 3).
	/// </summary>
	public void LoginGameService()
	{
		if (AccountManager.shouldAuthenticateGameService)
		{
			if (MyGooglePlay.IsConnectedToGooglePlay())
			{
				Debug.Log("<color=green> Login and Authenticate Google Play</color>");
				Social.localUser.Authenticate(ProcessGameCenterAuthentication);
			}
		}
		
		if (GoogleAchievement.shouldShowReminder == true && ChapterManager.IsTutorialCompleted == false)
		{
			Debug.Log("Tutorial is not completed, don't show the pop up reminder.");
			GoogleAchievement.shouldShowReminder = false;
		}
		
		if (GoogleAchievement.shouldShowReminder == true && ChapterManager.IsTutorialCompleted == true)
		{
			if (MyGooglePlay.IsConnectedToGooglePlay() == false)
			{
				GoogleAchievement.shouldShowReminder = false;
				// The count is saved at once, so it survives the app being closed while the popup
				// is open.
				int signInReminder = PlayerPrefs.GetInt(GoogleAchievement.GoogleSignInReminderKey, 0) + 1;
				PlayerPrefs.SetInt(GoogleAchievement.GoogleSignInReminderKey, signInReminder);
				PlayerPrefs.Save();
				UIPopup.Instance.SetContent(UIPopup.PopupType.SIGN_IN_REMINDER, null, null);
				
				Debug.Log("Show the SIGN IN REMINDER. Sign in reminder times : " + signInReminder);
			}
			else
			{
				GoogleAchievement.shouldShowReminder = false;
			}
		}
		
		UIAchievements.UpdateGoogleAchievements();
	}
	
	/// <summary>
	/// Compared as ints with the server's accStatus and gameServiceStatus fields; by C# default
	/// numbering ADD_NEW is 0 up to ACCOUNT_NOT_EXIST as 4, so the order must match the server's
	/// codes.
	/// </summary>
	public enum GameServiceStatus
	{
		ADD_NEW,
		ALREADY_ADDED,
		ANOTHER_ACCOUNT,
		DO_NOTHING,
		ACCOUNT_NOT_EXIST,
	}
	
	/// <summary>
	/// Trims both ends, strips emoji, then keeps only word characters (letters, digits,
	/// underscore), '.', '@' and '-'. For example, "  jo hn! " becomes "john". A null str throws at
	/// TrimStart.
	/// </summary>
	public static string RemoveSpecialCharacters(string str)
	{
		return Regex.Replace(Utils.RemoveEmoji(str.TrimStart().TrimEnd()), @"[^\w\.@-]", string.Empty);
	}
	
	/// <summary>
	/// Reached from the Social.localUser.Authenticate callback and from OnGooglePlayConnected. If
	/// the game screen is not loaded or there is no server connector yet, the flag is set back to
	/// true so a later LoginGameService call tries again. The server is queried only when the
	/// account is not already logged in through Google Play or its stored id differs from the
	/// connected one.
	/// </summary>
	public void ProcessGameCenterAuthentication(bool success = true)
	{
		if (success)
		{
			AccountManager.shouldAuthenticateGameService = false;
			if (Global.isScreenLoaded && Global.isOnGameScreen && SFSConnector.Self != null)
			{
				if (AccountManager.IsLoginUsingGooglePlay() == false || AccountManager.googleId != MyGooglePlay.GetGooglePlayID())
				{
					// During the tutorial, the Google Play id is used to load or link directly;
					// outside it, the server is only asked which account owns the id.
					if (ChapterManager.IsTutorialRunning)
					{
						SFSConnector.Self.LoadUsingGameCenter(this.gameObject, MyGooglePlay.GetGooglePlayID(), MyGooglePlay.GetGooglePlayEmail(), "LoadUsingGameCenterSuccess", "LoadUsingGameCenterError");
					}
					else
					{
						SFSConnector.Self.CheckGameServiceId(this.gameObject, MyGooglePlay.GetGooglePlayID(), MyGooglePlay.GetGooglePlayEmail(), "CheckGameServiceIdSuccess", "CheckGameServiceIdError");
					}
				}
				AccountManager.shouldAuthenticateGameService = false;
			}
			else
			{
				AccountManager.shouldAuthenticateGameService = true;
			}
		}
		else
		{
			// On failure, the remembered Google Play id is cleared so nothing later treats this
			// session as signed in.
			AccountManager.currentLoginGooglePlayId = string.Empty;
			Debug.Log("++++++++++Failed to authenticate");
		}
	}
	
	/// <summary>
	/// Handles the server's answer about which account owns the Google Play id. ANOTHER_ACCOUNT
	/// opens an alert with the other village's user id, town hall level, name and level, but only
	/// if that user id differs from the current one. ACCOUNT_NOT_EXIST offers to add the service to
	/// this village, but only when not already logged in through Google Play. Any other status
	/// leaves the UI unchanged.
	/// </summary>
	private void CheckGameServiceIdSuccess(ISFSObject objData)
	{
		int status = objData.GetInt("accStatus");
		if (status == (int)GameServiceStatus.ANOTHER_ACCOUNT)
		{
			Debug.Log("~~~~Another account/load new village :  " + objData.GetUtfString("userId") + " townHallLevel" + objData.GetInt("townHallLevel") + " " + objData.GetUtfString("name") + " userLevel " + objData.GetInt("level"));
			if (AccountManager.userId != objData.GetUtfString("userId"))
			{
				// HUMAN_CONFIRM, PLAY_LONG_TIME and FIRST_START_SCREEN are left open, so the alert
				// is added on top of them instead of clearing them.
				if (!UIPopup.Instance.IsPopupOpen(UIPopup.PopupType.HUMAN_CONFIRM)
					&& !UIPopup.Instance.IsPopupOpen(UIPopup.PopupType.PLAY_LONG_TIME)
					&& !UIPopup.Instance.IsPopupOpen(UIPopup.PopupType.FIRST_START_SCREEN))
				{
					UIPopup.Instance.CloseAllNoAnimation();
				}
				UIPopup.Instance.SetContent(UIPopup.PopupType.GAME_SERVICE_ALERT, null, objData.GetUtfString("userId"), objData.GetInt("townHallLevel"), objData.GetUtfString("name"), objData.GetInt("level"), false);
			}
		}
		else if (status == (int)GameServiceStatus.ACCOUNT_NOT_EXIST && AccountManager.IsLoginUsingGooglePlay() == false)
		{
			Debug.Log("~~~~Account not exist / Add game service to village");
			if (!GoogleAchievement.isAddGameServiceToAccountPopupShowing)
			{
				UIPopup.Instance.CloseAllNoAnimation();
				UIPopup.Instance.SetContent(UIPopup.PopupType.ADD_GAME_SERVICE_TO_VILLAGE, null, MyGooglePlay.GetGooglePlayID());
			}
			//Check if select human
			if (!UIPopup.Instance.IsPopupOpen(UIPopup.PopupType.HUMAN_CONFIRM)
				&& !UIPopup.Instance.IsPopupOpen(UIPopup.PopupType.PLAY_LONG_TIME)
				&& !UIPopup.Instance.IsPopupOpen(UIPopup.PopupType.FIRST_START_SCREEN))
			{
				UIPopup.Instance.CloseAllNoAnimation();
			}
			
			UIPopup.Instance.SetContent(UIPopup.PopupType.ADD_GAME_SERVICE_TO_VILLAGE, null, Social.localUser.id);
		}
	}
	
	private void CheckGameServiceIdError(int error)
	{
		Debug.LogError("CheckGameServiceIdError " + error);
	}
	
	/// <summary>
	/// Reply to the tutorial-time load. ADD_NEW stores the connected Google Play id as the
	/// account's google id, ALREADY_ADDED changes nothing, and ANOTHER_ACCOUNT raises the same
	/// alert as CheckGameServiceIdSuccess. DO_NOTHING, ACCOUNT_NOT_EXIST and unknown values match
	/// no case and do nothing.
	/// </summary>
	private void LoadUsingGameCenterSuccess(ISFSObject objData)
	{
		Debug.Log("###Load Using Google Play Success:  " + objData.GetUtfString("userId") + " gameServiceStatus " + objData.GetInt("gameServiceStatus") + " townHallLevel" + objData.GetInt("townHallLevel") + " " + objData.GetUtfString("name") + " userLevel " + objData.GetInt("level"));
		int status = objData.GetInt("gameServiceStatus");
		
		switch (status)
		{
		case (int)GameServiceStatus.ADD_NEW:
			Debug.Log("~~~~~~~~Status : " + status + "ADD NEW");
			AccountManager.googleId = MyGooglePlay.GetGooglePlayID();
			break;
		case (int)GameServiceStatus.ALREADY_ADDED:
			Debug.Log("~~~~~~~~Status : " + status + " ALREADY ADDED");
			break;
		case (int)GameServiceStatus.ANOTHER_ACCOUNT:
			Debug.Log("~~~~~~~~Status : " + status + "ANOTHER ACCOUNT / LOAD NEW VILLAGE");
			if (AccountManager.userId != objData.GetUtfString("userId"))
			{
				if (!UIPopup.Instance.IsPopupOpen(UIPopup.PopupType.HUMAN_CONFIRM)
					&& !UIPopup.Instance.IsPopupOpen(UIPopup.PopupType.PLAY_LONG_TIME)
					&& !UIPopup.Instance.IsPopupOpen(UIPopup.PopupType.FIRST_START_SCREEN))
				{
					UIPopup.Instance.CloseAllNoAnimation();
				}
				UIPopup.Instance.SetContent(UIPopup.PopupType.GAME_SERVICE_ALERT, null, objData.GetUtfString("userId"), objData.GetInt("townHallLevel"), objData.GetUtfString("name"), objData.GetInt("level"), false);
			}
			break;
		}
	}
	
	private void LoadUsingGameCenterError(int error)
	{
		Debug.Log("###LoadUsingGameCenterError " + error);
	}
	
	/// <summary>
	/// Both indicator methods do nothing when no indicator object is assigned.
	/// </summary>
	public void ShowLoadingIndicator()
	{
		if (loadingIndicator != null)
		{
			NGUITools.SetActive(loadingIndicator, true);
		}
	}
	
	public void HideLoadingIndicator()
	{
		if (loadingIndicator != null)
		{
			NGUITools.SetActive(loadingIndicator, false);
		}
	}
	
	/// <summary>
	/// Master switch for AutoTapCheckOnlineTime; Init sets it true before starting the repeating
	/// check.
	/// </summary>
	public static bool CONTINUE_AUTO_TAP_CHECK = false;
	
	int minuteOnlineIndex = 0;
	
	/// <summary>
	/// Repeating check for long continuous play. It is skipped while an opponent is loading or any
	/// request is in flight. The threshold index is the number of successful pearl taps, clamped to
	/// the last entry; for example, with three thresholds and five successes, index 2 is used. The
	/// popup opens once the seconds since checkOnlinePointTime reach that entry's minutes times 60,
	/// on the home, visit or replay screen. checkOnlinePointTime must have a value; Init sets one
	/// when it is missing.
	/// </summary>
	private void AutoTapCheckOnlineTime()
	{
		if (CONTINUE_AUTO_TAP_CHECK && !Global.loadingOpponent && !isSendingRequest && (UIInbox.Instance == null || !UIInbox.Instance.isSendingRequest))
		{
			minuteOnlineIndex = AccountManager.AUTOTAP_CLICK_PEARL_SUCCESS_NUMB;
			if (minuteOnlineIndex > GameConstants.AUTOTAP_CHECK_MINUTES_ONLINE.Length - 1)
			{
				minuteOnlineIndex = GameConstants.AUTOTAP_CHECK_MINUTES_ONLINE.Length - 1;
			}
			
			if ((SFSConnector.GetCurrentServerTime().Subtract(AccountManager.checkOnlinePointTime.Value).TotalSeconds >= GameConstants.GetAutoTapCheckMinuteOnline(minuteOnlineIndex) * 60)
				&& (Global.isOnGameScreen || Global.isViewingOther || FightScreen.isReplay))
			{
				if (Global.isScreenLoaded)
				{
					uiPopup.SetContent(UIPopup.PopupType.PLAY_LONG_TIME);
				}
			}
		}
	}
	
	/// <summary>
	/// Runs the restart only once: if a restart is already waiting or in progress it returns at
	/// once. Otherwise it marks the restart, disconnects, and on Android shows a native alert whose
	/// button is hooked to Director.ScheduleRestartGame. On other platforms nothing more is shown
	/// here.
	/// </summary>
	private void SaveAndKickCallback()
	{
		AccountManager.lastKickTime = null;
		if (SFSConnector.Self.IsWaitingForRestart() || SFSConnector.Self.IsRestarting())
		{
			return;
		}
		SFSConnector.Self.WaitForRestart();
		SFSConnector.Self.Disconnect();
		
		if (Application.platform == RuntimePlatform.Android)
		{
			CustomAlertManager.alertButtonClickedEvent += Director.Instance.ScheduleRestartGame;
			MyAndroidPlugins.ShowAlert(Localization.instance.Get("TextTakeBreak"), Localization.instance.Get("TextOnlineTooLong"), Localization.instance.Get("BtnReload"));
		}
	}
	
	private void EventShowKamcord()
	{
	}
	
	/// <summary>
	/// Opens the first-start popup when the player has no name yet, only on the player's own game
	/// screen.
	/// </summary>
	private void CheckPlayerName()
	{
		if (AccountManager.username == string.Empty && Global.isOnGameScreen && !Global.isViewingOther)
		{
			UIPopup.Instance.SetContent(UIPopup.PopupType.FIRST_START_SCREEN);
		}
	}
	
	/// <summary>
	/// True only when the name has at least two space-separated parts, the first parses as an int
	/// of at least 100000, and the second part's escaped form equals the fixed escape sequence
	/// below. A number below 100000, or a single-part name, gives false.
	/// </summary>
	bool IsReplacementName()
	{
		if (AccountManager.username == string.Empty)
		{
			return false;
		}
		
		string[] namePart = AccountManager.username.Split(' ');
		
		int x;
		bool isContainDigitInFirstPart = Int32.TryParse(namePart[0], out x);
		if (isContainDigitInFirstPart && x >= 100000 && namePart.Length > 1 && Utils.GetUnicodeString(namePart[1]) == "\\u0641\\u0632\\u0639\\u0629")
		{
			return true;
		}
		return false;
	}
	
	private void SendDAUToServer()
	{
		SFSConnector.Self.SendDAU();
	}
	
	/// <summary>
	/// After one second, spawns a UICampaign from the pool, parents it under uiPanel and despawns
	/// it straight away, so the instance goes back to the pool. uiCampaign is not assigned here, so
	/// OpenCampaign still spawns and initialises its own.
	/// </summary>
	IEnumerator CacheUICampaign()
	{
		if ( null == uiCampaign || null == uiCampaign.campaignPopup )
		{
			yield return new WaitForSeconds(1.0f);
			tempUIPrefab = MyPoolManager.Spawn("UICampaign");
			
			NGUITools.AddChildNoInstantiate(uiPanel, tempUIPrefab.gameObject, false);
			tempUIPrefab.name = "UICampaign"; 
			MyPoolManager.Despawn(tempUIPrefab);
		}
		yield break;
	}
	
	private void Test()
	{
		if (HUDUser.Instance.GetGold() < 50)
		{
			HUDUser.Instance.AddResource(HUDUser.UseResource.GOLD, HUDUser.Instance.GetMaxGoldCapacity(), false);
		}
		else
		{
			HUDUser.Instance.DeductResource(HUDUser.UseResource.GOLD, HUDUser.Instance.GetMaxGoldCapacity());
		}
		
		if (HUDUser.Instance.GetWater() < 50)
		{
			HUDUser.Instance.AddResource(HUDUser.UseResource.WATER, HUDUser.Instance.GetMaxWaterCapacity(), false);
		}
		else
		{
			HUDUser.Instance.DeductResource(HUDUser.UseResource.WATER, HUDUser.Instance.GetMaxWaterCapacity());
		}
	}
	
	#region GET/UPDATE NOTICE NUMBERS
	/// <summary>
	/// Asks for notices only on the game screen once account data has loaded and no shop or
	/// campaign is open; the reply arrives in LoadNoticesCallback.
	/// </summary>
	private void LoadNotices()
	{
		if (Director.Instance.IsGameScreen() && AccountManager.isDataLoaded && !Global.openingShopOrCampaign)
		{
			SFSConnector.Self.LoadNotices(this.gameObject, "LoadNoticesCallback", "LoadNoticesError");
		}
	}
	
	public int newNewsNotices = 0;
	/// <summary>
	/// Reads the server's notice list by type: 1 is inbox, 0 is defense, 2 with quantity 1 is a
	/// clan notice, and 3 is news. A later entry of the same type overwrites an earlier one. The
	/// stored counts and badge change only when the new sum differs from the stored sum. For
	/// example, stored 2 inbox plus 1 defense against new 3 plus 0 keeps the old pair, because both
	/// sums are 3. The method ends by sending MarkNotices(-1, -1) with the raw list.
	/// </summary>
	public void LoadNoticesCallback(JSONObject noticesJson)
	{
		JSONArray noticeJsonArray = noticesJson.GetArray("list");
		
		if (noticeJsonArray == null)
		{
			return;
		}
		
		// Stored before counting so the MarkNotices call at the end sends the list exactly as
		// received.
		AccountManager.noticeData = noticesJson.ToString();
		
		int numInboxNotice = 0;
		int numDefenseNotice = 0;
		bool isClanNotice = false;
		
		for (int index = 0; index < noticeJsonArray.Length; index++)
		{
			JSONObject noticeObj = noticeJsonArray[index].Obj;
			
			if (noticeObj.GetInt("type") == 1)
			{
				numInboxNotice = noticeObj.GetInt("quantity");
			}
			else if (noticeObj.GetInt("type") == 0)
			{
				numDefenseNotice = noticeObj.GetInt("quantity");
			}
			else if (noticeObj.GetInt("type") == 2 && noticeObj.GetInt("quantity") == 1) //IS CLAN
			{
				isClanNotice = true;
			}
			else if (noticeObj.GetInt("type") == 3)
			{
				newNewsNotices = noticeObj.GetInt("quantity");
			}
		}
		
		if (numInboxNotice + numDefenseNotice != numInboxNotices + numDefenseNotices)
		{
			numInboxNotices = numInboxNotice;
			numDefenseNotices = numDefenseNotice;
			DisplayNoticesNumber();
		}
		else
		{
			if (numInboxNotices + numDefenseNotices == 0)
			{
				HideNoticesNumber();
			}
		}
		
		// Marking the clan notice sends DoMarkNotices, whose reply comes back into this same
		// method.
		if (isClanNotice)
		{
			AccountManager.Self.CheckClan();
			MarkNotices(UIInbox.NoticeType.CLAN);
			isClanNotice = false;
		}
		
		ShowNewsNotices(newNewsNotices);
		
		SFSConnector.Self.MarkNotices(-1, -1, AccountManager.noticeData, this.gameObject, "UpdateReceivedNoticeCallback", "UpdateReceivedNoticeError");
	}
	
	void UpdateReceivedNoticeCallback(JSONObject noticesJson)
	{
	}
	
	void UpdateReceivedNoticeError(int error)
	{
		Debug.Log("@@@@@@UpdateReceivedNoticeError " + error);
	}
	
	/// <summary>
	/// A positive news count shares the help-shift badge; zero clears only the news part.
	/// </summary>
	void ShowNewsNotices(int numb)
	{
		if (numb > 0)
		{
			ShowHelpShiftNotify(numb, true);
		}
		else
		{
			ClearNewsNotice();
		}
	}
	
	/// <summary>
	/// The badge is shared with help-shift messages, so it is hidden only when UIPopupSetting holds
	/// no pending help-shift count.
	/// </summary>
	public void ClearNewsNotice()
	{
		newNewsNotices = 0;
		if (UIPopupSetting.helpShiftNoticeNumb == 0)
		{
			NGUITools.SetActive(helpShiftNotice, false);
		}
	}
	
	public void LoadNoticesError(int error)
	{
		HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error), Color.red, 0f, 2f, false, 1f, 0f, 0.5f, 0f);
	}
	
	
	/// <summary>
	/// Resets the shared help-shift count, hides the badge, and tells an open settings popup to
	/// clear its own marker.
	/// </summary>
	public void ClearHelpShiftNotify()
	{
		UIPopupSetting.helpShiftNoticeNumb = 0;
		NGUITools.SetActive(helpShiftNotice, false);
		
		Popup popup = UIPopup.Instance.GetOpeningPopup(UIPopup.PopupType.SETTINGS);
		if (popup != null)
		{
			(popup as UIPopupSetting).ClearHelpShiftNotif();
		}
	}
	
	/// <summary>
	/// News callers pass isNews true, so they show the badge without changing the help-shift count
	/// or the settings popup. The label shows "!" rather than a number.
	/// </summary>
	public void ShowHelpShiftNotify(int numb, bool isNews = false)
	{
		if (!NGUITools.GetActive(helpShiftNotice))
		{
			NGUITools.SetActive(helpShiftNotice, true);
		}
		
		if (!isNews)
		{
			UIPopupSetting.helpShiftNoticeNumb = numb;
			
			Popup popup = UIPopup.Instance.GetOpeningPopup(UIPopup.PopupType.SETTINGS);
			if (popup != null)
			{
				(popup as UIPopupSetting).ShowHelpShiftNotif();
			}
		}
		
		helpShiftNoticeLabel.text = "!";
	}
	
	/// <summary>
	/// Starts a chain driven by tween completion callbacks: scale up to 1.2 over 0.3 s, then
	/// GainPearlScaleDownAnimation back to 1 over 0.1 s, a 1 s pause, a 0.7 s move and shrink
	/// toward the gem icon, and FinishGainPearlAnimation. It runs only while mainUI is active. If
	/// an earlier run is still tweening, that run is cancelled and reset first, so overlapping
	/// calls restart the chain.
	/// </summary>
	public void GainPearlAnimation()
	{
		if (gainPearlAnimation != null && mainUI.activeSelf)
		{
			if (LeanTween.isTweening(gainPearlAnimation.gameObject))
			{
				Destroy(gainPearlAnimation.gameObject.GetComponent<TweenAlpha>());
				LeanTween.cancel(gainPearlAnimation.gameObject);
				FinishGainPearlAnimation();
			}
			
			//Animation
			gainPearlAnimation.localScale = new Vector3(0.5f, 0.5f, 1);
			NGUITools.SetActive(gainPearlAnimation.gameObject, true);
			TweenAlpha tween = TweenAlpha.Begin(gainPearlAnimation.gameObject, 0.3f, 1);
			tween.from = 0.3f;
			
			Hashtable ht = new Hashtable();
			ht.Add("onComplete", "GainPearlScaleDownAnimation");
			ht.Add("onCompleteTarget", gameObject);
			// The onComplete value is a method name that LeanTween calls on onCompleteTarget, so
			// it must match the method below.
			LeanTween.scale(gainPearlAnimation.gameObject, new Vector3(1.2f, 1.2f, 1f), 0.3f, ht);
			
			// The collect effect is parented to the main camera at its origin and despawned after
			// three seconds.
			Transform effect = EffectManager.Instance.AddAndReturn(EffectReference.Type.AchievementCollect, Vector3.zero);
			effect.name = "01_" + effect.name;
			effect.parent = this.mainCamera.transform;
			effect.localPosition = Vector3.zero;
			StartCoroutine(DespawnEffect(effect, 3.0f));
		}
	}
	
	private IEnumerator DespawnEffect(Transform effect, float delayTime)
	{
		yield return new WaitForSeconds(delayTime);
		MyPoolManager.Despawn(effect, delayTime);
	}
	
	/// <summary>
	/// Delays the pearl animation by 1.5 seconds.
	/// </summary>
	public void InvokeGainPearlAnimation()
	{
		Invoke("GainPearlAnimation", 1.5f);
	}
	
	void GainPearlScaleDownAnimation()
	{
		if (gainPearlAnimation != null)
		{
			Hashtable ht = new Hashtable();
			ht.Add("onComplete", "GainPearlMovingAnimation");
			ht.Add("onCompleteTarget", gameObject);
			LeanTween.scale(gainPearlAnimation.gameObject, Vector3.one, 0.1f, ht);
		}
	}
	
	public void GainPearlMovingAnimation()
	{
		Invoke("GainPearlMovingAnimationCallback", 1f);
	}
	
	/// <summary>
	/// Move and scale both last 0.7 s. Only the scale tween carries the Hashtable, so
	/// FinishGainPearlAnimation is triggered by the scale tween ending.
	/// </summary>
	void GainPearlMovingAnimationCallback()
	{
		if (gainPearlAnimation != null)
		{
			Hashtable ht = new Hashtable();
			ht.Add("onComplete", "FinishGainPearlAnimation");
			ht.Add("onCompleteTarget", gameObject);
			ht.Add("ease", LeanTweenType.easeInOutQuad);
			LeanTween.move(gainPearlAnimation.gameObject, NGUIMath.CalculateAbsoluteWidgetBounds(iconGemSpriteTween.transform).center, 0.7f).setEase(LeanTweenType.easeInOutQuad);
			LeanTween.scale(gainPearlAnimation.gameObject, new Vector3(0.24f, 0.24f, 0.24f), 0.7f, ht);
		}
	}
	
	/// <summary>
	/// Stops any tween, resets position and scale, and hides the pearl; DisableUI also calls it to
	/// cut the animation short.
	/// </summary>
	public void FinishGainPearlAnimation()
	{
		if (gainPearlAnimation != null)
		{
			LeanTween.cancel(gainPearlAnimation.gameObject);
			
			gainPearlAnimation.localPosition = Vector3.zero;
			gainPearlAnimation.localScale = Vector3.one;
			NGUITools.SetActive(gainPearlAnimation.gameObject, false);
		}
	}
	
	/// <summary>
	/// Caps the badge text at 99, so 120 notices show "99", and shows the badge whatever the sum.
	/// </summary>
	public void DisplayNoticesNumber()
	{
		inboxNoticeNum.text = (numInboxNotices + numDefenseNotices > 99) ? "99" : (numInboxNotices + numDefenseNotices).ToString();
		Utils.SetActive(inboxNotice.gameObject, true);
	}
	
	public void HideNoticesNumber()
	{
		if (inboxNotice != null)
		{
			NGUITools.SetActive(inboxNotice.gameObject, false);
		}
	}
	
	/// <summary>
	/// Shows a fixed "1" whenever HUDUser.isPromote is non-zero; the badge is left alone while
	/// viewing another village.
	/// </summary>
	public void DisplayLeagueNoticesNumber()
	{
		if (!Global.isViewingOther)
		{
			if (HUDUser.Instance.isPromote == 0)
			{
				HideLeagueNoticesNumber();
			}
			else
			{
				leagueNoticeNum.text = "1";
				NGUITools.SetActive(leagueNotice.gameObject, true);
			}
		}
	}
	
	public void HideLeagueNoticesNumber()
	{
		NGUITools.SetActive(leagueNotice.gameObject, false);
	}
	
	/// <summary>
	/// Shows the count of new shop buildings, or hides the badge when it is zero or below; left
	/// alone while viewing another village.
	/// </summary>
	public void DisplayShopNoticesNumber()
	{
		if (!Global.isViewingOther)
		{
			if (UIShop.totalNewBuildingsNum <= 0)
			{
				HideShopNoticesNumber();
			}
			else
			{
				shopNoticeNum.text = UIShop.totalNewBuildingsNum.ToString();
				NGUITools.SetActive(shopNotice.gameObject, true);
			}
		}
	}
	
	public void HideShopNoticesNumber()
	{
		shopNotice.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Left alone on the fight screen and while visiting; otherwise it shows the number of
	/// claimable achievements or hides the badge.
	/// </summary>
	public void DisplayAchievementNumber()
	{
		if (!Director.Instance.IsFightScreen() && !Global.isViewingOther)
		{
			if (UIAchievements.CountClaimAchievement() > 0)
			{
				achievementNoticeNumLabel.text = UIAchievements.CountClaimAchievement().ToString();
				
				if (achievementNotice != null)
				{
					NGUITools.SetActive(achievementNotice.gameObject, true);
				}
			}
			else
			{
				HideAchievementNoticesNumber();
			}
		}
	}
	
	public void HideAchievementNoticesNumber()
	{
		if (!Director.Instance.IsFightScreen() && !Global.isViewingOther)
		{
			NGUITools.SetActive(achievementNotice.gameObject, false);
		}
	}
	
	/// <summary>
	/// Uses the same type codes LoadNoticesCallback reads: inbox 1, defense 0 and clan 2. Inbox and
	/// defense are sent only when their count is positive and are zeroed locally before redrawing
	/// the badge. Clan always sends quantity 1.
	/// </summary>
	public void MarkNotices(UIInbox.NoticeType noticeType)
	{
		switch (noticeType)
		{
		case UIInbox.NoticeType.INBOX:
			if (numInboxNotices > 0)
			{
				DoMarkNotices(1, numInboxNotices);
				numInboxNotices = 0;
				DisplayNoticesNumber();
			}
			break;
		case UIInbox.NoticeType.DEFENSE:
			if (numDefenseNotices > 0)
			{
				DoMarkNotices(0, numDefenseNotices);
				numDefenseNotices = 0;
				DisplayNoticesNumber();
			}
			break;
		case UIInbox.NoticeType.CLAN:
			DoMarkNotices(2, 1);
			break;
		}
	}
	
	/// <summary>
	/// The server's reply goes to LoadNoticesCallback, so the badges are rebuilt from the list the
	/// server returns.
	/// </summary>
	void DoMarkNotices(int noticeType, int noticeQuantity)
	{
		SFSConnector.Self.MarkNotices(noticeType, noticeQuantity, string.Empty, this.gameObject, "LoadNoticesCallback", "MarkNoticesError");
	}
	
	public void MarkNoticesError(int error)
	{
		HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error), Color.red, 0f, 2f, false, 1f, 0f, 0.5f, 0f);
	}
	#endregion
	
	/// <summary>
	/// Picks the inbox tab only when inbox notices are waiting and defense notices are not; every
	/// other case, including both zero, gives the defense tab.
	/// </summary>
	public UIInbox.NoticeType GetHighPriorityMailTab()
	{
		if (numInboxNotices > 0 && numDefenseNotices == 0)
		{
			return UIInbox.NoticeType.INBOX;
		}
		return UIInbox.NoticeType.DEFENSE;
	}
	
	/********************************************************************/
	/********************* VIEW-OTHER HANDLING ***************************/
	/********************************************************************/
	public void InitViewOtherPlayer()
	{
		// Sets up the HUD for a visited village. The original MainUI is hidden and every widget
		// field is looked up again under ViewOtherMainUI, replacing the Inspector references. The
		// uiShop component is not added in this mode, which Destroy accounts for.
		isViewingOtherPlayer = true;
		thisTransform = transform;
		NGUITools.SetActive(thisTransform.Find("Camera/Anchor/Panel/MainUI").gameObject, false); //Hide original UI
		
		uiPanel = thisTransform.Find("Camera/Anchor/Panel").gameObject;
		thisCamera = thisTransform.Find("Camera").gameObject;
		gameScreenCamera = thisCamera.GetComponent<Camera>();
		mainUI = thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI").gameObject;
		
		loadingSand = GameObject.Find("UIClouds/Camera/Anchor/Panel/LoadingSand").gameObject.GetComponent< LoadingSand >();
		
		Instance = this;
		
		uiObjectInfo = thisTransform.Find("Camera/Anchor/PanelPopup/UIObjectInfoPanel").GetComponent< UIObjectInfo >();
		uiObjectInfo.Init(uiObjectInfo.gameObject);
		
		uiPopup = thisTransform.Find("Camera/Anchor/PanelPopup/Popup").GetComponent< UIPopup >();
		uiPopup.Init();
		
		uiClanChat = thisTransform.Find("Camera/Anchor/PanelChat/LeftCenter").GetComponent< UIClanChat >();
		uiClanChat.Init();
		
		panelPopup = thisTransform.Find("Camera/Anchor/PanelPopup").gameObject.GetComponent< UIPanel >();
		
		topRightTable = thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/TopRight/Table").gameObject.GetComponent< UITable >();
		darkWaterPrefab = thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/TopRight/Table/03_DarkWater").gameObject;
		
		goldLabel = thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/TopRight/Table/01_Gold/CurrencyLabel").gameObject.GetComponent< UILabel >();
		gemLabel = thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/TopRight/Table/04_Gem/GemLabel").gameObject.GetComponent< UILabel >();
		liquidLabel = thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/TopRight/Table/02_Water/LiquidLabel").gameObject.GetComponent< UILabel >();
		darkLiquidLabel = thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/TopRight/Table/03_DarkWater/LiquidLabel").gameObject.GetComponent< UILabel >();
		
		trophyLabel = thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/TopLeft/Cup/CupLabel").gameObject.GetComponent< UILabel >();
		levelLabel = thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/TopLeft/Level/LevelLabel").gameObject.GetComponent< UILabel >();
		levelUsername = thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/TopLeft/Level/UsernameTable/01_Username").gameObject.GetComponent< UILabel >();
		btnInfoViewOther = thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/TopLeft/Level/UsernameTable/02_BtnViewProfile").gameObject.GetComponent< UISprite >();
		
		maxGoldLabel = thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/TopRight/Table/01_Gold/MaxCurrencyLabel").gameObject.GetComponent<StringProcessor>();
		maxWaterLabel = thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/TopRight/Table/02_Water/MaxLiquidLabel").gameObject.GetComponent<StringProcessor>();
		maxDarkWaterLabel = thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/TopRight/Table/03_DarkWater/MaxLiquidLabel").gameObject.GetComponent<StringProcessor>();
		
		goldSlider = thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/TopRight/Table/01_Gold/ProgressBar").GetComponent<UISlider>();
		waterSlider = thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/TopRight/Table/02_Water/ProgressBar").GetComponent<UISlider>();
		darkWaterSlider = thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/TopRight/Table/03_DarkWater/ProgressBar").GetComponent<UISlider>();
		
		iconGoldSpriteTween = thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/TopRight/Table/01_Gold/CurrencyIcon").GetComponent<TweenScale>();
		iconWaterSpriteTween = thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/TopRight/Table/02_Water/LiquidIcon").GetComponent<TweenScale>();
		iconDarkWaterSpriteTween = thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/TopRight/Table/03_DarkWater/LiquidIcon").GetComponent<TweenScale>();
		iconExpSpriteTween = thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/TopLeft/Level/LevelStar").GetComponent<TweenScale>();
		iconGemSpriteTween = thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/TopRight/Table/04_Gem/GemIcon").GetComponent<TweenScale>();
		
		otherLeagueIcon = thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/TopLeft/Cup/LeagueIcon").GetComponent<UISprite>();
		otherLeagueIcon.gameObject.SetActive(true);
		otherLeagueLabel = thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/TopLeft/Cup/LeagueLabel").GetComponent<UILabel>();
		otherLeagueLabel.gameObject.SetActive(true);
		
		// The return button is wired in code to call ReturnHome on this object by name.
		UIButtonMessage btnReturnHome = thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/BottomLeft/BtnReturnHome").gameObject.GetComponent< UIButtonMessage >();
		btnReturnHome.target = this.gameObject;
		btnReturnHome.functionName = "ReturnHome";
		
		HUDUser.Instance.Init();
		
		HideLoadingIndicator();
		
		// Restarts the long-play check on the visit screen after 5 seconds. It reads the
		// checkOnlinePointTime set during the home screen's Init.
		if (GameConstants.ENABLE_AUTOTAP_CHECK && !Global.isCheat)
		{
			InvokeRepeating("AutoTapCheckOnlineTime", 5f, 5f);
		}
	}
	
	/// <summary>
	/// Resets the troop-training statics and maps temporary units, starts the fade-out, and runs
	/// DoReturnHome half a second later so the fade has begun before loading.
	/// </summary>
	public void ReturnHome()
	{
		UnitTrainingManager.ResetAllStaticVars();
		ClanCastle.MapTemporaryUnit();
		LoadingTransition.Instance.FadeOut(false, false);
		Invoke("DoReturnHome", 0.5f);
	}
	
	/// <summary>
	/// Stops the long-play timer, then rebuilds the home village from the cached user data if
	/// present, otherwise loads it from the server.
	/// </summary>
	void DoReturnHome()
	{
		CancelInvoke("AutoTapCheckOnlineTime");
		if (GameData.IsCachedUser())
		{
			AccountManager.Self.fromAnotherScreen = true;
			AccountManager.Self.LoadDataCallback(GameData.cacheUser);
		}
		else
		{
			AccountManager.Self.LoadGameData(true, string.Empty);
		}
	}
	
	/// <summary>
	/// Clearing Instance makes later UIManager.Instance null checks in other code treat the UI as
	/// gone.
	/// </summary>
	public void HideAllUI()
	{
		Instance = null;
		NGUITools.SetActiveChildren(uiPanel, false);
	}
	
	public void HideClouds()
	{
		LoadingTransition.Instance.FadeIn();
	}
	
	/// <summary>
	/// Redirects to DisplayOtherUserInfo while visiting. A league level of 0 or below shows the
	/// blank badge and an empty label. The dark water row is shown or hidden before
	/// topRightTable.Reposition, so the table closes the gap when the row is off.
	/// </summary>
	public void DisplayUserInfo()
	{
		if (isViewingOtherPlayer)
		{
			DisplayOtherUserInfo();
			return;
		}
		
		if (HUDUser.Instance.currentLeague > 0)
		{
			leagueIcon.spriteName = UIMyLeagueContent.leagueSpriteNames[HUDUser.Instance.GetLeagueType(HUDUser.Instance.currentLeague)];
			leagueLabel.text = HUDUser.Instance.GetLeagueLevelString(HUDUser.Instance.currentLeague);
		}
		else
		{
			leagueLabel.text = string.Empty;
			leagueIcon.spriteName = "LeagueBadge_Blank";
		}
		
		
		if (hasDarkWater)
		{
			NGUITools.SetActive(darkWaterPrefab, true);
			HUDUser.Instance.UpdateDisplayDarkWater(0, true);
			topRightTable.Reposition();
		}
		else
		{
			NGUITools.SetActive(darkWaterPrefab.gameObject, false);
			topRightTable.Reposition();
		}
		
		HUDUser.Instance.UpdateDisplayGold(0, true);
		HUDUser.Instance.UpdateDisplayWater(0, true);
		HUDUser.Instance.AddResource(HUDUser.UseResource.GEM, 0, true);
		HUDUser.Instance.AddExperience(0);
		UpdateLevelUI();
		
		UpdateMaxResourceUI(HUDUser.UseResource.GOLD);
		UpdateMaxResourceUI(HUDUser.UseResource.WATER);
		UpdateMaxResourceUI(HUDUser.UseResource.DARK_WATER);
		
		UpdateTrophyUI();
		UpdateNumBuilderUI();
		UpdateShieldTime();
		UpdateUsername(AccountManager.username);
	}
	
	public void UpdateLevelUI()
	{
		levelLabel.text = HUDUser.Instance.GetLevel().ToString();
	}
	
	public void UpdateUsername(string text)
	{
		levelUsername.text = text;
	}
	
	/// <summary>
	/// Each resource writes its capacity with N0 formatting (12000 becomes "12,000" under a culture
	/// that groups with commas) into a UIVariables entry, which ProcessString then puts into the
	/// localized template. isUpgradeStorage also refreshes that resource's slider. For dark water,
	/// a hidden row is first switched on and the table repositioned; the max label is updated even
	/// when hasDarkWater is false.
	/// </summary>
	public void UpdateMaxResourceUI(HUDUser.UseResource rType, bool isUpgradeStorage = false)
	{
		switch (rType)
		{
		case HUDUser.UseResource.GOLD:
			UIVariables.AddVar("maxGold", HUDUser.Instance.GetMaxGoldCapacity().ToString("N0"));
			maxGoldLabel.ProcessString("MainScreen_MaxGold");
			if (isUpgradeStorage)
			{
				HUDUser.Instance.UpdateGoldSlider();
			}
			break;
		case HUDUser.UseResource.WATER:
			UIVariables.AddVar("maxEli", HUDUser.Instance.GetMaxWaterCapacity().ToString("N0"));
			maxWaterLabel.ProcessString("MainScreen_MaxEli");
			if (isUpgradeStorage)
			{
				HUDUser.Instance.UpdateWaterSlider();
			}
			break;
		case HUDUser.UseResource.DARK_WATER:
			if (hasDarkWater)
			{
				if (!darkWaterPrefab.active)
				{
					NGUITools.SetActive(darkWaterPrefab, true);
					HUDUser.Instance.AddResource(HUDUser.UseResource.DARK_WATER, 0, false);
					topRightTable.Reposition();
				}
				else if (isUpgradeStorage)
				{
					HUDUser.Instance.UpdateDarkWaterSlider();
				}
			}
			
			UIVariables.AddVar("maxDarkEli", HUDUser.Instance.GetMaxDarkWaterCapacity().ToString("N0"));
			maxDarkWaterLabel.ProcessString("MainScreen_MaxDarkEli");
			break;
		}
	}
	
	/// <summary>
	/// Label text comes from Utils.GetCorrectString with the current screen's free-builder and
	/// max-builder counts.
	/// </summary>
	public void UpdateNumBuilderUI()
	{
		numBuilderLabel.text = Utils.GetCorrectString(Director.Instance.currentScreen.NumFreeBuilder(), Director.Instance.currentScreen.MaxBuilder());
	}
	
	public void UpdateTrophyUI()
	{
		trophyLabel.text = HUDUser.Instance.GetTrophies().ToString("N0");
	}
	
	float CalculatePercentage(int curValue, int maxValue)
	{
		return (float)curValue / (float)maxValue;
	}
	
	/// <summary>
	/// A userDarkWater of -1 means the visited village has no dark water row. The visited player's
	/// gold, water, gem and capacities are written into HUDUser, replacing what it held;
	/// DoReturnHome later reloads the player's own data.
	/// </summary>
	public void DisplayOtherUserInfo()
	{
		if (ViewOtherScreen.userDarkWater != -1){
			HUDUser.Instance.SetMaxDarkWaterCapacity(ViewOtherScreen.userMaxDarkWater);
			NGUITools.SetActive(darkWaterPrefab, true);
			HUDUser.Instance.SetDarkWaterViewOther(ViewOtherScreen.userDarkWater);
			HUDUser.Instance.UpdateDisplayDarkWater(0, true);
			UpdateMaxResourceUI(HUDUser.UseResource.DARK_WATER);
			topRightTable.Reposition();
		}else{
			NGUITools.SetActive(darkWaterPrefab, false);
			topRightTable.Reposition();
		}
		
		HUDUser.Instance.SetGoldViewOther(ViewOtherScreen.userGold);
		HUDUser.Instance.SetWaterViewOther(ViewOtherScreen.userWater);
		HUDUser.Instance.SetGem(ViewOtherScreen.userGem);
		HUDUser.Instance.SetMaxGoldCapacity(ViewOtherScreen.userMaxGold);
		HUDUser.Instance.SetMaxWaterCapacity(ViewOtherScreen.userMaxWater);
		HUDUser.Instance.UpdateDisplayGold(0, true);
		HUDUser.Instance.UpdateDisplayWater(0, true);
		HUDUser.Instance.AddResource(HUDUser.UseResource.GEM, 0, false);
		
		levelLabel.text = HUDUser.Instance.GetLevel().ToString();
		
		UpdateMaxResourceUI(HUDUser.UseResource.GOLD);
		UpdateMaxResourceUI(HUDUser.UseResource.WATER);
		
		UpdateTrophyUI();
		UpdateUsername(Utils.ChatUnescape(ViewOtherScreen.playerName));
		// Re-anchors the profile button after the username text changes, so it follows the new
		// label width.
		btnInfoViewOther.ResetAnchors();
		btnInfoViewOther.UpdateAnchors();
		
		if (ViewOtherScreen.userLeagueLevel > 0)
		{
			otherLeagueIcon.gameObject.SetActive(true);
			otherLeagueIcon.spriteName = UIMyLeagueContent.leagueSpriteNames[HUDUser.Instance.GetLeagueType(ViewOtherScreen.userLeagueLevel)];
			otherLeagueLabel.gameObject.SetActive(true);
			otherLeagueLabel.text = HUDUser.Instance.GetLeagueLevelString(ViewOtherScreen.userLeagueLevel);
		}
		else
		{
			otherLeagueLabel.text = string.Empty;
			otherLeagueIcon.spriteName = "LeagueBadge_Blank";
		}
	}
	
	/// <summary>
	/// A null time means no shield, so the localized none text is shown. Otherwise the refresh
	/// interval is 30 seconds, or 1 when less than an hour remains; for example, 5400 seconds left
	/// gives 30. The repeat is started only if DoUpdateShieldTime is not already invoking, so an
	/// interval already running is kept.
	/// </summary>
	public void UpdateShieldTime()
	{
		string shieldTimeLeft = UIShopShield.GetShieldTimeLeft();
		if (shieldTimeLeft == null)
		{
			shieldLabel.text = Localization.instance.Get("MainScreen_None");
		}
		else
		{
			shieldLabel.text = shieldTimeLeft;
			updateShieldTimeSeconds = 30;
			if (UIShopShield.GetSecondsShieldTimeLeft() < 3600)
			{
				updateShieldTimeSeconds = 1;
			}
			
			if (!IsInvoking("DoUpdateShieldTime"))
			{
				InvokeRepeating("DoUpdateShieldTime", 0f, updateShieldTimeSeconds);
			}
		}
	}
	
	/// <summary>
	/// Repeating tick that rewrites the label; when the shield has ended it falls back to the
	/// localized none text.
	/// </summary>
	public void DoUpdateShieldTime()
	{
		string shieldTimeLeft = UIShopShield.GetShieldTimeLeft();
		shieldLabel.text = shieldTimeLeft;
		if (shieldTimeLeft == null)
		{
			shieldLabel.text = Localization.instance.Get("MainScreen_None");
			CancelInvoke("UpdateShieldTime");
		}
		if (updateShieldTimeSeconds > 1 && UIShopShield.GetSecondsShieldTimeLeft() < 3600)
		{
			updateShieldTimeSeconds = 1;
			CancelInvoke("UpdateShieldTime");
			InvokeRepeating("UpdateShieldTime", 0f, updateShieldTimeSeconds);
		}
	}
	
	/// <summary>
	/// Error callback of SaveWithCallback in LoadCampaign. It clears the request flag, shows the
	/// generic error popup and fades back in to undo the fade-out.
	/// </summary>
	public void HandleErrorParse(int error)
	{
		isSendingRequest = false;
		OpenPopupError(Localization.instance.Get("Error_LabelContent"));
		LoadingTransition.Instance.FadeIn();
	}
	
	/// <summary>
	/// Static variant for callers without an instance; it needs Instance to be set.
	/// </summary>
	public static void HandleErrorParse()
	{
		Instance.OpenPopupError(Localization.instance.Get("Error_LabelContent"));
	}
	
	public TileObject showHighlightArrow = null;
	
	public void HideHighlightArrow()
	{
		if (showHighlightArrow != null)
		{
			showHighlightArrow.ShowBuildingHintArrow(false);
			showHighlightArrow = null;
		}
	}
	
	/// <summary>
	/// Looks only at the first barrack that is not upgrading, then stops. If that barrack is
	/// selected, the train-button arrow is shown through UIObjectInfo and null is returned.
	/// Otherwise the barrack gets a hint arrow for three seconds and is returned. The result is
	/// null when there are no barracks or all are upgrading.
	/// </summary>
	public TileObject ShowBarrackHighlightArrow()
	{
		TileObject barrack = null;
		List<BaseBarrack> list = BarrackManager.Instance.listBarracks;
		
		if (list != null && list.Count > 0)
		{
			for (int a = 0; a < list.Count; a ++)
			{
				if (!list[a].isUpgrading)
				{
					if (list[a].IsSelected())
					{
						if (UIObjectInfo.Instance != null)
						{
							UIObjectInfo.Instance.ShowHighlightArrowForTrain();
						}
					}
					else
					{
						barrack = list[a];
						showHighlightArrow = list[a];
						showHighlightArrow.ShowBuildingHintArrow(true);
						Invoke("HideHighlightArrow", 3f);
					}
					break;
				}
			}
		}
		return barrack;
	}
	
	/********************************************************************/
	/************************* OPENING SCREENS ***************************/
	/********************************************************************/
	void OpenCampaign()
	{
		// Refused while a chapter is resuming, a popup or the chat panel is animating, or the
		// screen has not finished loading.
		if ((ChapterManager.IsRunning && ChapterManager.Instance.IsResuming) || Global.isAnimatingPopup || (UIDraggableChatPanel.Instance != null && UIDraggableChatPanel.Instance.isAnimating) || !Global.isScreenLoaded)
		{
			return;
		}
		
		TileObject barrack = null;
		// Without trained units the campaign does not open. The player may get a barrack arrow and
		// a "need more troops" fly text, the camera is pushed to the arrowed barrack (or the first
		// barrack), and the chapter manager is sent OnOpenCampaignWithoutTroop.
		if (!UnitTrainingManager.HasUnit())
		{
			if (ChapterManager.TrainedUnit == 0 && showHighlightArrow == null && ChapterManager.ShowTrainTroopsHintArrow && !UIObjectInfo.Instance.showHighlightArrowClan)
			{
				barrack = ShowBarrackHighlightArrow();
			}
			if (ChapterManager.IsRunning && ChapterManager.Instance != null)
			{
				ChapterManager.Instance.SendMessage("HideHighlightArrow", SendMessageOptions.DontRequireReceiver);
			}
			
			HUDRoot.Instance.AddFlyText(new Vector3(0, 0, 0), Localization.instance.Get("FlyText_NeedMoreTroop"), Color.red, 0.00f, 2.00f, true);
			UIDraggableChatPanel.Instance.CloseChatPanel();
			if (BarrackManager.Instance.listBarracks.Count > 0)
			{
				if (barrack != null)
				{
					(Director.Instance.CurrentScreen as GameScreen).gameCamera.ImpulseTo(barrack.transform.position.x, barrack.transform.position.z, 200f);
				}
				else
				{
					(Director.Instance.CurrentScreen as GameScreen).gameCamera.ImpulseTo(BarrackManager.Instance.listBarracks[0].transform.position.x, BarrackManager.Instance.listBarracks[0].transform.position.z, 200f);
				}
			}
			
			if (ChapterManager.Instance != null)
			{
				ChapterManager.Instance.SendMessage("OnOpenCampaignWithoutTroop", null, SendMessageOptions.DontRequireReceiver);
			}
		}
		else
		{
			if (showHighlightArrow != null)
			{
				showHighlightArrow.ShowBuildingHintArrow(false);
			}
			// Loads the campaign atlas, then spawns and initialises the campaign popup on first
			// use; later opens reuse it through SetPopup and Open.
			AtlasManager.Instance.LoadUICampaign();
			if (uiCampaign == null || uiCampaign.campaignPopup == null)
			{
				tempUIPrefab = MyPoolManager.Spawn("UICampaign");
				NGUITools.AddChildNoInstantiate(uiPanel, tempUIPrefab.gameObject, false);
				tempUIPrefab.name = "UICampaign";
				uiCampaign = tempUIPrefab.GetComponent<UICampaign>();
				uiCampaign.Init(tempUIPrefab.gameObject);
			}
			
			SetPopup(uiCampaign.campaignPopup);
			uiCampaign.Open();
			
			if (ChapterManager.Instance != null)
			{
				ChapterManager.Instance.SendMessage("OnOpenCampaign", uiCampaign.transform, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
	
	/// <summary>
	/// The clan and train arrows are hidden even when the open is refused. The shop opens only when
	/// no campaign panel is open and the builder manager allows calling a builder. Its prefab is
	/// spawned per device on first use and then reused.
	/// </summary>
	private void OpenShop()
	{
		if (UIObjectInfo.Instance != null)
		{
			UIObjectInfo.Instance.HideHighlightArrowForClan();
			UIObjectInfo.Instance.HideHighlightArrowForTrainImmediate();
		}
		
		if (ChapterManager.IsRunning && ChapterManager.Instance.IsResuming || Global.isAnimatingPopup || !Global.isScreenLoaded)
		{
			return;
		}
		
		if (!isUICampOpen && Global.isScreenLoaded && Director.Instance.CurrentScreen.BuilderManager != null && Director.Instance.CurrentScreen.BuilderManager.canCallBuiler)
		{
			UIPopup.Instance.CloseAll();
			if ( null == uiShop.shopPopup )
			{
				tempUIPrefab = MyPoolManager.SpawnBaseOnDevice("UIShop");
				NGUITools.AddChildNoInstantiate(uiPanel, tempUIPrefab.gameObject, false);
				tempUIPrefab.name = tempUIPrefab.name; 
				uiShop.Init(tempUIPrefab.gameObject);
			}
			
			SetPopup(uiShop.shopPopup);
			uiShop.Open();
			
			if (ChapterManager.Instance != null)
			{
				ChapterManager.Instance.SendMessage("OnOpenShop", this.transform, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
	
	private void OpenShopBuilder()
	{
		// Same lazy-spawn pattern as OpenShop, also refused while a shop is opening. Init runs
		// only when the pooled instance has no shopPopup yet, so an instance already initialised
		// is not set up twice.
		if (!isShopOpening && !isUICampOpen && Global.isScreenLoaded && Director.Instance.CurrentScreen.BuilderManager != null && Director.Instance.CurrentScreen.BuilderManager.canCallBuiler)
		{
			if (UIObjectInfo.Instance != null)
			{
				UIObjectInfo.Instance.HideHighlightArrowForClan();
				UIObjectInfo.Instance.HideHighlightArrowForTrainImmediate();
			}
			UIPopup.Instance.CloseAll();
			if ( null == uiShop.uiShopBuilder )
			{
				tempUIPrefab = MyPoolManager.Spawn("UIShopBuilder");
				NGUITools.AddChildNoInstantiate(uiPanel, tempUIPrefab.gameObject, false); 
				tempUIPrefab.name = "UIShopBuilder";
				uiShop.uiShopBuilder = tempUIPrefab.GetComponent<UIShopBuilder>();
				if (uiShop.uiShopBuilder.shopPopup == null)
				{
					uiShop.uiShopBuilder.Init(tempUIPrefab.gameObject);
				}
			}
			
			SetPopup(uiShop.uiShopBuilder.shopPopup);
			uiShop.uiShopBuilder.Open();
		}
	}
	
	void OpenShopShield()
	{
		// Same guard and lazy spawn as OpenShopBuilder, for the shield shop.
		if (!isShopOpening && !isUICampOpen && Global.isScreenLoaded && Director.Instance.CurrentScreen.BuilderManager != null && Director.Instance.CurrentScreen.BuilderManager.canCallBuiler)
		{
			if (UIObjectInfo.Instance != null)
			{
				UIObjectInfo.Instance.HideHighlightArrowForClan();
				UIObjectInfo.Instance.HideHighlightArrowForTrainImmediate();
			}
			UIPopup.Instance.CloseAll();
			if ( null == uiShop.uiShopShield )
			{
				tempUIPrefab = MyPoolManager.Spawn("UIShopShield");
				NGUITools.AddChildNoInstantiate(uiPanel, tempUIPrefab.gameObject, false); 
				tempUIPrefab.name = "UIShopShield";
				uiShop.uiShopShield = tempUIPrefab.GetComponent<UIShopShield>();
				if (uiShop.uiShopShield.shopPopup == null)
				{
					uiShop.uiShopShield.Init(tempUIPrefab.gameObject);
				}
			}
			
			SetPopup(uiShop.uiShopShield.shopPopup);
			uiShop.uiShopShield.Open(true);
		}
	}
	
	public void OpenShopTreasure()
	{
		// Same guards as the other shops except the builder check, so the treasure shop opens even
		// when no builder can be called.
		if (!isShopOpening && !isUICampOpen && Global.isScreenLoaded)
		{
			if (UIObjectInfo.Instance != null)
			{
				UIObjectInfo.Instance.HideHighlightArrowForClan();
				UIObjectInfo.Instance.HideHighlightArrowForTrainImmediate();
			}
			UIPopup.Instance.CloseAll();
			if ( null == uiShop.uiShopTreasure )
			{
				tempUIPrefab = MyPoolManager.Spawn("UIShopTreasure");
				NGUITools.AddChildNoInstantiate(uiPanel, tempUIPrefab.gameObject, false); 
				tempUIPrefab.name = "UIShopTreasure";
				uiShop.uiShopTreasure = tempUIPrefab.GetComponent<UIShopTreasure>();
				if (uiShop.uiShopTreasure.shopPopup == null)
				{
					uiShop.uiShopTreasure.Init(tempUIPrefab.gameObject);
				}
			}
			
			SetPopup(uiShop.uiShopTreasure.shopPopup);
			uiShop.uiShopTreasure.Open(true);
		}
	}
	
	public void OpenShopTreasureNotFromMain()
	{
		// Has no guards. HidePopup first closes whatever popup is current, then the treasure shop
		// is spawned if needed and pushed.
		HidePopup();
		if ( null == uiShop.uiShopTreasure )
		{
			tempUIPrefab = MyPoolManager.Spawn("UIShopTreasure");
			NGUITools.AddChildNoInstantiate(uiPanel, tempUIPrefab.gameObject, false); 
			tempUIPrefab.name = "UIShopTreasure";
			uiShop.uiShopTreasure = tempUIPrefab.GetComponent<UIShopTreasure>();
			if (uiShop.uiShopTreasure.shopPopup == null)
			{
				uiShop.uiShopTreasure.Init(tempUIPrefab.gameObject);
			}
		}
		
		SetPopup(uiShop.uiShopTreasure.shopPopup);
		uiShop.uiShopTreasure.Open(true);
	}
	
	/// <summary>
	/// Set while edit-village opening is in progress; cleared when the open is refused or by
	/// DestroyFakeScreen.
	/// </summary>
	public bool isOpenningEditVillage = false;
	
	void OpenEditVillage()
	{
		// A capture already in progress blocks a second open.
		if (Global.isTakingScreenhot)
		{
			return;
		}

		isOpenningEditVillage = true;
		if (UIObjectInfo.Instance != null)
		{
			UIObjectInfo.Instance.HideHighlightArrowForClan();
			UIObjectInfo.Instance.HideHighlightArrowForTrainImmediate();
		}
		
		if ((ChapterManager.IsRunning && ChapterManager.Instance.IsResuming) || Global.isAnimatingPopup || !Global.isScreenLoaded)
		{
			isOpenningEditVillage = false;
			return;
		}
		
		// Reset because GetScreenShotCallback counts up to the number of layouts.
		screenShotCount = 0;
		
		if (!isUICampOpen && Global.isScreenLoaded && Director.Instance.CurrentScreen.BuilderManager != null && Director.Instance.CurrentScreen.BuilderManager.canCallBuiler)
		{
			Global.isTakingScreenhot = true;
			hasToSetUpOtherLayouts = false;
			UIPopup.Instance.CloseAll();
			UIClanChat.Instance.HideTipbox();
			ObjectManager.Instance.DespawnBlockPaths();
			if (ObjectManager.Instance.currentObject != null)
			{
				
				ObjectManager.Instance.currentObject.HideNameAndRangerCircleImmediate();
				ObjectManager.Instance.currentObject.UnSelect(false, false, false);
				ObjectManager.Instance.currentObject = null;
			}
			ObjectManager.Instance.CancelPurchase();
			if (UIClanChat.Instance != null && UIClanChat.Instance.isMovingToRequest)
			{
				UIClanChat.Instance.StopMoveToRequestTroop();
			}
			
			UIDraggableChatPanel.Instance.CloseChatPanel();
			Global.shouldUpdateTouch = false;
			Global.openingShopOrCampaign = true;
			
			TileObject obj;
			// The active layout dictionary is reused and cleared when it exists, so callers
			// holding it see the new contents.
			Dictionary<string, VillageLayout.BuildingPosition> activeLayout = UIPopupEditVillage.GetActiveLayout();

			if (activeLayout == null)
			{
				activeLayout = new Dictionary<string, VillageLayout.BuildingPosition>();
			}
			else
			{
				activeLayout.Clear();
			}

			for (int a = 0; a < ObjectManager.Instance.tileObjects.Count; a++)
			{
				obj = ObjectManager.Instance.tileObjects[a];
				if (obj.CanMoveInEditMode())
				{
					// Only buildings movable in edit mode are recorded, keyed by uId; a repeated
					// uId throws ArgumentException from Dictionary.Add.
					activeLayout.Add(obj.uId, new VillageLayout.BuildingPosition((int)obj.type, obj.uId, obj.level, obj.startTile.xPos, obj.startTile.yPos, obj.NumTiles));
				}
			}
			
			UIPopupEditVillage.SetLayoutByIndex(HUDUser.Instance.layout, activeLayout, Utils.JSONArrayToIntArray(WallManager.references));
			// Begins the walk over the other layouts, starting from the active one.
			GetScreenShotCallback(HUDUser.Instance.layout, null);
		}
	}
		
	int screenShotCount = 0;
	
	/// <summary>
	/// Visits each other layout once, then opens the popup when the count reaches the number of
	/// screenshot slots. The next index is current % length + 1; with 3 slots and active layout 2,
	/// calls go to 3, then 1, and on the third count the popup opens. A layout with buildings but
	/// no stored wall references has its buildings placed so its walls can be read; those
	/// references are then stored and the layout is saved to the server with a timestamp.
	/// hasToSetUpOtherLayouts is set so the active layout is put back afterwards.
	/// </summary>
	void GetScreenShotCallback(int screenShotLayoutIndex, Texture2D texture)
	{
		screenShotCount++;
		
		if (screenShotCount >= UIPopupEditVillage.screenShots.Length)
		{
			OpenEditVillageCallback();
			return;
		}
		
		int newScreenShotIdx = screenShotLayoutIndex % UIPopupEditVillage.screenShots.Length + 1;
		VillageLayout.LayoutMap layoutMap = UIPopupEditVillage.GetLayoutMapByIndex(newScreenShotIdx);
		if (layoutMap != null && layoutMap.layoutMap != null && layoutMap.layoutMap.Count > 0)
		{
			if (UIPopupEditVillage.GetWallReferenceByLayoutIndex(newScreenShotIdx) == null)
			{
				hasToSetUpOtherLayouts = true;
				EditVillageUI.SetUpBuildingsByLayout(layoutMap.layoutMap);
				int[] wallRefs = Utils.JSONArrayToIntArray(WallManager.references);
				UIPopupEditVillage.SetWallReferenceByLayoutIndex(newScreenShotIdx, wallRefs);
				
				VillageLayout.LayoutMap newLayoutMap = new VillageLayout.LayoutMap();
				newLayoutMap.layoutMap = layoutMap.layoutMap;
				newLayoutMap.index = newScreenShotIdx;
				newLayoutMap.updatedAt = Utils.UTCNowMilliseconds();
				newLayoutMap.walls = wallRefs;
				SFSConnector.Self.SaveLayouts(this.gameObject, newScreenShotIdx, ProtoVillageLayoutLoader.serializeProtoObject<VillageLayout.LayoutMap>(newLayoutMap), "SaveLayoutCallbackSuccess", "SaveLayoutCallbackError");
			}
			GetScreenShotCallback(newScreenShotIdx, null);
		}else{
			GetScreenShotCallback(newScreenShotIdx, null);
		}
	}
	
	bool hasToSetUpOtherLayouts = false;
	
	/// <summary>
	/// Puts buildings back into the active layout if any other layout was placed, and ends capture
	/// mode. The popup is spawned and initialised on first use, pushed and opened; then changed
	/// game data is saved and touch input re-enabled.
	/// </summary>
	void OpenEditVillageCallback()
	{
		if (hasToSetUpOtherLayouts)
		{
			EditVillageUI.RestoreBuildingsToActiveLayout();
		}

		Global.isTakingScreenhot = false;
		
		if (popupEditVillage == null)
		{
			tempUIPrefab = MyPoolManager.Spawn("PopupEditVillage");
			NGUITools.AddChildNoInstantiate(uiPanel, tempUIPrefab.gameObject, false);
			tempUIPrefab.name = "PopupEditVillage";
			popupEditVillage = tempUIPrefab.GetComponent<UIPopupEditVillage>();
			popupEditVillage.Init();
		}
		
		SetPopup(popupEditVillage.gameObject);
		popupEditVillage.Open();
		
		Manager.gameData.SaveChangesOnly(true);
		Global.shouldUpdateTouch = true;
	}
	
	/// <summary>
	/// Index into tileObjects shared across runs of UpgradeBuildings; it is not reset between runs.
	/// </summary>
	int countBd = 0;
	/// <summary>
	/// Handles tileObjects[countBd]. Decorations, obstacles, graves, builder huts and NULL types
	/// are skipped, and buildings already at max level move straight on. Otherwise it upgrades one
	/// level every 0.1 s, and when max level is reached it starts a fresh coroutine for the next
	/// index. A run that starts with countBd past the end throws.
	/// </summary>
	public IEnumerator UpgradeBuildings() // Use to upgrade all buildings to max level
	{
		TileObject tempBuilding = ObjectManager.Instance.tileObjects[countBd];
		
		if (tempBuilding.type != TileObject.Type.NULL && !tempBuilding.IsDecoration() && !tempBuilding.IsObstacle() && !tempBuilding.IsGrave() && tempBuilding.type != TileObject.Type.BUILDERS_HUT)
		{
			if (tempBuilding.level < tempBuilding.reference.maxLevel)
			{
				for (int i = 0; i < tempBuilding.reference.maxLevel; i++)
				{
					yield return new WaitForSeconds(0.1f);
					tempBuilding.DoUpgrade();
					tempBuilding.FinishBuilding(false, false);
					
					if (tempBuilding.level == tempBuilding.reference.maxLevel)
					{
						countBd++;
						if (countBd < ObjectManager.Instance.tileObjects.Count)
						{
							StartCoroutine(UpgradeBuildings());
						}
					}
				}
			}
			else
			{
				countBd++;
				if (countBd < ObjectManager.Instance.tileObjects.Count)
				{
					StartCoroutine(UpgradeBuildings());
				}
			}
		}
		else
		{
			countBd++;
			if (countBd < ObjectManager.Instance.tileObjects.Count)
			{
				StartCoroutine(UpgradeBuildings());
			}
		}
	}
	
	int crtLoadingCampaign = 0;
	/// <summary>
	/// Success callback of the save in LoadCampaign. A missing map fades back in and stops.
	/// Otherwise the opponent is set from the campaign data, with its lootable values passed twice,
	/// and the title key is "Campaign_Title" plus the type (type 3 gives "Campaign_Title3").
	/// Campaigns 1 and 2 also mark the first two tutorial levels as played.
	/// </summary>
	private void LoadCampaignCallback( )
	{
		FightScreen.inTutorial = ChapterManager.IsRunning;
		Global.loadingOpponent = true;
		CampaignData data = CampaignManager.Get(crtLoadingCampaign);
		JSONObject jsonObject = CampaignReference.GetMap(crtLoadingCampaign);
		if (jsonObject == null)
		{
			LoadingTransition.Instance.FadeIn();
			return;
		}
		
		AudioManager.Instance.StopAllMusic();
		
		Global.isMovingToFightScreen = true;
		AudioManager.Instance.StopAllMusic();
		FightScreen.SetOpponent(jsonObject, null, Localization.instance.Get("Campaign_Title" + data.type), 1, string.Empty, null, 0, 0, data.lootableGold, data.lootableWater, data.lootableDarkWater, true, data.lootableGold, data.lootableWater, data.lootableDarkWater, data.type);
		StartCoroutine(ChangeToFightScreen());
		
		if (crtLoadingCampaign == 1)
		{
			ChapterManager.IsLevel01Played = true;
		}
		else if (crtLoadingCampaign == 2)
		{
			ChapterManager.IsLevel02Played = true;
		}
	}
	
	/// <summary>
	/// Polls every frame until the fade-out ends, then switches to the fight screen and clears the
	/// loading flags.
	/// </summary>
	private IEnumerator ChangeToFightScreen()
	{
		while (LoadingTransition.Instance.IsAnimatingFadeout)
		{
			yield return null;
		}
		Director.Instance.SetScreen((int)Director.ScreenType.FIGHT);
		Global.isMovingToFightScreen = false;
		Global.loadingOpponent = false;
	}
	
	/// <summary>
	/// Button handlers called by name; each is refused while a shop or campaign is open or a popup
	/// is animating.
	/// </summary>
	void OpenSetting()
	{
		if (!isShopOpening && !isUICampOpen && !Global.isAnimatingPopup)
		{
			uiPopup.SetContent(UIPopup.PopupType.SETTINGS);
		}
	}
	
	void OpenFriends()
	{
		if (!isShopOpening && !isUICampOpen && !Global.isAnimatingPopup)
		{
			uiPopup.SetContent(UIPopup.PopupType.FRIENDS);
		}
	}
	
	void OpenInbox()
	{
		if (!isShopOpening && !isUICampOpen && !Global.isAnimatingPopup)
		{
			uiPopup.SetContent(UIPopup.PopupType.INBOX);
		}
	}
	
	public void OpenLeaderboard()
	{
		if (!isShopOpening && !isUICampOpen && !Global.isAnimatingPopup && Global.isScreenLoaded)
		{
			uiPopup.SetContent(UIPopup.PopupType.LEADERBOARD);
		}
	}
	
	void OpenAchievements()
	{		
		if (!isShopOpening && !isUICampOpen && !Global.isAnimatingPopup && Global.isScreenLoaded)
		{
			uiPopup.SetContent(UIPopup.PopupType.ACHIEVEMENTS);
		}
	}
	
	/// <summary>
	/// Shows the player's own profile on the home screen, or the visited player's profile while
	/// visiting.
	/// </summary>
	void OpenPopupViewProfile()
	{		
		if (!isShopOpening && !isUICampOpen && !Global.isAnimatingPopup && Global.isScreenLoaded)
		{
			if (!Director.Instance.IsViewOther())
			{
				Instance.EvenViewProfile(AccountManager.userId, Instance.gameObject);
			}
			else
			{
				Instance.EvenViewProfile(ViewOtherScreen.playerId, Instance.gameObject);
			}
		}
	}
	
	/// <summary>
	/// inputData is the {userId, GameObject} pair built by EvenViewProfile. It goes to the profile
	/// view inside an open leaderboard or clan popup first, then to an open standalone profile, and
	/// only then opens a new one. The shop and campaign guards apply only to the last two cases.
	/// </summary>
	void OpenViewProfile(object[] inputData)
	{
		if (uiPopup != null && uiPopup.popupLeaderboard != null && uiPopup.popupLeaderboard.gameObject.active)
		{
			uiPopup.popupLeaderboard.viewProfile.viewingUserInfo = inputData;
			uiPopup.popupLeaderboard.viewProfile.Open();
		}
		else if (uiPopup != null && uiPopup.popupClan != null && uiPopup.popupClan.gameObject.active)
		{
			uiPopup.popupClan.ccViewProfile.viewingUserInfo = inputData;
			uiPopup.popupClan.ccViewProfile.Open();
		}
		else
		{
			if (!isShopOpening && !isUICampOpen && !Global.isAnimatingPopup)
			{
				if (UIViewProfile.Instance != null && UIViewProfile.Instance.gameObject.active)
				{
					UIViewProfile.Instance.viewingUserInfo = inputData;
					UIViewProfile.Instance.Open();
				}
				else
				{
					uiPopup.SetContent(UIPopup.PopupType.VIEW_PROFILE, null, inputData);
				}
			}
		}
	}
	
	/// <summary>
	/// The text is stored on UIPopup and also passed to SetContent.
	/// </summary>
	public void OpenPopupError(string errorContent)
	{
		UIPopup.Instance.errorContent = errorContent;
		UIPopup.Instance.SetContent(UIPopup.PopupType.ERROR, null, errorContent);
	}
	
	public void OpenPopupResearch(TileObject aCurrentObject)
	{
		uiPopup.SetContent(UIPopup.PopupType.RESEARCH, null, aCurrentObject);
	}
	
	public void OpenPopupUpgradeUnit(TileObject aCurrentObject)
	{
		uiPopup.SetContent(UIPopup.PopupType.UPGRADE_UNIT, null, aCurrentObject);
	}
	
	public void OpenPopupClan(bool showJoinClan = false)
	{
		uiPopup.SetContent(UIPopup.PopupType.CLAN, null, showJoinClan, null);
	}
	
	/// <summary>
	/// The selected tile is handed over through static fields, so both are set before SetContent.
	/// </summary>
	public void OpenPopupInfo(TileObject obj)
	{
		UIPopupInfo.selectedTile = obj;
		UIPopupRebuildClanCastle.selectedTile = obj;
		uiPopup.SetContent(UIPopup.PopupType.INFO);
	}
	
	public void OpenPopupConfirm(UIPopup.PopupType popupType, ISFSObject data)
	{
		uiPopup.SetContent(popupType, data);
	}
	
	public void OpenPopupDefenseNotice(JSONArray data)
	{
		uiPopup.SetContent(UIPopup.PopupType.DEFENSE_NOTICE, null, data);
	}
	
	public void OpenPopupConnectingServer(string localizeKey)
	{
		uiPopup.SetContent(UIPopup.PopupType.CONNECTING_SERVER, null, localizeKey);
	}
	
	/// <summary>
	/// A clan castle at level 0 is upgraded and deselected at once without a popup; any other
	/// building goes through the upgrade popup.
	/// </summary>
	public void OpenPopupUpgrade(TileObject obj)
	{
		if (obj.type == TileObject.Type.CLAN_CASTLE && obj.level == 0)
		{
			obj.UpgradeBuilding(true);
			obj.UnSelect(false, false, false);
		}
		else
		{
			UIPopupInfo.selectedTile = obj;
			uiPopup.SetContent(UIPopup.PopupType.UPGRADE);
		}
	}
	
	public void OpenPopupTrainTroops(TileObject obj)
	{
		UIPopupTrainTroops.selectedTile = obj;
		uiPopup.SetContent(UIPopup.PopupType.TRAIN_TROOPS);
	}
	
	public void OpenPopupCreateSpells(TileObject obj)
	{
		UIPopupCreateSpells.selectedTile = obj;
		uiPopup.SetContent(UIPopup.PopupType.CREATE_SPELLS);
	}
	
	/// <summary>
	/// The position is passed through a static field before the popup opens.
	/// </summary>
	public void OpenPopupDonateTroops(Vector3 position, JSONObject requestData)
	{
		UIPopupDonateTroops.settingPosition = position;
		uiPopup.SetContent(UIPopup.PopupType.DONATE_TROOPS, null, requestData);
	}
	
	public void ShowButtonsInfo(TileObject obj)
	{
		uiObjectInfo.Show(obj, true);
	}
	
	public void HideButtonsInfo(TileObject obj)
	{
		uiObjectInfo.Hide(obj);
	}
	
	public void HideButtonsInfoImmediately(TileObject obj)
	{
		uiObjectInfo.HideImmediately(obj);
	}
	
	/// <summary>
	/// SetPopup(prevPopup) swaps the two slots. For example, prev Shop and current Builder become
	/// current Shop, shown, and prev Builder, hidden. prevPopup must be set, or SetPopup throws.
	/// </summary>
	public void BackToPrevPopup()
	{
		//LOAD PREV POPUP
		SetPopup(prevPopup);
		Utils.SetActive(prevPopup, false);
		Utils.SetActive(currentPopup, true);
	}
	
	/// <summary>
	/// Pushes the target, hides the popup it replaced and shows the target. isShopOpening is set so
	/// the shop Open methods refuse while navigating.
	/// </summary>
	public void NavigateToPopup(GameObject popupToNavigate)
	{
		isShopOpening = true;
		SetPopup(popupToNavigate);
		Utils.SetActive(prevPopup, false);
		Utils.SetActive(currentPopup, true);
	}
	
	/// <summary>
	/// Refused while a chapter runs with the campaign panel on top. The current popup is hidden,
	/// its scale reset to 1, and the stack falls back to prevPopup. If the popup now current is
	/// inactive, the stack is cleared and the HUD restored. With no prevPopup, current is still the
	/// one just hidden, so this clears the stack too. The method ends with UIPopup.CloseAll.
	/// </summary>
	public void HidePopup()
	{
		if (ChapterManager.IsRunning && currentPopup != null && currentPopup.name == "UICampaign")
		{
			return;
		}
		
		isShopOpening = false;
		Global.openingPopup = false;
		
		if (UIShopTreasure.Instance != null)
		{
			UIShopTreasure.Instance.ClosePurchasingPopup();
		}
		
		if (currentPopup != null)
		{
			NGUITools.SetActive(currentPopup, false);
			currentPopup.transform.localScale = new Vector3(1, 1, 1);
			if (prevPopup != null)
			{
				currentPopup = prevPopup;
				prevPopup = null;
			}
			// Unity's bool conversion is false for a null or destroyed GameObject, so this covers
			// both.
			if (currentPopup && !currentPopup.activeSelf)
			{
				currentPopup = null;
				prevPopup = null;
				EnableUI(isUICampOpen);
				TouchController.Instance.Destroy();
			}
		}
		
		UIPopup.Instance.CloseAll();
	}
	
	/// <summary>
	/// Same stack pop as HidePopup, but without the chapter check or CloseAll. It also clears
	/// isUICampOpen, so EnableUI gets false and fades the background.
	/// </summary>
	public void CloseShopOrCampaign()
	{
		isShopOpening = false;
		isUICampOpen = false;
		Global.openingPopup = false;
		
		if (currentPopup != null)
		{
			NGUITools.SetActive(currentPopup, false);
			currentPopup.transform.localScale = new Vector3(1, 1, 1);
			if (prevPopup != null)
			{
				currentPopup = prevPopup;
				prevPopup = null;
			}
			if (currentPopup && !currentPopup.activeSelf)
			{
				currentPopup = null;
				prevPopup = null;
				EnableUI(isUICampOpen);
				TouchController.Instance.Destroy();
			}
		}
	}
	
	/// <summary>
	/// Pushes crtPopup and drops the previous prevPopup, so only two levels are remembered.
	/// thisPanel is the nested UICamera/Anchor/Panel when the popup has one, otherwise the popup
	/// root. A null crtPopup throws.
	/// </summary>
	public void SetPopup(GameObject crtPopup)
	{
		prevPopup = currentPopup;
		currentPopup = crtPopup;
		
		if (currentPopup.transform.Find("UICamera/Anchor/Panel"))
		{
			thisPanel = currentPopup.transform.Find("UICamera/Anchor/Panel").gameObject;
		}
		else
		{
			thisPanel = currentPopup;
		}
	}
	
	/// <summary>
	/// Undoes DisableUI. Without fromCampPanel, the dim background is shown and its alpha fades
	/// from 0.5 to 0 over 0.3 s, then it is hidden. The HUD, chat button and table layout come
	/// back, experience updates are completed, and the selected object's buttons are shown again
	/// when it sits on a valid position (or, for a NULL-type object, a valid tile).
	/// </summary>
	public void EnableUI(bool fromCampPanel = false)
	{
		Global.openingShopOrCampaign = false;
		mainCamera.enabled = true;
		if (!fromCampPanel)
		{
			Utils.SetActive(mainBackground.gameObject, true);
			
			TweenAlpha tween = TweenAlpha.Begin(mainBackground.gameObject, 0.3f, 0);
			tween.from = 0.5f;				
			
			EventDelegate.Add(tween.onFinished, HideMainBackground);
		}
		else
		{
			HideMainBackground();
		}
		EnableChatPanel();
		Utils.SetActive(mainUI, true);
		topRightTable.Reposition();
		HUDUser.Instance.CompleteExpUpdate();
		
		if (ObjectManager.Instance.currentObject != null && !uiObjectInfo.IsShowing(ObjectManager.Instance.currentObject))
		{
			if ((ObjectManager.Instance.currentObject.isValidPosition && ObjectManager.Instance.currentObject.type != TileObject.Type.NULL) 
				|| (ObjectManager.Instance.currentObject.type == TileObject.Type.NULL && ObjectManager.Instance.currentObject.isInValidTile))
			{
				ShowButtonsInfo(ObjectManager.Instance.currentObject);
			}
		}
	}
	
	/// <summary>
	/// Only re-enables the camera, the flag and the chat button; mainUI and the background are left
	/// as they are.
	/// </summary>
	public void EnableUINoTween(bool fromCampPanel = false)
	{
		Global.openingShopOrCampaign = false;
		mainCamera.enabled = true;
		EnableChatPanel();
	}
	
	void HideMainBackground()
	{
		Utils.SetActive(mainBackground.gameObject, false);
	}
	
	void SaveLayoutCallbackSuccess()
	{
	}
	
	void SaveLayoutCallbackError(int error)
	{
	}
	
	/// <summary>
	/// Loads the edit UI from Resources on first use rather than from the pool, then hides the HUD
	/// roots and keeps the floor camera on.
	/// </summary>
	public void ShowEditVillageMode(int layoutIndex)
	{
		if (editVillageUI == null)
		{
			tempUIPrefab = NGUITools.AddChild(uiPanel, (GameObject)Resources.Load("Prefabs/Screens/UI/EditVillageUI/EditVillageUI")).transform;
			tempUIPrefab.name = "EditVillageUI";
			editVillageUI = tempUIPrefab.GetComponent<EditVillageUI>();
			editVillageUI.Init();
		}
		
		editVillageUI.Open(layoutIndex);
		
		HUDRoot.Instance.HideAll();
		Utils.SetActive(mainUI, false);
		mainCamera.enabled = true;
		Global.openingShopOrCampaign = false;
	}
	
	public void DisableFloorCamera()
	{
		mainCamera.enabled = false;
	}
	
	public void EnableFloorCamera()
	{
		mainCamera.enabled = true;
	}
	
	/// <summary>
	/// Hides the HUD for a full-screen panel. The pearl animation is cut short, the background is
	/// held at 0.5 alpha (the value EnableUI fades from), pending purchases are cancelled, and
	/// animating resource counters are jumped to their final values.
	/// </summary>
	public void DisableUI()
	{
		Global.openingShopOrCampaign = true;
		mainCamera.enabled = false;
		
		FinishGainPearlAnimation();
		
		Utils.SetActive(mainBackground.gameObject, true);
		mainBackground.alpha = 0.5f;
		
		ObjectManager.Instance.CancelPurchase();
		DisableChatPanel();
		
		if (HUDUser.Instance.isAnimatingGold)
		{
			HUDUser.Instance.DisplayFinalGold();
		}
		if (HUDUser.Instance.isAnimatingWater)
		{
			HUDUser.Instance.DisplayFinalWater();
		}
		if (HUDUser.Instance.isAnimatingDarkWater)
		{
			HUDUser.Instance.DisplayFinalDarkWater();
		}
		NGUITools.SetActive(levelUpAnimation.gameObject, false);
		Utils.SetActive(mainUI, false);
	}
	
	/// <summary>
	/// Depends on chatContainer being set, but toggles the chat open button held by
	/// UIClanChat.Instance.
	/// </summary>
	public void DisableChatPanel()
	{
		if (chatContainer != null)
		{
			Utils.SetActive(UIClanChat.Instance.btnOpenChat.gameObject, false);
		}
	}
	
	public void EnableChatPanel()
	{
		if (chatContainer != null)
		{
			Utils.SetActive(UIClanChat.Instance.btnOpenChat.gameObject, true);
		}
	}
	
	/********************************************************************/
	/************************** VIEW OTHER *******************************/
	/********************************************************************/
	public void EvenVisit(string inputUserId)
	{
		// Refused while in edit mode. From the player's own village the game data is saved and
		// loading starts at once; from another visited village, LoadPlayerData runs 0.2 s later.
		// isSendingRequest stays set until LoadDataCallback or LoadErrorCallback clears it.
		if (!isSendingRequest)
		{
			if (Global.isEditMode)
			{
				HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("PopupEditLayout_Layout_Need_Finished"), Color.red, 2f, 1.5f, false);
				return;
			}
			
			isSendingRequest = true;
			
			selectedVisitUserId = inputUserId;
			
			LoadingTransition.Instance.FadeOut(false, false);
			if (!Global.isViewingOther)
			{
				Manager.gameData.Save(true);
				LoadPlayerData();
			}
			else
			{
				Invoke("LoadPlayerData", 0.2f);
			}
		}
	}
	
	/// <summary>
	/// Reads the static target set by EvenVisit; the reply comes to LoadDataCallback or
	/// LoadErrorCallback by name.
	/// </summary>
	private void LoadPlayerData()
	{
		Debug.Log("Visit --- " + selectedVisitUserId);
		SFSConnector.Self.LoadOtherUserData(selectedVisitUserId , this.gameObject, "LoadDataCallback", "LoadErrorCallback");
	}
	
	/// <summary>
	/// Clears the request flag, fades back in and shows the generic error popup.
	/// </summary>
	public void HandleErrorParseFakeRevenge(int error)
	{
		isSendingRequest = false;
		LoadingTransition.Instance.FadeIn();
		OpenPopupError(Localization.instance.Get("Error_LabelContent"));
	}
	
	/// <summary>
	/// Positions 2, 3 and 4 of hInfo fill the same SetOpponent slots that LoadCampaignCallback
	/// fills with lootable gold, water and dark water. They are parsed with int.Parse from their
	/// text form, which throws FormatException for non-integer text.
	/// </summary>
	void EventRevengeCallBack(JSONObject response)
	{
		isSendingRequest = false;
		JSONArray resourcesArray = response.GetObject("HUD").GetArray("hInfo");
		FightScreen.SetOpponent(response.GetObject("Objects"), 
								response.GetString("opponentId"), 
								response.GetString("opponentName"),
								response.GetInt("opponentLevel"), 
								response.GetString("opponentClanId"),
								response.GetString("opponentClanName"),
								response.GetInt("opponentClanSymbol"),
								response.GetInt("opponentTrophies"), 
								int.Parse(resourcesArray[2].ToString()), 
								int.Parse(resourcesArray[3].ToString()), 
								int.Parse(resourcesArray[4].ToString()), 
								false, 
								0, 0, 0, 1,
								response.GetObject("clanUnits"),
								response.GetIntArray("battleTrophies"));
		
		Director.Instance.SetScreen((int)Director.ScreenType.FIGHT);
	}
	
	/// <summary>
	/// Stops repeat saving before the visited player's data is loaded into Manager.gameData, marks
	/// visiting, then waits for the fade before switching screen.
	/// </summary>
	private void LoadDataCallback(JSONObject gameData)
	{
		if (Manager.gameData != null)
		{
			Manager.gameData.StopRepeatSave();
		}
		isSendingRequest = false;
		UIPopup.Instance.CloseAllNoAnimation();
		Global.isViewingOther = true;
		Manager.gameData.LoadPlayerData(gameData);
		
		StartCoroutine(GotoOtherScreen());
	}
	
	IEnumerator GotoOtherScreen()
	{
		while (LoadingTransition.Instance.IsAnimatingFadeout)
		{
			yield return null;
		}
		Director.Instance.SetScreen((int)Director.ScreenType.VIEW_OTHER);		
	}
	
	/// <summary>
	/// Codes 49 and 50 open the update-game popup with its two types; any other code is shown as
	/// red fly text.
	/// </summary>
	private void LoadErrorCallback(int error)
	{
		isSendingRequest = false;
		LoadingTransition.Instance.FadeIn();
		switch (error)
		{
		case 49:
			uiPopup.SetContent(UIPopup.PopupType.UPDATE_GAME, null, UIPopupUpdateGame.Type.NOT_UPDATE_GAME);
			break;
		case 50:
			uiPopup.SetContent(UIPopup.PopupType.UPDATE_GAME, null, UIPopupUpdateGame.Type.UPDATE_GAME);
			break;
		default:
			HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error), Color.red, 0f, 2f, false, 1f, 0f, 0.5f, 0f);
			break;
		}
	}
	
	/************************************************************************/
	/************************** SOCIAL ISLAND *******************************/
	/************************************************************************/
	public void CreateClanSucceeded(JSONObject clanJson)
	{
		// Deducts the clan creation cost locally, records the new clan id with type 0 and logs
		// into the clan. The clan popup is reopened on the my-clan tab, both request flags are
		// cleared and the game is saved.
		HUDUser.Instance.DeductResource(HUDUser.UseResource.GOLD, GameConstants.CREATE_CLAN_COST);
		AccountManager.SetClanInfo(clanJson.GetString("clanId"), 0);
		AccountManager.Self.LoginClan();
		ObjectManager.Instance.clanCastle.SetButtonsInfo();
		
		if (UIPopup.Instance != null)
		{
			if (UIPopup.Instance.popupClan != null)
			{
				UIPopup.Instance.popupClan.CloseNoAnimation(false);
			}
			UIPopup.Instance.SetContent(UIPopup.PopupType.CLAN, null, false, UIClan.TabType.CLAN_CASTLE_MY_CLAN);					
		}
		
		UIClanChat.Instance.ShowClanInfoOnChat();
		
		HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("FlyText_CreateClanSucceeded"), Color.white, 2f, 1.5f, false);
		isSendingRequest = false;
		if (UIClanContent.Instance != null) UIClanContent.Instance.isSendingRequest = false;
		Manager.gameData.Save(true);
	}
	
	public void CreateClanFailed(int error)
	{
		HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error), Color.red, 0f, 2f, false, 1f, 0f, 0.5f, 0f);
		isSendingRequest = false;
		if (UIClanContent.Instance != null) UIClanContent.Instance.isSendingRequest = false;
	}
	
	/// <summary>
	/// Join policies 1 and 2 close the open view, show server error text 40 and stop without
	/// joining. Otherwise it closes whichever view is open and polls every 0.2 s, at least once,
	/// until 1.7 s have passed since that view's startTimeConnect. For example, started 0.5 s ago
	/// means six more polls. Policy 0 then stores the clan as type 2 with its name and symbol;
	/// afterwards the castle buttons update, the game saves and a join log is written.
	/// </summary>
	public IEnumerator JoinClanSucceeded(ISFSObject joinData)
	{
		string clanId = joinData.GetUtfString("clanId");
		int clanPolicy = joinData.GetInt("joinPolicy");
		
		ClanCastle.JoinClanSuccessed(clanId);
		if (clanPolicy == 1 || clanPolicy == 2)
		{
			if (UIPopup.Instance.popupConnectingServer != null && UIPopup.Instance.popupConnectingServer.gameObject.active)	
			{
				UIPopup.Instance.popupConnectingServer.ClosePopup();
			}
			
			if (UILeaderboard.Instance != null && UILeaderboard.Instance.gameObject.activeSelf)
			{
				UILeaderboard.Instance.ClosePopup();
			}
			else if (UIClan.Instance != null && UIClan.Instance.gameObject.activeSelf)
			{
				UIClan.Instance.ClosePopup();
			}
			else if (UIViewProfile.Instance != null)
			{
				UIViewProfile.Instance.ClosePopup();
			}
			HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(40), Color.red, 0f, 2f, false, 1f, 0f, 0.5f, 0f);
			yield break;
		}

		if (UIClan.Instance != null && UIClan.Instance.gameObject.activeSelf)
		{
			UIClan.Instance.ClosePopup();

			// Wait: for clan popup to close
			do
			{
				yield return new WaitForSeconds(0.2f);
			}
			while (UIClan.Instance.ccViewClanContent.startTimeConnect != null && SFSConnector.GetCurrentServerTime().Subtract(UIClan.Instance.ccViewClanContent.startTimeConnect.Value).TotalSeconds < 1.7);
			
			UIClan.Instance.ccViewClanContent.startTimeConnect = null;
		}
		else if (UILeaderboard.Instance != null && UILeaderboard.Instance.gameObject.activeSelf)
		{
			UILeaderboard.Instance.ClosePopup();

			// Wait: for clan popup to close
			do
			{
				yield return new WaitForSeconds(0.2f);
			}
			while (UILeaderboard.Instance.viewClanContent.startTimeConnect != null && SFSConnector.GetCurrentServerTime().Subtract(UILeaderboard.Instance.viewClanContent.startTimeConnect.Value).TotalSeconds < 1.7);
			
			UILeaderboard.Instance.viewClanContent.startTimeConnect = null;
		}
		else if (UIViewProfile.Instance != null)
		{
			UIViewProfile.Instance.ClosePopup();

			// Wait: for clan popup to close			
			do
			{
				yield return new WaitForSeconds(0.2f);
			}
			while (UIViewProfile.Instance.viewClanContent.startTimeConnect != null && SFSConnector.GetCurrentServerTime().Subtract(UIViewProfile.Instance.viewClanContent.startTimeConnect.Value).TotalSeconds < 1.7);
			
			UIViewProfile.Instance.viewClanContent.startTimeConnect = null;
		}
		
		if (clanPolicy == 0)
		{
			AccountManager.SetClanInfo(clanId, 2);
			AccountManager.clanName = joinData.GetUtfString("clanName");
			AccountManager.clanSymbol = joinData.GetInt("clanSymbol");
		}
		ObjectManager.Instance.clanCastle.SetButtonsInfo();
		
		if (UIPopup.Instance.popupConnectingServer != null && UIPopup.Instance.popupConnectingServer.gameObject.active)	
		{
			UIPopup.Instance.popupConnectingServer.ClosePopup();
		}
		
		if (clanPolicy == 0)
		{
			yield return new WaitForSeconds(0.4f);
			HUDRoot.Instance.AddFlyText(Vector3.zero, StringProcessor.GetProcessString("FlyText_InClan", new string[]{"clanName"}, new string[]{AccountManager.clanName}), Color.red, 1.5f, 2f, false);
		}
		UIClanChat.Instance.ShowClanInfoOnChat();
		
		Manager.gameData.Save(true);
		
		try
		{
			JSONObject logInfo = new JSONObject();
			logInfo.Add("command", "Join");
			logInfo.Add("clanId", AccountManager.clanId);
			logInfo.Add("policy", AccountManager.clanType);
			logInfo.Add("clanName", AccountManager.clanName);
			logInfo.Add("targetUser", AccountManager.userId);
			
			Singleton<LogManager>.Instance.WriteLog(13, SFSConnector.GetCurrentServerTime(), logInfo.ToString(), logInfo);
		}
		catch (ArgumentNullException ex ) { Debug.LogError("CheckOnlineTime ArgumentNullException " + ex.ToString()); }
		catch (Exception e ) { Debug.LogError("CheckOnlineTime ArgumentNullException " + e.ToString()); }
	}
	
	/// <summary>
	/// Passes the error to the open clan or leaderboard view; otherwise UIViewProfile.Instance must
	/// exist.
	/// </summary>
	public void JoinClanFailed(int error)
	{
		if (UIClan.Instance != null && UIClan.Instance.gameObject.active)
		{
			UIClan.Instance.ccViewClanContent.JoinClanFailed(error);
		}
		else if (UILeaderboard.Instance != null && UILeaderboard.Instance.gameObject.active)
		{
			UILeaderboard.Instance.viewClanContent.JoinClanFailed(error);
		}
		else
		{
			UIViewProfile.Instance.viewClanContent.JoinClanFailed(error);
		}
	}
	
	//View profile
	public void EvenViewProfile(string inputUserId, GameObject inputGameObject)
	{
		// Wraps the id and requesting object into the object[] OpenViewProfile expects.
		OpenViewProfile(new object[]{inputUserId, inputGameObject});
	}
	
	/// <summary>
	/// Sends profile data to the leaderboard's view, then the clan popup's, then the standalone
	/// profile popup, whichever is found first.
	/// </summary>
	private void LoadDataViewProfileCallback(ISFSObject data)
	{
		if (UILeaderboard.Instance != null && UILeaderboard.Instance.gameObject.active)
		{
			UILeaderboard.Instance.viewProfile.SetContent(data);
		}
		else if (UIClan.Instance != null && UIClan.Instance.gameObject.active)
		{
			UIClan.Instance.ccViewProfile.SetContent(data);
		}
		else if (UIPopup.Instance.uiViewProfile != null)
		{
			UIPopup.Instance.uiViewProfile.SetContent(data);
		}
	}
	
	private void LoadDataViewProfileErrorCallback(int errorCode)
	{
		Utils.Log("LoadDataViewProfileErrorCallback: " + errorCode);
	}
	
	/// <summary>
	/// Saves before the fight. Success goes to LoadCampaignCallback and failure to
	/// HandleErrorParse(int), both by name, and crtLoadingCampaign carries the type across.
	/// </summary>
	public void LoadCampaign(int campaignType)
	{
		crtLoadingCampaign = campaignType;
		LoadingTransition.Instance.FadeOut(false, false);
		Manager.gameData.StopRepeatSave();
		Manager.gameData.SaveWithCallback(gameObject, "LoadCampaignCallback", "HandleErrorParse", true);
	}
	
	/// <summary>
	/// Fires when the Google Play connection event reaches this object; treated as a successful
	/// authentication.
	/// </summary>
	void OnGooglePlayConnected()
	{
		Debug.Log("~~~~~~~~~~~~~~ UIManage : On Google Play Connected, log in to Google Play");
		ProcessGameCenterAuthentication(true);
	}
	
	/// <summary>
	/// Subscribes only while enabled; OnDisable removes the same handler, so a disabled object gets
	/// no connection events.
	/// </summary>
	void OnEnable()
	{
		GooglePlayConnection.ActionPlayerConnected += OnGooglePlayConnected;
	}
	
	void OnDisable()
	{
		GooglePlayConnection.ActionPlayerConnected -= OnGooglePlayConnected;
	}
	
	/// <summary>
	/// In visit mode no UIShop component was added, so only the popup manager is destroyed.
	/// </summary>
	public void Destroy()
	{
		hasDarkWater = false;
		if (!isViewingOtherPlayer)
		{
			uiShop.Destroy();
			uiPopup.Destroy();
		}
		else
		{
			uiPopup.Destroy();
		}
	}
	
	
	/************************ FAKE IMAGE************************/
	
	UITexture fakeScreen;
	
	/// <summary>
	/// After three frames, destroys the screenshot texture and the camera's screenshot, then clears
	/// the edit-village opening flag.
	/// </summary>
	IEnumerator DestroyFakeScreen()
	{
		yield return null;
		yield return null;
		yield return null;
		
		if (fakeScreen.mainTexture != null)
		{
			Destroy(fakeScreen.mainTexture);
			fakeScreen.mainTexture = null;
		}
		Director.Instance.currentScreen.gameCamera.DestroyScreenShot();
		
		isOpenningEditVillage = false;
	}
}
