// The player's account: the ids, clan and flags from the login and LOAD replies and PlayerPrefs, and the loading of the village and the clan.
using System;
using System.Collections.Generic;
using UnityEngine;
using Sfs2X.Entities.Data;
using Boomlagoon.JSON;

/// <summary>
/// The account lives in static fields that outlive scenes. Self is set in Awake and is null before
/// it.
/// </summary>
public class AccountManager : MonoBehaviour
{
	/// <summary>
	/// These are PlayerPrefs keys; renaming one loses the value stored under the old key.
	/// </summary>
	private const string KEY_USER_ID = "userId";
	private const string KEY_CLAN_ID = "clanId";
	private const string KEY_LANGUAGE = "Language";
	private const string KEY_SELECTED_LANGUAGE = "SelectedLanguage";
	private const string KEY_LAST_LOGIN = "LastLoginTime";
	/// <summary>
	/// A prefix: the product id is appended, giving one counter per product.
	/// </summary>
	private const string KEY_IAP_PROMO = "IAPPromoCount_";

	public static AccountManager Self;

	// account
	public static string userId = string.Empty;
	public static string username = string.Empty;
	public static string email = string.Empty;
	public static string locale = string.Empty;
	public static string userIP = string.Empty;
	public static string currency = string.Empty;
	public static string googleId = string.Empty;
	public static string googleEmail = string.Empty;
	public static string gameCenterId = string.Empty;
	public static string appleEmail = string.Empty;
	public static string currentLoginGooglePlayId = string.Empty;
	public static string topPlayerId = string.Empty;
	public static string noticeData = string.Empty;
	public static string webAdminLoadServerIP = string.Empty;
	public static int insaneId = 0;
	public static bool isWebAdmin = false;
	public static bool isPaidUser = false;
	public static bool isGhost = false;
	public static bool isFixedUID = false;
	public static bool isDataLoaded = false;
	public static bool isBlockFromGlobalChat = false;
	public static bool isBlockFromTribeChat = false;
	public static bool isBlockLeaderBoard = false;
	public static bool shouldAuthenticateGameService = false;
	public static int playerRank = 0;
	public static int changeNameTime = 0;
	public static float totalIAP = 0;
	/// <summary>
	/// These are parallel arrays: IAP_PROMO_LIMIT_COUNT[i] belongs to IAP_PRODUCT_IDS[i], and a
	/// missing index counts as 0.
	/// </summary>
	public static string[] IAP_PRODUCT_IDS = new string[0];
	public static int[] IAP_PROMO_LIMIT_COUNT = new int[0];

	// clan
	public static string clanId = string.Empty;
	public static string clanName = string.Empty;
	public static int clanSymbol = 0;
	public static int clanRole = ClanRole.MEMBER;
	public static int clanType = 0;
	public static int clanRank = 0;
	public static int currentClanCastleLevel = 0;
	public static DateTime? lastKickMemberTime = null;
	private static List<string> bannedClans = new List<string>();
	private static bool isClanFeatureLocked = false;

	// online time checks
	public static DateTime? checkOnlinePointTime = null;
	public static DateTime? lastKickTime = null;
	public static long offlineDurationSeconds = 0;
	public static bool kickOnlineTooLong = false;
	public static bool justAddPearlForPassedTest = false;
	public static int AUTOTAP_CLICK_PEARL_SUCCESS_NUMB = 0;
	public static int AUTOTAP_CLICK_PEARL_FAIL_NUMB = 0;
	public static float remainingTimeToComeback = 0;
	public static float remainingTimeToComebackCheckPoint = 0;
	private static DateTime? lastRewardOnlineTime = null;
	/// <summary>
	/// The text "null" stands for no time. SetLastNewsTime maps null or empty to it.
	/// </summary>
	private static string lastNewsTime = "null";

	public static string SavedLanguage
	{
		get { return PlayerPrefs.GetString(KEY_LANGUAGE, string.Empty); }
		set
		{
			PlayerPrefs.SetString(KEY_LANGUAGE, value);
			PlayerPrefs.Save();
		}
	}

	public bool fromAnotherScreen = false;
	public bool showFlyingText = false;

	void Awake()
	{
		// Restores the user and clan ids kept from the last run.
		Self = this;
		userId = GetUserId();
		clanId = GetClanId();
	}

	#region Account
	public static string GetUserId()
	{
		return PlayerPrefs.GetString(KEY_USER_ID, string.Empty);
	}

	private static void SaveUserId(string id)
	{
		// Null is stored as empty, so IsNullOrEmpty checks stay valid.
		userId = id ?? string.Empty;
		PlayerPrefs.SetString(KEY_USER_ID, userId);
		PlayerPrefs.Save();
	}

	public static void SetUsername(string name)
	{
		username = name ?? string.Empty;
	}

	public static void SetEmail(string mail)
	{
		email = mail ?? string.Empty;
	}

	public static void SetLocale(string aLocale)
	{
		locale = aLocale ?? string.Empty;
	}

	public static void SetPaidUser(bool paid)
	{
		isPaidUser = paid;
	}

	public static void SetLastLoginTime(DateTime time)
	{
		PlayerPrefs.SetString(KEY_LAST_LOGIN, time.ToString(Utils.TIME_FORMAT));
		PlayerPrefs.Save();
	}

	public static bool IsSelectedLanguage()
	{
		// Stored as 1 or 0; any other value reads as not selected.
		return PlayerPrefs.GetInt(KEY_SELECTED_LANGUAGE, 0) == 1;
	}

	public static void SaveSelectedLanguage(bool selected)
	{
		PlayerPrefs.SetInt(KEY_SELECTED_LANGUAGE, selected ? 1 : 0);
		PlayerPrefs.Save();
	}

	public static bool IsLoginUsingGooglePlay()
	{
		return !string.IsNullOrEmpty(googleId);
	}

	public static bool IsLoginUsingGameCenter()
	{
		return !string.IsNullOrEmpty(gameCenterId);
	}

	// True when the account's Google Play id is the one signed in on the device (or the account has none).
	public static bool IsLoginSameGooglPlay()
	{
		return !IsLoginUsingGooglePlay() || googleId == MyGooglePlay.GetGooglePlayID();
	}

	public static string GetLastNewsTime()
	{
		return lastNewsTime;
	}

	public static void SetLastNewsTime(string time)
	{
		lastNewsTime = string.IsNullOrEmpty(time) ? "null" : time;
	}

	/// <summary>
	/// Returns the larger of the server's count and the device's count, so server 2 and device 3
	/// gives 3. An unknown product uses the device count only.
	/// </summary>
	public static int GetNumbIAPPromoCount(string productId)
	{
		int index = Array.IndexOf(IAP_PRODUCT_IDS, productId);
		int serverCount = (index >= 0 && index < IAP_PROMO_LIMIT_COUNT.Length) ? IAP_PROMO_LIMIT_COUNT[index] : 0;
		return Math.Max(serverCount, PlayerPrefs.GetInt(KEY_IAP_PROMO + productId, 0));
	}

	public static void UpdateNumbIAPPromoCount(string productId)
	{
		// The raised count goes both to memory and to PlayerPrefs, so it survives a restart.
		int count = GetNumbIAPPromoCount(productId) + 1;
		int index = Array.IndexOf(IAP_PRODUCT_IDS, productId);
		if (index >= 0 && index < IAP_PROMO_LIMIT_COUNT.Length)
		{
			IAP_PROMO_LIMIT_COUNT[index] = count;
		}
		PlayerPrefs.SetInt(KEY_IAP_PROMO + productId, count);
		PlayerPrefs.Save();
	}
	#endregion

	#region Online time
	public static void SetCheckOnlinePoint(DateTime? time)
	{
		checkOnlinePointTime = time;
	}

	public static string GetOnlineCheckPoint()
	{
		return checkOnlinePointTime.HasValue ? checkOnlinePointTime.Value.ToString(Utils.TIME_FORMAT) : string.Empty;
	}

	public static void SetLastRewardOnlineTime(DateTime? time)
	{
		lastRewardOnlineTime = time;
	}

	public static string GetLastRewardOnlineTime()
	{
		return lastRewardOnlineTime.HasValue ? lastRewardOnlineTime.Value.ToString(Utils.TIME_FORMAT) : string.Empty;
	}

	public static string GetKickTime()
	{
		return lastKickTime.HasValue ? lastKickTime.Value.ToString(Utils.TIME_FORMAT) : string.Empty;
	}
	#endregion

	#region Clan
	public static string GetClanId()
	{
		return PlayerPrefs.GetString(KEY_CLAN_ID, string.Empty);
	}

	/// <summary>
	/// Memory only; SaveClanId writes it to PlayerPrefs.
	/// </summary>
	public static void SetClanId(string id)
	{
		clanId = id ?? string.Empty;
	}

	public static void SaveClanId()
	{
		PlayerPrefs.SetString(KEY_CLAN_ID, clanId);
		PlayerPrefs.Save();
	}

	public static void SetClanInfo(string id, int role, bool save = false)
	{
		SetClanId(id);
		clanRole = role;
		if (save)
		{
			SaveClanId();
		}
	}

	public static void ResetClan()
	{
		clanId = string.Empty;
		clanName = string.Empty;
		clanSymbol = 0;
		clanRole = ClanRole.MEMBER;
		clanType = 0;
		clanRank = 0;
		// The empty id is saved too, so the next start doesn't restore the old clan.
		SaveClanId();
	}

	public static bool HasJoinedClan()
	{
		return !string.IsNullOrEmpty(clanId);
	}

	public static bool IsInClan()
	{
		return HasJoinedClan();
	}

	public static bool IsClanLeader()
	{
		return HasJoinedClan() && clanRole == ClanRole.OWNER;
	}

	public static bool IsClanCoLeader()
	{
		return HasJoinedClan() && clanRole == ClanRole.COLEADER;
	}

	/// <summary>
	/// The list is comma-separated. Entries are trimmed and blanks skipped, so "a, ,b" gives a and
	/// b.
	/// </summary>
	public static void SetBannedClans(string clans)
	{
		bannedClans.Clear();
		if (!string.IsNullOrEmpty(clans))
		{
			foreach (string id in clans.Split(','))
			{
				if (id.Trim() != string.Empty)
				{
					bannedClans.Add(id.Trim());
				}
			}
		}
	}

	public static bool IsBanned(string id)
	{
		// A null id is never banned.
		return id != null && bannedClans.Contains(id);
	}

	public static void SetClanFeatureLock(bool locked)
	{
		isClanFeatureLocked = locked;
	}

	public static bool IsClanFeatureLocked()
	{
		return isClanFeatureLocked;
	}
	#endregion

	#region Reset
	// A new user: the account starts over; the user id comes from the login reply.
	public static void ResetGame(bool clearUserId)
	{
		// With false, the stored user id stays and only the account data starts over.
		if (clearUserId)
		{
			SaveUserId(string.Empty);
		}
		ResetClan();
		SetUsername(string.Empty);
		SetEmail(string.Empty);
		isFixedUID = false;
		isDataLoaded = false;
		changeNameTime = 0;
		SetCheckOnlinePoint(null);
		SetLastRewardOnlineTime(null);
	}

	// Before a restart: what the next login fills in again.
	public static void Reset()
	{
		// Ids and clan are kept; only what the next login sends again is cleared.
		isDataLoaded = false;
		isGhost = false;
		isBlockFromGlobalChat = false;
		isBlockFromTribeChat = false;
		isBlockLeaderBoard = false;
		noticeData = string.Empty;
		offlineDurationSeconds = 0;
		kickOnlineTooLong = false;
		justAddPearlForPassedTest = false;
		bannedClans.Clear();
		isClanFeatureLocked = false;
		if (Self != null)
		{
			Self.fromAnotherScreen = false;
			Self.showFlyingText = false;
		}
	}
	#endregion

	#region Loading the village
	// After login: loads the player's own village (with its three layouts).
	public void Init()
	{
		fromAnotherScreen = false;
		// Falls back to the stored id when the field was cleared.
		if (string.IsNullOrEmpty(userId))
		{
			userId = GetUserId();
		}
		SFSConnector.Self.LoadUserData(userId, true, string.Empty, gameObject, "LoadDataCallback", "LoadErrorCallback");
	}

	// A new user: the login reply holds the starting village; where it holds none, the game makes the new player's village.
	public void HandleNewGame(JSONObject gameState, string newUserId)
	{
		if (gameState == null)
		{
			gameState = CommonData.CreateUserData();
		}
		// The id is saved and given to the connector before the village loads, so later requests
		// go out under the new id.
		SaveUserId(newUserId);
		if (SFSConnector.Self != null)
		{
			SFSConnector.Self.SetUserId(newUserId);
		}
		LoadDataCallback(gameState);
	}

	// Loads the own village again to go back to it from another screen (a fight, a visit).
	public void LoadGameData(bool aFromAnotherScreen, string opponentId)
	{
		fromAnotherScreen = aFromAnotherScreen;
		SFSConnector.Self.LoadUserData(userId, true, opponentId, gameObject, "LoadDataCallback", "LoadErrorCallback");
	}

	public void PrepareGoBackToGameScreen()
	{
		fromAnotherScreen = true;
		Global.isViewingOther = false;
		Global.loadingOpponent = false;
	}

	// The village arrived: it goes to GameData; coming from another screen, the village screen is shown again.
	public void LoadDataCallback(JSONObject gameState)
	{
		// A null reply changes nothing, and isDataLoaded stays false.
		if (gameState == null)
		{
			return;
		}
		Manager.gameData.LoadData(gameState);
		if (GameData.user != gameState)
		{
			// another player's village: GameData refused it and the game asks to reload
			return;
		}
		isDataLoaded = true;
		// Only when coming back from another screen, and never over the splash screen.
		if (fromAnotherScreen && Director.Instance != null && !Director.Instance.IsSplashScreen())
		{
			Director.Instance.SwitchToGameScreen();
		}
	}

	private void LoadErrorCallback(int error)
	{
		Debug.LogError("AccountManager: loading the village failed, error " + error);
		SFSConnector.Self.ForceHandleConnectionFailed();
		SFSConnector.Self.HandleConnectionFailed();
	}

	// Another account (found by e-mail, code or game service) takes this device: the game restarts with it.
	public void LoadAccountFromEmail(string newUserId)
	{
		// Saved before the restart, so the restarted game loads this account. The old clan is
		// dropped.
		SaveUserId(newUserId);
		ResetClan();
		SFSConnector.Self.RestartGame(Localization.instance.Get("TextYes"));
	}
	#endregion

	#region Clan connection
	public void CheckClan()
	{
		if (HasJoinedClan())
		{
			LoginClan();
		}
	}

	// Asks the server which clan the player is in now, then joins its room.
	public void CheckClanChange()
	{
		SFSConnector.Self.GetClan(gameObject, "GetClanCallback", "GetClanError");
	}

	private void GetClanCallback(string serverClanId)
	{
		// If the server reports no clan, the local clan is dropped. If it reports a different one,
		// that clan is adopted with the current role and saved.
		if (string.IsNullOrEmpty(serverClanId))
		{
			if (HasJoinedClan())
			{
				ResetClan();
			}
		}
		else if (serverClanId != clanId)
		{
			SetClanInfo(serverClanId, clanRole, true);
		}
		// Runs in every case; after an error the local clan is used.
		LoginClan();
	}

	private void GetClanError(int error)
	{
		LoginClan();
	}

	public void LoginClan()
	{
		SFSConnector.Self.LoginClan(clanId, gameObject, "LoginClanCallback", "LoginClanError");
	}

	public void LoginClanImmediate()
	{
		SFSConnector.Self.LoginClanImmediate(clanId, gameObject, "LoginClanCallback", "LoginClanError");
	}

	// The reply names the clan the player is in; its name and flag go over the clan castle.
	private void LoginClanCallback(ISFSObject data)
	{
		// Ignores replies for any clan other than the current one, for example a clan left
		// meanwhile.
		if (data != null && HasJoinedClan() && data.GetUtfString("clanId") == clanId && data.ContainsKey("clanName"))
		{
			clanName = data.GetUtfString("clanName");
			clanSymbol = data.GetInt("clanSymbol");
			// The flag is drawn only on the player's own loaded village screen.
			if (ObjectManager.Instance != null && ObjectManager.Instance.clanCastle != null && Global.isScreenLoaded && Director.Instance.IsGameScreen() && !Global.isViewingOther)
			{
				ObjectManager.Instance.clanCastle.ShowClanInfo(clanSymbol, true);
			}
		}
		if (showFlyingText && HasJoinedClan() && HUDRoot.Instance != null)
		{
			// Cleared before showing, so the text appears only once.
			showFlyingText = false;
			HUDRoot.Instance.AddFlyText(Vector3.zero, StringProcessor.GetProcessString("FlyText_InClan", new string[] { "clanName" }, new string[] { clanName }), Color.red, 1.5f, 2f, false);
		}
		LoadClanMessages();
	}

	private void LoginClanError(int error)
	{
		Debug.Log("AccountManager: clan login failed, error " + error);
	}

	public void LoadClanMessages()
	{
		if (IsInClan())
		{
			SFSConnector.Self.LoadClanMessages(clanId, gameObject, "LoadClanMessagesCallback", "LoadClanMessagesError");
		}
	}

	private void LoadClanMessagesCallback(ISFSObject data)
	{
		if (UIClanChat.Instance == null || data == null || !data.ContainsKey("messages"))
		{
			return;
		}
		JSONArray messages = JSONArray.Parse(data.GetUtfString("messages"));
		if (messages != null)
		{
			UIClanChat.Instance.LoadTribeMessages(messages);
		}
	}

	private void LoadClanMessagesError(int error)
	{
		Debug.Log("AccountManager: clan messages failed, error " + error);
	}
	#endregion

	#region Device services
	// The server asks for this device (to reach it with push messages): the device id is saved on the server
	// (SAVE DEVICE_ID); the wish is kept until the server has it, so a later start sends it again.
	public void PrepareRegisterRemotePush(bool shouldRegister)
	{
		// Saved before the request and cleared only on success, so after an error
		// CheckPushRegistration sends it again.
		PlayerPrefs.SetInt("ShouldRegisterPush", shouldRegister ? 1 : 0);
		PlayerPrefs.Save();
		if (shouldRegister)
		{
			SFSConnector.Self.SaveDeviceId(SystemInfo.deviceUniqueIdentifier, gameObject, "SaveDeviceIdCallback", "SaveDeviceIdError");
		}
	}

	private void SaveDeviceIdCallback(JSONObject data)
	{
		PlayerPrefs.SetInt("ShouldRegisterPush", 0);
		PlayerPrefs.Save();
	}

	private void SaveDeviceIdError(int error)
	{
	}

	public void CheckPushRegistration()
	{
		if (PlayerPrefs.GetInt("ShouldRegisterPush", 0) == 1)
		{
			PrepareRegisterRemotePush(true);
		}
	}

	// Asks the player to rate the game; the rate button opens the store page.
	public void ShowRatePopup()
	{
		// Removed, then added, so the handler runs once however often the popup opens.
		CustomAlertManager.alertButtonClickedEvent -= RateButtonClicked;
		CustomAlertManager.alertButtonClickedEvent += RateButtonClicked;
		MyAndroidPlugins.ShowAlert(Localization.instance.Get("RateGame_Title"), Localization.instance.Get("RateGame_Text"), Localization.instance.Get("RateGame_BtnRate"), Localization.instance.Get("RateGame_BtnLater"));
	}

	private void RateButtonClicked(string button)
	{
		// Any button unsubscribes; only the rate label opens the store.
		CustomAlertManager.alertButtonClickedEvent -= RateButtonClicked;
		if (button == Localization.instance.Get("RateGame_BtnRate"))
		{
			Application.OpenURL(ServerConfig.Instance.GetAppStoreUrl());
		}
	}
	#endregion
}
