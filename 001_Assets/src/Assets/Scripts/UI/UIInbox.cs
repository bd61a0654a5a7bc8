/*
 * Shows a popup with three tabs: a defense battle log, an attack battle log and mail. It also
 * starts revenge attacks and battle replays from log rows. Init wires every button by target
 * object and method name, and Open then selects a starting tab. Battle logs are fetched once
 * through SFSConnector and cached in static lists, and ResetStatic clears that cache. Revenge runs
 * through these steps in order: load opponent data, disable the shield, save, then move to the
 * fight screen. Replay loads replay bytes and then switches screens, and the isSendingRequest flag
 * blocks overlapping requests until a callback or error handler clears it.
 */
using Boomlagoon.JSON;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Exceptions;
using Sfs2X.Requests;
using Sfs2X.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIInbox : Popup {
	public enum TabType{
		INBOX_DEFENSE_LOG,
		INBOX_ATTACK_LOG,
		INBOX_INBOX,
		NULL,
	}
	public enum NoticeType{
		DEFENSE,
		INBOX,
		CLAN,
		NEWS,
	}
	
	/// <summary>
	/// Holds Network.time when a replay is requested and again when its callback arrives; nothing
	/// else in this class reads it.
	/// </summary>
	private double t;

	public static UIInbox Instance{get; private set;}

	/// <summary>
	/// Starts as NULL, so the first ChangeTab after Init never matches it and always loads a tab.
	/// </summary>
	public TabType currentTab = TabType.NULL;
	public string currentUserId = string.Empty;
	public string currentClanId = string.Empty;
	/// <summary>
	/// Row index from the last tip box click; compared with lastClickedIndex so a second click on
	/// the same row hides the tip box.
	/// </summary>
	public int currentIndex = -1;
	public int lastClickedIndex = -1;
	/// <summary>
	/// Match index of the row whose revenge button was pressed; MoveToFightScreen copies it to
	/// FightScreen.revengeMatchIndex.
	/// </summary>
	public int currentMatchIndex = -1;
	public GameObject inboxPopup;
	public static JSONObject battleLog;
	/// <summary>
	/// Static caches keep logs across popup instances, which are destroyed on close. They are
	/// newest-first only if the server sends oldest-first, because the load callbacks reverse the
	/// server order.
	/// </summary>
	public static List<JSONObject> attackJSONArray = new List<JSONObject>();
	public static List<JSONObject> defenseJSONArray = new List<JSONObject>();
	
	public UIMailInbox ccUIMail;
	/// <summary>
	/// Once true, ChangeTab rebuilds from the cached list instead of asking the server; the error
	/// handlers set it back to false so the next visit retries.
	/// </summary>
	public static bool loadedAttackLog = false;
	public static bool loadedDefenseLog = false;

	private int maxUnits = 11;
	private UIButtonMessage btn;
	private UIDraggableCamera draggableCamera;
	private DraggableCameraExtend draggableCameraExtend;
	
	private UIGrid attackTable;
	
	private Transform battleItem;
	
	private UIButtonMessage tabDefenseLog;
	private UIButtonMessage tabInbox;
	
	private string opponentId;
	
	private GameObject battleLogContent;

	public UIButtonMessage btnInvite;
	
	private JSONObject datas;
	
	
	private float textLength;
	public Transform tipBox,cameraTipBox;
	public UILabel usernameTipBox;
	public UIAnchor backgroundAnchor;
	public UIStretch backgroundStretch;
	
	private GameObject noNewMessageObject;
	private UIButtonMessage btnShowTipbox;
	
	private JSONObject currentMatchInfo;
	private JSONObject currentRevengeInfo;
	
	public int defenseLogCount = 0;
	
	private BattleItemScript battleItemScript;
	private UILocalize noNewMessageTitle;
	private UILocalize noNewMessageContent;
	/// <summary>
	/// Set while a revenge or replay request is pending. It blocks CloseAll, EventRevenge,
	/// LoadUserForRevenge and ReplayBattle, and DoRevenge, ReplayBattleCallback or an error handler
	/// clears it.
	/// </summary>
	public bool isSendingRequest;
	/// <summary>
	/// Blocks ChangeTab while a tab's data is loading, so a second request can't start before the
	/// first callback runs.
	/// </summary>
	private bool isLoadingData;
	
	public UIButtonMessage[] tabs;

	/// <summary>
	/// Zero means no revenge request was ever sent; CanSendRevengeRequest treats that as always
	/// allowed.
	/// </summary>
	private float lastSendRevengeTime = 0f;
	
	/// <summary>
	/// Must run before Open. It finds child objects by fixed hierarchy paths, so renaming a child
	/// in the prefab makes the matching Find return null here. The btn field is reused for several
	/// buttons and ends up holding the Background button.
	/// </summary>
	public override void Init() {
		Instance = this;
		inboxPopup = this.gameObject;
		thisTransform = this.transform;
		this.transform.localPosition = new Vector3(0, -30, 0);

		// Each scrolling sub-camera renders through a UIViewport that takes its bounds from the
		// game screen camera.
		thisTransform.Find("InboxContent/Camera").GetComponent<UIViewport>().sourceCamera = UIManager.Instance.gameScreenCamera;
		draggableCamera = thisTransform.Find("BattleLogContent/Camera").GetComponent<UIDraggableCamera>();
		draggableCamera.gameObject.GetComponent<UIViewport>().sourceCamera = UIManager.Instance.gameScreenCamera;
		draggableCameraExtend = thisTransform.Find("BattleLogContent").GetComponent<DraggableCameraExtend>();		
		
		cameraTipBox = thisTransform.Find("TipBoxPanel/CameraTipBox");
		cameraTipBox.GetComponent<UIViewport>().sourceCamera = UIManager.Instance.gameScreenCamera;
		
		battleLogContent = thisTransform.Find("BattleLogContent").gameObject;
		
		
		noNewMessageObject = thisTransform.Find("BattleLogContent/NoNewMessage").gameObject;
		
		// The draggable camera sends OnDragReleased by name to this object, which lets a drag hide
		// the tip box.
		draggableCamera.eventHandler = this.gameObject;
		draggableCamera.eventName = "OnDragReleased";
		
		noNewMessageObject.SetActive(false);
		
		btn = thisTransform.Find("BtnClose").GetComponent<UIButtonMessage>();
        btn.target = this.gameObject;
        btn.functionName = "CloseAll";
		
		attackTable = thisTransform.Find("BattleLogContent/DragContent").gameObject.GetComponent<UIGrid>();
		
		ccUIMail = thisTransform.Find("InboxContent").gameObject.GetComponent<UIMailInbox>();
		ccUIMail.Init();
		NGUITools.SetActive(ccUIMail.gameObject, false);	
		
		btn = thisTransform.Find("Tabs/1").gameObject.GetComponent<UIButtonMessage>();
        btn.target = this.gameObject;
        // The first input parameter carries the TabType, which ChangeTab casts back to pick the
        // branch.
        btn.inputParams = new object[] { TabType.INBOX_ATTACK_LOG };
        btn.functionName = "ChangeTab";
		
		tabInbox = thisTransform.Find("Tabs/2").gameObject.GetComponent<UIButtonMessage>();
        tabInbox.target = this.gameObject;
        tabInbox.inputParams = new object[] { TabType.INBOX_INBOX };
        tabInbox.functionName = "ChangeTab";

		tabDefenseLog = thisTransform.Find("Tabs/0").gameObject.GetComponent<UIButtonMessage>();
        tabDefenseLog.target = this.gameObject;
        tabDefenseLog.inputParams = new object[] { TabType.INBOX_DEFENSE_LOG };
        tabDefenseLog.functionName = "ChangeTab";
		
		tipBox = thisTransform.Find("TipBoxPanel/Tipbox");
		usernameTipBox = tipBox.Find("UsernameLabel").GetComponent<UILabel>();
		
		btn = tipBox.Find("Table/00_BtnViewProfile").GetComponent<UIButtonMessage>();
        btn.target = this.gameObject;
        btn.functionName = "EventViewProfile";

		btn = tipBox.Find("Table/01_BtnVisit").GetComponent<UIButtonMessage>();
        btn.target = this.gameObject;
        btn.functionName = "EventVisit";
		
		btn = tipBox.Find("Table/02_BtnViewClan").GetComponent<UIButtonMessage>();
        btn.target = this.gameObject;
        btn.functionName = "EventViewClan";		

		
		btnInvite = tipBox.Find("Table/03_BtnInvite").GetComponent<UIButtonMessage>();
		btnInvite.target = this.gameObject;
		btnInvite.functionName = "EventInvite";
		
		backgroundAnchor = tipBox.Find("Background").GetComponent<UIAnchor>();
		backgroundStretch = tipBox.Find("Background").GetComponent<UIStretch>();
		
		// The tip box background padding is doubled on UHD screens, in step with the larger art.
		if(Global.isUHD)
			backgroundStretch.borderPadding = new Vector2(-46,-110);
		else
			backgroundStretch.borderPadding = new Vector2(-23,-55);
		
		// Clicking the popup background hides the tip box.
		btn = thisTransform.Find("Background").GetComponent<UIButtonMessage>();
		btn.target = this.gameObject;
		btn.functionName = "HideTopbox";	
		
		noNewMessageTitle = thisTransform.Find("BattleLogContent/NoNewMessage/Title").gameObject.GetComponent<UILocalize>();
		noNewMessageContent = thisTransform.Find("BattleLogContent/NoNewMessage/Content").gameObject.GetComponent<UILocalize>();

		currentTab = TabType.NULL;
	}
	
	public int defenseCount() {
		if(defenseJSONArray == null) {
			return 0;
		} else {
			return defenseJSONArray.Count;
		}
	}
	
	public void HideTopbox() {
		NGUITools.SetActive(tipBox.gameObject,false);
	}
	
	#region Operate

	public void CloseAll()
	{
		// Closing is ignored while a revenge or replay request is pending, so its callback still
		// finds this object alive.
		if(!isSendingRequest)
		{
			HideLoading();
			UIPopup.Instance.CloseAll();
		}
	}
	
	/// <summary>
	/// Destroys the popup and clears UIPopup's reference to it, so the next open has to create and
	/// Init a new instance.
	/// </summary>
	public override void HandleClosePopupCallback() {
		UIPopup.Instance.EnableDimFunction();
		base.HandleClosePopupCallback();

		GameObject.Destroy(gameObject);
		UIPopup.Instance.uiInbox = null;
	}
	
	public override void Open() {
        base.Open();
		
		// Clears any revenge match index left from an earlier revenge.
		FightScreen.revengeMatchIndex = -1;
		
		NGUITools.SetActive(tipBox.gameObject , false);
		
		NGUITools.SetActive(ccUIMail.gameObject, false);
		battleLogContent.SetActive(false);

		// Opens on the mail tab when the manager rates mail as the high-priority notice, and on
		// the defense log otherwise.
		if (UIManager.Instance.GetHighPriorityMailTab() == NoticeType.INBOX) {
			ChangeTab(tabInbox);
		} else {
			ChangeTab(tabDefenseLog);
		}
	}
	
    private void LoadInboxError(int error) {
		HideLoading();

        HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error), Color.red, 0, 2f, false, 1f, 0f, 0.5f, 0f);
	}
	
	public void ShowLoading() {
		isLoadingData = true;
		UIManager.Instance.ShowLoadingIndicator();
	}
	
	public void HideLoading() {
		isLoadingData = false;
		UIManager.Instance.HideLoadingIndicator();
	}
	
	/// <summary>
	/// Mail is never cached: every visit to the mail tab clears the table and refills it from the
	/// server reply.
	/// </summary>
	public void LoadInboxCallback(JSONObject inboxData) {
		ccUIMail.ClearTable();
		ccUIMail.ReceiveData(inboxData.GetObject("inboxMessages"));
		ccUIMail.PopulateData();
		ccUIMail.Open();	
		
		UIManager.Instance.MarkNotices(NoticeType.INBOX);
		
		HideLoading();
	}

	public void LoadAttackLogCallback(JSONObject inboxData) {
		loadedAttackLog = true;
		JSONArray JSONAttack = inboxData.GetArray("attack");
		// Walks the server array from the end, so the list gets the entries in reverse order: a
		// reply of A, B, C is added as C, B, A. Entries are appended to whatever the list already
		// holds.
		for (int i = JSONAttack.Length - 1; i >= 0; i--) {
			attackJSONArray.Add(JSONAttack[i].Obj);
		}
		PopulateAttackLog();
		HideLoading();
	}

	public void LoadDefenseLogCallback(JSONObject inboxData) {
		loadedDefenseLog = true;
		JSONArray JSONDefense = inboxData.GetArray("defense");
		for (int i = JSONDefense.Length - 1; i >= 0; i--) {
			defenseJSONArray.Add(JSONDefense[i].Obj);
		}
		PopulateDefenseLog();
		HideLoading();
	}
	
	public static void ResetStatic() {
		loadedAttackLog = false;
		loadedDefenseLog = false;
		attackJSONArray.Clear();
		defenseJSONArray.Clear();
	}

	/// <summary>
	/// Shared by both log tabs: the same grid and empty-state panel show either list, and only the
	/// localization keys differ.
	/// </summary>
	private void PopulateAttackLog() {
		if (attackJSONArray.Count > 0) {
			attackTable.gameObject.SetActive(true);
			noNewMessageObject.SetActive(false);
			draggableCamera.Reset();
			// The list is passed to draggableCameraExtend, which builds the rows from it and gets
			// this object to send row button events to.
			draggableCameraExtend.Init(attackJSONArray.Count, attackJSONArray, this.gameObject);
		} else {
			attackTable.gameObject.SetActive(false);
			noNewMessageTitle.SetText("PopupInbox_NoNewAttackLogTitle");
			noNewMessageContent.SetText("PopupInbox_NoNewAttackLogContent");
			noNewMessageObject.SetActive(true);
		}
	}
	
	/// <summary>
	/// The defense count and the defense notice mark are updated only when the list has entries; an
	/// empty log leaves both unchanged.
	/// </summary>
	private void PopulateDefenseLog() {
		if (defenseJSONArray.Count > 0) {
			defenseLogCount = defenseJSONArray.Count;
			attackTable.gameObject.SetActive(true);
			noNewMessageObject.SetActive(false);
			draggableCamera.Reset();
			draggableCameraExtend.Init(defenseJSONArray.Count, defenseJSONArray, this.gameObject);
			UIManager.Instance.MarkNotices(NoticeType.DEFENSE);
		} else {
			attackTable.gameObject.SetActive(false);
			noNewMessageTitle.SetText("PopupInbox_NoNewDefenseLogTitle");
			noNewMessageContent.SetText("PopupInbox_NoNewDefenseLogContent");
			noNewMessageObject.SetActive(true);
		}
	}
	
	private void LoadAttackLogError(int error) {
		loadedAttackLog = false;
		HideLoading();

      	HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error), Color.red, 0, 2f, false, 1f, 0f, 0.5f, 0f);
	}

	private void LoadDefenseLogError(int error) {
		loadedDefenseLog = false;
		HideLoading();

      	HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error), Color.red, 0, 2f, false, 1f, 0f, 0.5f, 0f);
	}
	#endregion
	
	#region Events

    /// <summary>
    /// The tip box is hidden even when the switch is refused because data is loading. Tab styling
    /// runs before the same-tab check, so clicking the current tab re-applies the active look and
    /// reloads nothing.
    /// </summary>
    private void ChangeTab(UIButtonMessage button) {
		NGUITools.SetActive(tipBox.gameObject,false);

		if (isLoadingData) {
			return;
		}

		foreach (var tab in tabs) {
			// Tabs are matched by GameObject name, so each entry in tabs needs a name that differs
			// from the others.
			if (tab.name != button.gameObject.name) {
				tab.gameObject.GetComponent<UISprite>().spriteName = "Global_Window_TabInactive";
				var label = tab.transform.Find("Label").GetComponent<UILabel>();
				label.color = new Color(38.0f / 255.0f, 71.0f / 255.0f, 96.0f / 255.0f);
			}
		}
		button.gameObject.GetComponent<UISprite>().spriteName = "Global_Window_TabActive";
		var buttonLabel = button.transform.Find("Label").GetComponent<UILabel>();
		buttonLabel.color = new Color(40.0f / 255.0f, 122.0f / 255.0f, 199.0f / 255.0f);
		

		// inputParams[0] is boxed as TabType, and both sides are compared as ints.
		if ((int)button.inputParams[0] == (int)currentTab)
		return;

		switch ((TabType)(int)button.inputParams[0]) {
		case TabType.INBOX_INBOX:
			currentTab = TabType.INBOX_INBOX;
        	ccUIMail.ClearTable();
			NGUITools.SetActive(ccUIMail.gameObject, true);
			NGUITools.SetActive(battleLogContent, false);
			
			ShowLoading();
			SFSConnector.Self.LoadInbox(this.gameObject, "LoadInboxCallback", "LoadInboxError");
			break;
		case TabType.INBOX_ATTACK_LOG:
			currentTab = TabType.INBOX_ATTACK_LOG;
			ccUIMail.gameObject.SetActive(false);
			battleLogContent.SetActive(true);

			// Clears old rows and the empty-state panel before the request, so nothing stale shows
			// while loading.
			if (!loadedAttackLog) {
				attackTable.ClearChildren();
				noNewMessageObject.SetActive(false);
				ShowLoading();
				SFSConnector.Self.LoadBattleLog(true, this.gameObject, "LoadAttackLogCallback", "LoadAttackLogError");
			} else {
				PopulateAttackLog();
			}
			break;
		case TabType.INBOX_DEFENSE_LOG:
			currentTab = TabType.INBOX_DEFENSE_LOG;
			ccUIMail.gameObject.SetActive(false);
			battleLogContent.SetActive(true);

			if (!loadedDefenseLog) {
				attackTable.ClearChildren();
				ShowLoading();
				SFSConnector.Self.LoadBattleLog(false, this.gameObject, "LoadDefenseLogCallback", "LoadDefenseLogError");
			} else {
				PopulateDefenseLog();
			}
			break;
		}
	}
	
	/// <summary>
	/// Button parameters are the opponent id at [0] and the match index at [1]. The attempt is
	/// refused while another request is pending or too soon after the last one, and it needs
	/// trained units.
	/// </summary>
	private void EventRevenge(UIButtonMessage button) {
		if (isSendingRequest || !CanSendRevengeRequest()) {
			return;
		}

		if (!UnitTrainingManager.HasUnit()) {
			HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("FlyText_NeedMoreTroop"), Color.red, 0, 2f, false, 1f, 0f, 0.5f, 0f);
			return;
		}
		
		currentMatchIndex = (int)button.inputParams[1];
		opponentId = button.inputParams[0].ToString();
		

		// With an active shield the player is not sent to battle here; the revenge popup opens
		// with the opponent id. Any revenge popup already open is first closed without animation,
		// so only one is shown.
		if (HUDUser.Instance.GetShieldActiveTime().HasValue){
			UIPopupRevenge popup = UIPopup.Instance.GetOpeningPopup(UIPopup.PopupType.REVENGE) as UIPopupRevenge;
			if(popup == null){
				//SET CONTENT
				UIPopup.Instance.SetContent( UIPopup.PopupType.REVENGE,null, new object[]{opponentId});
			}else{
				popup.CloseNoAnimation(false,true,false);
				UIPopup.Instance.SetContent( UIPopup.PopupType.REVENGE,null, new object[]{opponentId});
			}
		}else{
			//LoadRevengeOpponentData
			isSendingRequest = true;
			lastSendRevengeTime = Time.realtimeSinceStartup;
			SFSConnector.Self.LoadRevengeOpponentData(opponentId, this.gameObject, "EventRevengeCallBack",  "HandleRavengeErrorParse");
		}
	}

	/// <summary>
	/// Returns true if no request was sent yet or the interval has passed. If the interval were 3
	/// seconds, a send at 10.0 would block further sends until 13.0.
	/// </summary>
	private bool CanSendRevengeRequest() {
		return lastSendRevengeTime == 0 || Time.realtimeSinceStartup - lastSendRevengeTime >= GameConstants.SEND_REVENGE_REQUEST_INTERVAL;
	}

	/// <summary>
	/// Entry point for other code, such as the revenge popup, to start the opponent load. It has
	/// the same throttle as EventRevenge but skips the unit and shield checks.
	/// </summary>
	public void LoadUserForRevenge (string aOpponentId){
		if (isSendingRequest || !CanSendRevengeRequest()) {
			return;
		}

		isSendingRequest = true;
		lastSendRevengeTime = Time.realtimeSinceStartup;
		SFSConnector.Self.LoadRevengeOpponentData (aOpponentId, this.gameObject, "EventRevengeCallBack", "HandleRavengeErrorParse");
	}

	/// <summary>
	/// isSendingRequest stays true here; it is cleared only in DoRevenge or the error handler after
	/// the save.
	/// </summary>
	private void EventRevengeCallBack(JSONObject response) {
		currentRevengeInfo = response;
		DisableShieldAndSaveWhenRevenge();
	}
	
	/// <summary>
	/// The shield is disabled before the save, so the saved game data no longer has the shield; the
	/// save callback then starts the fight.
	/// </summary>
	public void DisableShieldAndSaveWhenRevenge() {
		UIShopShield.DisableShield();
		Manager.gameData.SaveWithCallback(this.gameObject, "DoRevenge", "HandleRavengeErrorParse");
	}

	public void DoRevenge() {
		LoadingTransition.Instance.FadeOut(false,false);
		StartCoroutine(MoveToFightScreen());
		isSendingRequest = false;
	}

	/// <summary>
	/// The half-second wait runs after the fade-out that DoRevenge starts. It reads the stored
	/// opponent data and hands every field to FightScreen before switching screens.
	/// </summary>
	private IEnumerator MoveToFightScreen() {
		yield return new WaitForSeconds(0.5f);
		
		FightScreen.revengeMatchIndex = currentMatchIndex;
		FightScreen.isRevenge = true;
		// hInfo is read by position: the values at indexes 2, 3 and 4 are passed in those three
		// argument slots.
		JSONArray hud = currentRevengeInfo.GetObject("HUD").GetArray("hInfo");
		FightScreen.SetOpponent(currentRevengeInfo.GetObject("Objects"), 
		                        currentRevengeInfo.GetString("opponentId"), 
		                        currentRevengeInfo.GetString("opponentName"), 
		                        currentRevengeInfo.GetInt("opponentLevel"),
		                        currentRevengeInfo.GetString("opponentClanId"), 
		                        currentRevengeInfo.GetString("opponentClanName"), 
		                        currentRevengeInfo.GetInt("opponentClanSymbol"),
		                        currentRevengeInfo.GetInt("opponentTrophies"), 
		                        int.Parse(hud[2].ToString()), //hTile
		                        int.Parse(hud[3].ToString()), //hWall
		                        int.Parse(hud[4].ToString()), //hBuilding
		                        false,
		                        0, 0, 0 ,1, 
		                        currentRevengeInfo.GetObject("clanUnits"),
		                        currentRevengeInfo.GetIntArray("battleTrophies"),
		                        currentRevengeInfo.GetString("battleId"));
		Director.Instance.SetScreen(Director.SCREEN.FIGHT_SCREEN);
		// Popups close without animation only after the screen change has been requested.
		UIPopup.Instance.CloseAllNoAnimation();
	}
	
	/// <summary>
	/// Button parameters are the replay id at [0], the match JSON at [1], and two flags for
	/// FightScreen at [2] and [3]. The game is saved before the request.
	/// </summary>
	private void ReplayBattle(UIButtonMessage button) {
		if (isSendingRequest) {
			return;
		}
		Manager.gameData.Save(true,false);
		t = Network.time;
		FightScreen.showReplayPrepareTime = (bool) button.inputParams[2];
		FightScreen.isReplayAttackLog = (bool) button.inputParams[3];
		isSendingRequest = true;
		LoadingTransition.Instance.FadeOut(false,false);
        SFSConnector.Self.LoadReplayDataByte(button.inputParams[0].ToString(), this.gameObject, "ReplayBattleCallback", "HandleErrorParse");
		// The match JSON is stored for ShowSandScreen to read when the reply arrives.
		currentMatchInfo = (JSONObject)button.inputParams[1];
	}
	
	private void ReplayBattleCallback(ISFSObject response) {
		isSendingRequest = false;
		t = Network.time;
		if (response != null) {
			StartCoroutine(ShowSandScreen(response));
		} else {
			// A null reply is reported through HandleErrorParse with code 1, which also fades the
			// screen back in.
			HandleErrorParse(1);
		}
	}
	
	/// <summary>
	/// The short wait comes before the fade-in. The match's data string has all backslashes
	/// stripped before it is parsed as JSON.
	/// </summary>
	private IEnumerator ShowSandScreen(ISFSObject response) {
		yield return new WaitForSeconds(0.2f); 
		LoadingTransition.Instance.FadeIn();
		AudioManager.Instance.StopAllMusic();
		datas = JSONObject.Parse(currentMatchInfo.GetString("data").Replace("\\", string.Empty));
		FightScreen.opponentClanId = datas.GetString("opponentClanId");
		FightScreen.opponentClanName = datas.GetString("opponentClanName");
		FightScreen.opponentClanSymbol = datas.GetInt("opponentClanSymbol");

		FightScreen.playersData = currentMatchInfo;
		FightScreen.playerReplayData = datas;
		// Handles two reply shapes: one replayData blob holding JSON with bBuilding and bEvent, or
		// separate bBuilding JSON bytes plus raw bEvent bytes. isNewReplay records which shape
		// arrived.
		if (response.ContainsKey("replayData")) {
			FightScreen.isNewReplay = false;
			FightScreen.battleData = JSONObject.Parse(Utils.FromByteArray(response.GetByteArray("replayData")));
			FightScreen.SetReplayData(FightScreen.battleData.GetObject("bBuilding"), FightScreen.battleData.GetObject("bEvent"));
		} else {
			FightScreen.isNewReplay = true;
			FightScreen.replayBuildingData = JSONObject.Parse(Utils.FromByteArray(response.GetByteArray("bBuilding")));
			FightScreen.replayEventData = response.GetByteArray("bEvent").Bytes;
			FightScreen.SetReplayData(FightScreen.replayBuildingData, FightScreen.replayEventData);
		}
		Director.Instance.SetScreen(Director.SCREEN.FIGHT_SCREEN);
	}
	
	/// <summary>
	/// Button parameters are the user id at [0], the escaped user name at [1], the clan id at [2]
	/// and the row index at [3]. Any open revenge popup is closed first.
	/// </summary>
	private void ShowTipbox(UIButtonMessage button) {
		Popup popup = UIPopup.Instance.GetOpeningPopup(UIPopup.PopupType.REVENGE);	
		if(popup != null){
			popup.ClosePopup();
		}
		
		// Moves the tip box camera to the scroll camera's height, so the button's world Y below
		// matches the tip box's view.
		cameraTipBox.transform.position = new Vector3(cameraTipBox.transform.position.x, draggableCamera.transform.position.y, cameraTipBox.transform.position.z);
		
		currentIndex = (int)button.inputParams[3];		
		
		// A second click on the same row while the box is visible works as a toggle and hides it.
		if(currentIndex == lastClickedIndex && tipBox.gameObject.active){
			NGUITools.SetActive(tipBox.gameObject, false);
			return;				
		}
		
		NGUITools.SetActive(tipBox.gameObject, true);
		
		currentUserId = button.inputParams[0].ToString();
		currentClanId = button.inputParams[2].ToString();
		
		usernameTipBox.text = Utils.ChatUnescape(button.inputParams[1].ToString());
		
		// An empty clan id means no clan, so the view-clan button is hidden.
		if(currentClanId != string.Empty){	
			NGUITools.SetActive(tipBox.Find("Table/02_BtnViewClan").gameObject,true);
		}
		else {
			NGUITools.SetActive(tipBox.Find("Table/02_BtnViewClan").gameObject,false);
		}

		btnInvite.inputParams = new object[]{ currentUserId };
		NGUITools.SetActive(btnInvite.gameObject, Clan.CanInvite(currentClanId));

		// The table, anchor and stretch are reset after buttons are shown or hidden, so the layout
		// and background size follow the visible buttons.
		tipBox.Find("Table").GetComponent<UITable>().Reset();
		
		backgroundAnchor.Reset();
		backgroundStretch.Reset();
		
		// Places the box just below the clicked row, 0.05 world units lower.
		Utils.SetPositionY(tipBox, button.transform.position.y - 0.05f);
		lastClickedIndex = currentIndex;
	}

	/// <summary>
	/// Called by name from the draggable camera; the tip box is hidden only when a real drag
	/// started, not on a plain tap.
	/// </summary>
	private void OnDragReleased(bool dragStarted) {
        if (dragStarted) {
			NGUITools.SetActive(tipBox.gameObject, false);
        }
    }
	#endregion

	#region event function

	/// <summary>
	/// This popup is closed without animation before the clan popup opens for the stored clan id.
	/// </summary>
	public void EventViewClan() {
		CloseNoAnimation(false,true,false);
		Clan.viewClanId = currentClanId;
		UIPopup.Instance.SetContent( UIPopup.PopupType.CLAN,null,
		                            new object[]{false,UIClan.TabType.CLAN_CASTLE_VIEW_CLAN,true,false});
	}
	
	public void EventVisit() {
		UIManager.Instance.EvenVisit(currentUserId);
	}

	private void EventViewProfile() {
		UIManager.Instance.EvenViewProfile(currentUserId, UIManager.Instance.gameObject);
	}
		
	public void EventInvite(UIButtonMessage button) {
		SFSConnector.Self.InviteJoinClan( button.inputParams[0].ToString());		
	}
	
	#endregion	

	/// <summary>
	/// Used for replay failures: clears the pending flag and fades the screen back in, undoing the
	/// fade-out from ReplayBattle.
	/// </summary>
	private void HandleErrorParse(int error) {
		isSendingRequest = false;
		LoadingTransition.Instance.FadeIn();
		HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error), Color.red, 0, 2f, false, 1f, 0f, 0.5f, 0f);
	}

	/// <summary>
	/// Codes 49 and 50 open the update-game popup with different types instead of showing text; 105
	/// differs from the default only in one fly text argument.
	/// </summary>
	private void HandleRavengeErrorParse(int error) {
		isSendingRequest = false;
		switch(error){
		case 49 :
			UIPopup.Instance.SetContent( UIPopup.PopupType.UPDATE_GAME,null, new object[]{UIPopupUpdateGame.Type.NOT_UPDATE_GAME});
			break;
		case 50 :
			UIPopup.Instance.SetContent( UIPopup.PopupType.UPDATE_GAME,null, new object[]{UIPopupUpdateGame.Type.UPDATE_GAME});
			break;
		case 105 : // not enough unit => display on maintabs
			HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error), Color.red, 0, 2f, false, 1f, 0f, 0.4f, 0f);
			break;
		default :
			HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error), Color.red, 0, 2f, false, 1f, 0f, 0.5f, 0f);
			break;
		}
	}

	public bool IsSendingRequest() {
		return isSendingRequest;
	}
}
