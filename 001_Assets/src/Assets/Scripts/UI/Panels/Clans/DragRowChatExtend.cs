/*
 * Drives one row of the clan chat list. Init reads the message JSON and starts a repeating timer
 * that refreshes the row's "time ago" label. UpdateRowData fills the row's UIClanChatData view for
 * plain chat, troop-request, join-request and clan-event messages. The request and join panels are
 * built from prefabs the first time a reused row needs them; after that, DisplayCorrectPart
 * chooses which panel shows and sets padding and the league badge. Event rows handled in real time
 * also change shared state: the current user's role in AccountManager, other rows' join-request
 * buttons, and removal of rows for members who left.
 */
using System;
using System.Collections.Generic;
using Boomlagoon.JSON;
using UnityEngine;

public class DragRowChatExtend : DragRowPanelExtend
{
	/// <summary>
	/// Layout variants passed to DisplayCorrectPart; these are separate from ClanMessage.Type, and
	/// event messages are laid out as CHAT.
	/// </summary>
	public enum Type
	{
		CHAT,
		REQUEST_TROOPS,
		ASK_TO_JOIN
	}

	/// <summary>
	/// View component on the row's instantiated child. It is fetched in UpdateRowData and cleared
	/// in RemoveChild, so it is null while the row is not displayed.
	/// </summary>
	public UIClanChatData clanChatDataScript;

	/// <summary>
	/// Message type read from the "type" field in Init; it selects both the layout and the label
	/// that UpdateChatTime refreshes.
	/// </summary>
	public ClanMessage.Type msgType;

	private Type chatType;

	/// <summary>
	/// Elapsed seconds from the last GetMessageTimeString call.
	/// </summary>
	private int tempSeconds;

	/// <summary>
	/// Server timestamp of the message, parsed once in Init and compared against the current server
	/// time on every refresh.
	/// </summary>
	private DateTime chatServerTime;

	/// <summary>
	/// Index into colorsArr for the message text; -1 leaves the text gray. Events set 0 (leave,
	/// demote, kick) or 1 (accept, join, promote), and DisplayCorrectPart sets 2 when the sender is
	/// AccountManager.topPlayerId.
	/// </summary>
	private int textColorIndex = -1;

	private Color[] colorsArr = new Color[3]
	{
		new Color(0.98039216f, 0.47058824f, 0.47058824f, 1f),
		new Color(0.25882354f, 0.67058825f, 0.25882354f, 1f),
		new Color(1f, 0.7254902f, 0f, 1f)
	};

	/// <summary>
	/// Creation stamp copied from the row JSON; the donate popup matches rows on the "createdAt"
	/// value when deciding whether to refresh itself.
	/// </summary>
	public long createdAt;

	/// <summary>
	/// Set by CheckShowRequestTroop when the current user's donator entry lists exactly five unit
	/// types; it hides the donate button and can close the donate popup.
	/// </summary>
	public bool donateEnough;

	/// <summary>
	/// Set as a side effect of FilterUsername, so it holds the id from the last FilterUsername
	/// call. The info button, the tip box parameters and IsYou all read it.
	/// </summary>
	private string chatUserId = string.Empty;

	private string chatUsername = string.Empty;

	/// <summary>
	/// Bottom padding given to backgroundEnvelop for each layout; DisplayCorrectPart picks one per
	/// Type.
	/// </summary>
	private int normalChatPaddingBottom = -45;

	private int requestTroopPaddingBottom = -122;

	private int askToJoinPaddingBottom = -120;

	/// <summary>
	/// Prepares the row before it is displayed. Troop requests from other players are registered
	/// with UIClanChat here, and CheckShowRequestTroop/CheckShowRequestTroopNotDisplaying
	/// unregister them once the request is full.
	/// </summary>
	public override void Init(DraggablePanelExtend draggablePanelExtend, JSONObject rowData)
	{
		base.Init(draggablePanelExtend, rowData);
		this.rowData = rowData;
		msgType = (ClanMessage.Type)rowData.GetInt("type");
		createdAt = rowData.GetLong("createdAt");
		chatServerTime = Utils.ConvertStringToTime(rowData.GetString("serverTime")).Value;
		chatUserId = rowData.GetString("userId");
		// The guard stops a second timer from starting when Init runs again on the same component.
		// The first refresh comes after 5 seconds, then one every 30 seconds, until OnDestroy
		// cancels it.
		if (!IsInvoking("UpdateChatTime"))
		{
			InvokeRepeating("UpdateChatTime", 5f, 30f);
		}
		if (msgType == ClanMessage.Type.ASK_FOR_DONATE && !IsYou())
		{
			UIClanChat.Instance.AddRequestTroops(this);
		}
	}

	/// <summary>
	/// Stops the repeating time refresh so it does not outlive the component.
	/// </summary>
	private void OnDestroy()
	{
		CancelInvoke("UpdateChatTime");
	}

	public override UIClanChatData GetClanChatData()
	{
		return clanChatDataScript;
	}

	/// <summary>
	/// Drops the view reference before the base class releases the child, so UpdateChatTime stops
	/// writing to a view the row no longer owns.
	/// </summary>
	public override void RemoveChild()
	{
		clanChatDataScript = null;
		base.RemoveChild();
	}

	/// <summary>
	/// Timer callback that rewrites the relative time on the label belonging to the current layout.
	/// Request and join rows have their own timeline labels inside their lazily added panels; chat
	/// and event rows use timeLineLabel.
	/// </summary>
	private void UpdateChatTime()
	{
		// The row may be scrolled out with no child or view attached; in that case nothing is
		// updated until the next tick after it is shown again.
		if (!(child == null) && !(clanChatDataScript == null))
		{
			switch (msgType)
			{
			case ClanMessage.Type.CHAT:
				clanChatDataScript.timeLineLabel.text = GetMessageTimeString(chatServerTime);
				break;
			case ClanMessage.Type.ASK_FOR_DONATE:
				clanChatDataScript.timeLineRequestLabel.text = GetMessageTimeString(chatServerTime);
				break;
			case ClanMessage.Type.ASK_TO_JOIN_CLAN:
				clanChatDataScript.timeLineAskToJoinLabel.text = GetMessageTimeString(chatServerTime);
				break;
			// Event rows are laid out as CHAT, so every event type writes to the main timeline
			// label.
			case ClanMessage.Type.EVENT:
			{
				ClanMessage.EventType eventType = (ClanMessage.EventType)rowData.GetInt("eventType");
				switch (eventType)
				{
				default:
					clanChatDataScript.timeLineLabel.text = GetMessageTimeString(chatServerTime);
					break;
				case ClanMessage.EventType.PROMOTED_TO_CLAN_ELDER:
				case ClanMessage.EventType.PROMOTED_TO_CLAN_LEADER:
				case ClanMessage.EventType.DEMOTED_TO_CLAN_MEMBER:
				case ClanMessage.EventType.KICKED_MEMBER_OUT_OF_CLAN:
				case ClanMessage.EventType.DEMOTED_TO_CLAN_ELDER:
					clanChatDataScript.timeLineLabel.text = GetMessageTimeString(chatServerTime);
					break;
				}
				break;
			}
			}
		}
	}

	/// <summary>
	/// Identifies the same logical message when the server resends it: the sender id, message type
	/// and clan id must all match. createdAt and the text are not compared.
	/// </summary>
	public override bool IsThisRow(JSONObject rowData)
	{
		if (this.rowData.GetString("userId") == rowData.GetString("userId") && this.rowData.GetInt("type") == rowData.GetInt("type") && this.rowData.GetString("clanId") == rowData.GetString("clanId"))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Looser match on message type code and user id only; FindRow-style lookups such as FindRow(2,
	/// id) rely on this kind of match.
	/// </summary>
	public override bool IsThisRow(int mesType, string userId)
	{
		if (rowData.GetString("userId") == userId && rowData.GetInt("type") == mesType)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Matches any message from the user, whatever its type.
	/// </summary>
	public override bool IsThisRow(string userId)
	{
		if (rowData.GetString("userId") == userId)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Shows the panel for the given layout, hides the others, starts the matching bottom-widget
	/// anchor, writes the time label and sets padding. It finishes by drawing the league badge from
	/// "cL".
	/// </summary>
	private void DisplayCorrectPart(Type type)
	{
		switch (type)
		{
		case Type.CHAT:
			clanChatDataScript.chatMessagePanel.SetActive(true);
			// Optional panels exist only after UpdateRowData has added their prefab, so their
			// references are touched only when the matching add flag is set.
			if (clanChatDataScript.addRequestTroopPrefab)
			{
				clanChatDataScript.requestTroopPanel.SetActive(false);
			}
			if (clanChatDataScript.addAskToJoinClanPrefab)
			{
				clanChatDataScript.askToJoinClanPanel.SetActive(false);
			}
			clanChatDataScript.bottomWidgetsChat.Init();
			clanChatDataScript.timeLineLabel.text = GetMessageTimeString(chatServerTime);
			// Top-player highlight; this runs after any event colour has been set, so it overrides
			// that colour for the top player.
			if (AccountManager.topPlayerId != string.Empty && chatUserId == AccountManager.topPlayerId)
			{
				textColorIndex = 2;
			}
			clanChatDataScript.backgroundEnvelop.padBottom = normalChatPaddingBottom;
			break;
		case Type.REQUEST_TROOPS:
			clanChatDataScript.chatMessagePanel.SetActive(false);
			if (clanChatDataScript.addAskToJoinClanPrefab)
			{
				clanChatDataScript.askToJoinClanPanel.SetActive(false);
			}
			clanChatDataScript.requestTroopPanel.SetActive(true);
			clanChatDataScript.bottomWidgetsRequestTroop.Init();
			clanChatDataScript.timeLineRequestLabel.text = GetMessageTimeString(chatServerTime);
			if (AccountManager.topPlayerId != string.Empty && chatUserId == AccountManager.topPlayerId)
			{
				textColorIndex = 2;
			}
			// For Arabic, the timeline label is anchored on its left edge at x = -170, with its y
			// kept unchanged.
			if (Localization.instance.currentLanguage == "Arab")
			{
				clanChatDataScript.timeLineRequestLabel.pivot = UIWidget.Pivot.Left;
				clanChatDataScript.timeLineRequestLabel.transform.localPosition = new Vector3(-170f, clanChatDataScript.timeLineRequestLabel.transform.localPosition.y, 0f);
			}
			clanChatDataScript.backgroundEnvelop.padBottom = requestTroopPaddingBottom;
			break;
		// The join panel is activated without a flag check because UpdateRowData adds it before
		// calling this case.
		case Type.ASK_TO_JOIN:
			clanChatDataScript.chatMessagePanel.SetActive(false);
			clanChatDataScript.askToJoinClanPanel.SetActive(true);
			if (clanChatDataScript.addRequestTroopPrefab)
			{
				clanChatDataScript.requestTroopPanel.SetActive(false);
			}
			clanChatDataScript.bottomWidgetsAskToJoin.Init();
			clanChatDataScript.timeLineAskToJoinLabel.text = GetMessageTimeString(chatServerTime);
			if (Localization.instance.currentLanguage == "Arab")
			{
				clanChatDataScript.timeLineAskToJoinLabel.pivot = UIWidget.Pivot.Left;
				clanChatDataScript.timeLineAskToJoinLabel.transform.localPosition = new Vector3(-170f, clanChatDataScript.timeLineAskToJoinLabel.transform.localPosition.y, 0f);
			}
			clanChatDataScript.backgroundEnvelop.padBottom = askToJoinPaddingBottom;
			break;
		}
		// A missing "cL" key and a value of 0 or less both give the blank badge and an empty level
		// label. For example, cL = 5 looks up the sprite for HUDUser.GetLeagueType(5).
		if (rowData.ContainsKey("cL"))
		{
			int leagueLevel = rowData.GetInt("cL");
			if (leagueLevel > 0)
			{
				clanChatDataScript.leagueIcon.spriteName = UIMyLeagueContent.leagueSpriteNames[HUDUser.Instance.GetLeagueType(leagueLevel)];
				clanChatDataScript.leagueLevelLabel.text = HUDUser.Instance.GetLeagueLevelString(leagueLevel);
			}
			else
			{
				clanChatDataScript.leagueIcon.spriteName = "LeagueBadge_Blank";
				clanChatDataScript.leagueLevelLabel.text = string.Empty;
			}
		}
		else
		{
			clanChatDataScript.leagueIcon.spriteName = "LeagueBadge_Blank";
			clanChatDataScript.leagueLevelLabel.text = string.Empty;
		}
	}

	/// <summary>
	/// Refresh with new JSON for an existing row, handled as a troop request. When the row is on
	/// screen, the view is redrawn and may remove the row once full (canRemove true). Off screen,
	/// only the full-capacity removal check runs.
	/// </summary>
	public override void UpdateRowData(JSONObject rowData)
	{
		this.rowData = rowData;
		createdAt = rowData.GetLong("createdAt");
		if (child != null)
		{
			// The collider is refit to the child before the view is updated with the new text.
			NGUITools.UpdateWidgetCollider(child.gameObject);
			clanChatDataScript = child.GetComponent<UIClanChatData>();
			clanChatDataScript.messageLabel.text = rowData.GetString("text");
			UpdateChatTime();
			DisplayCorrectPart(Type.REQUEST_TROOPS);
			CheckShowRequestTroop(rowData, true);
		}
		else
		{
			CheckShowRequestTroopNotDisplaying(rowData);
		}
	}

	/// <summary>
	/// Applies event side effects for rows that are not instantiated, matching the removal and
	/// leave handling in UpdateRowData without touching any view. Only real-time updates
	/// (atRealTime) act; non-event messages return at once.
	/// </summary>
	public override void UpdateRowDataNotDisplaying(int rowIndex, GameObject parent, bool atRealTime = true)
	{
		if (msgType != ClanMessage.Type.EVENT)
		{
			return;
		}
		switch ((ClanMessage.EventType)rowData.GetInt("eventType"))
		{
		case ClanMessage.EventType.REMOVE_CLAN_REQUEST:
			if (atRealTime)
			{
				RemoveJoinClanRequests(rowData.GetString("userId"));
			}
			break;
		// A LEAVE_CLAN event about the current user is skipped; the other member's open donate
		// popup and row are cleaned up instead.
		case ClanMessage.EventType.LEAVE_CLAN:
			if (atRealTime && rowData.GetString("userId") != AccountManager.userId)
			{
				ActionWhenPlayerLeaveClan(rowData.GetString("userId"));
			}
			break;
		case ClanMessage.EventType.KICKED_MEMBER_OUT_OF_CLAN:
			if (atRealTime)
			{
				ActionWhenPlayerLeaveClan(rowData.GetString("userId"));
			}
			break;
		}
	}

	/// <summary>
	/// Fills the displayed child's view from rowData. The common header is set first, then a
	/// per-type branch, then shared sizing, colour and button wiring. The view must be in place
	/// before the final collider and visibility-sprite sizing steps at the end.
	/// </summary>
	public override void UpdateRowData(int rowIndex, GameObject parent, bool atRealTime = true)
	{
		clanChatDataScript = child.GetComponent<UIClanChatData>();
		clanChatDataScript.Init(rowData);
		clanChatDataScript.messageLabel.text = rowData.GetString("text");
		// ResizeFreely lets the label take its natural size for the name first; the check after
		// the switch then clamps the height and width.
		clanChatDataScript.username.overflowMethod = UILabel.Overflow.ResizeFreely;
		// The first FilterUsername call uses the sender fields. Request, join and event rows call
		// it again with "userId"/"username", which replaces chatUserId and the bubble sprite.
		clanChatDataScript.username.text = Utils.ChatUnescape(FilterUsername(rowData.GetString("senderId"), rowData.GetString("senderName")));
		clanChatDataScript.clanPositionLocalize.SetText(ClanRole.ToLocalizeString(rowData.GetInt("clanRole")));
		switch (msgType)
		{
		case ClanMessage.Type.CHAT:
			DisplayCorrectPart(Type.CHAT);
			break;
		case ClanMessage.Type.ASK_FOR_DONATE:
		{
			// The request panel is added once per view and then reused. The "Fight" prefab variant
			// is loaded on the fight screen. Its widgets are found by child path and stored on the
			// view so that DisplayCorrectPart and CheckShowRequestTroop can reach them.
			if (!clanChatDataScript.addRequestTroopPrefab)
			{
				GameObject requestPanel = NGUITools.AddChild(clanChatDataScript.gameObject, Resources.Load(Global.uiPrefabPath + "Clans/" + (Global.isOnFightScreen ? "Fight" : string.Empty) + "RequestTroopPanel", typeof(GameObject)) as GameObject);
				Transform requestPanelTransform = requestPanel.transform;
				requestPanel.name = "RequestTroopPanel";
				requestPanel.transform.localPosition = new Vector3(-4f, -135f, 0f);
				clanChatDataScript.requestTroopPanel = requestPanel;
				clanChatDataScript.donateUnitCount = requestPanelTransform.Find("BottomWidgets/UnitCountLabel").GetComponent<UILabel>();
				clanChatDataScript.donateSlider = requestPanelTransform.Find("BottomWidgets/Slider").GetComponent<UISlider>();
				clanChatDataScript.receiveGemLabel = requestPanelTransform.Find("BottomWidgets/ReceivedGemLabel");
				clanChatDataScript.receiveGemLabel2 = requestPanelTransform.Find("BottomWidgets/ReceivedGemLabel/Label2").GetComponent<StringProcessor>();
				clanChatDataScript.btnDonate = requestPanelTransform.Find("BottomWidgets/BtnDonate").GetComponent<UIButtonMessage>();
				clanChatDataScript.timeLineRequestLabel = requestPanelTransform.Find("BottomWidgets/TimeLine").GetComponent<UILabel>();
				clanChatDataScript.bottomWidgetsRequestTroop = requestPanelTransform.Find("BottomWidgets").GetComponent<UIAnchor>();
				// Anchoring the bottom widgets to the message label makes them follow the label's
				// height.
				clanChatDataScript.bottomWidgetsRequestTroop.container = clanChatDataScript.messageLabel.gameObject;
				clanChatDataScript.addRequestTroopPrefab = true;
			}
			DisplayCorrectPart(Type.REQUEST_TROOPS);
			// An open donate popup is closed whenever a request row is laid out.
			if (UIPopupDonateTroops.Instance != null && UIPopupDonateTroops.Instance.gameObject.active)
			{
				UIPopupDonateTroops.Instance.ClosePopup();
			}
			// Slider and count are shown and the gem label is hidden before CheckShowRequestTroop
			// decides the final state.
			clanChatDataScript.donateSlider.gameObject.SetActive(true);
			clanChatDataScript.donateUnitCount.gameObject.SetActive(true);
			clanChatDataScript.receiveGemLabel.gameObject.SetActive(false);
			clanChatDataScript.username.text = Utils.ChatUnescape(FilterUsername(rowData.GetString("userId"), rowData.GetString("username")));
			CheckShowRequestTroop(rowData);
			break;
		}
		case ClanMessage.Type.ASK_TO_JOIN_CLAN:
		{
			// The join panel is added lazily in the same way as the request panel, guarded by
			// addAskToJoinClanPrefab.
			if (!clanChatDataScript.addAskToJoinClanPrefab)
			{
				GameObject askToJoinPanel = NGUITools.AddChild(clanChatDataScript.gameObject, Resources.Load(Global.uiPrefabPath + "Clans/" + (Global.isOnFightScreen ? "Fight" : string.Empty) + "AskToJoinClanPanel", typeof(GameObject)) as GameObject);
				Transform askToJoinPanelTransform = askToJoinPanel.transform;
				askToJoinPanel.name = "AskToJoinClanPanel";
				askToJoinPanel.transform.localPosition = new Vector3(-4f, -135f, 0f);
				clanChatDataScript.askToJoinClanPanel = askToJoinPanel;
				clanChatDataScript.timeLineAskToJoinLabel = askToJoinPanelTransform.Find("BottomWidgets/TimeLine").GetComponent<UILabel>();
				clanChatDataScript.buttons = askToJoinPanelTransform.Find("BottomWidgets/Buttons").gameObject;
				clanChatDataScript.joinClanMessageLabel = askToJoinPanelTransform.Find("BottomWidgets/Label").GetComponent<UILabel>();
				clanChatDataScript.btnAccept = askToJoinPanelTransform.Find("BottomWidgets/Buttons/BtnAccept").GetComponent<UIButtonMessage>();
				clanChatDataScript.btnReject = askToJoinPanelTransform.Find("BottomWidgets/Buttons/BtnReject").GetComponent<UIButtonMessage>();
				clanChatDataScript.bottomWidgetsAskToJoin = askToJoinPanelTransform.Find("BottomWidgets").GetComponent<UIAnchor>();
				clanChatDataScript.bottomWidgetsAskToJoin.container = clanChatDataScript.messageLabel.gameObject;
				clanChatDataScript.addAskToJoinClanPrefab = true;
			}
			DisplayCorrectPart(Type.ASK_TO_JOIN);
			clanChatDataScript.username.text = Utils.ChatUnescape(FilterUsername(rowData.GetString("userId"), rowData.GetString("username")));
			clanChatDataScript.clanPosition.text = string.Empty;
			clanChatDataScript.clanPositionLocalize.SetText(string.Empty);
			// Status decides the footer. Pending requests get accept/reject buttons only for
			// permitted roles outside a fight replay; resolved requests show who accepted or
			// rejected.
			switch ((ClanMessage.JoinRequestStatus)rowData.GetInt("status"))
			{
			case ClanMessage.JoinRequestStatus.PENDING:
				clanChatDataScript.joinClanMessageLabel.text = Localization.instance.Get("AskToJoinClan");
				if (Global.isOnFightScreen && FightScreen.isReplay)
				{
					clanChatDataScript.buttons.SetActive(false);
				}
				else if (!CanAcceptRejectJoinRequest())
				{
					clanChatDataScript.buttons.SetActive(false);
					clanChatDataScript.joinClanMessageLabel.gameObject.SetActive(false);
				}
				else
				{
					// Both buttons send to the panel's parent with this row as the only argument,
					// so the handler knows which request to resolve.
					NGUITools.SetActive(clanChatDataScript.buttons, true);
					clanChatDataScript.btnAccept.inputParams = new object[1]
					{
						this
					};
					clanChatDataScript.btnAccept.target = draggablePanelExtend.parent;
					clanChatDataScript.btnAccept.functionName = "AcceptJoinRequest";
					clanChatDataScript.btnReject.inputParams = new object[1]
					{
						this
					};
					clanChatDataScript.btnReject.target = draggablePanelExtend.parent;
					clanChatDataScript.btnReject.functionName = "RejectJoinRequest";
				}
				break;
			case ClanMessage.JoinRequestStatus.ACCEPTED:
				clanChatDataScript.buttons.SetActive(false);
				if (Localization.instance.currentLanguage == "English")
				{
					clanChatDataScript.joinClanMessageLabel.alreadyPatch = true;
				}
				clanChatDataScript.joinClanMessageLabel.text = StringProcessor.GetProcessString("ChatPanel_AcceptedBy", new string[1] { "name" }, new string[1] { Utils.ChatUnescape(rowData.GetString("resolverName")) });
				break;
			case ClanMessage.JoinRequestStatus.REJECTED:
				clanChatDataScript.buttons.SetActive(false);
				if (Localization.instance.currentLanguage == "English")
				{
					clanChatDataScript.joinClanMessageLabel.alreadyPatch = true;
				}
				clanChatDataScript.joinClanMessageLabel.text = StringProcessor.GetProcessString("ChatPanel_RejectedBy", new string[1] { "name" }, new string[1] { Utils.ChatUnescape(rowData.GetString("resolverName")) });
				break;
			}
			break;
		}
		// Events show localized text built from resolverName, set the role label, and in real time
		// update shared state. Every event is then laid out as CHAT.
		case ClanMessage.Type.EVENT:
		{
			ClanMessage.EventType eventType = (ClanMessage.EventType)rowData.GetInt("eventType");
			clanChatDataScript.username.text = Utils.ChatUnescape(FilterUsername(rowData.GetString("userId"), rowData.GetString("username")));
			if (Localization.instance.currentLanguage == "English")
			{
				clanChatDataScript.messageLabel.alreadyPatch = true;
			}
			switch (eventType)
			{
			case ClanMessage.EventType.ACCEPTED_TO_CLAN:
				textColorIndex = 1;
				clanChatDataScript.messageLabel.text = StringProcessor.GetProcessString("ChatPanel_AcceptedToTribe", new string[1] { "name" }, new string[1] { Utils.ChatUnescape(rowData.GetString("resolverName")) });
				clanChatDataScript.clanPositionLocalize.SetText(ClanRole.ToLocalizeString(2));
				// Only real-time events change other rows; a false atRealTime only draws this row.
				if (atRealTime)
				{
					UpdateHandledJoinClanRequests(isAccepted: true);
				}
				break;
			case ClanMessage.EventType.REJECTED_TO_CLAN:
				clanChatDataScript.messageLabel.text = StringProcessor.GetProcessString("ChatPanel_RejectedBy", new string[1] { "name" }, new string[1] { Utils.ChatUnescape(rowData.GetString("resolverName")) });
				if (atRealTime)
				{
					UpdateHandledJoinClanRequests(isAccepted: false);
				}
				break;
			case ClanMessage.EventType.REMOVE_CLAN_REQUEST:
				if (atRealTime)
				{
					RemoveJoinClanRequests(rowData.GetString("userId"));
				}
				break;
			case ClanMessage.EventType.JOIN_CLAN:
				textColorIndex = 1;
				clanChatDataScript.messageLabel.text = Localization.instance.Get("ChatPanel_JoinClan");
				clanChatDataScript.clanPositionLocalize.SetText(ClanRole.ToLocalizeString(2));
				break;
			case ClanMessage.EventType.LEAVE_CLAN:
				textColorIndex = 0;
				clanChatDataScript.messageLabel.text = Localization.instance.Get("ChatPanel_LeftClan");
				clanChatDataScript.clanPositionLocalize.SetText(ClanRole.ToLocalizeString(2));
				if (rowData.GetString("userId") != AccountManager.userId && atRealTime)
				{
					ActionWhenPlayerLeaveClan(rowData.GetString("userId"));
				}
				break;
			// For promotions and demotions of the current user, the AccountManager.clanRole value
			// written here follows the event: 1 for elder, 3 for co-leader, 0 for leader, 2 for
			// member. The pending join-request buttons are then re-evaluated for the new role.
			case ClanMessage.EventType.PROMOTED_TO_CLAN_ELDER:
				textColorIndex = 1;
				clanChatDataScript.messageLabel.text = StringProcessor.GetProcessString("ChatPanel_PromoteElder", new string[1] { "name" }, new string[1] { Utils.ChatUnescape(rowData.GetString("resolverName")) });
				clanChatDataScript.clanPositionLocalize.SetText(ClanRole.ToLocalizeString(rowData.GetInt("clanRole")));
				if (rowData.GetString("userId") == AccountManager.userId && atRealTime)
				{
					AccountManager.clanRole = 1;
					UpdatePendingJoinClanRequests();
				}
				if (atRealTime)
				{
					UpdateAllUserMessages(rowData.GetString("userId"), 1);
				}
				break;
			case ClanMessage.EventType.PROMOTED_TO_CLAN_COLEADER:
				textColorIndex = 1;
				clanChatDataScript.messageLabel.text = StringProcessor.GetProcessString("ChatPanel_PromoteColeader", new string[1] { "name" }, new string[1] { Utils.ChatUnescape(rowData.GetString("resolverName")) });
				clanChatDataScript.clanPositionLocalize.SetText(ClanRole.ToLocalizeString(rowData.GetInt("clanRole")));
				if (rowData.GetString("userId") == AccountManager.userId && atRealTime)
				{
					AccountManager.clanRole = 3;
					UpdatePendingJoinClanRequests();
				}
				if (atRealTime)
				{
					UpdateAllUserMessages(rowData.GetString("userId"), 3);
				}
				break;
			case ClanMessage.EventType.PROMOTED_TO_CLAN_LEADER:
				textColorIndex = 1;
				clanChatDataScript.messageLabel.text = StringProcessor.GetProcessString("ChatPanel_PromoteLeader", new string[1] { "name" }, new string[1] { Utils.ChatUnescape(rowData.GetString("resolverName")) });
				clanChatDataScript.clanPositionLocalize.SetText(ClanRole.ToLocalizeString(rowData.GetInt("clanRole")));
				if (rowData.GetString("userId") == AccountManager.userId && atRealTime)
				{
					AccountManager.clanRole = 0;
					UpdatePendingJoinClanRequests();
				}
				if (atRealTime)
				{
					UpdateAllUserMessages(rowData.GetString("userId"), 0);
				}
				break;
			case ClanMessage.EventType.DEMOTED_TO_CLAN_ELDER:
				textColorIndex = 0;
				clanChatDataScript.messageLabel.text = StringProcessor.GetProcessString("ChatPanel_DemoteMember", new string[1] { "name" }, new string[1] { Utils.ChatUnescape(rowData.GetString("resolverName")) });
				clanChatDataScript.clanPositionLocalize.SetText(ClanRole.ToLocalizeString(rowData.GetInt("clanRole")));
				if (rowData.GetString("userId") == AccountManager.userId && atRealTime)
				{
					AccountManager.clanRole = 1;
					UpdatePendingJoinClanRequests();
					// A demoted current user also loses any open SEND_MAIL_CONFIRM popup.
					Popup openingPopup = UIPopup.Instance.GetOpeningPopup(UIPopup.PopupType.SEND_MAIL_CONFIRM);
					if (openingPopup != null)
					{
						openingPopup.ClosePopup();
						openingPopup = null;
					}
				}
				if (atRealTime)
				{
					UpdateAllUserMessages(rowData.GetString("userId"), 1);
				}
				break;
			case ClanMessage.EventType.DEMOTED_TO_CLAN_MEMBER:
				textColorIndex = 0;
				clanChatDataScript.messageLabel.text = StringProcessor.GetProcessString("ChatPanel_DemoteMember", new string[1] { "name" }, new string[1] { Utils.ChatUnescape(rowData.GetString("resolverName")) });
				clanChatDataScript.clanPositionLocalize.SetText(ClanRole.ToLocalizeString(rowData.GetInt("clanRole")));
				if (rowData.GetString("userId") == AccountManager.userId && atRealTime)
				{
					AccountManager.clanRole = 2;
					UpdatePendingJoinClanRequests();
					Popup openingPopup = UIPopup.Instance.GetOpeningPopup(UIPopup.PopupType.SEND_MAIL_CONFIRM);
					if (openingPopup != null)
					{
						openingPopup.ClosePopup();
						openingPopup = null;
					}
				}
				if (atRealTime)
				{
					UpdateAllUserMessages(rowData.GetString("userId"), 2);
				}
				break;
			case ClanMessage.EventType.KICKED_MEMBER_OUT_OF_CLAN:
			{
				textColorIndex = 0;
				string resolverName = Utils.ChatUnescape(rowData.GetString("resolverName"));
				// The literal resolver name "Admin" is swapped for its localized string before
				// formatting.
				if (resolverName == "Admin")
				{
					resolverName = Localization.instance.Get("ChatPanel_Admin");
				}
				clanChatDataScript.messageLabel.text = StringProcessor.GetProcessString("ChatPanel_KickOut", new string[1] { "name" }, new string[1] { resolverName });
				clanChatDataScript.clanPositionLocalize.SetText(ClanRole.ToLocalizeString(rowData.GetInt("clanRole")));
				if (atRealTime)
				{
					ActionWhenPlayerLeaveClan(rowData.GetString("userId"));
				}
				break;
			}
			}
			// Runs after the event switch so that panel state, padding and the top-player colour
			// are applied last.
			DisplayCorrectPart(Type.CHAT);
			break;
		}
		}
		// Refreshes the time right away instead of waiting up to 30 seconds for the timer.
		UpdateChatTime();
		// After the free resize, the label is fixed at height 46 with the measured width and
		// switched to ShrinkContent. Names wider than 220 are then capped at 220, so a name
		// measuring 300 is shrunk to fit 220.
		if (clanChatDataScript.username.height != 46)
		{
			int width = clanChatDataScript.username.width;
			clanChatDataScript.username.overflowMethod = UILabel.Overflow.ShrinkContent;
			clanChatDataScript.username.height = 46;
			clanChatDataScript.username.width = width;
		}
		if (clanChatDataScript.username.width > 220)
		{
			clanChatDataScript.username.width = 220;
		}
		// Indexes 0 to 2 pick a colour from colorsArr; the initial -1 gives gray.
		if (textColorIndex >= 0)
		{
			clanChatDataScript.messageLabel.color = colorsArr[textColorIndex];
		}
		else
		{
			clanChatDataScript.messageLabel.color = Color.gray;
		}
		if (Global.isOnFightScreen && FightScreen.isReplay)
		{
			GrayScale.SetGrayScale(clanChatDataScript.btnInfo);
		}
		// Tapping the row calls ShowTipbox on the panel's parent with the final chatUserId,
		// chatUsername, server time and clan id.
		clanChatDataScript.rowBtnMessage.target = draggablePanelExtend.parent;
		clanChatDataScript.rowBtnMessage.functionName = "ShowTipbox";
		clanChatDataScript.rowBtnMessage.inputParams = new object[4]
		{
			chatUserId,
			chatUsername,
			rowData.GetString("serverTime"),
			rowData.GetString("clanId")
		};
		// The info button is hidden on the current user's own messages.
		if (chatUserId != AccountManager.userId)
		{
			NGUITools.SetActive(clanChatDataScript.btnInfo, true);
		}
		else
		{
			NGUITools.SetActive(clanChatDataScript.btnInfo, false);
		}
		// Names containing Arabic characters sit at y = -7 instead of -12.
		if (clanChatDataScript.username.hasArabicChar)
		{
			clanChatDataScript.username.transform.localPosition = new Vector3(clanChatDataScript.username.transform.localPosition.x, -7f, 0f);
		}
		else
		{
			clanChatDataScript.username.transform.localPosition = new Vector3(clanChatDataScript.username.transform.localPosition.x, -12f, 0f);
		}
		// The background is resized first, then the collider is refit to it, and the visibility
		// sprite takes the collider's height.
		clanChatDataScript.backgroundEnvelop.Execute();
		NGUITools.UpdateWidgetCollider(child.gameObject);
		visibleCheckSprite.height = (int)clanChatDataScript.boxCollider.size.y;
	}

	/// <summary>
	/// Roles 0, 1 and 3 may resolve join requests; role 2, the value set on demotion to member, may
	/// not.
	/// </summary>
	private bool CanAcceptRejectJoinRequest()
	{
		return AccountManager.clanRole == 0 || AccountManager.clanRole == 1 || AccountManager.clanRole == 3;
	}

	private void UpdateAllUserMessages(string userId, int clanRole)
	{
	}

	/// <summary>
	/// Re-evaluates cached join-request rows after the current user's role changes. Each row is
	/// cast to DragRowChatExtend and must have its view attached.
	/// </summary>
	private void UpdatePendingJoinClanRequests()
	{
		List<DragRowPanelExtend> joinRequestRows = draggablePanelExtend.FindInCacheRows(ClanMessage.Type.ASK_TO_JOIN_CLAN);
		if (joinRequestRows.Count <= 0)
		{
			return;
		}
		for (int i = 0; i < joinRequestRows.Count; i++)
		{
			// Only rows whose "status" field is 0 are changed; other statuses keep their footer.
			if (joinRequestRows[i].rowData.GetInt("status") != 0)
			{
				continue;
			}
			// Role 2 hides both the buttons and the label. Other roles show them, except on the
			// current user's own request, which is left as it was.
			if (AccountManager.clanRole == 2)
			{
				(joinRequestRows[i] as DragRowChatExtend).clanChatDataScript.buttons.SetActive(false);
				(joinRequestRows[i] as DragRowChatExtend).clanChatDataScript.joinClanMessageLabel.gameObject.SetActive(false);
			}
			else if (joinRequestRows[i].rowData.GetString("userId") != AccountManager.userId)
			{
				(joinRequestRows[i] as DragRowChatExtend).clanChatDataScript.buttons.SetActive(true);
				(joinRequestRows[i] as DragRowChatExtend).clanChatDataScript.joinClanMessageLabel.gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Cleans up after a member leaves or is kicked. An open donate popup for that member's request
	/// is closed without animation, and the member's row with type code 3 is removed if present.
	/// </summary>
	private void ActionWhenPlayerLeaveClan(string userId)
	{
		if (UIPopupDonateTroops.Instance != null && UIPopupDonateTroops.Instance.rowData.GetString("userId") == userId)
		{
			UIPopupDonateTroops.Instance.CloseNoAnimation();
		}
		DragRowPanelExtend row = draggablePanelExtend.FindRow(3, userId);
		if (row != null)
		{
			draggablePanelExtend.RemoveRow(row);
		}
	}

	/// <summary>
	/// Removes the member's row with type code 2, if one exists.
	/// </summary>
	private void RemoveJoinClanRequests(string memberId)
	{
		DragRowPanelExtend row = draggablePanelExtend.FindRow(2, memberId);
		if (row != null)
		{
			draggablePanelExtend.RemoveRow(row);
		}
	}

	/// <summary>
	/// Rewrites the matching join-request row after an accept or reject event: it shows "accepted
	/// by" or "rejected by" with the resolver's name and hides the buttons. The lookup uses this
	/// event row's "userId".
	/// </summary>
	private void UpdateHandledJoinClanRequests(bool isAccepted)
	{
		JSONObject requestKey = new JSONObject();
		requestKey.Add("userId", rowData.GetString("userId"));
		requestKey.Add("type", 2.0);
		requestKey.Add("clanId", rowData.GetString("clanId"));
		DragRowPanelExtend row = draggablePanelExtend.FindRow(2, rowData.GetString("userId"));
		if (row != null)
		{
			DragRowChatExtend joinRequestRow = row as DragRowChatExtend;
			joinRequestRow.clanChatDataScript.joinClanMessageLabel.gameObject.SetActive(true);
			if (isAccepted)
			{
				if (Localization.instance.currentLanguage == "English")
				{
					joinRequestRow.clanChatDataScript.joinClanMessageLabel.alreadyPatch = true;
				}
				joinRequestRow.clanChatDataScript.joinClanMessageLabel.text = StringProcessor.GetProcessString("ChatPanel_AcceptedBy", new string[1] { "name" }, new string[1] { Utils.ChatUnescape(rowData.GetString("resolverName")) });
			}
			else
			{
				if (Localization.instance.currentLanguage == "English")
				{
					joinRequestRow.clanChatDataScript.joinClanMessageLabel.alreadyPatch = true;
				}
				joinRequestRow.clanChatDataScript.joinClanMessageLabel.text = StringProcessor.GetProcessString("ChatPanel_RejectedBy", new string[1] { "name" }, new string[1] { Utils.ChatUnescape(rowData.GetString("resolverName")) });
			}
			joinRequestRow.clanChatDataScript.buttons.SetActive(false);
		}
	}

	/// <summary>
	/// Off-screen variant of the full-request check. Once clanSpace equals clanCapacity, outside
	/// panel initialization, the row is removed and unregistered from UIClanChat.
	/// </summary>
	private void CheckShowRequestTroopNotDisplaying(JSONObject rowData)
	{
		if (rowData.GetInt("clanSpace") == rowData.GetInt("clanCapacity") && !draggablePanelExtend.isIniting)
		{
			draggablePanelExtend.RemoveRow(this);
			UIClanChat.Instance.RemoveRequestTroops(this);
		}
	}

	/// <summary>
	/// Updates the troop-request footer from clanSpace/clanCapacity and the donators list, and
	/// refreshes an open donate popup for the same request. With canRemove set, a full request
	/// removes its own row, but not during panel initialization.
	/// </summary>
	public void CheckShowRequestTroop(JSONObject rowData, bool canRemove = false)
	{
		clanChatDataScript.donateUnitCount.text = Utils.GetCorrectString(rowData.GetInt("clanSpace"), rowData.GetInt("clanCapacity"));
		// Fill ratio, for example clanSpace 3 and clanCapacity 10 give a slider value of 0.3.
		// Multiplying by 1f first avoids integer division.
		clanChatDataScript.donateSlider.value = 1f * rowData.GetInt("clanSpace") / rowData.GetInt("clanCapacity");
		donateEnough = false;
		bool isFull = false;
		if (rowData.GetInt("clanSpace") == rowData.GetInt("clanCapacity"))
		{
			isFull = true;
		}
		// The open popup is refreshed only when it shows this same request, matched on createdAt.
		if (UIPopup.Instance.popupDonateTroops != null && UIPopup.Instance.popupDonateTroops.gameObject.active && UIPopupDonateTroops.Instance.rowData.GetLong("createdAt") == rowData.GetLong("createdAt"))
		{
			UIPopupDonateTroops.Instance.SetData(rowData);
			UIPopupDonateTroops.Instance.SetContent();
		}
		// The requester cannot donate to their own request, so the button and gem label are
		// hidden.
		if (rowData.GetString("userId") == AccountManager.userId)
		{
			clanChatDataScript.btnDonate.gameObject.SetActive(false);
			clanChatDataScript.receiveGemLabel.gameObject.SetActive(false);
		}
		else
		{
			JSONArray donatedUnitTypes = null;
			JSONArray donators = rowData.GetArray("donators");
			// Searches the donators for the current user's entry; the first match ends the loop.
			for (int i = 0; i < donators.Length; i++)
			{
				JSONObject donator = donators[i].Obj;
				if (donator.GetString("donatorId") == AccountManager.userId)
				{
					donatedUnitTypes = donator.GetArray("unitTypes");
					if (donatedUnitTypes.Length == 5)
					{
						donateEnough = true;
					}
					break;
				}
			}
			// Sums the housing space of each unit type this user donated. For example, two entries
			// with a space of 2 each give 4, which is shown through the "xpNum" variable.
			int donatedSpace = 0;
			if (donatedUnitTypes != null)
			{
				for (int j = 0; j < donatedUnitTypes.Length; j++)
				{
					donatedSpace += SoldierReference.GetUnitHouseSpace(int.Parse(donatedUnitTypes[j].ToString()));
				}
			}
			// While the user can still donate and there is room, the button opens ShowDonateTroops
			// with this view and rowData. It is grayed out when viewing another player or during a
			// fight replay.
			if (!donateEnough)
			{
				if (rowData.GetInt("clanSpace") < rowData.GetInt("clanCapacity"))
				{
					clanChatDataScript.btnDonate.gameObject.SetActive(true);
					clanChatDataScript.btnDonate.target = draggablePanelExtend.parent;
					clanChatDataScript.btnDonate.functionName = "ShowDonateTroops";
					clanChatDataScript.btnDonate.inputParams = new object[2]
					{
						clanChatDataScript,
						rowData
					};
					clanChatDataScript.receiveGemLabel.gameObject.SetActive(false);
					if (Global.isViewingOther || (Global.isOnFightScreen && FightScreen.isReplay))
					{
						GrayScale.SetGrayScale(clanChatDataScript.btnDonate.gameObject);
					}
				}
			}
			else
			{
				// After reaching the donation limit, a full request also hides the slider. A
				// positive donated space shows the reward label.
				clanChatDataScript.btnDonate.gameObject.SetActive(false);
				if (isFull)
				{
					clanChatDataScript.donateSlider.gameObject.SetActive(false);
					clanChatDataScript.receiveGemLabel.gameObject.SetActive(false);
				}
				if (donatedSpace > 0)
				{
					clanChatDataScript.receiveGemLabel.gameObject.SetActive(true);
					UIVariables.AddVar("xpNum", donatedSpace.ToString());
					clanChatDataScript.receiveGemLabel2.ProcessString("ReceiveXp");
				}
				else
				{
					clanChatDataScript.receiveGemLabel.gameObject.SetActive(false);
				}
			}
			// Closes the donate popup once this user may not donate more or the request is full.
			if ((donateEnough || rowData.GetInt("clanSpace") == rowData.GetInt("clanCapacity")) && UIPopup.Instance.popupDonateTroops != null && UIPopup.Instance.popupDonateTroops.gameObject.active)
			{
				UIPopup.Instance.popupDonateTroops.ClosePopup();
			}
		}
		// A full request never shows the donate button, whatever the branches above set.
		if (isFull)
		{
			clanChatDataScript.btnDonate.gameObject.SetActive(false);
			if (!draggablePanelExtend.isIniting && canRemove)
			{
				draggablePanelExtend.RemoveRow(this);
				UIClanChat.Instance.RemoveRequestTroops(this);
			}
		}
	}

	/// <summary>
	/// Records the user id and name on this row, picks the outgoing bubble for the current user and
	/// the incoming bubble otherwise, and returns the localized "you" text for the current user or
	/// the plain name for anyone else.
	/// </summary>
	private string FilterUsername(string userId, string username)
	{
		chatUserId = userId;
		chatUsername = username;
		clanChatDataScript.background.spriteName = ((!IsYou()) ? "Chat_MessageBubble_Incoming" : "Chat_MessageBubble_Outgoing");
		return (!(userId == AccountManager.userId)) ? username : Localization.instance.Get("ChatPanel_You");
	}

	/// <summary>
	/// Compares against chatUserId, so it reflects the last FilterUsername call, or the "userId"
	/// read in Init before any display.
	/// </summary>
	private bool IsYou()
	{
		return chatUserId == AccountManager.userId;
	}

	/// <summary>
	/// Seconds elapsed since the message by server clock, formatted by Utils.GetChatTime. For
	/// example, a message 90 seconds old passes 90.
	/// </summary>
	private string GetMessageTimeString(DateTime timeFromServer)
	{
		tempSeconds = (int)SFSConnector.GetCurrentServerTime().Subtract(timeFromServer).TotalSeconds;
		return Utils.GetChatTime(tempSeconds);
	}
}
