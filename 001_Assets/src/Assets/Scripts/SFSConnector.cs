/*
 * Keeps one SmartFox connection for the game. It asks an HTTP endpoint which host to use,
 * connects, logs in, and then sends each game command as an extension request through a
 * one-at-a-time pipeline fed by ServerRequestQueue. The public request methods build a payload
 * with GetExtensionRequestSendObject and hand a ServerRequest to HandleServerRequest.
 * HandleServerRequest dequeues one request, remembers its handler and callback names, and
 * OnExtensionResponse routes the reply by service before freeing the slot and pulling the next
 * request. Update pumps SmartFox events and watches for timeouts, moving from a connectivity ping
 * to a silent reconnect or a reload prompt. The failure paths end in WaitForRestart and
 * RestartGame, and DoRestart clears static state before it reloads the Splash scene.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Sfs2X;
using Sfs2X.Util;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Entities;
using Sfs2X.Requests;
using Boomlagoon.JSON;

/// <summary>
/// Awake stores the instance in Self, and LoadNoticesCallback, Save, SaveChanges, SaveLayouts,
/// ForceRestartImmediately and HandleServerError's code 107 reach the connector through that static
/// field, so a second instance of this component would replace the first as Self.
/// </summary>
public class SFSConnector : MonoBehaviour
{
	/// <summary>
	/// Group id of the shared free chat room. OnJoinRoom stores a room with this group in freeClan
	/// and treats every other group as the player's clan, and OnPublicMessage uses it to mark a
	/// message as non-tribe chat.
	/// </summary>
	public const string FREE_CLAN_GROUP_ID = "freeclan";
	public const string CLAN_GROUP_ID = "clan";
	
	/// <summary>
	/// Number of layout slots. SaveLayouts builds an array of exactly this many entries and
	/// HandleLoadCommand reads that many, so a layouts array from the server must have at least
	/// three elements, with unused slots null.
	/// </summary>
	public const int GAME_LAYOUT_MAX = 3;
	/// <summary>
	/// Layout slot bits: slot n, counted from 1, is bit n-1, so GAMESTATE_LAYOUTS_3 is 1 &lt;&lt; 2
	/// = 4. Only the first GAME_LAYOUT_MAX bits are built or requested by the code in this class.
	/// </summary>
	[Flags]
	public enum GAMESTATE_LAYOUTS
	{
		GAMESTATE_LAYOUTS_1 = 1 << (0) ,
		GAMESTATE_LAYOUTS_2 = 1 << (1) ,
		GAMESTATE_LAYOUTS_3 = 1 << (2) ,
		
		GAMESTATE_LAYOUTS_4 = 1 << (3) ,
		GAMESTATE_LAYOUTS_5 = 1 << (4) ,
		GAMESTATE_LAYOUTS_6 = 1 << (5) ,
		
		/// <summary>
		/// Mask 1 | 2 | 4 = 7 that asks for all three layout slots. LoadUserData,
		/// LoadUserDataAfterReconnect and SaveAllFight send it as layoutFlags.
		/// </summary>
		GAMESTATE_LAYOUTS_123 = GAMESTATE_LAYOUTS_3 | GAMESTATE_LAYOUTS_2 | GAMESTATE_LAYOUTS_1 ,
	};

	/// <summary>
	/// Extension names serve two purposes: the target passed to ExtensionRequest, and the cmd value
	/// that OnExtensionResponse compares to pick the response handler.
	/// </summary>
	const string USER_SERVICE = "user_service";
	const string CLAN_SERVICE = "clan_service";
	/// <summary>
	/// No request in this class targets this service. Its messages are handled in
	/// OnExtensionResponse whether or not they match a pending request.
	/// </summary>
	const string EVENT_SERVICE = "event_service";
	
	/// <summary>
	/// Seconds that IsStillConnected tolerates a closed socket before Update treats the connection
	/// as lost.
	/// </summary>
	const float DISCONNECT_TIMEOUT = 30;
	/// <summary>
	/// Sent unchanged as isProductionMode with every purchase request from Purchase and
	/// PurchaseAgain.
	/// </summary>
	const bool PURCHASE_PRODUCTION_MODE = false;
	
    /// <summary>
    /// updateType values from the event-service update warning. HandleUpdateApp forces a disconnect
    /// for FORCE_UPDATE_APP and only offers the store link for UPGRATE_APP_ONLY.
    /// </summary>
    const int UPGRATE_APP_ONLY = 0;
    const int FORCE_UPDATE_APP = 1;

    /// <summary>
    /// Set in Awake and used by static members and other classes to reach the live connector.
    /// </summary>
    public static SFSConnector Self;
    /// <summary>
    /// Starts true. HandleLoadCommand, SAVE replies and LOAD_CAMPAIGN replies set it to false.
    /// </summary>
    public static bool isFirstPlay = true;
    /// <summary>
    /// Last server clock value received from login or from any extension response.
    /// GetCurrentServerTime reads .Value, so it must be set before that method runs or the nullable
    /// read throws.
    /// </summary>
    public static DateTime? serverTime;
    /// <summary>
    /// Time.realtimeSinceStartup taken at the moment serverTime was stored. GetPassedTime measures
    /// elapsed time from here.
    /// </summary>
    private static float lastGetServerTime;
    private static float passedTime;
    /// <summary>
    /// Realtime of the first login of a session. A login after a server switch does not update it.
    /// clientPassedTime on each request and GetHackServerTime are measured from it.
    /// </summary>
    private static float lastGetHackServerTime;
    private static DateTime? checkHackTime;
    /// <summary>
    /// Set by event 5 from the event service and sent as hasReceivedUpdateWarning with every
    /// extension request. ResetAll clears it.
    /// </summary>
    private static bool hasReceivedUpdateWarning;

    /// <summary>
    /// True from the moment RestartGame starts DoRestart until Connect runs again. Most failure
    /// handlers return early while it is set, so one restart is not started twice.
    /// </summary>
    private bool isRestarting;
    /// <summary>
    /// When true, Connect skips ResetAll and WaitForOthersStart skips Manager init, so queued
    /// requests and room state survive the reconnect. HandleConnectionLost sets it from the
    /// splash-screen check.
    /// </summary>
    private bool shouldReconnectInSilence;
    /// <summary>
    /// Set through ForceRestartImmediately. The lost-connection, out-of-sync, session and
    /// connection-failed handlers then call RestartGame directly instead of showing an alert.
    /// </summary>
    private bool shouldRestartImmediately;
    /// <summary>
    /// Zero means no disconnection is being timed. IsStillConnected stores Time.time here on the
    /// first call that finds the socket closed.
    /// </summary>
    private float disconnectStartTime;
    /// <summary>
    /// Room joined with the free group id. It is the target for non-tribe public messages, and
    /// GetFreeRoomName reads its name.
    /// </summary>
    private Room freeClan;
    /// <summary>
    /// Room of the player's clan. It is the target for tribe chat when joinedClan is set.
    /// </summary>
    private Room realClan;
    /// <summary>
    /// Set when any room join succeeds. While it is false, public messages are dropped instead of
    /// sent.
    /// </summary>
    public bool joinedRoom;
    public bool joinedClan;
    public AdMod.ChiaKhoa ck;
    /// <summary>
    /// The single extension request that is in flight, or null when idle. OnExtensionResponse
    /// compares its timeStamp with the reply's.
    /// </summary>
    private ServerRequest currentRequest;
    /// <summary>
    /// True while moving to another server. It suspends timeout checks in Update, sending in
    /// HandleServerRequest and lost-connection handling in OnConnectionLost. OnLogin clears it.
    /// </summary>
    private bool isSwitchingSFSServer;
    /// <summary>
    /// True while an extension request waits for its reply. HandleServerRequest sends nothing new
    /// while it is set, which keeps the pipeline strictly one request at a time.
    /// </summary>
    private bool requestServing;
    /// <summary>
    /// Time.time when the current request was sent. Update compares it with the weak-connection and
    /// timeout limits.
    /// </summary>
    private float requestStartTime;
    /// <summary>
    /// Method names copied from currentRequest when it is sent. The response handlers call them on
    /// callbackHandler with SendMessage.
    /// </summary>
    private string dataCallback;
    private string errorCallback;
    /// <summary>
    /// GameObject that receives the callbacks of the current request. OnExtensionResponse puts this
    /// component's own gameObject here when it is null, so requests built without a handler still
    /// have a receiver.
    /// </summary>
    private GameObject callbackHandler;
    /// <summary>
    /// Stored by FindSFSServer and used by WaitForOthersStart when a reconnect lookup does not lead
    /// to a server switch.
    /// </summary>
    private string switchSFSServerCallback;
    private GameObject switchSFSServerHandler;
    /// <summary>
    /// Set by WaitForRestart once a failure has been reported to the player. Update and the failure
    /// handlers check it so the same failure is not reported again. Connect and RestartGame clear
    /// it.
    /// </summary>
    private bool isWaitingForRestart;
    /// <summary>
    /// Copied from isNewUser at login. IsNewGame exposes it.
    /// </summary>
    private bool isNewGame;
    private bool isLoggedIn;
    /// <summary>
    /// Timed-out requests since the last reply. Update compares it with MAX_RESET_CONNECTION_TIME,
    /// and any extension response sets it back to zero.
    /// </summary>
    private int numFailedRequests;
    /// <summary>
    /// Retries of Init after an invalid server lookup. Connect allows two retries before it shows
    /// the connection error.
    /// </summary>
    private int numLoadBalancerRequests;
    /// <summary>
    /// True from Purchase or PurchaseAgain until the purchase reply or error. While it is set,
    /// Save, SaveChanges and SaveLayouts queue nothing.
    /// </summary>
    public bool isWaitingPurchaseCallback;
    /// <summary>
    /// True only while ResentCurrentRequest runs. During that time GetExtensionRequestSendObject
    /// and HandleServerRequest add isReconnect and isFight to requests.
    /// </summary>
    private bool isReconnecting;
    /// <summary>
    /// Realtime when Update started a silent reconnect. LoadUserDataAfterReconnectCallback checks
    /// it against MAX_RECONNECT_WAIT_SECONDS, and zero means no reconnect is being timed.
    /// </summary>
    private float reconnectStartTime;
    private SmartFox sfs;
    /// <summary>
    /// Seconds a request may wait for its reply. Update sets it every frame, using a separate value
    /// during multiplayer battles.
    /// </summary>
    private int requestTimeOut;
    /// <summary>
    /// State of the connectivity check started on a request timeout. pingingGoogle means the check
    /// was launched; finishedPingGoogle and pingGoogleSuccessed hold the result reported by
    /// UpdatePingGoogleStatus.
    /// </summary>
    private bool pingingGoogle;
    private bool finishedPingGoogle;
    private bool pingGoogleSuccessed;
    /// <summary>
    /// orderId of the last purchase sent to analytics. PurchaseError skips a duplicated purchase
    /// with this id so it is not counted twice.
    /// </summary>
    private string lastTransactionId;
    private string userId = string.Empty;
    /// <summary>
    /// Session token from login. Any response with a non-empty token replaces it, and
    /// HandleServerRequest adds it to every extension request it sends.
    /// </summary>
    private string token = string.Empty;
    /// <summary>
    /// -1 until an update warning arrives. HandleUpdateApp compares it with the two update
    /// constants.
    /// </summary>
    private int updateType = -1;
    /// <summary>
    /// Diagnostic text built at each failure site. HandleConnectionLost passes it to LogManager and
    /// InternetChecker.PingServer and then empties it.
    /// </summary>
    private string connectionLostLog = string.Empty;

    /// <summary>
    /// Runs before Init, so Self is available and the request queue is initialised before any
    /// request method is called.
    /// </summary>
    private void Awake()
    {
		Self = this;
		// Retry count starts at zero for the life of the component. Only Connect increases it, and
		// ResetAll does not reset it.
		numLoadBalancerRequests = 0;
        ServerRequestQueue.Init();
    }
	
	//=====================================================================
	public void Init()
	{
		ck = new AdMod.ChiaKhoa();
		PurchaseManager.Init();
		// Reads the stored user id before OnConnection uses it as the login name.
		CheckUserId();
		// Because this lookup is not a reconnect, WaitForOthersStart runs Manager init (unless in
		// silent mode) and then connects to the returned host.
		FindSFSServer(AccountManager.GetClanId(), false, null, null, "SFSConnector.Init");
	}
	
	/// <summary>
	/// Asks the HTTP lookup which SmartFox host to use. handler and callback are stored so that a
	/// reconnect which keeps the same host can still tell the caller.
	/// </summary>
	public void FindSFSServer( string clanId, bool isReconnect, GameObject handler, string callback, string extraLog = "")
	{
		// A web admin session sends the lookup to its own configured server before the lookup URL
		// is built.
		if (AccountManager.isWebAdmin)
		{
			ServerConfig.Instance.SetHttpServerIP(AccountManager.webAdminLoadServerIP);
		}

		switchSFSServerHandler = handler;
		switchSFSServerCallback = callback;

        // The reply text and the isReconnect flag go to HandleHttpServerResponse from the
        // delegate.
        WebBrowser.SendRequestAsyn(new Games.Web.RequestInfor
        {
            url     = ServerConfig.Instance.GetServerIdRequestUrl(isReconnect, clanId, extraLog),
            method  = Games.Web.HttpRequestMethod.Get
        }, 
        null, 
        delegate(WWW data)
        {
            HandleHttpServerResponse(data.text, isReconnect);
        });
	}
	
	/// <summary>
	/// The body is compressed JSON. An empty body or JSON that fails to parse schedules
	/// HandleConnectionFailed in 5 seconds and marks the connector as waiting for restart.
	/// </summary>
	private void HandleHttpServerResponse(string response, bool isReconnect)
	{
		if (response == null || response == string.Empty)
		{
            // CancelInvoke first keeps at most one pending HandleConnectionFailed, so several
            // failures within 5 seconds still show a single alert.
            CancelInvoke("HandleConnectionFailed");
            Invoke("HandleConnectionFailed", 5f);
            WaitForRestart();
			return;
		}
		
		// Decompression must come before parsing; the parser only sees the decompressed text.
		string ret = StringCompressor.Decompress(response);
		
		JSONObject json = JSONObject.Parse(ret);
		if (json == null)
		{
            CancelInvoke("HandleConnectionFailed");
            Invoke("HandleConnectionFailed", 5f);
            WaitForRestart();
			return;
		}
        
        // The store URL is saved before the error check, so the update button in
        // HandleInvalidVersion can open it.
        ServerConfig.Instance.SetAppStoreUrl(json.GetString("appUrl"));
		
		int errorCode = json.GetInt("errorCode");
		// Error code 22 ends the sequence here with the version alert, and no connection is
		// attempted.
		if (errorCode == 22)
		{
            HandleInvalidVersion();
			return;
		}
		
		// Any other error code falls through, and the returned host is used.
		string newServerIP = json.GetString("host");
        // A coroutine is used because the first-connect path must wait for Manager.Instance.Init
        // to finish before connecting.
        StartCoroutine(WaitForOthersStart(newServerIP, isReconnect));
	}

    /// <summary>
    /// On a reconnect, switches servers only when SetServerIP returns true, and otherwise tells the
    /// stored handler through its callback. On a normal start, waits for Manager init (or one frame
    /// in silent mode), then sets the host and connects.
    /// </summary>
    private System.Collections.IEnumerator WaitForOthersStart(string newServerIP, bool isReconnect)
    {
        if (isReconnect)
        {
            if (ServerConfig.Instance.SetServerIP(newServerIP))
            {
                SwitchSFSServer();
            }
            else if (switchSFSServerHandler != null && switchSFSServerCallback != null)
            {
                // RequireReceiver makes Unity log an error if the handler has no method with the
                // callback name.
                switchSFSServerHandler.SendMessage(switchSFSServerCallback, null, SendMessageOptions.RequireReceiver);
            }
        }
        else
        {
            if (shouldReconnectInSilence)
            {
                // A silent reconnect keeps the already initialised Manager and only yields one
                // frame.
                yield return null;
            }
            else
            {
                // Waiting on the nested coroutine keeps Connect from running before the Manager is
                // ready.
                yield return StartCoroutine(Manager.Instance.Init());
            }

            // The bool returned by SetServerIP is ignored here, because the first connection
            // always goes ahead.
            ServerConfig.Instance.SetServerIP(newServerIP);
            Connect();
        }
    }
	
	/// <summary>
	/// Builds a new SmartFox client, registers every listener and connects. OnConnection continues
	/// with the login once the socket result arrives.
	/// </summary>
	public void Connect()
	{
		// With an invalid server config, Init is retried at most twice, 2 seconds apart (count 0
		// to 1 to 2). The third failure schedules the connection error alert instead.
		if (!ServerConfig.Instance.IsServerValid())
		{
			if (numLoadBalancerRequests < 2)
			{
				numLoadBalancerRequests++;
				Invoke("Init", 2f);
			}
			else
			{
				//No connection, just use "network error" popup and ignore the message
                CancelInvoke("HandleConnectionFailed");
                Invoke("HandleConnectionFailed", 5f);
                WaitForRestart();
			}
			return;
		}
		
		if (AccountManager.isWebAdmin)
		{
			// Web admin only: fetches the socket policy with a 500 ms timeout. A failure is only
			// logged, and the connect still goes ahead.
			bool bVal = Security.PrefetchSocketPolicy(ServerConfig.Instance.GetServerIP(), ServerConfig.Instance.GetServerPort(), 500);
		    if (!bVal)
		    {
		        Debug.LogError("Security Exception. Policy file load failed!");
		    }
		}
		
		// Each call makes a new client, so the listeners below must be registered again every
		// time.
		sfs = new SmartFox();
		// With ThreadSafeMode on, SmartFox queues events until Update calls ProcessEvents, so
		// every On* handler in this class runs on Unity's main thread.
		sfs.ThreadSafeMode = true;
		// BlueBox allows the HTTP tunnel fallback. IsUsingBluebox reports when the client ended up
		// in HTTP mode.
		sfs.UseBlueBox = true;
		
		sfs.AddEventListener(SFSEvent.CONNECTION, OnConnection);
		sfs.AddEventListener(SFSEvent.LOGIN, OnLogin);
		sfs.AddEventListener(SFSEvent.LOGIN_ERROR, OnLoginError);
		sfs.AddEventListener(SFSEvent.ROOM_JOIN, OnJoinRoom);
		sfs.AddEventListener(SFSEvent.ROOM_JOIN_ERROR, OnJoinRoomError);
		sfs.AddEventListener(SFSEvent.PUBLIC_MESSAGE, OnPublicMessage);
		sfs.AddEventListener(SFSEvent.PRIVATE_MESSAGE, OnPrivateMessage);
		sfs.AddEventListener(SFSEvent.MODERATOR_MESSAGE, OnModeratorMessage);
		sfs.AddEventListener(SFSEvent.ADMIN_MESSAGE, OnAdminMessage);
		sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnExtensionResponse);
		sfs.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
		sfs.AddEventListener(SFSEvent.CONNECTION_RETRY, OnConnectionRetry);
		sfs.AddEventListener(SFSEvent.CONNECTION_RESUME, OnConnectionResume);
        
        // A silent reconnect keeps the queue, the pending-request state and the room flags. Any
        // other connect starts from a clean state.
        if (!shouldReconnectInSilence)
        {
			ResetAll();
        }
        
        // Both restart flags are cleared here. From this point a new failure can be reported
        // again.
        isRestarting = false;
        isWaitingForRestart = false;
		sfs.Connect(ServerConfig.Instance.GetServerIP(), ServerConfig.Instance.GetServerPort());
	}

    /// <summary>
    /// Handles private server pushes by eventId. A non-zero errorCode goes to HandleServerError
    /// without an object, so commandId there stays -1. Events are only applied while the game,
    /// fight or view-other screen is showing; on other screens they are dropped.
    /// </summary>
    void OnPrivateMessage(BaseEvent e)
    {
        ISFSObject dataIn = (SFSObject)e.Params["data"];
        int errorCode = dataIn.GetInt("errorCode");

        if (errorCode != 0)
        {
            HandleServerError(null, errorCode);
            return;
        }

        if (Director.Instance.IsGameScreen() || Global.isOnFightScreen || Director.Instance.IsViewOther())
        {
            int eventId = dataIn.GetInt("eventId");

            switch (eventId)
            {
                // Event 4 carries a donated troop as JSON, and it only applies when memberId is
                // this player.
                case 4:
                    JSONObject gameData = JSONObject.Parse(dataIn.GetUtfString("donateTroopMessage"));
                    string memberId = gameData.GetString("memberId");
                    if (memberId == AccountManager.userId)
                    {
                        // The troop is added on the player's own base when not moving to a fight,
                        // or during a fight replay. When viewing another base or in a campaign
                        // fight, GameData.ResetStatic runs instead.
                        if ((Global.isOnGameScreen && !Global.isViewingOther && !Global.isMovingToFightScreen) || (Global.isOnFightScreen && FightScreen.isReplay))
                        {
                            Director.Instance.CurrentScreen.GetDonateUnit((int)gameData.GetNumber("unitType"), (int)gameData.GetNumber("unitLevel"));
                            // The localisation key is built from the upper-case enum name of
                            // unitType, in the form Soldier_<NAME>_NAME.
                            string unitNameStr = Localization.instance.Get("Soldier_" + ((SoldierReference.UnitType)(int)gameData.GetNumber("unitType")).ToString().ToUpper() + "_NAME");
                            HUDRoot.Instance.AddFlyText(Vector3.zero, StringProcessor.GetProcessString("FlyText_GetTroop", new string[] { "unit", "name" }, new string[] { Localization.instance.Get("TextLevel") + " " + (int)gameData.GetNumber("unitLevel") + " " + unitNameStr, Utils.ChatUnescape(gameData.GetString("username")) }), Color.white, 0f, 3f);
                        }
                        else if (Global.isViewingOther || (Global.isOnFightScreen && FightScreen.isCampaign))
                        {
                            GameData.ResetStatic();
                        }
                    }
                    break;
                // Event 1 means this player was removed from the clan. The banned clan list is
                // stored, the clan state is reset, and the donate popup is closed without
                // animation.
                case 1:
                    string kickedOutUserId = dataIn.GetUtfString("kickedOutMemberId");
                    if (kickedOutUserId == AccountManager.userId)
                    {
                        AccountManager.SetBannedClans(dataIn.GetUtfString("bannedClans"));
                        AccountManager.ResetClan();
                        if (UIPopupDonateTroops.Instance != null)
                        {
                            UIPopupDonateTroops.Instance.CloseNoAnimation(true, true);
                        }
                    }
                    break;
                // Event 6 locks the clan feature for the named user. Events 6, 7 and 8 are handled
                // the same way in OnModeratorMessage.
                case 6:
                    JSONObject lockMsg = JSONObject.Parse(dataIn.GetUtfString("lockMessage"));
                    if (lockMsg.GetString("userId") == AccountManager.userId)
                    {
                        HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(47), Color.red, 0f, 3f);
                        AccountManager.ResetClan();
                        AccountManager.SetClanFeatureLock(true);
                    }
                    break;
                // Event 7 removes the lock and resets the clan state so it can be loaded again.
                case 7:
                    JSONObject unlockMsg = JSONObject.Parse(dataIn.GetUtfString("unlockMessage"));
                    if (unlockMsg.GetString("userId") == AccountManager.userId)
                    {
                        HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("Inbox_CLAN_FEATURE_OF_YOU_IS_UNLOCKED"), Color.white, 0, 3f);
                        AccountManager.ResetClan();
                        AccountManager.SetClanFeatureLock(false);
                    }
                    break;
                // Event 8 sends a fresh notices object straight to LoadNoticesCallback, which
                // checks the screen itself.
                case 8:
                    LoadNoticesCallback(JSONObject.Parse(dataIn.GetUtfString("notices")));
                    break;
            }
        }
    }

    /// <summary>
    /// Handles the same events 6, 7 and 8 as OnPrivateMessage with the same errorCode check, but
    /// without the screen check, so they apply on any screen.
    /// </summary>
    void OnModeratorMessage(BaseEvent e)
    {
        ISFSObject dataIn = (SFSObject)e.Params["data"];
        int errorCode = dataIn.GetInt("errorCode");

        if (errorCode != 0)
        {
            HandleServerError(null, errorCode);
            return;
        }

        {
            int eventId = dataIn.GetInt("eventId");
            switch (eventId)
            {
                case 6:
                    JSONObject lockMsg = JSONObject.Parse(dataIn.GetUtfString("lockMessage"));
                    if (lockMsg.GetString("userId") == AccountManager.userId)
                    {
                        HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(47), Color.red, 0f, 3f);
                        AccountManager.ResetClan();
                        AccountManager.SetClanFeatureLock(true);
                    }
                    break;
                case 7:
                    JSONObject unlockMsg = JSONObject.Parse(dataIn.GetUtfString("unlockMessage"));
                    if (unlockMsg.GetString("userId") == AccountManager.userId)
                    {
                        HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("Inbox_CLAN_FEATURE_OF_YOU_IS_UNLOCKED"), Color.white, 0, 3f);
                        AccountManager.ResetClan();
                        AccountManager.SetClanFeatureLock(false);
                    }
                    break;
                case 8:
                    LoadNoticesCallback(JSONObject.Parse(dataIn.GetUtfString("notices")));
                    break;
            }
        }
    }

    /// <summary>
    /// Receives the MarkNotices reply sent from LoadNoticesCallback. The body is empty, but the
    /// method must exist because replies are delivered with RequireReceiver.
    /// </summary>
    void UpdateReceivedNoticeCallback(JSONObject noticesJson)
    {
    }

    /// <summary>
    /// Error target of the same MarkNotices request. It only logs the code.
    /// </summary>
    void UpdateReceivedNoticeError(int error)
    {
        Debug.Log("@@@@@@UpdateReceivedNoticeError " + error);
    }

    /// <summary>
    /// Updates the notice badge from a notices object. It runs only on the game screen with no shop
    /// or campaign open and a UIManager present, and returns early when there is no list array.
    /// </summary>
    public void LoadNoticesCallback(JSONObject noticesJson)
    {
        if (Director.Instance.IsGameScreen() && !Global.openingShopOrCampaign && UIManager.Instance != null)
        {
            JSONArray newNoticesArray = noticesJson.GetArray("list");
            if (newNoticesArray == null)
            {
                return;
            }
            // The whole object is stored and sent back through MarkNotices with type -1. That
            // value makes MarkNotices send markedNotices instead of a type and quantity.
            AccountManager.noticeData = noticesJson.ToString();
            //Send update requests to the server about the current notices that have been displayed
            Self.MarkNotices(-1, -1, AccountManager.noticeData, gameObject, "UpdateReceivedNoticeCallback", "UpdateReceivedNoticeError");
            int inboxNoticesNum = 0;
            int defenseNoticesNum = 0;
            bool hasRefreshClan = false;

            // For each type, a later entry overwrites an earlier one rather than adding to it. A
            // clan entry with quantity exactly 1 requests a clan refresh.
            for (int i = 0; i < newNoticesArray.Length; i++)
            {
                JSONObject tempJson = JSONObject.Parse(newNoticesArray[i].ToString());
                if (tempJson.GetInt("type") == (int)UINotice.NoticeType.INBOX)
                {
                    inboxNoticesNum = tempJson.GetInt("quantity");
                }
                else if (tempJson.GetInt("type") == (int)UINotice.NoticeType.DEFENSE_REPORT)
                {
                    defenseNoticesNum = tempJson.GetInt("quantity");
                }
                else if (tempJson.GetInt("type") == (int)UINotice.NoticeType.CLAN)
                {
                    if (tempJson.GetInt("quantity") == 1)
                    {
                        hasRefreshClan = true;
                    }
                }
            }

            // Only the totals are compared. For example, stored 2 inbox + 1 defense = 3 against
            // new 3 + 0 = 3 counts as unchanged and the split is kept. When the totals differ, the
            // badge is updated and the method returns before the clan refresh.
            if (inboxNoticesNum + defenseNoticesNum != UIManager.Instance.numInboxNotices + UIManager.Instance.numDefenseNotices)
            {
                UIManager.Instance.numInboxNotices = inboxNoticesNum;
                UIManager.Instance.numDefenseNotices = defenseNoticesNum;
                UIManager.Instance.DisplayNoticesNumber();
                return;
            }
            else if (UIManager.Instance.numInboxNotices + UIManager.Instance.numDefenseNotices == 0)
            {
                UIManager.Instance.HideNoticesNumber();
            }

            // A clan refresh reloads the clan and marks the clan notices as seen.
            if (hasRefreshClan)
            {
                AccountManager.Self.CheckClan();
                UIManager.Instance.MarkNotices(UIInbox.NoticeType.CLAN);
                hasRefreshClan = false;
            }
        }
    }

    /// <summary>
    /// The admin message is JSON. adminEventId 0 starts the maintenance flow, and other ids are
    /// ignored.
    /// </summary>
    void OnAdminMessage(BaseEvent e)
    {
        string message = (string)e.Params["message"];
        JSONObject json = JSONObject.Parse(message);
        int adminEventId = json.GetInt("adminEventId");
        switch (adminEventId)
        {
            case 0: //SERVER_SHUTDOWN
                // Set before saving so that OnConnectionLost and HandleConnectionLost ignore the
                // disconnect that follows.
                isOnMaintainance = true;
                // Saves first only on the game screen outside edit mode. Success and failure both
                // lead to MaintainSaveCallBack, so the player is disconnected either way.
                if (Global.isOnGameScreen && !Global.isEditMode)
                {
                    Manager.gameData.SaveWithCallback(gameObject, "MaintainSaveCallBack", "MaintainSaveError", false);
                }
                else
                {
                    MaintainSaveCallBack();
                }
                break;
        }
    }
    //=====================================================================

    bool isOnMaintainance = false;

    /// <summary>
    /// On Android shows the maintenance alert, whose button restarts the game. On every platform it
    /// disconnects and marks the connector as waiting, so no other failure alert follows.
    /// </summary>
    private void MaintainSaveCallBack()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            // ScheduleMaintainRestartGame unsubscribes itself, so this handler runs once per
            // alert.
            CustomAlertManager.alertButtonClickedEvent += ScheduleMaintainRestartGame;
            MyAndroidPlugins.ShowAlert(Localization.instance.Get("TextMaintainTitle"), Localization.instance.Get("TextMaintain"), Localization.instance.Get("TextOK"));
        }

        Disconnect();
        WaitForRestart();
    }

    /// <summary>
    /// A failed maintenance save still ends the session the same way as a successful one.
    /// </summary>
    private void MaintainSaveError(int errorCode)
    {
        MaintainSaveCallBack();
    }

    /// <summary>
    /// Passes the localised yes text, so RestartGame's label check passes whichever button was
    /// pressed.
    /// </summary>
    private void ScheduleMaintainRestartGame(string confirm)
    {
        CustomAlertManager.alertButtonClickedEvent -= ScheduleMaintainRestartGame;
        RestartGame(Localization.instance.Get("TextYes"));
    }

    private void OnConfigLoadSuccessHandler(BaseEvent e)
    {
        sfs.Connect();
    }

    private void OnConfigLoadFailureHandler(BaseEvent e)
    {
        Debug.Log("OnConfigLoadFailureHandler" + e);
    }

    /// <summary>
    /// Sets the switching flag before disconnecting, so OnConnectionLost ignores the drop and
    /// Update pauses its timeout checks. OnLogin clears the flag and, on this path, resends the
    /// pending request instead of loading the game again.
    /// </summary>
    private void SwitchSFSServer()
    {
        isSwitchingSFSServer	= true;
		if (sfs != null && sfs.IsConnected)
		{
        	sfs.Disconnect();
		}
		
        // Connect keeps the current state only when shouldReconnectInSilence is set; otherwise its
        // ResetAll clears the switching flag as well.
        Connect();
    }
	
	/// <summary>
	/// Returns the connector to its pre-login state: the request pipeline, room flags, ping check,
	/// counters and restart shortcut flags. It leaves isRestarting, isWaitingForRestart, token and
	/// userId unchanged.
	/// </summary>
	void ResetAll()
	{
        Debug.Log("@@@@@@@@@@@ ResetAll");
		isLoggedIn				= false;
		requestServing			= false;
		isSwitchingSFSServer	= false;

        pingingGoogle			= false;
        finishedPingGoogle		= false;
        pingGoogleSuccessed		= false;
		
		currentRequest			= null;
		joinedRoom				= false;
		joinedClan				= false;
		freeClan				= null;
		realClan				= null;
		numFailedRequests		= 0;
		// Clearing the silent flag here means the next Connect after a reset does a full reset
		// again.
		shouldReconnectInSilence= false;
		hasReceivedUpdateWarning= false;
        shouldRestartImmediately = false;
        forceHandleConnectionFailed = false;
        disconnectStartTime		= 0;
        isOnMaintainance = false;
		
		// Removes the grayscale effects and hides the weak-connection indicator, so no leftover
		// indicator stays on screen after a reset.
		GrayScale.DestroyAll();
		// Drops queued requests together with currentRequest, so requests from the old session are
		// not sent on the next connection.
		ServerRequestQueue.Clear();
        if (Director.Instance != null && Director.Instance.screenDim != null)
        {
            Director.Instance.screenDim.HideWeakConnection();
        }
        reconnectStartTime = 0;
	}

    /// <summary>
    /// A null id or the text "undefined" counts as no account and becomes empty. A real id is also
    /// given to GameAnalytics as the custom user id.
    /// </summary>
    private void CheckUserId()
    {
        userId = AccountManager.GetUserId();
        if (userId == null || userId == "undefined")
        {
            userId = string.Empty;
        }
        else
        {
            //set user id for analytics
            GameAnalyticsSDK.GameAnalytics.SettingsGA.SetCustomUserID(userId);
        }
    }

    /// <summary>
    /// Result of the connectivity check started in Update. It is ignored on the splash screen,
    /// where the timeout state machine is not expected to act.
    /// </summary>
    public void UpdatePingGoogleStatus( bool status )
    {
        if (!Director.Instance.IsSplashScreen())
        {
            finishedPingGoogle = true;
            pingGoogleSuccessed = status;
        }
    }

	/// <summary>
	/// Each frame: dispatches queued SmartFox events, detects a closed socket, and runs the request
	/// timeout state machine. Nothing here runs until Connect has created sfs, or after Disconnect
	/// has cleared it.
	/// </summary>
	void Update()
	{
		if (sfs != null)
		{
			// Because ThreadSafeMode is on, this call is where every registered On* handler
			// actually runs.
			sfs.ProcessEvents();
			
	        // IsStillConnected stays true for up to DISCONNECT_TIMEOUT seconds after a drop, so a
	        // short outage that recovers is not reported. HandleConnectionLost normally
	        // disconnects, which clears sfs and stops this check.
	        if (!Director.Instance.IsSplashScreen() && !IsStillConnected() && !isRestarting && !isWaitingForRestart)
	        {
                connectionLostLog = "Update line 330 - " + !Director.Instance.IsSplashScreen() + " | " + !IsStillConnected() + " | " +
                                    !isRestarting + " | " + !isWaitingForRestart + " | platform: " + Global.platform;
                Debug.Log("##### " + connectionLostLog);
                HandleConnectionLost();
	        }

            // Multiplayer battles use their own timeout. It is recomputed every frame so it
            // follows screen changes.
            requestTimeOut = FightScreen.IsMultiplayBattle() ? GameConstants.BATTLE_REQUEST_TIME_OUT : GameConstants.REQUEST_TIME_OUT;

            //check weak connection
			if (GameConstants.ENABLE_WEAK_CONNECTION && !isSwitchingSFSServer && requestServing && Time.time > (requestStartTime + GameConstants.WEAK_CONNECTION_TIME_SECONDS) && Global.isScreenLoaded)
			{
                Global.isWeakConnection = true;
                Director.Instance.screenDim.ShowWeakConnection();
			}
			
	        // On the first frame past the timeout, counts a failure and starts the ping check.
	        // Later frames wait until UpdatePingGoogleStatus sets finishedPingGoogle.
	        if (!isSwitchingSFSServer && requestServing && Time.time > (requestStartTime + requestTimeOut))
	        {
                if (!pingingGoogle && !isRestarting && !isWaitingForRestart)
                {
                    numFailedRequests++;
                    pingingGoogle = true;
                    InternetChecker.PingGoogle();
                }
                else if (finishedPingGoogle)
                {
                    Debug.Log("finishedPingGoogle");
                    // Reports a lost connection when the ping failed and either resets are enabled
                    // or the failure count reached MAX_RESET_CONNECTION_TIME.
                    if ((!pingGoogleSuccessed && GameConstants.SHOULD_RESET_CONNECTION) || 
                        (!pingGoogleSuccessed && numFailedRequests >= GameConstants.MAX_RESET_CONNECTION_TIME))
                    {
                        if (!isRestarting && !isWaitingForRestart)
                        {
                            pingingGoogle = false;
                            finishedPingGoogle = false;
                            pingGoogleSuccessed = false;

                            // The log reads currentRequest.requestData, which relies on
                            // requestServing being set only while currentRequest holds the sent
                            // request.
                            connectionLostLog = "339 - " + (Time.time > (requestStartTime + requestTimeOut)) + " | " + (numFailedRequests == 1) + "|| start: " + requestStartTime +
                                                "||crt: " + Time.time + " Splash: " + Director.Instance.IsSplashScreen() + " | Game: " + Global.isOnGameScreen +
                                                " | Fight: " + Global.isOnFightScreen + " || crequest: " + currentRequest.requestData.GetInt("commandId") +
                                                " || tried: " + numFailedRequests + " | platform: " + Global.platform;
                            Debug.Log("##### " + connectionLostLog);
                            HandleConnectionLost();
                            WaitForRestart();
                            // The counter starts again from zero for the next session.
                            numFailedRequests = 0;
                            return;
                        }
                    }

                    // Otherwise, if resets are allowed for this screen, reconnects silently. The
                    // pending request goes back on top of the queue and the slot is freed, so the
                    // request is sent again after the new login.
                    if ((!FightScreen.IsMultiplayBattle() && GameConstants.SHOULD_RESET_CONNECTION) || GameConstants.SHOULD_RESET_CONNECTION_IN_FIGHT)
                    {
                        if (!IsWaitingForRestart())
                        {
                            Debug.Log("###################### Reconnect in silence");
                            shouldReconnectInSilence = true;
                            reconnectStartTime = Time.realtimeSinceStartup;
                            // The switching flag is set first, so HandleServerRequest on the next
                            // line queues the request on top but cannot send it yet.
                            SwitchSFSServer();
                            HandleServerRequest(currentRequest, true);
                            currentRequest = null;
                            callbackHandler = null;
                            requestServing = false;
                        }                        
                    }
                    else if (!isRestarting && !isWaitingForRestart)
                    {
                        Debug.Log("######## Extent wait time");
                        requestStartTime = Time.time;
                        pingingGoogle = false;
                        finishedPingGoogle = false;
                        pingGoogleSuccessed = false;
                    }
                   
                }
	        }
		}
	}
	
	/// <summary>
	/// Runs after a silent reconnect has logged in. If the head of the queue is a LOAD, the queue
	/// is pumped and the clan logged in again; otherwise a reconnect LOAD goes on top, and its
	/// callback finishes the recovery.
	/// </summary>
	private void ResentCurrentRequest()
	{
        Debug.Log("ResentCurrentRequest----");
		requestServing = false;
		callbackHandler = null;
		currentRequest = null;
        requestStartTime = Time.time; //prevent retry connection again via Update method.
        // isReconnecting is true only for this synchronous body, so only requests built or sent
        // inside it carry isReconnect and isFight.
        isReconnecting = true;
        if (ServerRequestQueue.FirstRequestTypeOnQueue() == (int)Command.LOAD)
        {
			// Pumps the queue so the waiting LOAD is sent now that the slot is free.
			HandleServerRequest(null, false);
            AccountManager.Self.LoginClanImmediate();
        }
        else
        {
            Self.LoadUserDataAfterReconnect(AccountManager.userId, gameObject, "LoadUserDataAfterReconnectCallback", "LoadUserDataAfterReconnectError");
        }
        isReconnecting = false;
	}

    /// <summary>
    /// Builds the same LOAD payload as LoadUserData for the player's own base with all layouts,
    /// marks it isReconnect, and queues it on top so it goes before anything else waiting. The
    /// current userId field is sent, not accId.
    /// </summary>
    public void LoadUserDataAfterReconnect(string accId, GameObject handler, string theDataCallback, string theErrorCallback)
    {
        ISFSObject dataOut = GetExtensionRequestSendObject((int)Command.LOAD, userId);
        dataOut.PutBool("isYourself", true);
        dataOut.PutUtfString("opponentId", string.Empty);
        dataOut.PutInt("layoutFlags", (int)SFSConnector.GAMESTATE_LAYOUTS.GAMESTATE_LAYOUTS_123);
        dataOut.PutBool("isReconnect", true);
        
        ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, dataOut, handler, theDataCallback, theErrorCallback);
        HandleServerRequest(newRequest, true);
    }

    /// <summary>
    /// The reconnect fails if it took MAX_RECONNECT_WAIT_SECONDS or more since Update started it;
    /// for example, a start at 100.0 and a reply at 112.5 with a limit of 10 fail. Otherwise clan
    /// donation units are refreshed on the loaded own base and the clan is logged in again.
    /// </summary>
    private void LoadUserDataAfterReconnectCallback(JSONObject gameData)
    {
        if ((Time.realtimeSinceStartup - reconnectStartTime) >= GameConstants.MAX_RECONNECT_WAIT_SECONDS)
        {
            connectionLostLog = "OnConnectionLost line 376 - error: reconnectStartTime: " + reconnectStartTime + " | currentTime: " +
                                Time.realtimeSinceStartup + " | isGame: " + Global.isOnGameScreen + " | isFight: " + Global.isOnFightScreen + " | platform: " + Global.platform;
            Debug.Log("##### " + connectionLostLog);

            HandleConnectionLost();
            WaitForRestart();
        }
        else
        {
            // Only on the own loaded base, and not while an opponent is loading, is the
            // donated-unit data applied.
            if (Global.isOnGameScreen && !Global.isViewingOther && Global.isScreenLoaded && !Global.loadingOpponent)
            {
                JSONObject donateUnits = gameData.GetObject("clanUnits");
                if (donateUnits != null)
                    ClanCastle.LoadDonateUnitData(donateUnits);
            }
            AccountManager.Self.LoginClanImmediate();
            // A completed reconnect clears the timeout count.
            numFailedRequests = 0;
        }
        // Cleared on both paths, so a later reply cannot be timed against an old start.
        reconnectStartTime = 0;
    }

    /// <summary>
    /// A failed reconnect load ends in the lost-connection flow and a restart prompt.
    /// </summary>
    private void LoadUserDataAfterReconnectError(int error)
    {
        reconnectStartTime = 0;
        connectionLostLog = "OnConnectionLost line 376 - error: " + error + " | isGame: " + Global.isOnGameScreen + " | isFight: " + Global.isOnFightScreen + " | platform: " + Global.platform;
        Debug.Log("##### " + connectionLostLog);

        HandleConnectionLost();
        WaitForRestart();
    }

	/// <summary>
	/// Clears the client reference even when it was not connected. IsConnected then returns false
	/// and Update stops until Connect creates a new client.
	/// </summary>
	public void Disconnect()
	{
		if (sfs != null && sfs.IsConnected)
		{
			sfs.Disconnect();
		}
		sfs = null;
	}
	
	/// <summary>
	/// Ignored during maintenance, in web admin, while switching servers, and for a manual
	/// disconnect. A KICK reason is treated as the session being taken over elsewhere; any other
	/// reason goes through HandleConnectionLost. Each path runs only while the connector is not
	/// already waiting for restart.
	/// </summary>
	private void OnConnectionLost(BaseEvent e)
	{
		Debug.Log("Connection is lost, reason:" + e.Params["reason"]);
        if (isOnMaintainance)
        {
            return;
        }
        if (!AccountManager.isWebAdmin && !isSwitchingSFSServer && e.Params["reason"] != (object)ClientDisconnectionReason.MANUAL)
        {
			if (e.Params["reason"] == (object)ClientDisconnectionReason.KICK)
			{
				if (!IsWaitingForRestart())
				{
                    // Logging errors are caught so the takeover alert still appears.
                    try
                    {
                        Singleton<LogManager>.Instance.WriteLog(14, GetCurrentServerTime(), string.Empty);
                    }
                    catch (ArgumentNullException ex)
                    {
                        Debug.LogError("Purchase ArgumentNullException " + ex.ToString());
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError("Purchase Second ArgumentNullException " + ex.ToString());
                    }
                    // On the game screen the takeover is handled at once; on other screens it
                    // waits 0.5 seconds through Invoke.
                    if (Director.Instance.IsGameScreen())
                    {
						HandleSessionOverwritten();
                    }
                    else
                    {
						Invoke("HandleSessionOverwritten", 0.5f);
                    }

                    // Marks the connector as waiting straight away, even when
                    // HandleSessionOverwritten runs later, so other handlers stay quiet in
                    // between.
                    WaitForRestart();
				}
			}
			else if (!IsWaitingForRestart())
			{
                // The reason, screen and platform are recorded for the report that
                // HandleConnectionLost sends.
                connectionLostLog = "OnConnectionLost line 376 - " + e.Params["reason"] + " | isGame: " + Global.isOnGameScreen + " | isFight: " + Global.isOnFightScreen + " | platform: " + Global.platform;
                Debug.Log("##### " + connectionLostLog);

                HandleConnectionLost();
                WaitForRestart();
			}
        }
    }

    private void OnConnectionRetry(BaseEvent e)
    {
        Debug.Log("OnConnectionRetry#####################");
    }

    private void OnConnectionResume(BaseEvent e)
    {
        Debug.Log("OnConnectionResume%%%%%%%%%%%%%%%%%%%%%%%%");
    }
	
	/// <summary>
	/// True only when connected and SmartFox reports the HTTP connection mode used by the BlueBox
	/// fallback.
	/// </summary>
	public bool IsUsingBluebox()
	{
		return sfs != null && sfs.IsConnected && sfs.ConnectionMode == "HTTP";
	}
	
    /// <summary>
    /// Only Android shows the update alert. Its button leads to UpdateGameVersion, which opens the
    /// store URL saved by HandleHttpServerResponse or by event 5.
    /// </summary>
    public void HandleInvalidVersion()
    {
        if (Localization.hasTextFile)
        {
			if (Application.platform == RuntimePlatform.Android)
			{
				CustomAlertManager.alertButtonClickedEvent += UpdateGameVersion;
				MyAndroidPlugins.ShowAlert(Localization.instance.Get("InvalidVersion_Title"), Localization.instance.Get("InvalidVersion_Update"), Localization.instance.Get("TextUpdateNow"));
			}
        }
        else
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                CustomAlertManager.alertButtonClickedEvent += UpdateGameVersion;
                MyAndroidPlugins.ShowAlert(Localization.instance.Get("InvalidVersion_Title"), Localization.instance.Get("InvalidVersion_Update"), Localization.instance.Get("TextUpdateNow"));
            }
        }
    }

    /// <summary>
    /// Accepts any of three localised confirm labels and only then unsubscribes. Any other button,
    /// such as cancel on the optional update alert, leaves the handler subscribed.
    /// </summary>
    private void UpdateGameVersion(string confirm)
    {
        if (confirm == Localization.instance.Get("TextYes") || confirm == Localization.instance.Get("Settings_BtnOk") || confirm == Localization.instance.Get("TextUpdateNow"))
        {
			CustomAlertManager.alertButtonClickedEvent -= UpdateGameVersion;
            Application.OpenURL(ServerConfig.Instance.GetAppStoreUrl());
        }
    }

    /// <summary>
    /// Suppressed in web admin, while restarting, during a bundle download, on the splash screen
    /// and during maintenance. Otherwise it resets state, logs the failure, and either restarts at
    /// once or disconnects and asks the player to reload.
    /// </summary>
    private void HandleConnectionLost()
    {
		if (AccountManager.isWebAdmin || isRestarting || BundleManager.downloadingBundles || Director.Instance.IsSplashScreen() || isOnMaintainance)
		{
			// This sets the silent flag only on the splash screen and clears it in the other
			// suppressed cases, so a drop during splash reconnects without a full reset.
			shouldReconnectInSilence = Director.Instance.IsSplashScreen();
            return;
		}
		
        // ResetAll runs before logging, so the report is not affected by later request activity.
        ResetAll();
		
        // Needs serverTime to be set, because GetCurrentServerTime reads its value.
        var utcTime = GetCurrentServerTime();
        // When the app has only just become active, the drop is not logged or reported.
        if (Director.Instance != null && !Director.Instance.justBecomeActive)
        {
            Singleton<LogManager>.Instance.WriteLog(2, utcTime, connectionLostLog);
            InternetChecker.PingServer(utcTime, connectionLostLog);
        }

        // With the immediate flag set, no alert is shown and the restart starts right away.
        if (shouldRestartImmediately)
        {
            RestartGame(Localization.instance.Get("TextYes"));
            return;
        }
		
        // Disconnecting clears sfs, which stops Update from detecting the same loss again.
        Disconnect();
		if (Application.platform == RuntimePlatform.Android)
		{
			CustomAlertManager.alertButtonClickedEvent += RestartGame;
            MyAndroidPlugins.ShowAlert(Localization.instance.Get("ConnectionLost_Title"), Localization.instance.Get("TextReload"), Localization.instance.Get("TextYes"));
		}
        // The log text is cleared so the next report starts empty.
        connectionLostLog = string.Empty;
    }
	
	/// <summary>
	/// Same flow as HandleConnectionLost with an out-of-sync message: reset, disconnect, then an
	/// immediate restart or a reload alert on Android. It runs once per restart cycle because of
	/// the isRestarting check.
	/// </summary>
	public void HandleOutOfSync()
    {
		if (AccountManager.isWebAdmin || isRestarting)
		{
			return;
		}

		ResetAll();
		
        Disconnect();
        if (shouldRestartImmediately)
        {
            RestartGame(Localization.instance.Get("TextYes"));
            return;
        }
		
		if (Application.platform == RuntimePlatform.Android)
		{
			CustomAlertManager.alertButtonClickedEvent += RestartGame;
            MyAndroidPlugins.ShowAlert(Localization.instance.Get("TextOutOfSync"), Localization.instance.Get("TextReload"), Localization.instance.Get("TextYes"));
		}
    }

	/// <summary>
	/// Shown when the server kicks this session. It is also called by name through Invoke from
	/// OnConnectionLost, so the name must stay as it is.
	/// </summary>
	private void HandleSessionOverwritten()
    {
		if (AccountManager.isWebAdmin || isRestarting)
		{
			return;
		}
				
		ResetAll();

        Disconnect();
        if (shouldRestartImmediately)
        {
            RestartGame(Localization.instance.Get("TextYes"));
            return;
        }

		if (Application.platform == RuntimePlatform.Android)
		{
			CustomAlertManager.alertButtonClickedEvent += RestartGame;
            MyAndroidPlugins.ShowAlert(Localization.instance.Get("ConnectionLost_Title"), Localization.instance.Get("ConnectionLost_AnotherDeviceConnecting"), Localization.instance.Get("BtnReload"));
		}
    }
	
	/// <summary>
	/// On a successful socket connection, builds the login parameters and sends LoginRequest. On
	/// failure, schedules the connection error in 5 seconds and waits for restart.
	/// </summary>
	private void OnConnection(BaseEvent e)
	{
		if ((bool)e.Params["success"])
		{
			Debug.Log("Successfully Connected:" + userId + " " + IsUsingBluebox());
			
			ISFSObject logParams = new SFSObject();
			// Ticks of the local clock, as a string, sent as mtime and passed with userId to the
			// ck.ChuKy call.
			string mtime = DateTime.Now.Ticks.ToString();
			logParams.PutInt("sfsVersion", ServerConfig.Instance.GetSFSVersion());
			logParams.PutUtfString("version", ServerConfig.Instance.GetBuildNumber());
			logParams.PutBool("isWebPlayer", AccountManager.isWebAdmin);
			logParams.PutUtfString("mtime", mtime);
			logParams.PutUtfString("deviceUID", SystemInfo.deviceUniqueIdentifier);
            logParams.PutUtfString("platform", Global.platform);
            // Integer Random.Range excludes the upper bound, so index is 1 or 2. It is sent with
            // the result so both values travel together.
            int index = UnityEngine.Random.Range(1, 3);
            string checkkey = ck.ChuKy(userId, mtime, index);
			// A null result stops the login and goes to the connection failed path.
			if (checkkey == null)
			{
		        CancelInvoke("HandleConnectionFailed");
		        Invoke("HandleConnectionFailed", 5f);
		        WaitForRestart();
                return;
			}
			logParams.PutUtfString("chuky", checkkey);
            logParams.PutInt("index", index);

			// Web admin logs in with an empty user name and adds insaneId. Other clients log in
			// with the stored userId.
			if (AccountManager.isWebAdmin)
			{
				logParams.PutInt("insaneId", AccountManager.insaneId);
				sfs.Send(new LoginRequest(string.Empty, ServerConfig.Instance.GetZonePassword(), ServerConfig.Instance.GetZoneName(), logParams));
			}
			else
			{
				sfs.Send(new LoginRequest(userId, ServerConfig.Instance.GetZonePassword(), ServerConfig.Instance.GetZoneName(), logParams));
			}
		}
		else
		{
            CancelInvoke("HandleConnectionFailed");
            Invoke("HandleConnectionFailed", 5f);
            WaitForRestart();
		}
	}
	
	/// <summary>
	/// Lets HandleConnectionFailed run once while isRestarting is set. The next call uses it up.
	/// </summary>
	bool forceHandleConnectionFailed = false;
    public void ForceHandleConnectionFailed()
    {
        forceHandleConnectionFailed = true;
    }
	
    /// <summary>
    /// Usually arrives by Invoke 5 seconds after a failure. It is skipped while restarting unless
    /// forced, and it clears isRestarting so the player's Try Again can start a fresh restart.
    /// </summary>
    public void HandleConnectionFailed()
    {
        if (isRestarting && !forceHandleConnectionFailed)
            return;
        
        forceHandleConnectionFailed = false;
        isRestarting = false;
        if (AccountManager.isWebAdmin)
        {
            return;
        }

		// Reset comes before the restart check, so both the restart and the alert start from a
		// clean state.
		ResetAll();
		
        if (shouldRestartImmediately)
        {
            RestartGame(Localization.instance.Get("TextYes"));
            return;
        }

        // Localised text is used when an English or Arab text file exists, after initialising
        // Localization. Otherwise built-in English text is shown, whose "Try Again" label
        // RestartGame also accepts.
        if (TextFileManager.Exist(SystemLanguage.English.ToString()) || TextFileManager.Exist("Arab"))
        {
            Localization.instance.Init();
            if (Application.platform == RuntimePlatform.Android)
            {
                CustomAlertManager.alertButtonClickedEvent += RestartGame;
                MyAndroidPlugins.ShowAlert(Localization.instance.Get("SFSConnector_ConnectionError"), Localization.instance.Get("SFSConnector_ConnectionErrorInfo"), Localization.instance.Get("SFSConnector_BtnTryAgain"));
            }
        }
        else
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                CustomAlertManager.alertButtonClickedEvent += RestartGame;
                MyAndroidPlugins.ShowAlert("Connection Error", "Unable to connect with server. Check your internet connection and try again.", "Try Again");
            }
        }
    }
	
    /// <summary>
    /// A non-zero errorCode goes to HandleServerError. Web admin takes the server time and treats
    /// the login data as a LOAD reply. Other clients keep the token; a fresh login then starts a
    /// new game or schedules the load, while a login after a server switch resends the pending
    /// request.
    /// </summary>
    private void OnLogin(BaseEvent e)
    {
        Debug.Log("Logged In: " + e.Params["user"]);
		ISFSObject dataObj = (ISFSObject)e.Params["data"];
        int errorCode = dataObj.GetInt("errorCode");
        if (errorCode != 0)
        {
            HandleServerError(dataObj, errorCode);
            return;
        }

        if (AccountManager.isWebAdmin)
        {
            serverTime = Utils.ConvertStringToTime(dataObj.GetUtfString("ServerTime"));
            lastGetServerTime   = Time.realtimeSinceStartup;
            HandleLoadCommand(dataObj);
        }
        else
        {
            //store Token...
            token               = dataObj.GetUtfString("token");
            
            // A fresh login, not a server switch: read the user flags, look up the country, and
            // start the hack-time reference.
            if (!isSwitchingSFSServer)
            {
                isNewGame						= dataObj.GetBool("isNewUser");
				AccountManager.userIP 			= dataObj.GetUtfString("clientIp");
				// A CountryInforHelper component must sit on the same GameObject, or GetComponent
				// returns null here.
				GetComponent<CountryInforHelper>().GetCountryInfor(AccountManager.userIP);
                lastGetHackServerTime           = Time.realtimeSinceStartup;
                
                // A new user gets the game state inside the login reply, so no LOAD request is
                // needed.
                if (isNewGame)
                {
                    AccountManager.ResetGame(false);
                    (Director.Instance.currentScreen as SplashScreen).selectedLanguage = false;

                    // The server time is stored before the shield and last-login steps below,
                    // which depend on it.
                    serverTime					= Utils.ConvertStringToTime(dataObj.GetUtfString("ServerTime"));
                    lastGetServerTime           = Time.realtimeSinceStartup;
                    userId						= dataObj.GetUtfString("userId");

                    // The game state arrives as bytes holding JSON text.
                    string gameData				= Utils.FromByteArray(dataObj.GetByteArray("gameState"));
                    JSONObject gameState		= JSONObject.Parse(gameData);
                    AccountManager.Self.HandleNewGame(gameState, userId);
                    AccountManager.SetLocale(dataObj.GetUtfString("locale"));
					HUDUser.Instance.SetShieldActiveTimeFromString(dataObj.GetUtfString("shieldActiveTime"));

					// Uses the server time set a few lines above, so it comes after that
					// assignment.
					AccountManager.SetLastLoginTime(GetCurrentServerTime());
                }
                else
                {
                    ChapterManager.IsFirstStart = false;
                    // A returning user loads after SEND_LOAD_COMMAND_DELAY_SECONDS through
                    // SendLoadCommandWithDelay, which calls AccountManager.Self.Init.
                    Invoke("SendLoadCommandWithDelay", GameConstants.SEND_LOAD_COMMAND_DELAY_SECONDS);
                }
                
                isLoggedIn = true;
                isSwitchingSFSServer = false;
            }
            else
            {
                isSwitchingSFSServer = false;
                // After a server switch the loaded game is kept, and ResentCurrentRequest runs
                // after RECONNECT_RESENT_REQUEST_DELAY.
                Invoke("ResentCurrentRequest", GameConstants.RECONNECT_RESENT_REQUEST_DELAY);
            }
        }

        // Runs for every successful login, including the web admin and switch paths.
        TextFileManager.ClearMutePlayers();
    }
    
	/// <summary>
	/// Invoked by name from OnLogin, so the method name must stay as it is.
	/// </summary>
	private void SendLoadCommandWithDelay()
	{
		AccountManager.Self.Init();
	}

    /// <summary>
    /// errorMessage is parsed as JSON for errorCode, and a parse failure falls back to 100. Every
    /// code ends in HandleServerError with 99, the out-of-sync path, except 107, which sends 103 to
    /// AccountManager's LoadErrorCallback when an AccountManager exists.
    /// </summary>
    private void OnLoginError(BaseEvent e)
    {
        Debug.Log("LogIn error: " + e.Params["errorCode"] + " " + e.Params["errorMessage"]);

        int errorCode = 100;
        try
        {
            JSONObject json = JSONObject.Parse(e.Params["errorMessage"].ToString());
            errorCode = json.GetInt("errorCode");
        }
        catch (Exception)
        {
            errorCode = 100;
        }
		
		switch (errorCode)
		{
			case 100:
			case 108:
			case 101:
			{
                HandleServerError(null, 99);
                break;
			}
			case 107: // Banned device
			{
                if (AccountManager.Self != null)
                {
                    AccountManager.Self.SendMessage("LoadErrorCallback", 103);
                }
                else
                {
                    HandleServerError(null, 99);
                }
                break;
			}
			case 22:
			default:
				HandleServerError(null, 99);
				break;
		}
    }

    /// <summary>
    /// Any room whose group is not the free group is taken as the player's clan. If the account has
    /// no clan yet, the clan id is the room name without its first four characters (for example
    /// "abcdXYZ" gives "XYZ"), so the name must have at least four characters. The id is then saved
    /// and the clan logged in.
    /// </summary>
    private void OnJoinRoom(BaseEvent e)
    {
		Room room 	= (Room)e.Params["room"];
		joinedRoom	= true;
		if (room.GroupId != FREE_CLAN_GROUP_ID)
		{
			realClan	= room;
			joinedClan	= true;
			
			if (!AccountManager.HasJoinedClan())
			{
				AccountManager.SetClanId(room.Name.Substring(4, room.Name.Length - 4));
				AccountManager.SaveClanId();
				AccountManager.Self.showFlyingText = true;
				AccountManager.Self.LoginClan();
			}
		}
		else
		{
			freeClan	= room;
		}
    }
	
	/// <summary>
	/// Returns "UNKNOWN" until the free room has been joined.
	/// </summary>
	public string GetFreeRoomName()
	{
		if (freeClan != null)
		{
			return freeClan.Name;
		}
		return "UNKNOWN";
	}
	
	/// <summary>
	/// The message is queued like any request but needs no reply. The chat row is added locally
	/// right after queuing, before the send happens.
	/// </summary>
	public void SendPublicMessage(string message, bool isTribeChat = true)
	{
		string combinedMessage = ClanMessage.CreateString(message, isTribeChat);
		
		ISFSObject data = new SFSObject();
		data.PutUtfString("message", combinedMessage);
		data.PutBool("isTribeChat", isTribeChat);
        ServerRequest newRequest = new ServerRequest(ServerRequest.Type.PUBLIC_MESSAGE, null, data);
        HandleServerRequest(newRequest);
		UIClanChat.Instance.AddNewRow(JSONObject.Parse(combinedMessage), false, isTribeChat);
	}

    /// <summary>
    /// Both join flags are cleared, so LoginClan reports hasJoined false and public messages are
    /// dropped until a later join succeeds.
    /// </summary>
    private void OnJoinRoomError(BaseEvent e)
    {
        Debug.Log("Joinroom Error:" + e.Params["errorCode"] + " " + e.Params["errorMessage"]);
		joinedRoom = false;
        joinedClan = false;
    }

    /// <summary>
    /// Handled on the game screen, when viewing another base, or in a fight replay.
    /// CLAN_LEADER_INBOX messages are skipped, CLAN_INFO_UPDATE refreshes the cached clan name,
    /// symbol and join policy, and other types go to chat once the screen is loaded.
    /// </summary>
    private void OnPublicMessage(BaseEvent e)
    {
        if (Director.Instance.IsGameScreen() || Global.isViewingOther || (Global.isOnFightScreen && FightScreen.isReplay))
        {
            JSONObject json = JSONObject.Parse(e.Params["message"].ToString());
            ClanMessage.Type messageType = (ClanMessage.Type)(int)json.GetNumber("type");

            switch (messageType)
            {
                case ClanMessage.Type.CLAN_LEADER_INBOX:
                    //Clan leader has sent an invite message successfully
                    //we don't have to show this message in chat
                    break;
				case ClanMessage.Type.CLAN_INFO_UPDATE:
					{
						//update tribe name on chat
						AccountManager.clanName = json.GetString("name");
						
						//update infor on clan castle
						AccountManager.clanSymbol = json.GetInt("symbol");
						AccountManager.clanType = json.GetInt("joinPolicy");
						// The clan castle is redrawn only on the player's own game screen, where
						// it shows the player's clan.
						if (ObjectManager.Instance != null && ObjectManager.Instance.clanCastle != null && Director.Instance.IsGameScreen() && !Global.isViewingOther)
						{
							ObjectManager.Instance.clanCastle.ShowClanInfo(AccountManager.clanSymbol, true);
						}
					}
					break;
                default:
                    if (Global.isScreenLoaded)
                    {
                        // A message counts as tribe chat unless it carries clanGroupId equal to
                        // the free group id. For example, a message without clanGroupId is shown
                        // as tribe chat.
                        bool isTribeMess = !(json.ContainsKey("clanGroupId") && json.GetString("clanGroupId") == SFSConnector.FREE_CLAN_GROUP_ID);
                        UIClanChat.Instance.AddNewRow(json, true, isTribeMess);
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Plain socket state, with no grace period. HandleServerRequest uses it to decide whether to
    /// send.
    /// </summary>
    public bool IsConnected()
	{
		return sfs != null && sfs.IsConnected;
	}
	

	/// <summary>
	/// Has a side effect: the first call after a drop records the time. For example, a drop first
	/// seen at Time.time 50.0 returns true until 80.0 and false after that. Seeing the socket
	/// connected again sets the timer back to 0.
	/// </summary>
	public bool IsStillConnected()
	{
        if (sfs == null) return false;
        if (sfs.IsConnected)
        {
        	disconnectStartTime	= 0;
            return true;
        }
			
        if (disconnectStartTime == 0)
        {
            disconnectStartTime = Time.time;
        }
        return (Time.time - disconnectStartTime) < DISCONNECT_TIMEOUT;
	}

    public bool IsLoggedIn()
    {
        return isLoggedIn;
    }

    public bool IsNewGame()
    {
        return isNewGame;
    }

    /// <summary>
    /// Without a clan room, asks AccountManager to check for a clan change; with one, shows the
    /// clan info in chat and loads the clan messages.
    /// </summary>
    public void CheckConnection()
    {
		if (!joinedClan)
		{
			AccountManager.Self.CheckClanChange();
		}
		else
		{
            UIClanChat.Instance.ShowClanInfoOnChat();
			AccountManager.Self.LoadClanMessages();
		}
    }

    /// <summary>
    /// Core of the one-at-a-time pipeline. It queues newRequest (on top when
    /// shouldRequestImmediately is set), then sends one request if connected, not switching, not
    /// purchasing and nothing is pending. Called with null to pump the queue after each reply, and
    /// an empty queue triggers PurchaseManager.Check.
    /// </summary>
    private void HandleServerRequest(ServerRequest newRequest = null, bool shouldRequestImmediately = false)
    {
        // When Application.genuine is false, the request is not queued and the out-of-sync flow
        // starts instead.
        if (!Application.genuine)
        {
            Singleton<LogManager>.Instance.WriteLog(3, GetCurrentServerTime(), "Out Of Sync - line 849 HandleServerRequest");

            HandleOutOfSync();
            return;
        }
        
        if (newRequest != null)
        {
            if (shouldRequestImmediately)
            {
                ServerRequestQueue.QueueOnTop(newRequest);
            }
            else
            {
                ServerRequestQueue.Queue(newRequest);
            }
        }

		// When any of these conditions fails, the request stays queued until a later call pumps
		// the queue.
		if (!isSwitchingSFSServer && !Global.isPurchasing && IsConnected() && !this.requestServing) 
		{
			currentRequest = ServerRequestQueue.Dequeue();
			if (currentRequest != null)
			{
                // Requests built before ResentCurrentRequest also get the reconnect flags when
                // they are sent during it.
                if (isReconnecting)
                {
                    currentRequest.requestData.PutBool("isReconnect", isReconnecting);
                    currentRequest.requestData.PutBool("isFight", Global.isOnFightScreen);
                }

                // Each send restarts the ping timer, so Ping only fires after
                // PING_INTERVAL_SECONDS with no request sent.
                CancelInvoke("Ping");
                Invoke("Ping", GameConstants.PING_INTERVAL_SECONDS);
                
				switch (currentRequest.type)
				{
					// Public messages get no reply, so the method calls itself straight away to
					// send the next request. If no room has been joined, the message is dropped.
					case ServerRequest.Type.PUBLIC_MESSAGE:
						if (joinedRoom)
						{
							// Tribe chat goes to the clan room only after a clan room is joined;
							// everything else goes to the free room.
							if (joinedClan && currentRequest.requestData.GetBool("isTribeChat"))
							{
								sfs.Send(new PublicMessageRequest(currentRequest.requestData.GetUtfString("message"), null, realClan));
							}
							else
							{
								sfs.Send(new PublicMessageRequest(currentRequest.requestData.GetUtfString("message"), null, freeClan));
							}
						}
						HandleServerRequest(null);
						break;
					// Extension requests hold the slot until OnExtensionResponse frees it.
					case ServerRequest.Type.EXTENSION:
						requestStartTime				= Time.time;
						requestServing 					= true;
						callbackHandler					= currentRequest.handler;
						dataCallback					= currentRequest.dataCallback;
						errorCallback					= currentRequest.errorCallback;
                        bool shouldSendData             = true;
					    int commandId                   = currentRequest.requestData.GetInt("commandId");
                        // A full save's placeholder payload from Save is replaced at send time by
                        // GenerateSaveData, so a save that waited in the queue still sends the
                        // latest state. The save is dropped when not on the own loaded base, in
                        // edit mode, restarting or taking a screenshot.
                        if (commandId == (int)Command.SAVE && currentRequest.requestData.GetInt("saveType") == (int)SaveType.ALL)
                        {
                            shouldSendData = GameData.shouldSave
							&& !Global.isEditMode
							&& Global.isOnGameScreen
							&& !Global.isViewingOther
							&& Global.isScreenLoaded
							&& !IsRestarting()
							&& !isWaitingForRestart
                            && !Global.isTakingScreenhot;
					        if (shouldSendData)
					        {
					            currentRequest.requestData = GenerateSaveData();
					        }

                            // When the save is dropped, or the player is off the game screen, the
                            // handler is cleared so no callback is delivered.
                            if (!shouldSendData || !Global.isOnGameScreen)
                            {
                                callbackHandler = null;
                            }
                        }

                        // Action saves follow the same rules but send GenerateChangesData instead
                        // of the full snapshot.
                        if (commandId == (int)Command.SAVE && currentRequest.requestData.GetInt("saveType") == (int)SaveType.ACTION)
                        {
                            shouldSendData = GameData.shouldSave
                            && !Global.isEditMode
                            && Global.isOnGameScreen
                            && !Global.isViewingOther
                            && Global.isScreenLoaded
                            && !IsRestarting()
                            && !isWaitingForRestart
                            && !Global.isTakingScreenhot;
                            if (shouldSendData)
                            {
                                currentRequest.requestData = GenerateChangesData();
                            }
                            
                            if (!shouldSendData || !Global.isOnGameScreen)
                            {
                                callbackHandler = null;
                            }
                        }

                        // A battle status is not sent once the fight save has gone out.
                        if (commandId == (int)Command.BATTLE_STATUS && FightScreen.isSentSaveBattle)
                        {
                            shouldSendData = false;
                            callbackHandler = null;
                        }
                        
                        // The token and update-warning flag are added at send time, so a request
                        // built before login still carries the current token.
                        if (shouldSendData)
                        {
                            currentRequest.requestData.PutUtfString("token",                 token);
                            currentRequest.requestData.PutBool("hasReceivedUpdateWarning",   hasReceivedUpdateWarning);
                            if (currentRequest.requestData.ContainsKey("isReconnect"))
                            {
                                Debug.Log("&&&&&&&&&& " + currentRequest.requestData.GetBool("isReconnect") + " isFight: " + currentRequest.requestData.GetBool("isFight"));
                            }
                            sfs.Send(new ExtensionRequest(currentRequest.service, currentRequest.requestData));
                        }
                        else if (callbackHandler != null && errorCallback != null)
                        {
                            callbackHandler.SendMessage(errorCallback, -1, SendMessageOptions.RequireReceiver);
                            requestServing = false;
                            callbackHandler = null;
                            currentRequest  = null;
							if (Director.Instance != null && Director.Instance.screenDim != null)
							{
	                            Director.Instance.screenDim.HideWeakConnection();
							}
                        }
                        else
                        {
                            // A dropped request without a callback frees the slot and goes
                            // straight on to the next queued request.
                            requestServing = false;
                            callbackHandler = null;
                            currentRequest  = null;
							if (Director.Instance != null && Director.Instance.screenDim != null)
							{
	                            Director.Instance.screenDim.HideWeakConnection();
							}
						    HandleServerRequest(null);
                        }
						break;
				}
			}
			else
			{
                // The queue is empty and the slot is free, so pending purchases are checked.
                PurchaseManager.Check();
			}
		}
	}

	/// <summary>
	/// Like the other request builders below: a base payload plus command fields, queued at the
	/// bottom. The ADD_ACCOUNT_TO_EMAIL reply returns the email to the callback and stores it in
	/// AccountManager.
	/// </summary>
	public void AddEmailToAccount(string email, string password, GameObject handler, string theDataCallback, string theErrorCallback)
	{
		ISFSObject dataOut = GetExtensionRequestSendObject((int)Command.ADD_ACCOUNT_TO_EMAIL, userId);
		dataOut.PutUtfString("email", 		email);
		dataOut.PutUtfString("password", 	password);
		
		ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, dataOut, handler, theDataCallback, theErrorCallback);        
        HandleServerRequest(newRequest);
	}

    /// <summary>
    /// The reply gives the email back to the data callback.
    /// </summary>
    public void RequestEmailPasswordReset(string email, GameObject handler, string theDataCallback, string theErrorCallback)
    {
        ISFSObject dataOut = GetExtensionRequestSendObject((int)Command.REQUEST_RESET_EMAIL_PASSWORD, userId);
        dataOut.PutUtfString("email", email);

        ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, dataOut, handler, theDataCallback, theErrorCallback);
        HandleServerRequest(newRequest);
    }

    /// <summary>
    /// The reply calls the data callback with null as its argument.
    /// </summary>
    public void ResetEmailPassword(string email, string code, string password, GameObject handler, string theDataCallback, string theErrorCallback)
    {
        ISFSObject dataOut = GetExtensionRequestSendObject((int)Command.UPDATE_EMAIL_PASSWORD, userId);
        dataOut.PutUtfString("code", code);
        dataOut.PutUtfString("password", password);
        dataOut.PutUtfString("email", email);

        ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, dataOut, handler, theDataCallback, theErrorCallback);
        HandleServerRequest(newRequest);
    }
    
	/// <summary>
	/// A null opponentId is sent as an empty string, and layouts are requested only when
	/// shouldLoadLayout is set. The reply goes through HandleLoadCommand, and the userId field is
	/// sent rather than accId.
	/// </summary>
	public void LoadUserData(string accId, bool isYourself, string opponentId, GameObject handler, string theDataCallback, string theErrorCallback, bool shouldLoadLayout = true)
	{
		ISFSObject dataOut = GetExtensionRequestSendObject((int)Command.LOAD, userId);

        if (opponentId == null)
        {
            opponentId = string.Empty;
        }
		
		dataOut.PutBool("isYourself", isYourself);
		dataOut.PutUtfString("opponentId", opponentId);
        if (shouldLoadLayout)
        {
			dataOut.PutInt("layoutFlags", (int)SFSConnector.GAMESTATE_LAYOUTS.GAMESTATE_LAYOUTS_123);
        }
		ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, dataOut, handler, theDataCallback, theErrorCallback);
		HandleServerRequest(newRequest);
	}

    /// <summary>
    /// The reply object is passed unchanged to the data callback.
    /// </summary>
    public void GetUserProfile(string profileId, GameObject handler, string theDataCallback, string theErrorCallback)
    {
        ISFSObject dataOut = GetExtensionRequestSendObject((int)Command.GET_USER_PROFILE, userId);

        dataOut.PutUtfString("profileId", profileId);

        ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, dataOut, handler, theDataCallback, theErrorCallback);
        HandleServerRequest(newRequest);
    }

    /// <summary>
    /// The reply passes only the clanId string to the data callback.
    /// </summary>
    public void GetClan(GameObject handler, string theDataCallback, string theErrorCallback)
    {
        ISFSObject dataOut = GetExtensionRequestSendObject((int)Command.GET_CLAN, userId);

        ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, dataOut, handler, theDataCallback, theErrorCallback);
        HandleServerRequest(newRequest);
    }
	
	/// <summary>
	/// Copies the player's own resources into ViewOtherScreen only when not already viewing someone
	/// else, so going from one visited base to another keeps the original values. Without dark
	/// water, the value is -1 and the maximum is 0.
	/// </summary>
	public void LoadOtherUserData(string accId, GameObject handler, string theDataCallback, string theErrorCallback)
	{
        if (!Global.isViewingOther)
        {
            ViewOtherScreen.userGold = HUDUser.Instance.GetGold();
            ViewOtherScreen.userWater = HUDUser.Instance.GetWater();
            ViewOtherScreen.userDarkWater = UIManager.Instance.hasDarkWater ? HUDUser.Instance.GetDarkWater() : -1;
            ViewOtherScreen.userGem = HUDUser.Instance.GetGem();
            ViewOtherScreen.userMaxGold = HUDUser.Instance.GetMaxGoldCapacity();
            ViewOtherScreen.userMaxWater = HUDUser.Instance.GetMaxWaterCapacity();
            ViewOtherScreen.userMaxDarkWater = UIManager.Instance.hasDarkWater ? HUDUser.Instance.GetMaxDarkWaterCapacity() : 0;
            ViewOtherScreen.userTrophy = HUDUser.Instance.GetTrophies();
        }
        
        ViewOtherScreen.playerId = accId;

		ISFSObject dataOut 		= GetExtensionRequestSendObject((int)Command.LOAD_OTHER, userId);
		dataOut.PutUtfString("accountId", accId);
		ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, dataOut, handler, theDataCallback, theErrorCallback);
		HandleServerRequest(newRequest);
	}
    
    /// <summary>
    /// The reply passes the account's userId to the data callback.
    /// </summary>
    public void LoadAccountFromEmail(string email, string password, GameObject handler, string theDataCallback, string theErrorCallback)
    {
        ISFSObject dataOut 		= GetExtensionRequestSendObject((int)Command.LOAD_ACCOUNT_BY_EMAIL, userId);
		dataOut.PutUtfString("email", email);
        dataOut.PutUtfString("password", password);
        ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, dataOut, handler, theDataCallback, theErrorCallback);
        HandleServerRequest(newRequest);
    }

	/// <summary>
	/// The ids go as one JSON array string under facebookIds; for example, a list of "a" and "b" is
	/// sent as ["a","b"].
	/// </summary>
	public void LoadFriendData(List<string> uidList, GameObject handler, string theDataCallback, string theErrorCallback)
	{
		JSONArray jsonArray = new JSONArray();

        for (int i = 0; i < uidList.Count; i++)
		{
			jsonArray.Add(uidList[i]);
		}
        ISFSObject dataOut = GetExtensionRequestSendObject((int)Command.FRIEND_LIST, userId);
        dataOut.PutUtfString("facebookIds", jsonArray.ToString());
        ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, dataOut, handler, theDataCallback, theErrorCallback);
		HandleServerRequest(newRequest);
	}
	
	/// <summary>
	/// The reply's inbox bytes are parsed as a JSON object before they reach the callback.
	/// </summary>
	public void LoadInbox(GameObject handler, string theDataCallback, string theErrorCallback)
	{
		ISFSObject dataOut 		= GetExtensionRequestSendObject((int)Command.INBOX, userId);
		ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, dataOut, handler, theDataCallback, theErrorCallback);
		HandleServerRequest(newRequest);
	}

    /// <summary>
    /// isAttackLog chooses which battle log the server returns, and the reply bytes are parsed into
    /// JSON.
    /// </summary>
    public void LoadBattleLog(bool isAttackLog, GameObject handler, string theDataCallback, string theErrorCallback)
    {
        ISFSObject dataOut = GetExtensionRequestSendObject((int)Command.BATTLE_LOG, userId);
        dataOut.PutBool("isAttackLog", isAttackLog);
        ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, dataOut, handler, theDataCallback, theErrorCallback);
        HandleServerRequest(newRequest);
    }

    public void LoadNotices(GameObject handler, string theDataCallback, string theErrorCallback)
    {
        ISFSObject dataOut = GetExtensionRequestSendObject((int)Command.LOAD_NOTICES, userId);
        ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, dataOut, handler, theDataCallback, theErrorCallback);
        HandleServerRequest(newRequest);
    }

    /// <summary>
    /// A noticeType of -1 sends the markedNotices string; any other value sends the type and
    /// quantity instead.
    /// </summary>
    public void MarkNotices(int noticeType, int noticeQuantity, string markedNotices, GameObject handler, string theDataCallback, string theErrorCallback)
    {
        ISFSObject dataOut = GetExtensionRequestSendObject((int)Command.MARK_NOTICES, userId);
        if (noticeType != -1)
        {
            dataOut.PutInt("noticeType", noticeType);
            dataOut.PutInt("noticeQuantity", noticeQuantity);
        }
        else
        {
            dataOut.PutUtfString("markedNotices", markedNotices);
        }
        ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, dataOut, handler, theDataCallback, theErrorCallback);
        HandleServerRequest(newRequest);
    }

    public void LoadAchievements(GameObject handler, string theDataCallback, string theErrorCallback)
    {
        ISFSObject dataOut = GetExtensionRequestSendObject((int)Command.ACHIEVEMENTS, userId);
        ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, dataOut, handler, theDataCallback, theErrorCallback);
        HandleServerRequest(newRequest);
    }

	/// <summary>
	/// The player's clan id and current trophies are always added. The reply merges opponent fields
	/// into the game state.
	/// </summary>
	public void LoadOpponentData(string previousOpponentId, bool isUsingGem, int deductValue, GameObject handler, string theDataCallback, string theErrorCallback)
	{
		ISFSObject dataOut = GetExtensionRequestSendObject((int)Command.LOAD_OPPONENT_DATA, userId);
		dataOut.PutUtfString("clanId", AccountManager.clanId);
		dataOut.PutInt("trophies", HUDUser.Instance.GetTrophies());
		dataOut.PutUtfString("previousOpponentId", previousOpponentId);
        dataOut.PutBool("usingGem", isUsingGem);
        dataOut.PutInt("deductValue", deductValue);

		ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, dataOut, handler, theDataCallback, theErrorCallback);
		HandleServerRequest(newRequest);
	}

	/// <summary>
	/// The reply adds the same opponent fields and battleId as a normal opponent load.
	/// </summary>
	public void LoadRevengeOpponentData(string opponentId, GameObject handler, string theDataCallback, string theErrorCallback)
	{
		ISFSObject dataOut = GetExtensionRequestSendObject((int)Command.LOAD_REVENGE_OPPONENT_DATA, userId);
		dataOut.PutUtfString("clanId", AccountManager.clanId);
		dataOut.PutUtfString("opponentId", opponentId);

		ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, dataOut, handler, theDataCallback, theErrorCallback);
		HandleServerRequest(newRequest);
	}

	public void LoadReplayData(string replayId, GameObject handler, string theDataCallback, string theErrorCallback)
	{
		ISFSObject dataOut = GetExtensionRequestSendObject((int)Command.LOAD_REPLAY_DATA, userId);
		dataOut.PutUtfString("replayId", replayId);

		ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, dataOut, handler, theDataCallback, theErrorCallback);
		HandleServerRequest(newRequest);
	}
	
	public void LoadReplayDataByte(string replayId, GameObject handler, string theDataCallback, string theErrorCallback)
	{
		ISFSObject dataOut = GetExtensionRequestSendObject((int)Command.LOAD_REPLAY_DATA_BYTE, userId);
		dataOut.PutUtfString("replayId", replayId);

		ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, dataOut, handler, theDataCallback, theErrorCallback);
		HandleServerRequest(newRequest);
	}
	
	/// <summary>
	/// A global list sends an empty locale; otherwise the account locale is sent. The reply's
	/// players bytes reach the callback as a string.
	/// </summary>
	public void ListPlayers(bool isGlobal, GameObject handler, string theDataCallback, string theErrorCallback)
	{
		ISFSObject dataOut = GetExtensionRequestSendObject((int)Command.LIST_PLAYERS, userId);
		dataOut.PutUtfString("locale", isGlobal ? string.Empty : AccountManager.locale );
		ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, dataOut, handler, theDataCallback, theErrorCallback, false);
		HandleServerRequest(newRequest);
	}

    /// <summary>
    /// The reply's rewardMessage is parsed into JSON for the callback.
    /// </summary>
    public void AcceptTournamentReward(string rewardMessage, GameObject handler, string theDataCallback, string theErrorCallback)
    {
		ISFSObject dataOut = GetExtensionRequestSendObject((int)Command.ACCEPT_TOURNAMENT_REWARD, userId);
		dataOut.PutUtfString("rewardMessage", rewardMessage);
		ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, dataOut, handler, theDataCallback, theErrorCallback);
		HandleServerRequest(newRequest);
    }

    public void AcceptLeagueReward(string rewardMessage, GameObject handler, string theDataCallback, string theErrorCallback)
    {
		ISFSObject dataOut = GetExtensionRequestSendObject((int)Command.ACCEPT_LEAGUE_CHANGE_REWARD, userId);
		dataOut.PutUtfString("rewardMessage", rewardMessage);
		ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, dataOut, handler, theDataCallback, theErrorCallback);
		HandleServerRequest(newRequest);
    }
    
    /// <summary>
    /// Goes to the clan service with the message wrapped by ClanMessage.PreCreate and the current
    /// league.
    /// </summary>
    public void SendClanMessages(string message, GameObject handler, string theDataCallback, string theErrorCallback)
    {
        ISFSObject dataOut		= GetExtensionRequestSendObject((int)Command.CLAN_MESSAGE, userId);
        dataOut.PutUtfString("message", ClanMessage.PreCreate(message, true));
        dataOut.PutUtfString("clanId", AccountManager.clanId);
		dataOut.PutInt("leagueLevel", HUDUser.Instance.currentLeague);
        
		ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, CLAN_SERVICE, dataOut, handler, theDataCallback, theErrorCallback);
		HandleServerRequest(newRequest);
    }

    /// <summary>
    /// Built without handler or callbacks. OnExtensionResponse then falls back to this component's
    /// gameObject.
    /// </summary>
    public void BuildClanCastle()
    {
        ISFSObject dataOut      = GetExtensionRequestSendObject((int)Command.BUILD_CLAN_CASTLE, userId);
		ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, dataOut, null, null, null);
		HandleServerRequest(newRequest);
    }

    /// <summary>
    /// The callbacks are this component's InviteJoinClanSuccess and InviteJoinClanError.
    /// </summary>
    public void InviteJoinClan(string friendId)
    {
        ISFSObject dataOut      = GetExtensionRequestSendObject((int)Command.INVITE_JOIN_CLAN, userId);
        dataOut.PutUtfString("friendId", friendId);
        dataOut.PutUtfString("username", AccountManager.username);
        dataOut.PutUtfString("clanId", AccountManager.clanId);

		ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, CLAN_SERVICE, dataOut, gameObject, "InviteJoinClanSuccess", "InviteJoinClanError");
		HandleServerRequest(newRequest);
    }

    /// <summary>
    /// The INVITE_JOIN_CLAN reply calls this with a null argument, which a method without
    /// parameters accepts.
    /// </summary>
    private void InviteJoinClanSuccess()
    {
        HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("Invite_success"), Color.white, 0, 3);
    }

    /// <summary>
    /// Two error codes open the update-game popup in different modes; any other code shows the
    /// error text as red fly text.
    /// </summary>
    private void InviteJoinClanError(int errorCode)
    {
        switch (errorCode)
        {
            case ServerError.UserNotLogin:
                UIPopup.Instance.SetContent(UIPopup.PopupType.UPDATE_GAME, null, UIPopupUpdateGame.Type.NOT_UPDATE_GAME);
                break;
            case ServerError.UnverifiedUser:
                UIPopup.Instance.SetContent(UIPopup.PopupType.UPDATE_GAME, null, UIPopupUpdateGame.Type.UPDATE_GAME);
                break;
            default:
                HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(errorCode), Color.red, 0, 3);
                break;
        }
    }

    /// <summary>
    /// The inviter, the clan and the player's league are sent; the reply object goes to the
    /// callback unchanged.
    /// </summary>
    public void AcceptJoinClanInvite(string inviterId, string clanId, GameObject handler, string theDataCallback, string theErrorCallback)
    {
        ISFSObject dataOut      = GetExtensionRequestSendObject((int)Command.ACCEPT_CLAN_INVITE, userId);
        dataOut.PutUtfString("username", AccountManager.username);
        dataOut.PutUtfString("clanId", clanId);
        dataOut.PutUtfString("inviterId", inviterId);
		dataOut.PutInt("cL", HUDUser.Instance.currentLeague);

		ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, CLAN_SERVICE, dataOut, handler, theDataCallback, theErrorCallback);
		HandleServerRequest(newRequest);
    }

    public void RejectJoinClanInvite(string clanId, GameObject handler, string theDataCallback, string theErrorCallback)
    {
        ISFSObject dataOut      = GetExtensionRequestSendObject((int)Command.REJECT_CLAN_INVITE, userId);
        dataOut.PutUtfString("clanId", clanId);
		
		ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, CLAN_SERVICE, dataOut, handler, theDataCallback, theErrorCallback);
		HandleServerRequest(newRequest);
    }

    /// <summary>
    /// The log content is sent as bytes under logByte, with the text field left empty.
    /// </summary>
    public void SendLog(string logData, GameObject handler, string theDataCallback, string theErrorCallback)
    {
        ISFSObject dataOut      = GetExtensionRequestSendObject((int)Command.LOG, userId);
        dataOut.PutUtfString("log", string.Empty);
        dataOut.PutByteArray("logByte", Utils.ToByteArray(logData));
		ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, dataOut, handler, theDataCallback, theErrorCallback, true);
		HandleServerRequest(newRequest);
    }
    
    /// <summary>
    /// Queues a placeholder save. HandleServerRequest replaces its payload with GenerateSaveData
    /// when it is sent. Nothing is queued, and no callback ever fires, after a load error, off the
    /// own loaded base, or while a purchase is pending.
    /// </summary>
    public void Save(GameObject handler, string theDataCallback, string theErrorCallback)
    {
        ISFSObject dataOut          = GetExtensionRequestSendObject((int)Command.SAVE, userId);
        dataOut.PutInt("saveType", (int)SaveType.ALL);
        dataOut.PutBool("saveHistory", GameData.ShouldSaveHistory());
        if (!ObjectManager.loadError && !Global.isViewingOther && Director.Instance.IsGameScreen() && Global.isScreenLoaded && !Self.isWaitingPurchaseCallback)
        {
            ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, dataOut, handler, theDataCallback, theErrorCallback, true);
            HandleServerRequest(newRequest);
        }
    }

    /// <summary>
    /// Builds the full save. The gameState JSON of every manager is sent as bytes, with extra byte
    /// fields beside it. Side effects: GameData.pauseData is replaced and holds the units, user
    /// data may be cached, and the test-pass flag and the Adjust response are each used up so they
    /// are sent once.
    /// </summary>
    private ISFSObject GenerateSaveData()
    {
        GameData.pauseData = new JSONObject();

        JSONObject gameData = new JSONObject();
        gameData.Add("Settings", UIPopupSetting.Save());
        
		//fix-uid objects or not
		if (AccountManager.isFixedUID)
		{
			// The isFixedUID flag chooses which ObjectManager serialiser fills Objects.
			gameData.Add("Objects", ObjectManager.Save());
		}
		else
		{
			gameData.Add("Objects", ObjectManager.SaveFixUID());
		}
        
        JSONObject hudData = HUDUser.Instance.Save();        
        gameData.Add("HUD", hudData);

        gameData.Add("clanUnits", ClanCastle.Save());

        JSONObject unitsData = UnitTrainingManager.Save();
        gameData.Add("Units", unitsData);
        
        // The same units object goes into both gameState and pauseData.
        GameData.pauseData.Add("Units", unitsData);

        gameData.Add("Campaigns", CampaignManager.Save());

        gameData.Add("Shields", HUDUser.Instance.SaveShield());

        gameData.Add("ObstacleRespawn", ObstacleManager.Save());
        gameData.Add("BOPRespawn", ObstacleManager.SaveBOPTime());

        gameData.Add("UserId", AccountManager.userId);
        gameData.Add("ver", ServerConfig.Instance.GetBuildNumber());

        // The last read chat time uses the yyyy/MM/dd HH:mm:ss format, or the text "null" when
        // none is known.
        if (UIClanChat.lastReadMessage != null)
        {
            gameData.Add("lastReadMes", UIClanChat.lastReadMessage.Value.ToString("yyyy/MM/dd HH:mm:ss"));
        }
        else
        {
            gameData.Add("lastReadMes", "null");
        }
		
		//news
        gameData.Add("news", AccountManager.GetLastNewsTime());

        gameData.Add("ChapterManager", ChapterManager.Save());

        // Achievements are added to gameState only when caching, and that copy is what GameData
        // caches.
        if (GameData.shouldCacheData)
        {
            gameData.Add("Achievement", UIAchievements.Save());
            
            GameData.CacheUserData(gameData);
        }
        
        ISFSObject dataObj = new SFSObject();
        dataObj = GetExtensionRequestSendObject((int)Command.SAVE, userId);
        dataObj.PutByteArray("finishedAchievements", Utils.ToByteArray(UIAchievements.SaveFinishedAchievements().ToString()));
        dataObj.PutBool("isFirstPlay", true);
		dataObj.PutByteArray("gameState", Utils.ToByteArray(gameData.ToString()));
        dataObj.PutUtfString("username", AccountManager.username);
        dataObj.PutUtfString("market", ServerConfig.Instance.GetMarket());
        dataObj.PutByteArray("achievements", Utils.ToByteArray(UIAchievements.SaveAchievements().ToString()));
        dataObj.PutByteArray("removedObstacles", Utils.ToByteArray(Obstacle.SaveRemovedObstacles().ToString()));
        dataObj.PutByteArray("soldItems", Utils.ToByteArray(UIPopupSell.SaveSoldItems().ToString()));
        dataObj.PutByteArray("gemSpent", Utils.ToByteArray(GemTracking.SaveGemUsed().ToString()));
        dataObj.PutUtfString("shieldActiveTime", HUDUser.Instance.GetShieldActiveTimeString());
        dataObj.PutInt("trophies", HUDUser.Instance.GetTrophies());
        dataObj.PutInt("level", HUDUser.Instance.GetLevel());
        dataObj.PutInt("saveType", (int)SaveType.ALL);
		dataObj.PutUtfString("kt", AccountManager.GetKickTime());
        dataObj.PutBool("kickOnlineTooLong", AccountManager.kickOnlineTooLong);
		
		//add test pass prize
		dataObj.PutBool("onlineTestPassed", AccountManager.justAddPearlForPassedTest);
		// Cleared once copied, so the flag is reported in one save only.
		AccountManager.justAddPearlForPassedTest = false;

        if (MyAdjust.LastResponseData != null)
        {
            dataObj.PutUtfString("AdjustSDK", MyAdjust.LastResponseData);
            // Cleared once copied, so the Adjust response is sent once.
            MyAdjust.LastResponseData = null;
        }

        return dataObj;
    }

    /// <summary>
    /// Same guard as Save, but the placeholder is marked ACTION and replaced by GenerateChangesData
    /// at send time.
    /// </summary>
    public void SaveChanges(GameObject handler, string theDataCallback, string theErrorCallback)
    {
        ISFSObject dataOut          = GetExtensionRequestSendObject((int)Command.SAVE, userId);
        dataOut.PutInt("saveType", (int)SaveType.ACTION);
        dataOut.PutBool("saveHistory", GameData.ShouldSaveHistory());
        if (!ObjectManager.loadError && !Global.isViewingOther && Director.Instance.IsGameScreen() && Global.isScreenLoaded && !Self.isWaitingPurchaseCallback)
        {
            ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, dataOut, handler, theDataCallback, theErrorCallback, true);
            HandleServerRequest(newRequest);
        }
    }
    
    /// <summary>
    /// Logs in through a game service id and email. The reply object is passed to the callback
    /// unchanged.
    /// </summary>
    public void LoadUsingGameCenter(GameObject handler, string gameServiceId, string gameServiceEmail, string theDataCallback, string theErrorCallback)
    {
        Debug.Log("LoadUsingGameCenter============= " + gameServiceId);
        ISFSObject dataOut = GetExtensionRequestSendObject((int)Command.LOAD_GAME_SERVICES, userId);
        dataOut.PutInt("platform", 1);
        dataOut.PutUtfString("gameServiceId", gameServiceId);
        dataOut.PutUtfString("email", gameServiceEmail);
        ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, dataOut, handler, theDataCallback, theErrorCallback, true);
        HandleServerRequest(newRequest);
    }

    public void GetLinkDeviceCode(GameObject handler, string theDataCallback, string theErrorCallback)
    {
        ISFSObject dataOut = GetExtensionRequestSendObject((int)Command.GET_LINK_CODE, userId);
        dataOut.PutInt("platform", 1);
        ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, dataOut, handler, theDataCallback, theErrorCallback, true);
        HandleServerRequest(newRequest);
    }

    /// <summary>
    /// The code, platform, current Google id and shouldAddGameService flag are sent; the reply
    /// object goes to the callback unchanged.
    /// </summary>
    public void LoadAccountByLinkDeviceCode(GameObject handler, string deviceCode, bool shouldAddGameService, string theDataCallback, string theErrorCallback)
    {
        ISFSObject dataOut = GetExtensionRequestSendObject((int)Command.LOAD_ACCOUNT_BY_CODE, userId);
        dataOut.PutUtfString("code", deviceCode);
        dataOut.PutInt("platform", 1);
        dataOut.PutUtfString("acc", AccountManager.googleId);
        dataOut.PutBool("shouldAddGameService", shouldAddGameService);
        ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, dataOut, handler, theDataCallback, theErrorCallback, true);
        HandleServerRequest(newRequest);
    }

    public void CheckGameServiceId(GameObject handler, string gameServiceId, string gameServiceEmail, string theDataCallback, string theErrorCallback)
    {
        Debug.Log("CheckGameServiceId=== " + gameServiceId);
        ISFSObject dataOut = GetExtensionRequestSendObject((int)Command.CHECK_GAME_SERVICE_ID, userId);
        dataOut.PutUtfString("gameServiceId", gameServiceId);
        dataOut.PutInt("platform", 1);
        dataOut.PutUtfString("email", gameServiceEmail);
        ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, dataOut, handler, theDataCallback, theErrorCallback, true);
        HandleServerRequest(newRequest);
    }

    public void LoadAccountByEmailWithGameServiceId(GameObject handler, string email, string password, string gameServiceId, string gameServiceEmail, string theDataCallback, string theErrorCallback)
    {
        ISFSObject dataOut = GetExtensionRequestSendObject((int)Command.LOAD_ACCOUNT_BY_EMAIL_WITH_GAME_SERVICE_ID, userId);
        dataOut.PutUtfString("email", email);
        dataOut.PutUtfString("password", password);
        dataOut.PutUtfString("gameServiceId", gameServiceId);
        dataOut.PutInt("platform", 1);
        dataOut.PutUtfString("gameServiceEmail", gameServiceEmail);
        ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, dataOut, handler, theDataCallback, theErrorCallback);
        HandleServerRequest(newRequest);
    }

    /// <summary>
    /// layoutIndex counts from 1. For example, 2 gives [null, bytes, null] with flags 1 &lt;&lt; 1
    /// = 2, while an index outside 1 to 3 sends three nulls with flags 0. The same guard as Save
    /// applies.
    /// </summary>
    public void SaveLayouts(GameObject handler, int layoutIndex, byte[] layoutData, string theDataCallback, string theErrorCallback )
    {
        ISFSObject dataOut          = GetExtensionRequestSendObject((int)Command.SAVE, userId);
        dataOut.PutInt("saveType", (int)SaveType.LAYOUTS);

		int flags = 0;
		var layouts = new SFSArray();
		var saveBytes = new ByteArray(layoutData);
		for (int i = 0; i < GAME_LAYOUT_MAX; ++i)
		{
			if (i == layoutIndex - 1)
			{
				layouts.AddByteArray(saveBytes);
				// Masking with 31 keeps the shift count inside the 32 bits of an int.
				flags |= (int)(1 << (i & 31));
			}
			else
			{
				layouts.AddNull();
			}
		}

		dataOut.PutSFSArray("layouts", layouts );
		dataOut.PutInt("layoutFlags", flags );

        if (!ObjectManager.loadError && !Global.isViewingOther && Director.Instance.IsGameScreen() && Global.isScreenLoaded && !Self.isWaitingPurchaseCallback)
        {
            ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, dataOut, handler, theDataCallback, theErrorCallback, true);
            HandleServerRequest(newRequest);
        }
    }

    /// <summary>
    /// Same shape as GenerateSaveData but lighter: changed objects only, no pauseData, no caching,
    /// no kick fields, and saveType ACTION. It also uses up the test-pass flag and the Adjust
    /// response.
    /// </summary>
    private ISFSObject GenerateChangesData()
    {
        JSONObject gameData = new JSONObject();
        gameData.Add("Settings", UIPopupSetting.Save());

        gameData.Add("Objects", ObjectManager.SaveChanges());

        JSONObject hudData = HUDUser.Instance.Save();
        gameData.Add("HUD", hudData);

        gameData.Add("clanUnits", ClanCastle.Save());

        JSONObject unitsData = UnitTrainingManager.Save();
        gameData.Add("Units", unitsData);

        gameData.Add("Campaigns", CampaignManager.Save());

        gameData.Add("Shields", HUDUser.Instance.SaveShield());

        gameData.Add("ObstacleRespawn", ObstacleManager.Save());
        gameData.Add("BOPRespawn", ObstacleManager.SaveBOPTime());

        gameData.Add("UserId", AccountManager.userId);
        gameData.Add("ver", ServerConfig.Instance.GetBuildNumber());

        if (UIClanChat.lastReadMessage != null)
        {
            gameData.Add("lastReadMes", UIClanChat.lastReadMessage.Value.ToString("yyyy/MM/dd HH:mm:ss"));
        }
        else
        {
            gameData.Add("lastReadMes", "null");
        }

        //news
        gameData.Add("news", AccountManager.GetLastNewsTime());

        gameData.Add("ChapterManager", ChapterManager.Save());

        ISFSObject dataObj = new SFSObject();
        dataObj = GetExtensionRequestSendObject((int)Command.SAVE, userId);
        dataObj.PutByteArray("finishedAchievements", Utils.ToByteArray(UIAchievements.SaveFinishedAchievements().ToString()));
        dataObj.PutBool("isFirstPlay", true);
        dataObj.PutByteArray("gameState", Utils.ToByteArray(gameData.ToString()));
        dataObj.PutUtfString("username", AccountManager.username);
        dataObj.PutUtfString("market", ServerConfig.Instance.GetMarket());
        dataObj.PutByteArray("achievements", Utils.ToByteArray(UIAchievements.SaveAchievements().ToString()));
        dataObj.PutByteArray("removedObstacles", Utils.ToByteArray(Obstacle.SaveRemovedObstacles().ToString()));
        dataObj.PutByteArray("soldItems", Utils.ToByteArray(UIPopupSell.SaveSoldItems().ToString()));
        dataObj.PutByteArray("gemSpent", Utils.ToByteArray(GemTracking.SaveGemUsed().ToString()));
        dataObj.PutUtfString("shieldActiveTime", HUDUser.Instance.GetShieldActiveTimeString());
        dataObj.PutInt("trophies", HUDUser.Instance.GetTrophies());
        dataObj.PutInt("level", HUDUser.Instance.GetLevel());
        dataObj.PutInt("saveType", (int)SaveType.ACTION);

        //add test pass prize
        dataObj.PutBool("onlineTestPassed", AccountManager.justAddPearlForPassedTest);
        AccountManager.justAddPearlForPassedTest = false;

        if (MyAdjust.LastResponseData != null)
        {
            dataObj.PutUtfString("AdjustSDK", MyAdjust.LastResponseData);
            MyAdjust.LastResponseData = null;
        }

        return dataObj;
    }
    
    /// <summary>
    /// The campaign result goes as separate byte fields, not one gameState. A cached user's cache
    /// is updated with the same objects before queuing.
    /// </summary>
    public void SaveCampaign(JSONObject battleData, GameObject handler, string theDataCallback, string theErrorCallback)
    {
        ISFSObject dataOut          = GetExtensionRequestSendObject((int)Command.SAVE, userId);
        JSONObject hudData          = HUDUser.Instance.Save();
        JSONObject unitsData        = UnitTrainingManager.Save();
        JSONObject usedClanUnitsData= UnitTrainingManager.SaveUsedClanUnit();
        JSONArray achievementsData  = UIAchievements.SaveAchievements();
        JSONObject campaignsData    = CampaignManager.Save();
        dataOut.PutByteArray("hud",             Utils.ToByteArray(hudData.ToString()));
        dataOut.PutUtfString("username",        AccountManager.username);
        dataOut.PutByteArray("units",           Utils.ToByteArray(unitsData.ToString()));
        dataOut.PutByteArray("clanUnits",       Utils.ToByteArray(usedClanUnitsData.ToString()));
        dataOut.PutByteArray("achievements",    Utils.ToByteArray(achievementsData.ToString()));
        dataOut.PutByteArray("campaigns",       Utils.ToByteArray(campaignsData.ToString()));
        dataOut.PutByteArray("battleData",      Utils.ToByteArray(battleData.ToString())); //save after campaign battle immediately so opponent can't steal your loot

        dataOut.PutByteArray("ChapterManager", Utils.ToByteArray(ChapterManager.Save().ToString()));
        
        dataOut.PutInt("saveType", (int)SaveType.CAMPAIGN);
        
        if (GameData.IsCachedUser())
        {
            GameData.UpdateCacheData(hudData, unitsData, usedClanUnitsData, achievementsData, campaignsData);
        }

        ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, dataOut, handler, theDataCallback, theErrorCallback, true);
        HandleServerRequest(newRequest);
    }

    /// <summary>
    /// A fight save that asks for all layouts back. The replay comes from BattleEvent.Save rather
    /// than the battleReplay argument, and the reply goes through HandleLoadCommand unless it
    /// reports a load error.
    /// </summary>
    public void SaveAllFight(string opponentId, bool isWin, int gainedTrophy, string shieldTime, int battleIndex, JSONObject battleData, JSONObject battleReplay, GameObject handler, string theDataCallback, string theErrorCallback)
    {
        ISFSObject dataOut          = GetExtensionRequestSendObject((int)Command.SAVE, userId);
		dataOut.PutInt("layoutFlags", (int)SFSConnector.GAMESTATE_LAYOUTS.GAMESTATE_LAYOUTS_123 );
        dataOut.PutByteArray("objects", Utils.ToByteArray(ObjectManager.Save().ToString()));
        dataOut.PutByteArray("hud", Utils.ToByteArray(HUDUser.Instance.SaveForFight().ToString()));
        dataOut.PutByteArray("units", Utils.ToByteArray(UnitTrainingManager.Save().ToString()));
        dataOut.PutByteArray("clanUnits", Utils.ToByteArray(UnitTrainingManager.SaveUsedClanUnit().ToString()));
        dataOut.PutByteArray("opponentClanUnits", Utils.ToByteArray(ClanCastle.Save().ToString()));
        dataOut.PutUtfString("opponentId", opponentId);
        dataOut.PutUtfString("opponentDeductResources", FightScreen.SaveDeductResources().ToString());
        dataOut.PutByteArray("achievements", Utils.ToByteArray(UIAchievements.SaveAchievements().ToString()));
        dataOut.PutBool("isWin", isWin);
        dataOut.PutUtfString("username", AccountManager.username);
        dataOut.PutInt("gainedTrophy", gainedTrophy);
        dataOut.PutUtfString("shieldActiveTime", shieldTime);
        dataOut.PutInt("battleIndex", battleIndex);
        // A null battleId is sent as an empty string.
        dataOut.PutUtfString("battleId", (FightScreen.battleId == null) ? string.Empty : FightScreen.battleId);
        dataOut.PutByteArray("battleData", Utils.ToByteArray(battleData.ToString()));
        dataOut.PutByteArray("battleReplayByte", Utils.ToByteArray(BattleEvent.Save()));
        dataOut.PutInt("saveType", (int)SaveType.FIGHT);

        ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, dataOut, handler, theDataCallback, theErrorCallback, true);
        HandleServerRequest(newRequest);
    }

    /// <summary>
    /// Sends the released troops string; the reply calls the data callback with null.
    /// </summary>
    public void SendBattleTroops(string releasedTroops, GameObject handler, string theDataCallback, string theErrorCallback)
    {
        ISFSObject dataOut          = GetExtensionRequestSendObject((int)Command.RELEASE_TROOP, userId);
        dataOut.PutUtfString("releasedTroops", releasedTroops);

        ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, dataOut, handler, theDataCallback, theErrorCallback);
        HandleServerRequest(newRequest);
    }

	public void GetNews(GameObject handler, string theDataCallback, string theErrorCallback)
	{
		ISFSObject dataOut = GetExtensionRequestSendObject((int)Command.GET_NEWS, userId);
		ServerRequest newRequest  = new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, dataOut, handler, theDataCallback, theErrorCallback);
		HandleServerRequest(newRequest);
	}

    /// <summary>
    /// heroHP is stored inside the units JSON as heroesHP. HandleServerRequest drops this request
    /// once the fight save has been sent.
    /// </summary>
    public void SendBattleStatus(string opponentId, JSONObject battleData, JSONArray heroHP, string shieldTime, int battleIndex, bool isHardQuit, GameObject handler, string theDataCallback, string theErrorCallback)
    {
        ISFSObject dataOut          = GetExtensionRequestSendObject((int)Command.BATTLE_STATUS, userId);

		JSONObject unitsData = UnitTrainingManager.Save();
		unitsData.Add("heroesHP", heroHP);
        dataOut.PutByteArray("units", Utils.ToByteArray(unitsData.ToString()));
        dataOut.PutByteArray("clanUnits", Utils.ToByteArray(UnitTrainingManager.SaveUsedClanUnit().ToString()));
        dataOut.PutByteArray("battleData", Utils.ToByteArray(battleData.ToString()));
        dataOut.PutByteArray("resourceBuildings", Utils.ToByteArray(ObjectManager.SaveResourceBuildings().ToString()));
        dataOut.PutByteArray("opponentClanUnits", Utils.ToByteArray(ClanCastle.Save().ToString()));
        dataOut.PutUtfString("opponentDeductResources", FightScreen.SaveDeductResources().ToString());
        dataOut.PutByteArray("achievements", Utils.ToByteArray(UIAchievements.SaveAchievements().ToString()));
        dataOut.PutInt("battleIndex", battleIndex);
        dataOut.PutBool("isHQ", isHardQuit);
        dataOut.PutUtfString("shieldActiveTime", shieldTime);

        ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, dataOut, handler, theDataCallback, theErrorCallback);
        HandleServerRequest(newRequest);
    }
    
	/// <summary>
	/// The platform text is "ios" on iPhone and "android" on every other platform.
	/// </summary>
	public void SaveDeviceId(string deviceId, GameObject handler, string theDataCallback, string theErrorCallback)
	{
        string tempPlatform = Application.platform == RuntimePlatform.IPhonePlayer ? "ios" : "android";

		ISFSObject dataOut = GetExtensionRequestSendObject((int)Command.SAVE, userId);
		dataOut.PutInt("saveType", (int)SaveType.DEVICE_ID);
		dataOut.PutUtfString("deviceId", deviceId);
        dataOut.PutUtfString("platform", tempPlatform);

		ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, dataOut, handler, theDataCallback, theErrorCallback);
		HandleServerRequest(newRequest);
	}

    /// <summary>
    /// Built without callbacks, so the reply only frees the slot.
    /// </summary>
    public void SaveDeviceInfoAndCurrency(string currency)
    {
        ISFSObject dataOut = GetExtensionRequestSendObject((int)Command.SAVE, userId);
        dataOut.PutInt("saveType", (int)SaveType.DEVICE_INFO);
        dataOut.PutUtfString("deviceInfo", Utils.GetDeviceInfo().ToString());
        dataOut.PutUtfString("currency", currency);
        ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, dataOut);
        HandleServerRequest(newRequest);
    }
	
	public void SaveFacebookId(string facebookId, GameObject handler, string theDataCallback, string theErrorCallback)
	{
		ISFSObject dataOut = GetExtensionRequestSendObject((int)Command.SAVE, userId);
		dataOut.PutInt("saveType", (int)SaveType.FACEBOOK_ID);
		dataOut.PutUtfString("facebookId", facebookId);

		ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, dataOut, handler, theDataCallback, theErrorCallback);
		HandleServerRequest(newRequest);
	}
	
	/// <summary>
	/// Invoked by name from HandleServerRequest after a quiet interval. It goes through the queue
	/// like any request, and the reply needs no callback.
	/// </summary>
	public void Ping()
	{
		ISFSObject dataOut = GetExtensionRequestSendObject((int)Command.PING, userId);
		ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, dataOut);
		HandleServerRequest(newRequest);
	}
	
    /// <summary>
    /// Same PING command with kickOnlineTooLong set, and with callbacks for the reply.
    /// </summary>
    public void PingKickOnlineTooLong(GameObject handler, string theDataCallback, string theErrorCallback)
    {
        ISFSObject dataOut = GetExtensionRequestSendObject((int)Command.PING, userId);
        dataOut.PutBool("kickOnlineTooLong", true);
        ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, dataOut, handler, theDataCallback, theErrorCallback);
        HandleServerRequest(newRequest);
    }

    public void SendDAU()
	{
		ISFSObject dataOut = GetExtensionRequestSendObject((int)Command.SEND_DAU, userId);
		ServerRequest newRequest 	= new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, dataOut);
		HandleServerRequest(newRequest);
	}

	/// <summary>
	/// Records the store transaction in PurchaseManager before sending, so PurchaseAgain can resend
	/// it later. The request is sent only on the loaded game screen. Prices come in micros, for
	/// example 1990000 micros gives 1.99.
	/// </summary>
	public void Purchase(GooglePurchase transaction)
    {
        try
        {
            if (UIShopTreasure.Instance != null)
            {
                UIShopTreasure.Instance.UpdatePurchasingText(true);
            }
            Singleton<LogManager>.Instance.WriteLog(7, GetCurrentServerTime(), "SEND PURCHASE TO SERVER | productId: " + transaction.productId + " | orderId " + transaction.orderId);
        }
        catch (ArgumentNullException ex)
        {
            Debug.LogError("Purchase ArgumentNullException " + ex.ToString());
        }
        catch (Exception ex)
        {
            Debug.LogError("Purchase Second ArgumentNullException " + ex.ToString());
        }

        // Blocks Save, SaveChanges and SaveLayouts until PurchaseSuccess, PurchaseError or
        // HandleServerError clears it.
        isWaitingPurchaseCallback = true;
		GoogleSkuInfo skuInfo = InAppBillingAndroid.Find(transaction.productId);

        // The stored JSON has four fields in this order. PurchaseSuccess and HandleServerError
        // rebuild the same shape to remove it.
        JSONObject newTransaction = new JSONObject();
        newTransaction.Add("originalJson", JSONObject.Parse(transaction.originalJson));
        newTransaction.Add("signature", transaction.signature);
        newTransaction.Add("price", (double)(skuInfo.priceAmountMicros/1000000f));
        newTransaction.Add("currencyCode", skuInfo.priceCurrencyCode);

        try
        {
            PurchaseManager.Add(newTransaction.ToString());
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("ReceivedGoogleTransaction");
        }
        catch (ArgumentNullException ex)
        {
            Debug.LogError("Purchase ArgumentNullException " + ex.ToString());
        }
        catch (Exception ex)
        {
            Debug.LogError("Purchase Second ArgumentNullException " + ex.ToString());
        }

        if (Global.isOnGameScreen && Global.isScreenLoaded)
        {
            ISFSObject dataOut = GetExtensionRequestSendObject((int)Command.PURCHASE, userId);
            // The purchase reply returns to this component's PurchaseSuccess or PurchaseError.
            dataOut.PutBool("isProductionMode", PURCHASE_PRODUCTION_MODE);
            dataOut.PutByteArray("transaction", Utils.ToByteArray(transaction.originalJson));
            dataOut.PutByteArray("signature", Utils.ToByteArray(transaction.signature));
            dataOut.PutUtfString("platform", "android");
            dataOut.PutFloat("price", (skuInfo != null) ? (skuInfo.priceAmountMicros / 1000000f) : 0);
            dataOut.PutUtfString("currencyCode", skuInfo.priceCurrencyCode);
            ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, dataOut, gameObject, "PurchaseSuccess", "PurchaseError");
            HandleServerRequest(newRequest);
        }
    }

    /// <summary>
    /// Resends a stored transaction string in the shape built by Purchase (originalJson, signature,
    /// price, currencyCode). Field errors are caught and logged, and the request is queued anyway.
    /// </summary>
    public void PurchaseAgain(string transaction)
    {
        isWaitingPurchaseCallback = true;
        JSONObject json = JSONObject.Parse(transaction);
        JSONObject tempTransaction = json.GetObject("originalJson");
        ISFSObject dataOut = GetExtensionRequestSendObject((int)Command.PURCHASE, userId);
        dataOut.PutBool("isProductionMode", PURCHASE_PRODUCTION_MODE);
        try
        {
            dataOut.PutByteArray("transaction", Utils.ToByteArray(json.GetObject("originalJson").ToString()));
            dataOut.PutByteArray("signature", Utils.ToByteArray(json.GetString("signature")));
            dataOut.PutUtfString("platform", "android");
            dataOut.PutFloat("price", (float)(json.GetNumber("price")));
            dataOut.PutUtfString("currencyCode", json.GetString("currencyCode"));
        }
        catch (ArgumentNullException ex)
        {
            Debug.LogError("PurchaseAgain ArgumentNullException " + ex.ToString());
        }
        catch (Exception ex)
        {
            Debug.LogError("PurchaseAgain Second ArgumentNullException " + ex.ToString());
        }
        ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, dataOut, gameObject, "PurchaseSuccess", "PurchaseError");
        HandleServerRequest(newRequest);
        try
        {
            Singleton<LogManager>.Instance.WriteLog(7, GetCurrentServerTime(), "Purchase Again | productId: " + tempTransaction.GetString("productId") + " orderId: " + tempTransaction.GetString("orderId"));
        }
        catch (ArgumentNullException ex)
        {
            Debug.LogError("PurchaseAgain ArgumentNullException " + ex.ToString());
        }
        catch (Exception ex)
        {
            Debug.LogError("PurchaseAgain Second ArgumentNullException " + ex.ToString());
        }
    }

    /// <summary>
    /// Grants productValue gems and reports analytics with rateToUSD, which defaults to 1. The
    /// pending transaction is removed by rebuilding the JSON in the same field order used when it
    /// was added, then the queue of pending purchases is checked.
    /// </summary>
    private void PurchaseSuccess(ISFSObject data)
    {
        int productValue = data.GetInt("productValue");
        float rateToUSD = 1;
		if (data.ContainsKey("rateToUSD"))
		{
        	rateToUSD = data.GetFloat("rateToUSD");
		}

        // Analytics
        string productId = null;
        try
        {
            JSONObject transaction = JSONObject.Parse(data.GetUtfString("transaction"));
            productId = transaction.GetString("productId");

            if (productId != null)
            {
                UpdateGameAnalytics(productId, transaction, rateToUSD, data.GetUtfString("signature"));
            }
            else
            {
                Singleton<LogManager>.Instance.WriteLog(4, GetCurrentServerTime(), "PurchaseSuccess | productId == null | " + data.GetUtfString("transaction"));
            }
        }
        catch (ArgumentNullException ex)
        {
            Debug.LogError("ArgumentNullException " + ex.ToString());
        }
        catch (Exception ex)
        {
            Debug.LogError("Second ArgumentNullException " + ex.ToString());
        }
		
		// Gems are added even when the analytics step above failed.
		HUDUser.Instance.AddResource(HUDUser.UseResource.GEM, productValue, false);

        JSONObject newTransaction = new JSONObject();
        newTransaction.Add("originalJson", JSONObject.Parse(data.GetUtfString("transaction")));
        newTransaction.Add("signature", data.GetUtfString("signature"));
        newTransaction.Add("price", (double)data.GetFloat("price"));
        newTransaction.Add("currencyCode", data.GetUtfString("currencyCode"));
        PurchaseManager.Remove(newTransaction.ToString());
        PurchaseManager.Check();

		AccountManager.SetPaidUser(true);
		NoticePurchaseSuccess(data.GetUtfString("transaction"), productValue);        
        if (UIShopTreasure.Instance != null)
        {
            UIShopTreasure.Instance.ClosePurchasingPopup();
            UIShopTreasure.Instance.UpdateUIAfterPurchase(productId);
        }

        // Clears the purchase block, so saves can be queued again.
        isWaitingPurchaseCallback    = false;
        try
        {
            AudioManager.Instance.PlayOtherSound(3008);
        }
        catch (ArgumentNullException ex)
        {
            Debug.LogError("ArgumentNullException " + ex.ToString());
        }
        catch (Exception ex)
        {
            Debug.LogError("Second ArgumentNullException " + ex.ToString());
        }
    }

    /// <summary>
    /// Receives the whole reply object, because HandleServerError passes objIn for PURCHASE. A
    /// duplicated purchase is still reported to analytics unless its orderId equals
    /// lastTransactionId; other errors show the error text.
    /// </summary>
    private void PurchaseError(ISFSObject data)
    {
        int errorCode = data.GetInt("errorCode");

        if (Director.Instance.IsGameScreen())
        {
            if (UIShopTreasure.Instance != null)
            {
                UIShopTreasure.Instance.FinishPurchaseGem();
            }
            if (UIShopTreasure.Instance != null)
            {
                UIShopTreasure.Instance.ClosePurchasingPopup();
            }
        }

        // Cleared before the analytics step, so saves are unblocked even if that step throws.
        isWaitingPurchaseCallback = false;

        bool isDuplicated = data.ContainsKey("isDuplicated") ? data.GetBool("isDuplicated") : false;
        if (isDuplicated)
        {
            float rateToUSD = 1;
            if (data.ContainsKey("rateToUSD"))
            {		
                rateToUSD = data.GetFloat("rateToUSD");
            }
            // Analytics
            JSONObject transaction = JSONObject.Parse(data.GetUtfString("transaction"));
            string productId = null;
            productId = transaction.GetString("productId");

            if (lastTransactionId != transaction.GetString("orderId"))
            {
                UpdateGameAnalytics(productId, transaction, rateToUSD, data.GetUtfString("signature"));
            }
        }
        else
        {
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("InvalidPurchase");

            HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(errorCode), Color.red, 0f, 2f);

            try
            {
                Singleton<LogManager>.Instance.WriteLog(10, GetCurrentServerTime(), "PurchaseError " + errorCode);
            }
            catch (ArgumentNullException ex)
            {
                Debug.LogError("purchaseFailed ArgumentNullException " + ex.ToString());
            }
            catch (Exception ex)
            {
                Debug.LogError("purchaseFailed Second ArgumentNullException " + ex.ToString());
            }
        }
    }
    
    private bool IsPromoIAP(string transID)
	{
		return false;
	}

    /// <summary>
    /// Finds the first shop item whose productID matches and shows its localised name in the
    /// success text. The shop is told only on the game screen.
    /// </summary>
    private void NoticePurchaseSuccess(string transactionData, int productValue)
    {
        if (Global.isOnGameScreen)
        {
            JSONObject json = JSONObject.Parse(transactionData);
            for (int i = 0; i < UIShopTreasure.LIST_ITEMS.Length; i++)
            {
                if (UIShopTreasure.LIST_ITEMS[i].productID == json.GetString("productId"))
                {
                    UIVariables.AddVar("name", Localization.instance.Get(UIShopTreasure.LIST_ITEMS[i].name));
                    HUDRoot.Instance.AddFlyText(Vector3.zero, StringProcessor.GetProcessString("SFSConnector_PurchasePearlSuccessfully", true), Color.green, 1f, 2f);
                    break;
                }
            }

            if (UIShopTreasure.Instance != null)
            {
                UIShopTreasure.Instance.PurchaseGemSuccess();
            }
        }
    }
	
	/// <summary>
	/// Reports a store purchase when the product is known and not a promo. The business event
	/// amount is in cents after integer truncation; for example, a product of 2.5 gives 250.
	/// totalIAP adds price times rate without IAP_RATIO.
	/// </summary>
	public void UpdateGameAnalytics(string productId, JSONObject transaction, float rateToUSD, string signature, int isPromoCode = 0)
	{
		GoogleSkuInfo found = InAppBillingAndroid.Find(productId);
		if(found != null)
		{
			if (isPromoCode != 1)
            {
                float price = (float)(found.priceAmountMicros / 1000000f);

                MyAdjust.Instance.AddPackage(found.productId, price * rateToUSD * GameConstants.IAP_RATIO);
                GameAnalyticsSDK.GameAnalytics.NewBusinessEventGooglePlay("USD", (int)(price * rateToUSD * GameConstants.IAP_RATIO * 100), "purchasePearls", "purchasePearls", "purchasePearls", transaction.ToString(), signature);

                Singleton<LogManager>.Instance.WriteLog(6, GetCurrentServerTime(), "Send IAP to GA | productId: " + productId + " | " + transaction.GetString("orderId"));
                AccountManager.totalIAP += (price * rateToUSD);
                // Remembered so PurchaseError can skip a repeat report for the same order.
                lastTransactionId = transaction.GetString("orderId");
            }
		}
		else
		{
	        Singleton<LogManager>.Instance.WriteLog(4, GetCurrentServerTime(), "UpdateGameAnalytics | productId == null | productId: " + productId + " | " + transaction.GetString("orderId"));
		}
	}
	
	/// <summary>
	/// Base payload of every extension request. timeStamp is milliseconds since the Unix epoch from
	/// the local clock, and OnExtensionResponse matches the echoed value against currentRequest.
	/// Reconnect flags are added only while isReconnecting is set.
	/// </summary>
	ISFSObject GetExtensionRequestSendObject(int commandId, string userId)
	{
		ISFSObject dataOut = new SFSObject();
		dataOut.PutInt("commandId", commandId);
		dataOut.PutUtfString("userId", userId);

        if (isReconnecting)
        {
            dataOut.PutBool("isReconnect", isReconnecting);
            dataOut.PutBool("isFight", Global.isOnFightScreen);
        }
		
		dataOut.PutLong("timeStamp", (long)(DateTime.Now - new DateTime(1970, 01, 01)).TotalMilliseconds);
        // Seconds since the login reference time in lastGetHackServerTime.
        dataOut.PutFloat("clientPassedTime", Time.realtimeSinceStartup - lastGetHackServerTime);
		return dataOut;
	}

    /// <summary>
    /// checkHackTime must have a value; the result is that time plus the realtime elapsed since
    /// login.
    /// </summary>
    public static DateTime GetHackServerTime()
    {
        DateTime hackServertime = checkHackTime.Value;
        hackServertime = hackServertime.AddSeconds(Time.realtimeSinceStartup - lastGetHackServerTime);
        return hackServertime;
    }

	/// <summary>
	/// Updates the server time and token, sends user and clan replies on only when they match the
	/// pending request, and always handles event pushes. It then frees the slot and pumps the
	/// queue, so any extension reply, even an unmatched one, ends the current wait.
	/// </summary>
	private void OnExtensionResponse(BaseEvent e)
	{
		string action = (string)e.Params["cmd"];
		
		ISFSObject dataObj = (SFSObject)e.Params["params"];
        string tempServerTime = dataObj.GetUtfString("ServerTime");
        // When ServerTime is empty or the text "null", the previous server time is kept.
        if (tempServerTime != string.Empty && tempServerTime != "null")
        {
            serverTime              = Utils.ConvertStringToTime(dataObj.GetUtfString("ServerTime"));
            lastGetServerTime       = Time.realtimeSinceStartup;
        }
		// Requests built without a handler, and replies that arrive with no pending request, use
		// this component as the receiver.
		if (callbackHandler == null)
		{
			callbackHandler = gameObject;
		}
		
		//store Token if not empty...
        if (dataObj.GetUtfString("token") != null && dataObj.GetUtfString("token") != string.Empty)
		{
            token = dataObj.GetUtfString("token");
		}
		
        long timeStamp = dataObj.GetLong("timeStamp");

        if (currentRequest != null)
        {
            // A reply with timeStamp 0 always matches. Otherwise it must equal the value sent; for
            // example, sent 5000 and reply 5000 match, while a late reply stamped 4000 is ignored.
            if (timeStamp == 0  || (timeStamp > 0 && timeStamp == currentRequest.requestData.GetLong("timeStamp")))
            {
                if (action == USER_SERVICE)
                {
                    HandleUserServiceResponse(dataObj);
                }
                else if (action == CLAN_SERVICE)
                {
                    HandleClanServiceResponse(dataObj);
                }
            }
        }
        
		if (action == EVENT_SERVICE)
		{
			HandleEventServiceReponse(dataObj);
		}
		
        // Any extension reply resets the timeout count, the weak-connection state and the ping
        // check.
        numFailedRequests   = 0;
        requestServing      = false;
        currentRequest      = null;
        Global.isWeakConnection = false;
        pingingGoogle = false;
        finishedPingGoogle = false;
        pingGoogleSuccessed = false;

		if (Director.Instance != null && Director.Instance.screenDim != null)
		{
			Director.Instance.screenDim.HideWeakConnection();
		}
	    HandleServerRequest(null);
	}

    /// <summary>
    /// Shared by LOAD replies, by SAVE replies of type 4, CAMPAIGN or FIGHT, and by the web admin
    /// login. It applies layouts, builds gameState, delivers it, and for the player's own data
    /// refreshes the account fields.
    /// </summary>
    private void HandleLoadCommand(ISFSObject objIn)
    {
		isFirstPlay = false;

        if (objIn.ContainsKey("shouldUpdateClanCastleBuilt"))
        {
            ClanCastle.shouldUpdateClanCastleBuilt = objIn.GetBool("shouldUpdateClanCastleBuilt");
        }
		
		//layouts
		if (objIn.ContainsKey("layouts"))
		{
			var layouts = objIn.GetSFSArray("layouts");
			// Slot i goes to layout i + 1, and null slots are skipped.
			for (int i = 0; i < GAME_LAYOUT_MAX ; ++i)
			{
				if (layouts.IsNull(i))
				{
					continue;
				}
				UIPopupEditVillage.SetLayoutMapByIndex( i + 1, layouts.GetByteArray(i).Bytes );
			}
		}

        string gameData     = Utils.FromByteArray(objIn.GetByteArray("gameState"));
        JSONObject gameState= JSONObject.Parse(gameData);

        string tempAchievements = objIn.GetUtfString("achievements");
        // A non-empty achievements string is added to gameState as Achievement.
        if (tempAchievements != string.Empty && tempAchievements != null)
        {
            gameState.Add("Achievement", JSONArray.Parse(tempAchievements));
        }

        string tempRecentDefenses = objIn.GetUtfString("recentDefenses");
        GameScreen.defenseObject = JSONArray.Parse(tempRecentDefenses);

        if (AccountManager.isWebAdmin)
        {
            AccountManager.Self.LoadDataCallback(gameState);
        }
        else
        {
            // The callback runs before the account fields below are updated, so it sees the old
            // AccountManager values.
            callbackHandler.SendMessage(dataCallback, gameState, SendMessageOptions.RequireReceiver);
        }
        
        // Account fields are refreshed only for the player's own data or in web admin.
        if (objIn.GetBool("isYourself") || AccountManager.isWebAdmin)
        {
            AccountManager.SetPaidUser(objIn.GetBool("PU"));
            AccountManager.SetEmail(objIn.GetUtfString("email"));
            AccountManager.SetClanInfo(objIn.GetUtfString("clanId"), objIn.GetInt("clanRole"), true);
            AccountManager.SetBannedClans(objIn.GetUtfString("bannedClans"));
            AccountManager.SetClanFeatureLock(objIn.GetBool("isLocked"));
            AccountManager.SetUsername(objIn.GetUtfString("name"));
            AccountManager.SetLocale(objIn.GetUtfString("locale"));
            AccountManager.isGhost = objIn.ContainsKey("isGhost") ? objIn.GetBool("isGhost") : false;
            AccountManager.isBlockFromGlobalChat = objIn.GetBool("isBlockFromGlobalChat");
            AccountManager.isBlockFromTribeChat = objIn.GetBool("isBlockFromTribeChat");

            if (objIn.ContainsKey("isBlockLeaderBoard"))
            {
                AccountManager.isBlockLeaderBoard = objIn.GetBool("isBlockLeaderBoard");
            }
            
            FightScreen.numGamePlay = objIn.GetInt("totalBattles");
			
            // A reload after reconnect keeps the current shield and currency; only a normal load
            // overwrites them.
            if (dataCallback != "LoadUserDataAfterReconnectCallback")
            {
                HUDUser.Instance.SetShieldActiveTimeFromString(objIn.GetUtfString("shieldActiveTime"));
                DateTime? shieldActiveTime  = HUDUser.Instance.GetShieldActiveTime();
                // A shield time already earlier than the current server time is cleared.
                if (shieldActiveTime != null && shieldActiveTime < SFSConnector.GetCurrentServerTime())
                {
                    HUDUser.Instance.SetShieldActiveTime(null);
                }
            }

            HUDUser.Instance.currentLeague = objIn.GetInt("leagueLevel");
			HUDUser.Instance.isPromote = objIn.GetInt("promote");
			
			if (objIn.ContainsKey("clanRank"))
			{
				AccountManager.clanRank = objIn.GetInt("clanRank");
			}
			
			if (objIn.ContainsKey("playerRank"))
			{
				AccountManager.playerRank = objIn.GetInt("playerRank");
			}
			
			if (objIn.ContainsKey("totalIAP"))
			{
				AccountManager.totalIAP = objIn.GetFloat("totalIAP");
			}
			
            if (objIn.ContainsKey("googleId"))
            {
                AccountManager.googleId = objIn.GetUtfString("googleId");
            }
			
            if (objIn.ContainsKey("gameCenterId"))
            {
                AccountManager.gameCenterId = objIn.GetUtfString("gameCenterId");
            }
            
            if (objIn.ContainsKey("googleEmail"))
            {
                AccountManager.googleEmail = objIn.GetUtfString("googleEmail");
            }
            
            if (objIn.ContainsKey("appleEmail"))
            {
                AccountManager.appleEmail = objIn.GetUtfString("appleEmail");
            }

            if (dataCallback != "LoadUserDataAfterReconnectCallback")
            {
                if (objIn.ContainsKey("currency"))
                {
                    AccountManager.currency = objIn.GetUtfString("currency");
                }
                else
                {
                    AccountManager.currency = string.Empty;
                }
            }

            // The offline duration is taken only when the key exists and the load did not come
            // from another screen; otherwise it is 0.
            if (objIn.ContainsKey("lastOfflineTime") && !AccountManager.Self.fromAnotherScreen)
            {
                AccountManager.offlineDurationSeconds = objIn.GetLong("lastOfflineTime");
            }
            else
            {
                AccountManager.offlineDurationSeconds = 0;
            }

            if (objIn.ContainsKey("countOnlineTooLong"))
            {
                AccountManager.AUTOTAP_CLICK_PEARL_FAIL_NUMB = objIn.GetInt("countOnlineTooLong");
            }
            else
            {
                AccountManager.AUTOTAP_CLICK_PEARL_FAIL_NUMB = 0;
            }

            if (objIn.ContainsKey("countOnlineTestPassed"))
            {
                AccountManager.AUTOTAP_CLICK_PEARL_SUCCESS_NUMB = objIn.GetInt("countOnlineTestPassed");
            }
            else
            {
                AccountManager.AUTOTAP_CLICK_PEARL_SUCCESS_NUMB = 0;
            }

            //IAP Promotion
            if (objIn.ContainsKey("redemptionProductIds"))
            {
                // Splits a comma list after trimming only its ends; for example, "a, b" gives "a"
                // and " b".
                AccountManager.IAP_PRODUCT_IDS = objIn.GetUtfString("redemptionProductIds").Trim().Split(',');
            }
            if (objIn.ContainsKey("redemptionCount"))
            {
                AccountManager.IAP_PROMO_LIMIT_COUNT = Utils.SplitStringToIntArray(objIn.GetUtfString("redemptionCount"), ",");
            }

            // Web admin disconnects after the load. Other clients register push notifications or
            // check the existing registration.
            if (AccountManager.isWebAdmin) {
                Disconnect();
            } else if (objIn.GetBool("shouldRegisterPushNotification")) {
                AccountManager.Self.PrepareRegisterRemotePush(true);
            } else {
                AccountManager.Self.CheckPushRegistration();
            }
        }
    }

    /// <summary>
    /// Dispatches successful user-service replies by commandId to the stored callback. A command
    /// without a case gets no callback, and a non-zero errorCode goes to HandleServerError with the
    /// reply object.
    /// </summary>
    private void HandleUserServiceResponse(ISFSObject objIn)
    {
        int errorCode   = objIn.GetInt("errorCode");
        int commandId   = objIn.GetInt("commandId");

        if (errorCode == 0)
        {
            switch (commandId)
            {
				case (int)Command.LOAD:
                {
                    HandleLoadCommand(objIn);
                    break;
                }

                case (int)Command.LOAD_OTHER:
                {
                    string gameData= Utils.FromByteArray(objIn.GetByteArray("gameState"));
                    JSONObject gameState = JSONObject.Parse(gameData);

                    ViewOtherScreen.userLeagueLevel = objIn.GetInt("leagueLevel");
                    ViewOtherScreen.SetPlayerData(objIn.GetUtfString("name"), objIn.GetUtfString("clanId"), objIn.GetUtfString("clanName"), objIn.GetInt("clanSymbol"));
                    callbackHandler.SendMessage(dataCallback, gameState, SendMessageOptions.RequireReceiver);
                    break;
                }

                case (int)Command.GET_CLAN:
                {
                    callbackHandler.SendMessage(dataCallback, objIn.GetUtfString("clanId"), SendMessageOptions.RequireReceiver);
                    break;
                }

                case (int)Command.LIST_PLAYERS:
                {
					string data	 			= Utils.FromByteArray(objIn.GetByteArray("players"));
                    callbackHandler.SendMessage(dataCallback, data, SendMessageOptions.RequireReceiver);
                    break;
                }

                case (int)Command.LIST_LEAGUE:
                {
                    callbackHandler.SendMessage(dataCallback, objIn, SendMessageOptions.RequireReceiver);
                    break;
                }

                case (int)Command.GET_NEWS:
                {
                    callbackHandler.SendMessage(dataCallback, JSONArray.Parse(objIn.GetUtfString("news")), SendMessageOptions.RequireReceiver);
                    break;
                }

                case (int)Command.SAVE:
                {
					isFirstPlay = false;
					UIAchievements.RemoveSentFinishedAchievements();
					GameData.GA_ERROR = string.Empty;
					int saveType 		= objIn.GetInt("saveType");
					// These save types carry a load result. Code 0 means a full reload through
					// HandleLoadCommand.
					if (saveType == 4
					 || saveType == (int)SaveType.CAMPAIGN
					 || saveType == (int)SaveType.FIGHT)
					{
						int loadErrorCode   = objIn.GetInt("loadErrorCode");
                        if (loadErrorCode == 0)
                        {
							HandleLoadCommand(objIn);
                        }
						else
						{
							// A load error is stored on FightScreen, and the callback gets an
							// empty JSON object.
							FightScreen.saveFightLoadErrorCode	= loadErrorCode;
							callbackHandler.SendMessage(dataCallback, new JSONObject(), SendMessageOptions.RequireReceiver);
						}
					}
					else if (saveType == (int)SaveType.FACEBOOK_ID)
					{
						callbackHandler.SendMessage(dataCallback, objIn.GetUtfString("userId"), SendMessageOptions.RequireReceiver);
					}
					else if (dataCallback != null && dataCallback != string.Empty)
					{
                        callbackHandler.SendMessage(dataCallback, new JSONObject(), SendMessageOptions.RequireReceiver);
					}
                    break;
                }
				
                case (int)Command.RELEASE_TROOP:
                {
                    callbackHandler.SendMessage(dataCallback, null, SendMessageOptions.RequireReceiver);
                    break;
                }

                case (int)Command.ADD_ACCOUNT_TO_EMAIL:
                {
                    callbackHandler.SendMessage(dataCallback, objIn.GetUtfString("email"), SendMessageOptions.RequireReceiver);
                    AccountManager.SetEmail(objIn.GetUtfString("email"));
                    break;
                }

            	case (int)Command.REQUEST_RESET_EMAIL_PASSWORD:
            	{
                    callbackHandler.SendMessage(dataCallback, objIn.GetUtfString("email"), SendMessageOptions.RequireReceiver);
					break;
            	}
				
            	case (int)Command.UPDATE_EMAIL_PASSWORD:
					{
						callbackHandler.SendMessage(dataCallback, null, SendMessageOptions.RequireReceiver);
						break;
					}

                case (int)Command.LOAD_ACCOUNT_BY_EMAIL:
                    {
                        callbackHandler.SendMessage(dataCallback, objIn.GetUtfString("userId"), SendMessageOptions.RequireReceiver);
                        break;
                    }

                case (int)Command.BATTLE_LOG:
                {
                	string battleLogData    = Utils.FromByteArray(objIn.GetByteArray("battleLog"));
                    JSONObject battleLog    = JSONObject.Parse(battleLogData);
                    callbackHandler.SendMessage(dataCallback, battleLog, SendMessageOptions.RequireReceiver);
			        break;
                }

                case (int)Command.LOAD_CAMPAIGN:
                {
                    isFirstPlay = false;
					UIAchievements.RemoveSentFinishedAchievements();

					string gameData = Utils.FromByteArray(objIn.GetByteArray("gameState"));
                    JSONObject gameState = JSONObject.Parse(gameData);
                    // Opponent fields are merged into gameState; integers are stored as double to
                    // fit the JSON number type.
                    gameState.Add("opponentId",         objIn.GetUtfString("opponentId"));
                    gameState.Add("opponentName",       objIn.GetUtfString("opponentName"));
                    gameState.Add("opponentClanName",   objIn.GetUtfString("opponentClanName"));
                    gameState.Add("opponentClanId",     objIn.GetUtfString("opponentClanId"));
                    gameState.Add("opponentClanSymbol", (double)objIn.GetInt("opponentClanSymbol"));
                    gameState.Add("opponentLevel",      (double)objIn.GetInt("opponentLevel"));
                    gameState.Add("opponentTrophies",   (double)objIn.GetInt("opponentTrophies"));
                    gameState.Add("battleTrophies",     new JSONArray(objIn.GetIntArray("battleTrophies")));
                    callbackHandler.SendMessage(dataCallback, gameState, SendMessageOptions.RequireReceiver);
                    break;
                }

                case (int)Command.LOAD_OPPONENT_DATA:
                {
                    string gameData = Utils.FromByteArray(objIn.GetByteArray("gameState"));
                    JSONObject gameState = JSONObject.Parse(gameData);
                    gameState.Add("opponentId",         objIn.GetUtfString("opponentId"));
                    gameState.Add("opponentName",       objIn.GetUtfString("opponentName"));
                    gameState.Add("opponentClanName",   objIn.GetUtfString("opponentClanName"));
                    gameState.Add("opponentClanId",     objIn.GetUtfString("opponentClanId"));
                    gameState.Add("opponentClanSymbol", (double)objIn.GetInt("opponentClanSymbol"));
                    gameState.Add("opponentLevel",      (double)objIn.GetInt("opponentLevel"));
                    gameState.Add("opponentTrophies",   (double)objIn.GetInt("opponentTrophies"));
                    gameState.Add("battleTrophies",     new JSONArray(objIn.GetIntArray("battleTrophies")));
                    gameState.Add("battleId",           objIn.GetUtfString("battleId"));
                    callbackHandler.SendMessage(dataCallback, gameState, SendMessageOptions.RequireReceiver);
                    break;
                }

				case (int)Command.LOAD_REVENGE_OPPONENT_DATA:
					{
						string gameData = Utils.FromByteArray(objIn.GetByteArray("gameState"));
						JSONObject gameState = JSONObject.Parse(gameData);
						gameState.Add("opponentId", objIn.GetUtfString("opponentId"));
						gameState.Add("opponentName", objIn.GetUtfString("opponentName"));
						gameState.Add("opponentClanName", objIn.GetUtfString("opponentClanName"));
						gameState.Add("opponentClanId", objIn.GetUtfString("opponentClanId"));
						gameState.Add("opponentClanSymbol", (double)objIn.GetInt("opponentClanSymbol"));
						gameState.Add("opponentLevel", (double)objIn.GetInt("opponentLevel"));
						gameState.Add("opponentTrophies", (double)objIn.GetInt("opponentTrophies"));
						gameState.Add("battleTrophies", new JSONArray(objIn.GetIntArray("battleTrophies")));
						gameState.Add("battleId", objIn.GetUtfString("battleId"));
						callbackHandler.SendMessage(dataCallback, gameState, SendMessageOptions.RequireReceiver);
						break;
					}
				
				case (int)Command.INBOX:
                {
					string jsonData 	= Utils.FromByteArray(objIn.GetByteArray("inbox"));
					JSONObject tempJson = JSONObject.Parse(jsonData);
                    callbackHandler.SendMessage(dataCallback, tempJson, SendMessageOptions.RequireReceiver);
					break;
                }

				case (int)Command.FRIEND_LIST:
                {
					string jsonData 	= Utils.FromByteArray(objIn.GetByteArray("friends"));
					JSONArray friends   = JSONArray.Parse(jsonData);
                    callbackHandler.SendMessage(dataCallback, friends, SendMessageOptions.RequireReceiver);
					break;
                }

                case (int)Command.LOAD_NOTICES:
                case (int)Command.MARK_NOTICES:
                {
                    string jsonData     = objIn.GetUtfString("notices");
                    JSONObject notices  = JSONObject.Parse(jsonData);
                    // A missing or unparsable notices value becomes an empty object, so the
                    // callback never gets null.
                    if (notices == null)
                    {
                        notices = new JSONObject();
                    }
                    callbackHandler.SendMessage(dataCallback, notices, SendMessageOptions.RequireReceiver);
                    break;
                }

                case (int)Command.ACHIEVEMENTS:
                {
                    string jsonData     = objIn.GetUtfString("achievements");
                    JSONObject tempJson = JSONObject.Parse(jsonData);
                    callbackHandler.SendMessage(dataCallback, tempJson, SendMessageOptions.RequireReceiver);
                    break;
                }

                case (int)Command.ACCEPT_TOURNAMENT_REWARD:
                {
					string jsonData 	= objIn.GetUtfString("rewardMessage");
					JSONObject tempJson = JSONObject.Parse(jsonData);
                    callbackHandler.SendMessage(dataCallback, tempJson, SendMessageOptions.RequireReceiver);
                    break;
                }

                // These replies pass the raw object to the callback.
                case (int)Command.LOAD_REPLAY_DATA:
                case (int)Command.LOAD_REPLAY_DATA_BYTE:
                case (int)Command.PURCHASE:
                case (int)Command.GET_USER_PROFILE:
                case (int)Command.LOAD_GAME_SERVICES:
                case (int)Command.GET_LINK_CODE:
                case (int)Command.LOAD_ACCOUNT_BY_CODE:
                case (int)Command.CHECK_GAME_SERVICE_ID:
                case (int)Command.LOAD_ACCOUNT_BY_EMAIL_WITH_GAME_SERVICE_ID:
                {
                    callbackHandler.SendMessage(dataCallback, objIn, SendMessageOptions.RequireReceiver);
                    break;
                }

                case (int)Command.CHECK_UNIQUE_USERNAME:
                {
                    // The callback gets only the exist flag.
                    callbackHandler.SendMessage(dataCallback, objIn.GetBool("exist"), SendMessageOptions.RequireReceiver);
                    break;
                }

                case (int)Command.PING:
                case (int)Command.SEND_DAU:
                case (int)Command.LOG:
                {
                    callbackHandler.SendMessage(dataCallback, null, SendMessageOptions.RequireReceiver);
                    break;
                }
            }
        }
        else
        {
            HandleServerError(objIn, errorCode);
        }
    }

    /// <summary>
    /// Sends the clan settings to the clan service. The reply gives back a JSON object with the new
    /// clanId and clanName.
    /// </summary>
    public void CreateClan(string clanName, string clanDescription, int requiredTrophies, int symbol, int joinPolicy, GameObject handler, string theDataCallback, string theErrorCallback)
    {
        ISFSObject dataOut = GetExtensionRequestSendObject((int)Command.CREATE_CLAN, userId);
        dataOut.PutUtfString("name", clanName);
        dataOut.PutUtfString("description", clanDescription);
        dataOut.PutInt("requiredTrophies", requiredTrophies);
        dataOut.PutInt("symbol", symbol);
        dataOut.PutInt("joinPolicy", joinPolicy);
        ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, CLAN_SERVICE, dataOut, handler, theDataCallback, theErrorCallback);
        HandleServerRequest(newRequest);
    }

    public void LoadClan(string clanId, GameObject handler, string theDataCallback, string theErrorCallback)
    {
        ISFSObject dataOut = GetExtensionRequestSendObject((int)Command.LOAD_CLAN, userId);
        dataOut.PutUtfString("clanId", clanId);
        ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, CLAN_SERVICE, dataOut, handler, theDataCallback, theErrorCallback);
        HandleServerRequest(newRequest);
    }

    /// <summary>
    /// Reports the current join flags, so the server knows whether rooms are already joined.
    /// </summary>
    public void LoginClan(string clanId, GameObject handler, string theDataCallback, string theErrorCallback)
    {
        ISFSObject dataOut = GetExtensionRequestSendObject((int)Command.LOGIN_CLAN, userId);
        dataOut.PutInt("languageType", Localization.GetLanguageCode());
        dataOut.PutUtfString("clanId", clanId);
        dataOut.PutBool("hasJoined", joinedRoom);
        dataOut.PutBool("hasJoinedClan", joinedClan);
        ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, CLAN_SERVICE, dataOut, handler, theDataCallback, theErrorCallback);
        HandleServerRequest(newRequest);
    }

    /// <summary>
    /// Clears both join flags first, so the server is told nothing is joined, and queues the
    /// request on top.
    /// </summary>
    public void LoginClanImmediate(string clanId, GameObject handler, string theDataCallback, string theErrorCallback)
    {
        joinedRoom = false;
        joinedClan = false;
        ISFSObject dataOut = GetExtensionRequestSendObject((int)Command.LOGIN_CLAN, userId);
        dataOut.PutInt("languageType", Localization.GetLanguageCode());
        dataOut.PutUtfString("clanId", clanId);
        dataOut.PutBool("hasJoined", joinedRoom);
        dataOut.PutBool("hasJoinedClan", joinedClan);
        ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, CLAN_SERVICE, dataOut, handler, theDataCallback, theErrorCallback);
        HandleServerRequest(newRequest, true);
    }

    /// <summary>
    /// Without a clan, nothing is queued and no callback fires.
    /// </summary>
    public void LeaveClan(GameObject handler, string theDataCallback, string theErrorCallback)
    {
        if (AccountManager.clanId != string.Empty)
        {
            ISFSObject dataOut = GetExtensionRequestSendObject((int)Command.LEAVE_CLAN, userId);
            dataOut.PutUtfString("clanId", AccountManager.clanId);
            dataOut.PutInt("cL", HUDUser.Instance.currentLeague);
            ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, CLAN_SERVICE, dataOut, handler, theDataCallback, theErrorCallback);
            HandleServerRequest(newRequest);
        }
    }

    public void EditClan(string newClanName, string clanDescription, int requiredTrophies, int symbol, int joinPolicy, GameObject handler, string theDataCallback, string theErrorCallback)
    {
        ISFSObject dataOut = GetExtensionRequestSendObject((int)Command.EDIT_CLAN, userId);
        dataOut.PutUtfString("clanId", AccountManager.clanId);
        dataOut.PutUtfString("name", newClanName);
        dataOut.PutInt("requiredTrophies", requiredTrophies);
        dataOut.PutInt("symbol", symbol);
        dataOut.PutInt("joinPolicy", joinPolicy);
        dataOut.PutUtfString("description", clanDescription);
        ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, CLAN_SERVICE, dataOut, handler, theDataCallback, theErrorCallback);
        HandleServerRequest(newRequest);
    }

    /// <summary>
    /// Emoji are removed from the search text before it is sent.
    /// </summary>
    public void SearchClan(string searchInput, GameObject handler, string theDataCallback, string theErrorCallback)
    {
        ISFSObject dataOut = GetExtensionRequestSendObject((int)Command.SEARCH_CLAN, userId);
        dataOut.PutUtfString("searchInput", Utils.RemoveEmoji(searchInput));
        ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, CLAN_SERVICE, dataOut, handler, theDataCallback, theErrorCallback);
        HandleServerRequest(newRequest);
    }

    /// <summary>
    /// The message is optional and is wrapped only when it is given.
    /// </summary>
    public void JoinClan(string clanId, string message, GameObject handler, string theDataCallback, string theErrorCallback)
    {
        ISFSObject dataOut = GetExtensionRequestSendObject((int)Command.JOIN_CLAN, userId);
        dataOut.PutUtfString("clanId", clanId);
        dataOut.PutInt("cL", HUDUser.Instance.currentLeague);
        if (message != null)
        {
            dataOut.PutUtfString("message", ClanMessage.PreCreate(message, true));
        }
        ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, CLAN_SERVICE, dataOut, handler, theDataCallback, theErrorCallback);
        HandleServerRequest(newRequest);
    }

    public void ChangeClanRole(string clanId, string memberId, int newRole, int league, GameObject handler, string theDataCallback, string theErrorCallback)
    {
        ISFSObject dataOut = GetExtensionRequestSendObject((int)Command.CHANGE_CLAN_ROLE, userId);
        dataOut.PutUtfString("clanId", clanId);
        dataOut.PutInt("newRole", newRole);
        dataOut.PutInt("cL", league);
        dataOut.PutUtfString("memberId", memberId);
        ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, CLAN_SERVICE, dataOut, handler, theDataCallback, theErrorCallback);
        HandleServerRequest(newRequest);
    }

    /// <summary>
    /// The message is wrapped with the second PreCreate argument false, unlike the join and chat
    /// messages.
    /// </summary>
    public void KickOutClanMember(string clanId, string memberId, string message, int league, GameObject handler, string theDataCallback, string theErrorCallback)
    {
        ISFSObject dataOut = GetExtensionRequestSendObject((int)Command.KICK_OUT_CLAN_MEMBER, userId);
        dataOut.PutUtfString("clanId", clanId);
        dataOut.PutUtfString("memberId", memberId);
        dataOut.PutUtfString("message", ClanMessage.PreCreate(message, false));
        dataOut.PutInt("cL", league);
        ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, CLAN_SERVICE, dataOut, handler, theDataCallback, theErrorCallback);
        HandleServerRequest(newRequest);
    }

    public void AcceptJoinClanRequest(string clanId, string memberId, int league, GameObject handler, string theDataCallback, string theErrorCallback)
    {
        ISFSObject dataOut = GetExtensionRequestSendObject((int)Command.ACCEPT_JOIN_CLAN_REQUEST, userId);
        dataOut.PutUtfString("clanId", clanId);
        dataOut.PutUtfString("memberId", memberId);
        dataOut.PutInt("cL", league);
        ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, CLAN_SERVICE, dataOut, handler, theDataCallback, theErrorCallback);
        HandleServerRequest(newRequest);
    }

    public void RejectJoinClanRequest(string clanId, string memberId, int league, GameObject handler, string theDataCallback, string theErrorCallback)
    {
        ISFSObject dataOut = GetExtensionRequestSendObject((int)Command.REJECT_JOIN_CLAN_REQUEST, userId);
        dataOut.PutUtfString("clanId", clanId);
        dataOut.PutUtfString("memberId", memberId);
        dataOut.PutInt("cL", league);
        ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, CLAN_SERVICE, dataOut, handler, theDataCallback, theErrorCallback);
        HandleServerRequest(newRequest);
    }

    public void LoadClanMessages(string clanId, GameObject handler, string theDataCallback, string theErrorCallback)
    {
        ISFSObject dataOut = GetExtensionRequestSendObject((int)Command.LOAD_CLAN_MESSAGES, userId);
        dataOut.PutUtfString("clanId", clanId);
        ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, CLAN_SERVICE, dataOut, handler, theDataCallback, theErrorCallback);
        HandleServerRequest(newRequest);
    }

    public void ListClans(string clanId, GameObject handler, string theDataCallback, string theErrorCallback)
    {
        ISFSObject dataOut = GetExtensionRequestSendObject((int)Command.LIST_CLANS, userId);
        dataOut.PutUtfString("clanId", clanId);
        ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, CLAN_SERVICE, dataOut, handler, theDataCallback, theErrorCallback);
        HandleServerRequest(newRequest);
    }

    public void ListLeague(int currentLeague, GameObject handler, string theDataCallback, string theErrorCallback)
    {
        ISFSObject dataOut = GetExtensionRequestSendObject((int)Command.LIST_LEAGUE, userId);
        ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, dataOut, handler, theDataCallback, theErrorCallback);
        HandleServerRequest(newRequest);
    }

    public void ListPublicClans(GameObject handler, string theDataCallback, string theErrorCallback)
    {
        ISFSObject dataOut = GetExtensionRequestSendObject((int)Command.LIST_PUBLIC_CLANS, userId);
        ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, CLAN_SERVICE, dataOut, handler, theDataCallback, theErrorCallback);
        HandleServerRequest(newRequest);
    }

    /// <summary>
    /// Sends the castle capacity and occupied space, and the league only when the HUD exists.
    /// </summary>
    public void RequestClanTroops(string message, int gem, GameObject handler, string theDataCallback, string theErrorCallback)
    {
        ISFSObject dataOut = GetExtensionRequestSendObject((int)Command.REQUEST_CLAN_TROOPS, userId);
        dataOut.PutUtfString("message", ClanMessage.PreCreate(message, true));
        dataOut.PutInt("clanCapacity", ClanCastle.clanCapacity);
        dataOut.PutInt("clanSpace", ClanCastle.occupiedCapacity);
        if (HUDUser.Instance != null)
        {
            dataOut.PutInt("cL", HUDUser.Instance.currentLeague);
        }
        dataOut.PutInt("gem", gem);
        dataOut.PutUtfString("clanId", AccountManager.clanId);
        ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, CLAN_SERVICE, dataOut, handler, theDataCallback, theErrorCallback);
        HandleServerRequest(newRequest);
    }

    public void PayRequestClanTroopsNow(int gem, GameObject handler, string theDataCallback, string theErrorCallback)
    {
        ISFSObject dataOut = GetExtensionRequestSendObject((int)Command.PAY_REQUEST_CLAN_TROOPS_NOW, userId);
        dataOut.PutInt("gem", gem);
        dataOut.PutUtfString("clanId", AccountManager.clanId);
        ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, CLAN_SERVICE, dataOut, handler, theDataCallback, theErrorCallback);
        HandleServerRequest(newRequest);
    }

    /// <summary>
    /// The unit's space is computed locally from unitType and sent with the donation.
    /// </summary>
    public void DonateClanTroops(string memberId, int unitType, int unitLevel, GameObject handler, string theDataCallback, string theErrorCallback)
    {
        ISFSObject dataOut = GetExtensionRequestSendObject((int)Command.DONATE_CLAN_TROOPS, userId);
        dataOut.PutUtfString("memberId", memberId);
        dataOut.PutInt("unitType", unitType);
        dataOut.PutInt("unitLevel", unitLevel);
        dataOut.PutInt("unitSpace", SoldierReference.GetUnitHouseSpace(unitType));
        dataOut.PutUtfString("clanId", AccountManager.clanId);
        ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, CLAN_SERVICE, dataOut, handler, theDataCallback, theErrorCallback);
        HandleServerRequest(newRequest);
    }

    /// <summary>
    /// Dispatches successful clan-service replies by commandId. Some cases call SendMessage with no
    /// argument, others pass the object or a value; a non-zero errorCode goes to HandleServerError.
    /// </summary>
    private void HandleClanServiceResponse(ISFSObject objIn)
    {
        int errorCode = objIn.GetInt("errorCode");
        if (errorCode == 0)
        {
            int commandId = objIn.GetInt("commandId");
            switch (commandId)
            {
                case (int)Command.CREATE_CLAN:
                {
                    string newClanId = objIn.GetUtfString("clanId");
                    string newClanName = objIn.GetUtfString("clanName");
                    JSONObject clanInfo = new JSONObject();
                    clanInfo.Add("clanId", newClanId);
                    clanInfo.Add("clanName", newClanName);
                    callbackHandler.SendMessage(dataCallback, clanInfo, SendMessageOptions.RequireReceiver);
                    break;
                }
                case (int)Command.LIST_CLANS:
                {
                    callbackHandler.SendMessage(dataCallback, objIn, SendMessageOptions.RequireReceiver);
                    break;
                }
                case (int)Command.LIST_PUBLIC_CLANS:
                case (int)Command.SEARCH_CLAN:
                {
                    JSONArray clans = JSONArray.Parse(Utils.FromByteArray(objIn.GetByteArray("clans")));
                    callbackHandler.SendMessage(dataCallback, clans, SendMessageOptions.RequireReceiver);
                    break;
                }
                case (int)Command.REQUEST_CLAN_TROOPS:
                case (int)Command.LEAVE_CLAN:
                case (int)Command.CLAN_MESSAGE:
                {
                    callbackHandler.SendMessage(dataCallback, SendMessageOptions.RequireReceiver);
                    break;
                }
                case (int)Command.PAY_REQUEST_CLAN_TROOPS_NOW:
                {
                    callbackHandler.SendMessage(dataCallback, objIn.GetInt("gem"), SendMessageOptions.RequireReceiver);
                    break;
                }
                case (int)Command.LOAD_CLAN:
                {
                    JSONObject clan = JSONObject.Parse(Utils.FromByteArray(objIn.GetByteArray("clan")));
                    callbackHandler.SendMessage(dataCallback, clan, SendMessageOptions.RequireReceiver);
                    break;
                }
                case (int)Command.EDIT_CLAN:
                {
                    // A successful edit updates the cached join policy before the callback runs.
                    AccountManager.clanType = objIn.GetInt("joinPolicy");
                    callbackHandler.SendMessage(dataCallback, SendMessageOptions.RequireReceiver);
                    break;
                }
                case (int)Command.INVITE_JOIN_CLAN:
                {
                    callbackHandler.SendMessage(dataCallback, null, SendMessageOptions.RequireReceiver);
                    break;
                }
                case (int)Command.DONATE_CLAN_TROOPS:
                case (int)Command.JOIN_CLAN:
                case (int)Command.LOGIN_CLAN:
                case (int)Command.CHANGE_CLAN_ROLE:
                case (int)Command.KICK_OUT_CLAN_MEMBER:
                case (int)Command.ACCEPT_JOIN_CLAN_REQUEST:
                case (int)Command.REJECT_JOIN_CLAN_REQUEST:
                case (int)Command.ACCEPT_CLAN_INVITE:
                case (int)Command.REJECT_CLAN_INVITE:
                case (int)Command.LOAD_CLAN_MESSAGES:
                {
                    callbackHandler.SendMessage(dataCallback, objIn, SendMessageOptions.RequireReceiver);
                    break;
                }
            }
        }
        else
        {
            HandleServerError(objIn, errorCode);
        }
    }

    /// <summary>
    /// Handles event-service pushes without any screen check. Event 4 shows a donated troop, event
    /// 1 resets the clan, and event 5 is an update warning.
    /// </summary>
    private void HandleEventServiceReponse(ISFSObject objIn)
    {
        int eventId = objIn.GetInt("eventId");
        switch (eventId)
        {
            case 4:
                JSONObject donateMsg = JSONObject.Parse(objIn.GetUtfString("donateTroopMessage"));
                Director.Instance.CurrentScreen.GetDonateUnit((int)donateMsg.GetNumber("unitType"), (int)donateMsg.GetNumber("unitLevel"));
                string unitNameStr = Localization.instance.Get("Soldier_" + ((SoldierReference.UnitType)(int)donateMsg.GetNumber("unitType")).ToString().ToUpper() + "_NAME");
                // The fly text reads its values from UIVariables, so they are set first.
                UIVariables.AddVar("unit", Localization.instance.Get("TextLevel") + " " + (int)donateMsg.GetNumber("unitLevel") + " " + unitNameStr);
                UIVariables.AddVar("name", Utils.ChatUnescape(donateMsg.GetString("username")));
                HUDRoot.Instance.AddFlyText(Vector3.zero, StringProcessor.GetProcessString("FlyText_GetTroop", true), Color.white, 0f, 3f);
                break;
            // Unlike OnPrivateMessage, event 1 here resets the clan without checking the member
            // id.
            case 1:
                AccountManager.ResetClan();
                if (UIPopupDonateTroops.Instance != null)
                {
                    UIPopupDonateTroops.Instance.CloseNoAnimation(true, true);
                }
                break;
            case 5:
                // Once set, the warning flag goes out with every later request until ResetAll.
                hasReceivedUpdateWarning = true;
                updateType = objIn.GetInt("updateType");
                // On iPhone the iOS URL is used; on every other platform the Android URL.
                string updateUrl = Application.platform == RuntimePlatform.IPhonePlayer ? objIn.GetUtfString("iosUpdateUrl") : objIn.GetUtfString("androidUpdateUrl");
                ServerConfig.Instance.SetAppStoreUrl(updateUrl);
                HandleUpdateApp();
                break;
        }
    }

    /// <summary>
    /// A forced update disconnects on every platform, and on Android shows the alert and marks the
    /// connector as waiting. An optional update only shows an alert with a cancel button on
    /// Android.
    /// </summary>
    private void HandleUpdateApp()
    {
        if (updateType == FORCE_UPDATE_APP)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                CustomAlertManager.alertButtonClickedEvent += UpdateGameVersion;
                MyAndroidPlugins.ShowAlert(Localization.instance.Get("HandleUpdateApp_Title"), Localization.instance.Get("HandleUpdateApp_Info"), Localization.instance.Get("Settings_BtnOk"));
                WaitForRestart();
            }
            Disconnect();
        }
        else if (updateType == UPGRATE_APP_ONLY && Application.platform == RuntimePlatform.Android)
        {
            CustomAlertManager.alertButtonClickedEvent += UpdateGameVersion;
            MyAndroidPlugins.ShowAlert(Localization.instance.Get("HandleUpdateApp_Title"), Localization.instance.Get("HandleUpdateApp_Info"), Localization.instance.Get("Settings_BtnOk"), Localization.instance.Get("Settings_BtnCancel"));
        }
    }

    /// <summary>
    /// objIn is null for push and login errors. The branches for 103/21, 44/45, 98 and 115/116 read
    /// or pass objIn, so they expect a reply object. Purchase errors clear the purchase block and
    /// remove the stored transaction first.
    /// </summary>
    private void HandleServerError(ISFSObject objIn, int errorCode)
    {
        Debug.Log("<color=red>errorCode:" + errorCode + "</color>");
        int commandId = -1;
        if (objIn != null)
        {
            commandId = objIn.GetInt("commandId");
            if (commandId == (int)Command.PURCHASE)
            {
                isWaitingPurchaseCallback = false;
                if (objIn.ContainsKey("transaction"))
                {
                    JSONObject failedTransaction = new JSONObject();
                    // Rebuilds the same four-field JSON as Purchase, so PurchaseManager can match
                    // and remove it.
                    failedTransaction.Add("originalJson", JSONObject.Parse(objIn.GetUtfString("transaction")));
                    failedTransaction.Add("signature", objIn.GetUtfString("signature"));
                    failedTransaction.Add("price", (double)objIn.GetFloat("price"));
                    failedTransaction.Add("currencyCode", objIn.GetUtfString("currencyCode"));
                    Debug.Log("========HandleServerError====Remove=======" + failedTransaction.ToString() + " error code " + errorCode);
                    PurchaseManager.Remove(failedTransaction.ToString());
                }
                PurchaseManager.Check();
            }
        }

        string errorText = null;
        switch (errorCode)
        {
            case 100:
            case 22:
            case 2:
            case 3:
                errorText = ServerError.ToString(errorCode);
                break;
            // Code 99 starts the out-of-sync flow once. It is logged only when a server time is
            // known, because GetCurrentServerTime needs one.
            case 99:
                if (!IsWaitingForRestart())
                {
                    if (serverTime.HasValue)
                    {
                        Singleton<LogManager>.Instance.WriteLog(3, GetCurrentServerTime(), "Out Of Sync - line 2366");
                    }
                    HandleOutOfSync();
                    WaitForRestart();
                }
                break;
            case 103:
            case 21:
                // remainingTime is in milliseconds and stored negated in seconds; for example,
                // 30000 gives -30.
                AccountManager.remainingTimeToComeback = -(float)objIn.GetLong("remainingTime") / 1000f;
                AccountManager.remainingTimeToComebackCheckPoint = Time.realtimeSinceStartup;
                callbackHandler.SendMessage(errorCallback, errorCode, SendMessageOptions.RequireReceiver);
                break;
            case 44:
            case 45:
                callbackHandler.SendMessage(errorCallback, objIn, SendMessageOptions.RequireReceiver);
                break;
            case 47:
            case 48:
                if (commandId == (int)Command.ACCEPT_CLAN_INVITE)
                {
                    callbackHandler.SendMessage(errorCallback, errorCode, SendMessageOptions.RequireReceiver);
                }
                else
                {
                    callbackHandler.SendMessage(errorCallback, errorCode, SendMessageOptions.RequireReceiver);
                }
                break;
            case 98:
                callbackHandler.SendMessage(errorCallback, objIn, SendMessageOptions.RequireReceiver);
                break;
            case 106:
            case 19:
                errorText = ServerError.ToString(errorCode);
                if (UIInbox.Instance != null)
                {
                    UIInbox.Instance.ccUIMail.isProcessInviteRequest = false;
                }
                break;
            // Stops the session at most once per restart cycle and shows a take-a-break alert on
            // Android.
            case 107:
                if (Self == null || Self.IsWaitingForRestart() || Self.IsRestarting())
                {
                    return;
                }
                Self.WaitForRestart();
                Self.Disconnect();
                if (Application.platform == RuntimePlatform.Android)
                {
                    CustomAlertManager.alertButtonClickedEvent += Director.Instance.ScheduleRestartGame;
                    MyAndroidPlugins.ShowAlert(Localization.instance.Get("TextTakeBreak"), Localization.instance.Get("TextOnlineTooLong"), Localization.instance.Get("BtnReload"));
                }
                break;
            case 115:
            case 116:
                callbackHandler.SendMessage(errorCallback, objIn, SendMessageOptions.RequireReceiver);
                break;
            default:
                // PURCHASE errors receive the whole object, matching PurchaseError's parameter;
                // other commands receive the code.
                callbackHandler.SendMessage(errorCallback, commandId == (int)Command.PURCHASE ? (object)objIn : errorCode, SendMessageOptions.RequireReceiver);
                break;
        }

        // Text errors are shown only on the game screen with a HUD.
        if (errorText != null && HUDRoot.Instance != null && Director.Instance.IsGameScreen())
        {
            HUDRoot.Instance.AddFlyText(Vector3.zero, errorText, Color.red, 0f, 2f);
        }
    }

    /// <summary>
    /// On return to the foreground with no live connection, any native alert is hidden and the
    /// restart starts without asking.
    /// </summary>
    public void HandleApplicationWillEnterForeground(string param)
    {
        if (sfs == null || !sfs.IsConnected)
        {
            MyAndroidPlugins.HideAlert();
            RestartGame(Localization.instance.Get("TextYes"));
        }
    }

    /// <summary>
    /// Overrides the id that every later request payload sends.
    /// </summary>
    public void SetUserId(string aUserId)
    {
        userId = aUserId;
    }

    /// <summary>
    /// Server time plus realtime elapsed since it was received. For example, a value received at
    /// realtime 100.0 and read at 103.25 is 3.25 seconds later. serverTime must be set.
    /// </summary>
    public static DateTime GetCurrentServerTime()
    {
        DateTime currentTime = serverTime.Value;
        currentTime = currentTime.AddMilliseconds(GetPassedTime());
        return currentTime;
    }

    /// <summary>
    /// Elapsed seconds since the server time arrived, as whole milliseconds with the fraction
    /// dropped.
    /// </summary>
    private static int GetPassedTime()
    {
        passedTime = (Time.realtimeSinceStartup - lastGetServerTime) * 1000f;
        return (int)passedTime;
    }

    /// <summary>
    /// Makes the next failure handler restart at once instead of showing an alert.
    /// </summary>
    public static void ForceRestartImmediately()
    {
        Self.shouldRestartImmediately = true;
    }

    public bool IsRestarting()
    {
        return isRestarting;
    }

    public bool IsWaitingForRestart()
    {
        return isWaitingForRestart;
    }

    public void WaitForRestart()
    {
        isWaitingForRestart = true;
    }

    private void ScheduleRestart()
    {
        RestartGame(Localization.instance.Get("TextYes"));
    }

    /// <summary>
    /// True when not restarting, or when an immediate restart was requested.
    /// </summary>
    public bool CanRestartNow()
    {
        return !isRestarting || shouldRestartImmediately;
    }

    /// <summary>
    /// Also serves as the alert button handler. It unsubscribes itself first, then restarts only
    /// for a known confirm label, either the built-in English text or a localised one.
    /// </summary>
    public void RestartGame(string confirm)
    {
        CustomAlertManager.alertButtonClickedEvent -= RestartGame;
        if (confirm == "Yes" || confirm == "Try Again" || confirm == "OK"
            || confirm == Localization.instance.Get("TextYes")
            || confirm == Localization.instance.Get("TextReload")
            || confirm == Localization.instance.Get("BtnReload")
            || confirm == Localization.instance.Get("SFSConnector_BtnTryAgain"))
        {
            // Combined with !isRestarting, this depends only on isRestarting, so a restart already
            // running is never started twice.
            if (CanRestartNow() && !isRestarting)
            {
                isWaitingForRestart = false;
                isRestarting = true;
                shouldRestartImmediately = false;
                StartCoroutine(DoRestart());
            }
        }
    }

    /// <summary>
    /// Yields one frame, then destroys the Director before ResetAll, clears the static state of the
    /// game systems, disconnects and loads the Splash scene asynchronously.
    /// </summary>
    private System.Collections.IEnumerator DoRestart()
    {
        yield return null;
        isWaitingPurchaseCallback = false;
        lastTransactionId = null;
        Director.Instance.Destroy();
        ResetAll();
        UIPopupEditVillage.Reset();
        Disconnect();
        MyPoolManager.alreadyInit = false;
        UnitTrainingManager.ResetAllStaticVars();
        ClanCastle.ClearData();
        Global.Reset();
        Clan.Reset();
        UIInbox.ResetStatic();
        UIClanChat.globalMessages.Clear();
        UIClanChat.globalMessageQueue.Clear();
        UIAchievements.Reset();
        AccountManager.Reset();
        ChapterManager.Reset();
        ResetStatic();
        UIPopupLinkDevice_NEW.Reset();
        AudioManager.Instance.StopAll(false);
        Application.LoadLevelAsync("Splash");
    }

    /// <summary>
    /// Clears the lists that GenerateSaveData and GenerateChangesData send, so a restarted session
    /// does not resend old removals, sales or gem spending.
    /// </summary>
    public static void ResetStatic()
    {
        ClanCastle.ResetStaticVars();
        Obstacle.listRemovedObstacle.Clear();
        UIPopupSell.listSoldItems.Clear();
        UIAchievements.finishedAchievements.Clear();
        GemTracking.Clear();
    }

    /// <summary>
    /// The reply gives the exist flag to the callback as a bool.
    /// </summary>
    public void CheckUniqueUsername(string username, GameObject handler, string theDataCallback, string theErrorCallback)
    {
        ISFSObject dataOut = GetExtensionRequestSendObject((int)Command.CHECK_UNIQUE_USERNAME, userId);
        dataOut.PutUtfString("username", username);
        ServerRequest newRequest = new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, dataOut, handler, theDataCallback, theErrorCallback);
        HandleServerRequest(newRequest);
    }
}
