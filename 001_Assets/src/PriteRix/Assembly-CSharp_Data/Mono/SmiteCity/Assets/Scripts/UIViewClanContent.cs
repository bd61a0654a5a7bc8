/*
 * Shows one clan's member list with a title box, and a pop-up box of actions for the member the
 * player taps, inside a draggable NGUI table. Open points the viewports at the right camera,
 * clears old rows and asks the server for the clan; LoadClanCallback then rebuilds Clan.current,
 * adds one pooled row per member and finally the title box. Buttons reach this object by method
 * name through UIButtonMessage, so renaming a handler breaks its button silently. The join flow
 * and the tip box share startTimeConnect: while it is set, a join is in progress and row taps only
 * close the tip box.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Sfs2X.Entities.Data;
using Boomlagoon.JSON;

public class UIViewClanContent : MonoBehaviour
{
	/// <summary>
	/// Cached references found by child path in Init; Init must run before any other method here.
	/// </summary>
	Transform thisTransform;
	UILabel lblTotalPoints, lblMembers, lblRequiredTrophies, lblType;
	UIButtonMessage btnLeave, btnEdit, btn;
	UITable uiTable, actionUiTable;
	Transform child;
	Transform tipBox;
	UIDraggableCamera draggableCamera;
	Camera cam;
	Camera cameraTipBox;

	private bool mIsVisible;
	Vector2 pos;
	UIButtonMessage btnJoin;
	UILabel lblRowIndex, lblRowLevel, lblRowClan, lblRowClanStatus, lblTroopsDonatedValue, lblTroopsReceivedValue, lblTrophyNumber;
	ClanUserInfo clanOwner, clanCoLeader;
	/// <summary>
	/// Member picked by the last row tap; the tip-box action handlers send this user to the confirm
	/// popups.
	/// </summary>
	ClanUserInfo selectedClanUser;
	/// <summary>
	/// Index into Clan.current.users of the row whose tip box is open, so a second tap on the same
	/// row closes it.
	/// </summary>
	int currentIndex = -1;
	GameObject lastClickedRow;
	public static Transform viewTab;
	Color rankUpColor = new Color(66.0f / 255.0f, 171.0f / 255.0f, 66.0f / 255.0f);
	Color rankDownColor = new Color(198.0f / 255.0f, 95.0f / 255.0f, 95.0f / 255.0f);
	/// <summary>
	/// Vertical offset added to the list camera's Y when placing the tip-box camera in
	/// EventClickRow.
	/// </summary>
	float cameraGap = -0.1f;
	string DEFAULT_MESSAGE = "Can i join please?";
	bool startUpdate = false;
	/// <summary>
	/// Title prefab name chosen by AddTitle; ClearTableContent compares child names against it, so
	/// it keeps the value from the last title built.
	/// </summary>
	string prefabName;
	UIAnchor backgroundAnchor;
	UIStretch backgroundStretch;
	UISprite tipBoxBackground;
	Transform tipboxContent;
	/// <summary>
	/// Server time when a public join request started, or null when none is pending;
	/// JoinClanSucceeded waits against it and EventClickRow refuses to open the tip box while it is
	/// set.
	/// </summary>
	public DateTime? startTimeConnect;
	ViewClanRowScript viewClanRowScript;
	public static bool isViewClan = false;
	/// <summary>
	/// Static so the clan id survives until SwitchSFSServerCallback runs after the server search;
	/// it is reset to empty once the join is sent.
	/// </summary>
	static string publicClanIdToJoin = string.Empty;

	/// <summary>
	/// Caches the cameras, tables and tip-box parts, then wires each tip-box button to its handler
	/// here. The view-profile button is optional and only wired when the prefab has it. The other
	/// buttons are fetched without checks, so each path must exist.
	/// </summary>
	public void Init()
	{
		thisTransform = transform;

		cameraTipBox = thisTransform.Find("CameraTipBox").GetComponent<Camera>();
		cam = thisTransform.Find("Camera").GetComponent<Camera>();
		uiTable = thisTransform.Find("DragContent").GetComponent<UITable>();
		draggableCamera = thisTransform.Find("Camera").GetComponent<UIDraggableCamera>();
		draggableCamera.eventHandler = gameObject;
		draggableCamera.eventName = "OnDragReleased";

		tipBox = thisTransform.Find("TipBox");
		actionUiTable = tipBox.Find("Content/Table").GetComponent<UITable>();
		NGUITools.SetActive(tipBox.gameObject, false);

		if (tipBox.Find("Content/Table/00_BtnViewProfile") != null)
		{
			btn = tipBox.Find("Content/Table/00_BtnViewProfile").GetComponent<UIButtonMessage>();
			btn.target = gameObject;
			btn.functionName = "EventViewProfile";
		}

		btn = tipBox.Find("Content/Table/01_BtnVisit").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "EventVisit";

		btn = tipBox.Find("Content/Table/02_BtnPromoteLeader").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "EventPromoteToClanLeader";

		btn = tipBox.Find("Content/Table/03_BtnPromoteCoLeader").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "EventPromoteToClanCoLeader";

		btn = tipBox.Find("Content/Table/04_BtnPromoteElder").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "EventPromoteToClanElder";

		btn = tipBox.Find("Content/Table/05_BtnDemote").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "EventDemoteToClanMember";

		btn = tipBox.Find("Content/Table/06_BtnDemoteElder").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "EventDemoteToClanElder";

		btn = tipBox.Find("Content/Table/07_BtnKickOut").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "EventKickOut";

		// btn still holds the kick-out button here, so only that button is grayed when viewing
		// another player's base.
		if (Global.isViewingOther)
		{
			GrayScale.SetGrayScale(btn.gameObject, true);
		}

		// A click on the parent's background closes the tip box.
		btn = thisTransform.parent.Find("Background").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "HideTipbox";

		tipboxContent = tipBox.Find("Content");
		tipBoxBackground = tipBox.Find("Content/Background").GetComponent<UISprite>();
		backgroundAnchor = tipBox.Find("Content/Background").GetComponent<UIAnchor>();
		backgroundStretch = tipBox.Find("Content/Background").GetComponent<UIStretch>();
		NGUITools.SetActive(tipBox.gameObject, false);

		DEFAULT_MESSAGE = Localization.instance.Get("DefaultText_RequestJoin");

		// UHD layouts use twice the border padding of normal ones, for example -46 against -23
		// horizontally.
		if (Global.isUHD)
		{
			backgroundStretch.borderPadding = new Vector2(-46, -110);
		}
		else
		{
			backgroundStretch.borderPadding = new Vector2(-23, -55);
		}
	}

	/// <summary>
	/// Raised by the draggable camera under the event name set in Init; dragging the list closes
	/// any open tip box.
	/// </summary>
	private void OnDragReleased(bool dragStarted)
	{
		if (dragStarted)
		{
			HideTipbox();
		}
	}

	/// <summary>
	/// Removes every row from the table. Children whose names start with "_" plus the current title
	/// prefab name are destroyed outright, and all others go back to the pool. The table is
	/// repositioned afterwards so the emptied layout updates.
	/// </summary>
	public void ClearTableContent()
	{
		foreach (Transform t in uiTable.children)
		{
			if (t != null)
			{
				if (t.gameObject.name.StartsWith("_" + prefabName))
				{
					DestroyImmediate(t.gameObject);
				}
				else
				{
					MyPoolManager.Despawn(t);
				}
			}
		}
		uiTable.Reposition();
	}

	/// <summary>
	/// The flags pick the camera that both viewports copy. From the leaderboard it is the
	/// leaderboard camera. By default it is the clan popup camera, and the viewports stay unchanged
	/// if that popup does not exist. From a profile view it is the game-screen camera. The clan
	/// data arrives later through LoadClanCallback or LoadClanErrorCallback, named as strings.
	/// </summary>
	public void Open(bool fromLeaderboard = false, bool fromViewProfile = false)
	{
		// Clearing this lets row taps open the tip box again after an earlier join attempt.
		startTimeConnect = null;

		if (fromLeaderboard)
		{
			thisTransform.Find("Camera").GetComponent<UIViewport>().sourceCamera = UILeaderboard.Instance.camera;
			thisTransform.Find("CameraTipBox").GetComponent<UIViewport>().sourceCamera = UILeaderboard.Instance.camera;
		}
		else if (!fromViewProfile)
		{
			if (UIClan.Instance != null)
			{
				thisTransform.Find("Camera").GetComponent<UIViewport>().sourceCamera = UIClan.Instance.camera;
				thisTransform.Find("CameraTipBox").GetComponent<UIViewport>().sourceCamera = UIClan.Instance.camera;
			}
		}
		else
		{
			thisTransform.Find("Camera").GetComponent<UIViewport>().sourceCamera = UIManager.Instance.gameScreenCamera;
			thisTransform.Find("CameraTipBox").GetComponent<UIViewport>().sourceCamera = UIManager.Instance.gameScreenCamera;
		}

		NGUITools.SetActive(tipBox.gameObject, false);

		ClearTableContent();
		SFSConnector.Self.LoadClan(Clan.viewClanId, gameObject, "LoadClanCallback", "LoadClanErrorCallback");
		uiTable.Reposition();
	}

	/// <summary>
	/// Replaces Clan.current with the parsed clan and rebuilds all rows in list order. Member i
	/// gets display number i+1, so the third user shows "3.". The title box is added after the
	/// rows.
	/// </summary>
	public void LoadClanCallback(JSONObject clanJsonObject)
	{
		startUpdate = false;
		Clan.current = new Clan(clanJsonObject);

		int count = Clan.current.users.Count;

		// Rows can still be present if a second response arrives after Open already cleared the
		// table.
		if (uiTable.children.Count > 0)
		{
			ClearTableContent();
		}
		for (int i = 0; i < count; i++)
		{
			ClanUserInfo clanUserInfo = Clan.current.users[i];

			// If several users match, the last one wins; AddTitle reads these two to decide
			// whether the Edit button shows.
			if (clanUserInfo.IsOwner())
			{
				clanOwner = Clan.current.users[i];
			}
			if (clanUserInfo.IsCoLeader())
			{
				clanCoLeader = Clan.current.users[i];
			}
			AddRow(i, (i + 1).ToString(), clanUserInfo.level.ToString(), clanUserInfo.name, clanUserInfo.GetRole(),
				clanUserInfo.troopsDonated.ToString("N0"), clanUserInfo.troopsReceived.ToString("N0"), clanUserInfo.trophies.ToString("N0"),
				clanUserInfo.rankChanged, clanUserInfo.league);

			// Clan.you is only replaced when the player is in this clan; EventClickRow reads its
			// role for the action list.
			if (clanUserInfo.GetUserId() == AccountManager.userId)
			{
				Clan.you = clanUserInfo;
			}
		}

		AddTitle();
		uiTable.Reposition();
	}

	/// <summary>
	/// A missing file on the server is shown to the player as "clan does not exist" rather than the
	/// raw error.
	/// </summary>
	public void LoadClanErrorCallback(int error)
	{
		if (error == ServerError.FileNotFound)
		{
			error = ServerError.ClanNotExisted;
		}
		HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error), Color.red, 0, 2, false, 1f);
	}

	/// <summary>
	/// Restores the handler cleared by DisableBtnJoin; JoinClanFailed calls it so the player can
	/// try again.
	/// </summary>
	private void EnableBtnJoin()
	{
		btnJoin.functionName = "EventJoin";
	}

	/// <summary>
	/// With an empty function name the button sends nothing, which blocks repeat join requests
	/// while one is pending.
	/// </summary>
	private void DisableBtnJoin()
	{
		btnJoin.functionName = string.Empty;
	}

	/// <summary>
	/// Builds the clan header at the top of the table. It uses the Arabic variant of the prefab
	/// when that language is active. The name "00_" plus the prefab name sets it apart from rows,
	/// which are named by Utils.GetSortCharacters. It also sets which of Leave, Edit and Join are
	/// shown.
	/// </summary>
	private void AddTitle()
	{
		if (Localization.GetLanguageCode() == (int)Localization.Languages.Arabic)
		{
			prefabName = "0TitleBoxArabic";
		}
		else
		{
			prefabName = "0TitleBox";
		}

		child = MyPoolManager.Spawn(prefabName);
		NGUITools.AddChildNoInstantiate(uiTable.gameObject, child.gameObject, false);
		child.GetComponent<UIDragCamera>().draggableCamera = draggableCamera;
		child.localScale = new Vector3(1, 1, 1);
		child.name = "00_" + prefabName;
		Utils.SetActive(child.gameObject, true);

		child.Find("Child/TextAlignLeft/ClanName").GetComponent<UILabel>().text = Clan.current.name;
		child.Find("Child/TextAlignLeft/Description").GetComponent<UILabel>().text = ClanMessage.ParseMessage(Clan.current.description);
		child.Find("Child/TextAlignRight/LblTotalPoints").GetComponent<UILabel>().text = Clan.current.GetPoints().ToString();
		child.Find("Child/TextAlignRight/LblMembers").GetComponent<UILabel>().text = Clan.current.GetMembersStat();


		child.Find("Child/TextAlignRight/LblType").GetComponent<UILocalize>().SetText(Clan.current.GetType());
		child.Find("Child/TextAlignRight/LblRequiredTrophies").GetComponent<UILabel>().text = Clan.current.requiredTrophies.ToString();
		child.Find("Child/ClanIcon").GetComponent<UISprite>().spriteName = UIClanContent.GetFlagSpriteName(Clan.current.symbol);

		btn = child.GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "HideTipbox";

		btnJoin = child.Find("Child/BtnJoin").GetComponent<UIButtonMessage>();
		btnJoin.target = gameObject;
		btnJoin.functionName = "EventJoin";

		// No clan castle, or viewing someone else's base, means neither Leave nor Edit is offered.
		if ((Global.isViewingOther) || AccountManager.currentClanCastleLevel <= 0)
		{
			Utils.SetActive(child.Find("Child/BtnLeave").gameObject, false);
			Utils.SetActive(child.Find("Child/BtnEdit").gameObject, false);

		}
		else
		{
			// Leave is offered only in the player's own clan; Edit is shown only if the player is
			// the owner or the co-leader.
			if (AccountManager.clanId == Clan.current.id)
			{
				Utils.SetActive(child.Find("Child/BtnLeave").gameObject, true);
				btn = child.Find("Child/BtnLeave").GetComponent<UIButtonMessage>();
				btn.target = gameObject;
				btn.functionName = "EventLeave";

				btn = child.Find("Child/BtnEdit").GetComponent<UIButtonMessage>();
				btn.target = gameObject;
				btn.functionName = "EventEdit";

				if (clanOwner != null && clanOwner.GetUserId() == AccountManager.userId || (clanCoLeader != null && clanCoLeader.GetUserId() == AccountManager.userId))
				{
					Utils.SetActive(btn.gameObject.gameObject, true);
				}
				else
				{
					Utils.SetActive(btn.gameObject.gameObject, false);
				}
			}
			else
			{
				Utils.SetActive(child.Find("Child/BtnLeave").gameObject, false);
				Utils.SetActive(child.Find("Child/BtnEdit").gameObject, false);
			}
		}

		// Join is hidden in the player's own clan or without a castle. Otherwise it is grayed when
		// the player is already in a clan, the clan is closed, or trophies are too low. It stays
		// clickable so EventJoin can report the reason.
		if (AccountManager.clanId == Clan.current.id || AccountManager.currentClanCastleLevel <= 0)
		{
			Utils.SetActive(btnJoin.gameObject, false);
		}
		else
		{
			// Trophies come from the viewed base when visiting another player, otherwise from the
			// HUD.
			var userTrophy = Global.isViewingOther ? ViewOtherScreen.userTrophy : HUDUser.Instance.GetTrophies();

			if (AccountManager.clanId != string.Empty || Clan.current.policy == ClanPolicy.CLOSED
				|| userTrophy < Clan.current.requiredTrophies)
			{
				GrayScale.SetGrayScale(btnJoin.gameObject, true);
			}
			else
			{
				GrayScale.SetNormal(btnJoin.gameObject, true);
			}
		}

		NGUITools.MarkParentAsChanged(child.gameObject);
	}


	/// <summary>
	/// Spawns one pooled member row and fills it. arrayIndex is kept in the button's inputParams so
	/// EventClickRow can find the same user in Clan.current.users; index is only the shown number.
	/// </summary>
	private void AddRow(int arrayIndex, string index, string level, string clanName, string clanStatus, string troopsDonated, string troopsReceived, string trophies, int rankChanged, int league)
	{
		child = MyPoolManager.Spawn("ViewClanRow");
		NGUITools.AddChildNoInstantiate(uiTable.gameObject, child.gameObject, false);
		child.name = Utils.GetSortCharacters(arrayIndex) + "_ViewClanRow";

		btn = child.GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "EventClickRow";
		btn.inputParams = new object[] {arrayIndex};

		viewClanRowScript = child.GetComponent<ViewClanRowScript>();
		viewClanRowScript.dragCamera.draggableCamera = draggableCamera;
		viewClanRowScript.lblIndex.text = index + ".";
		viewClanRowScript.levelLabel.text = level;
		viewClanRowScript.lblClan.text = Utils.ChatUnescape(clanName);
		// The name label is drawn at half scale. Names wider than 400 switch to ShrinkContent and
		// are clamped to 400. Destroy sets the mode back to ResizeFreely for pooled rows.
		viewClanRowScript.lblClan.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
		if (viewClanRowScript.lblClan.width > 400)
		{
			viewClanRowScript.lblClan.overflowMethod = UILabel.Overflow.ShrinkContent;
			viewClanRowScript.lblClan.width = 400;
		}
		viewClanRowScript.iconRank.spriteName = UILeaderboard.rankIcons[3];

		viewClanRowScript.iconClan.spriteName = UIClanContent.GetFlagSpriteName(Clan.current.symbol);
		viewClanRowScript.lblClanStatus.text = Localization.instance.Get(clanStatus);
		viewClanRowScript.troopsDonated.transform.Find("LblTroopsDonatedValue").GetComponent<UILabel>().text = troopsDonated;
		viewClanRowScript.troopsReceived.transform.Find("LblTroopsReceivedValue").GetComponent<UILabel>().text = troopsReceived;

		viewClanRowScript.trophyNumb.text = trophies;
		child.localScale = new Vector3(1, 1, 1);

		ShowRankStatus(child, rankChanged);

		// The player's own row gets the brown background and no question-mark icon, since
		// EventClickRow opens no tip box for it.
		if (Clan.current.users[arrayIndex].GetUserId() == AccountManager.userId)
		{
			viewClanRowScript.background.spriteName = "Global_Window_DivBrown";
			Utils.SetActive(viewClanRowScript.questMarkIcon, false);
		}
		else
		{
			viewClanRowScript.background.spriteName = "Global_Window_DivBlue";
			Utils.SetActive(viewClanRowScript.questMarkIcon, true);
		}

		// A league of zero or less means no league, shown as a blank badge with an empty level
		// label.
		if (league > 0)
		{
			viewClanRowScript.leagueIcon.spriteName = UIMyLeagueContent.leagueSpriteNames[HUDUser.Instance.GetLeagueType(league)];
			viewClanRowScript.leagueLevel.text = HUDUser.Instance.GetLeagueLevelString(league);
		}
		else
		{
			viewClanRowScript.leagueIcon.spriteName = "LeagueBadge_Blank";
			viewClanRowScript.leagueLevel.text = string.Empty;
		}

		// Re-anchoring the row background lets a reused pooled row fit its new content.
		if (viewClanRowScript.mBackground != null)
		{
			viewClanRowScript.mBackground.ResetAnchors();
			viewClanRowScript.mBackground.UpdateAnchors();
		}
	}

	/// <summary>
	/// A negative change means the member moved up and a positive one means they moved down; the
	/// label shows the absolute value. For example, -3 shows the rank-up icon with "3" in
	/// rankUpColor, +2 shows the rank-down icon with "2", and 0 shows only the Equal marker.
	/// </summary>
	private void ShowRankStatus(Transform row, int aValue)
	{
		UITopClansContent.RankStatus rankStatus = UITopClansContent.RankStatus.KEEP;

		if (aValue < 0)
		{
			rankStatus = UITopClansContent.RankStatus.UP;
		}
		else if (aValue > 0)
		{
			rankStatus = UITopClansContent.RankStatus.DOWN;
		}

		aValue = Mathf.Abs(aValue);

		Transform greenZero = row.Find("Child/RankStatus/Change");
		Transform zero = row.Find("Child/RankStatus/Equal");

		switch (rankStatus)
		{
			case UITopClansContent.RankStatus.KEEP:
				NGUITools.SetActive(zero.gameObject, true);
				NGUITools.SetActive(greenZero.gameObject, false);
				break;
			case UITopClansContent.RankStatus.UP:
				NGUITools.SetActive(zero.gameObject, false);
				NGUITools.SetActive(greenZero.gameObject, true);
				greenZero.Find("Icon").GetComponent<UISprite>().spriteName = "Leaderboard_Standing_RankUp";
				UILabel ranklabel = greenZero.Find("Label").GetComponent<UILabel>();
				ranklabel.text = aValue.ToString();
				ranklabel.color = rankUpColor;
				break;
			case UITopClansContent.RankStatus.DOWN:
				NGUITools.SetActive(zero.gameObject, false);
				NGUITools.SetActive(greenZero.gameObject, true);
				greenZero.Find("Icon").GetComponent<UISprite>().spriteName = "Leaderboard_Standing_RankDown";
				ranklabel = greenZero.Find("Label").GetComponent<UILabel>();
				ranklabel.text = aValue.ToString();
				ranklabel.color = rankDownColor;
				break;
		}
	}

	private void EventVisit()
	{
		UIManager.Instance.EvenVisit(selectedClanUser.userId);
	}

	/// <summary>
	/// Each promote or demote handler closes open popups, then opens a confirm popup carrying the
	/// selected user; the tip box closes even when no user is selected.
	/// </summary>
	private void EventPromoteToClanLeader(GameObject obj)
	{
		if (selectedClanUser != null)
		{

			UIPopup.Instance.CloseAllNoAnimation();
			UIManager.Instance.OpenPopupConfirm(UIPopup.PopupType.PROMOTE_TO_CLAN_LEADER, selectedClanUser.ToSFSObject());
		}
		NGUITools.SetActive(tipBox.gameObject, false);
	}

	private void EventPromoteToClanCoLeader(GameObject obj)
	{
		if (selectedClanUser != null)
		{

			UIPopup.Instance.CloseAllNoAnimation();
			UIManager.Instance.OpenPopupConfirm(UIPopup.PopupType.PROMOTE_TO_CLAN_COLEADER, selectedClanUser.ToSFSObject());
		}
		NGUITools.SetActive(tipBox.gameObject, false);
	}

	private void EventPromoteToClanElder(GameObject obj)
	{
		if (selectedClanUser != null)
		{

			UIPopup.Instance.CloseAllNoAnimation();
			UIManager.Instance.OpenPopupConfirm(UIPopup.PopupType.PROMOTE_TO_CLAN_ELDER, selectedClanUser.ToSFSObject());
		}
		NGUITools.SetActive(tipBox.gameObject, false);
	}

	private void EventDemoteToClanMember(GameObject obj)
	{
		if (selectedClanUser != null)
		{

			UIPopup.Instance.CloseAllNoAnimation();
			UIManager.Instance.OpenPopupConfirm(UIPopup.PopupType.DEMOTE_TO_CLAN_MEMBER, selectedClanUser.ToSFSObject());
		}
		NGUITools.SetActive(tipBox.gameObject, false);
	}

	private void EventDemoteToClanElder(GameObject obj)
	{
		if (selectedClanUser != null)
		{

			UIPopup.Instance.CloseAllNoAnimation();
			UIManager.Instance.OpenPopupConfirm(UIPopup.PopupType.DEMOTE_TO_CLAN_ELDER, selectedClanUser.ToSFSObject());
		}
		NGUITools.SetActive(tipBox.gameObject, false);
	}

	/// <summary>
	/// When visiting another base, kicking is refused with a message and the tip box stays open.
	/// </summary>
	private void EventKickOut(GameObject obj)
	{
		if (!Global.isViewingOther)
		{
			if (selectedClanUser != null)
			{

				UIPopup.Instance.CloseAllNoAnimation();
				UIManager.Instance.OpenPopupConfirm(UIPopup.PopupType.KICK_OUT_CLAN, selectedClanUser.ToSFSObject());
			}
			NGUITools.SetActive(tipBox.gameObject, false);
		}
		else
		{
			HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("Cant_Kick_Member_When_Visit"), Color.red, 0, 2, false, 1f);
		}
	}

	/// <summary>
	/// Opens the tip box for the tapped row, or closes it. It closes when a join is pending, when
	/// the row with the open box is tapped again, or when the row is the player's own. Then it
	/// places the box beside the row and keeps it inside the tip-box camera's view.
	/// </summary>
	private void EventClickRow(UIButtonMessage button)
	{
		if (startTimeConnect != null)
		{
			HideTipbox();
			return;
		}

		int clickIndex = (int)button.inputParams[0];

		if (tipBox.gameObject.active && currentIndex == clickIndex)
		{
			HideTipbox();
			return;
		}

		lastClickedRow = button.gameObject;
		currentIndex = clickIndex;
		selectedClanUser = Clan.current.users[currentIndex];

		if (selectedClanUser.GetUserId() == AccountManager.userId)
		{
			NGUITools.SetActive(tipBox.gameObject, false);
			return;
		}

		NGUITools.SetActive(tipBox.gameObject, true);
		tipboxContent.localPosition = Vector3.zero;

		List<ClanRole.Action> actions = new List<ClanRole.Action>();

		// In a clan other than the player's own the only action offered is Visit; inside their own
		// clan the actions depend on the player's role against the target's role.
		if (Clan.current.id != AccountManager.clanId)
		{
			actions = new List<ClanRole.Action>();
			actions.Add(ClanRole.Action.VISIT);
		}
		else
		{
			actions = ClanRole.GetActions(Clan.you.role, selectedClanUser.role);
		}
		SelectTipBoxActions(actions);

		Utils.SetPositionY(tipBox, button.gameObject.transform.position.y);
		tipBox.Find("Content/Label").GetComponent<UILabel>().text = Utils.ChatUnescape(selectedClanUser.name);

		actionUiTable.Reposition();
		// The tip-box camera follows the scrolled list camera at cameraGap below it, so the box
		// lines up with the row on screen.
		cameraTipBox.transform.position = new Vector3(cameraTipBox.transform.position.x, cam.transform.position.y + cameraGap, cameraTipBox.transform.position.z);
		Utils.SetPositionY(tipBox, button.gameObject.transform.position.y);
		// Resetting the anchor and stretch makes the background fit the buttons left by
		// SelectTipBoxActions before its corners are measured.
		backgroundAnchor.Reset();
		backgroundStretch.Reset();
		// This compares the background's last world corner with the bottom side of the camera's
		// view. If the corner lies further out, the content is lifted by the difference. For
		// example, a bottom at -1.2 against a view bottom at -1.0 lifts the box by 0.2.
		Vector3 bottom = tipBoxBackground.worldCorners[tipBoxBackground.worldCorners.Length - 1];
		Vector3 bottomView = NGUITools.GetSides(cameraTipBox)[3];
		if (Mathf.Abs(bottom.y) > Mathf.Abs(bottomView.y))
		{
			tipboxContent.position = new Vector3(tipboxContent.position.x, tipboxContent.position.y + (Mathf.Abs(bottom.y) - Mathf.Abs(bottomView.y)), tipboxContent.position.z);
		}

	}

	private void HideTipbox()
	{
		NGUITools.SetActive(tipBox.gameObject, false);
	}

	/// <summary>
	/// For each entry of ClanRole.FULL_ACTIONS, the button at the same index in
	/// ClanRole.ACTION_BUTTONS is shown if the action is in the list and hidden otherwise. Each
	/// match is removed from the list passed in, so a duplicate action still matches only once per
	/// FULL_ACTIONS entry. For example, [VISIT] shows only the Visit button and leaves the list
	/// empty.
	/// </summary>
	private void SelectTipBoxActions(List<ClanRole.Action> actions)
	{
		int arraySize = ClanRole.FULL_ACTIONS.Count;

		for (int j = 0; j < arraySize; j++)
		{
			int index = -1;
			for (int i = 0; i < actions.Count; i++)
			{
				if (actions[i] == ClanRole.FULL_ACTIONS[j])
				{
					index = i;
					break;
				}
			}
			if (index != -1)
			{
				NGUITools.SetActive(tipBox.Find("Content/Table/" + ClanRole.ACTION_BUTTONS[j]).gameObject, true);
				actions.RemoveAt(index);
			}
			else
			{
				NGUITools.SetActive(tipBox.Find("Content/Table/" + ClanRole.ACTION_BUTTONS[j]).gameObject, false);
			}
		}
	}

	private void EventLeave(GameObject obj)
	{
		UIPopup.Instance.SetContent(UIPopup.PopupType.LEAVE_CLAN, null, null);
	}

	/// <summary>
	/// After leaving, the clan popup reopens on the create-clan tab and the reset clan state is
	/// saved.
	/// </summary>
	public void LeaveClanSucceeded()
	{
		AccountManager.ResetClan();
		UIPopup.Instance.popupClan.Open(UIClan.TabType.CLAN_CASTLE_CREATE_CLAN, false, true);
		Manager.gameData.Save();
	}

	public void LeaveClanFailed(int error)
	{
		HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error), Color.red, 0, 2, false, 1f);
	}

	/// <summary>
	/// If the clan popup is already open, it switches in place to the edit tab; otherwise all
	/// popups close and the clan popup opens on that tab.
	/// </summary>
	private void EventEdit(GameObject obj)
	{
		if ((UIPopup.Instance.popupClan != null) && (UIPopup.Instance.popupClan.gameObject.active))
		{
			UIClan.Instance.ChangeTab(UIClan.TabType.CLAN_CASTLE_MY_CLAN);
			UIClan.Instance.ChangeContent(UIClan.TabType.CLAN_CASTLE_EDIT_CLAN, UIClan.TabType.CLAN_CASTLE_SEARCH_CLAN, true);
		}
		else
		{
			UIPopup.Instance.CloseAllNoAnimation();
			UIPopup.Instance.SetContent(UIPopup.PopupType.CLAN, null, new object[] { false, UIClan.TabType.CLAN_CASTLE_EDIT_CLAN, true });
		}
	}

	/// <summary>
	/// Success callback of the server search started by EventJoin; sends the stored join request
	/// once and clears the id.
	/// </summary>
	void SwitchSFSServerCallback()
	{
		if (publicClanIdToJoin != string.Empty)
		{
			SFSConnector.Self.JoinClan(publicClanIdToJoin, DEFAULT_MESSAGE, gameObject, "JoinClanSucceeded", "JoinClanFailed");
			publicClanIdToJoin = string.Empty;
		}
	}
		

	/// <summary>
	/// Checks, in order, that the player has no clan and has enough trophies, then acts on the
	/// clan's policy. Public clans are joined directly once the full, banned and feature-locked
	/// checks pass. Invite-only clans open a join-request confirm popup. Any other policy shows the
	/// clan-closed message.
	/// </summary>
	private void EventJoin(GameObject obj)
	{
		HideTipbox();

		if (AccountManager.clanId == string.Empty)
		{
			var userTrophy = Global.isViewingOther ? ViewOtherScreen.userTrophy : HUDUser.Instance.GetTrophies();

			if (userTrophy < Clan.current.requiredTrophies)
				HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("Error_NOT_ENOUGH_TROPHIES_TO_JOIN_CLAN"), Color.red, 0, 2, false, 1f);
			else
			{
				if (Clan.current.policy == ClanPolicy.PUBLIC)
				{
					if (Clan.current.IsFull())
						HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("FlyText_ClanFull"), Color.red, 0, 2, false, 1f);
					else if (AccountManager.IsBanned(Clan.current.id))
						HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("Error_CLAN_IS_BANNED"), Color.red, 0, 2, false, 1f);
					else if (AccountManager.IsClanFeatureLocked())
						HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("Error_CLAN_FEATURE_OF_YOU_IS_LOCKED"), Color.red, 0, 2, false, 1f);
					else
					{
						// The Join button stays disabled until JoinClanFailed re-enables it.
						DisableBtnJoin();

						// When a server must be found first, the clan id is stored for
						// SwitchSFSServerCallback. EventJoin is also the error callback of the
						// search, so a failed search runs these checks again.
						if (GameConstants.SHOULD_FIND_SFS_SERVER)
						{
							publicClanIdToJoin = Clan.current.id;
							SFSConnector.Self.FindSFSServer(Clan.current.id, true, gameObject, "SwitchSFSServerCallback", "EventJoin");
						}
						else
						{
							// In this branch the success and failure callbacks go to the UIManager
							// object, not to this view.
							SFSConnector.Self.JoinClan(Clan.current.id, DEFAULT_MESSAGE, UIManager.Instance.gameObject, "JoinClanSucceeded", "JoinClanFailed");
						}


						// The start time is recorded only when this call opens the connecting
						// popup, so the minimum wait in JoinClanSucceeded is timed from the
						// popup's opening.
						if ((UIPopup.Instance.popupConnectingServer == null) || (!UIPopup.Instance.popupConnectingServer.gameObject.active))
						{
							startTimeConnect = SFSConnector.GetCurrentServerTime();
							UIManager.Instance.OpenPopupConnectingServer("WaitForJoiningText");
						}
					}
				}
				else if (Clan.current.policy == ClanPolicy.INVITE_ONLY)
				{
					if (AccountManager.IsClanFeatureLocked())
						HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("Error_CLAN_FEATURE_OF_YOU_IS_LOCKED"), Color.red, 0, 2, false, 1f);
					else if (AccountManager.IsBanned(Clan.current.id))
						HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("Error_CLAN_IS_BANNED"), Color.red, 0, 2, false, 1f);
					else
						UIManager.Instance.OpenPopupConfirm(UIPopup.PopupType.SEND_JOIN_CLAN_REQUEST, Clan.current.ToSFSObject());
				}
				else
				{
					HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("FlyText_ClanClosed"), Color.red, 0, 2, false, 1f);
				}
			}
		}
		else
		{
			HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("Flytext_AlreadyInClan"), Color.red, 0, 2, false, 1f);
		}
	}

	/// <summary>
	/// Coroutine run on a successful join. It stores the new clan and, for public clans, the member
	/// role, name and symbol. It keeps waiting until 1.7 seconds have passed since
	/// startTimeConnect, then shows the joined message and saves. For example, a reply 0.5 seconds
	/// after the start polls every 0.2 seconds until at least 1.7 seconds have passed.
	/// </summary>
	public IEnumerator JoinClanSucceeded(ISFSObject joinData)
	{
		UIPopup.Instance.CloseAll();
		string clanId = joinData.GetUtfString("clanId");
		int clanPolicy = joinData.GetInt("joinPolicy");

		ClanCastle.JoinClanSuccessed(clanId);
		if (clanPolicy == ClanPolicy.PUBLIC)
		{
			AccountManager.SetClanInfo(clanId, ClanRole.MEMBER, true);
			AccountManager.clanName = joinData.GetUtfString("clanName");
			AccountManager.clanSymbol = joinData.GetInt("clanSymbol");
		}
		ObjectManager.Instance.clanCastle.SetButtonsInfo();

		while ((startTimeConnect != null)
			&& (SFSConnector.GetCurrentServerTime().Subtract((DateTime)startTimeConnect).TotalSeconds < 1.7))
		{
			yield return new WaitForSeconds(0.2f);
		}

		if (clanPolicy == ClanPolicy.PUBLIC)
		{
			yield return new WaitForSeconds(0.4f);
			HUDRoot.Instance.AddFlyText(Vector3.zero, StringProcessor.GetProcessString("FlyText_InClan",
                new string[] {"clanName"},
                new string[] {AccountManager.clanName}), Color.red, 1.5f, 2, false, 1f);
		}

		// Clearing the start time here lets row taps open the tip box again.
		startTimeConnect = null;
		UIClanChat.Instance.ShowClanInfoOnChat();
		Manager.gameData.Save();   

		// The join is logged with its clan, policy and user as JSON.
		JSONObject logInfo = new JSONObject();
		logInfo.Add("command", "Join");
		logInfo.Add("clanId", clanId);
		logInfo.Add("policy", (double)clanPolicy);
		logInfo.Add("clanName", AccountManager.clanName);
		logInfo.Add("targetUser", AccountManager.userId);

		LogManager.Instance.WriteLog(LogManager.LogCode.JoinSendRequest, SFSConnector.GetCurrentServerTime(), logInfo.ToString(), logInfo);
	}

	/// <summary>
	/// Closes the connecting popup only if it is showing and clears the pending join, so the Join
	/// button and row taps work again.
	/// </summary>
	public void JoinClanFailed(int error)
	{
		if ((UIPopup.Instance.popupConnectingServer != null) && (UIPopup.Instance.popupConnectingServer.gameObject.active))
		{
			UIPopup.Instance.popupConnectingServer.ClosePopup();
			startTimeConnect = null;
		}
		HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error), Color.red, 0, 2, false, 1f);
		EnableBtnJoin();
	}

	/// <summary>
	/// Hides this view, shows the profile view and its back button under whichever parent holds
	/// this view, and asks for the profile. The data comes back to the UIManager object.
	/// </summary>
	private void EventViewProfile()
	{
		Utils.Log("View profile : " + selectedClanUser.userId);
		HideTipbox();
		Utils.SetActive(thisTransform.gameObject, false);

		if ((UILeaderboard.Instance != null) && (transform.parent == UILeaderboard.Instance.transform))
		{
			UILeaderboard.Instance.ShowBtnBackWhenViewProfile(gameObject);
			Utils.SetActive(UILeaderboard.Instance.viewProfile.gameObject, true);
		}
		else if ((UIClan.Instance != null) && (transform.parent == UIClan.Instance.transform))
		{
			UIClan.Instance.ShowBtnBackWhenViewProfile(gameObject);
			Utils.SetActive(UIClan.Instance.ccViewProfile.gameObject, true);
		}

		UIManager.Instance.EvenViewProfile(selectedClanUser.userId, UIManager.Instance.gameObject);

	}

	/// <summary>
	/// Sends profile data to the profile view of the leaderboard or of the clan popup, whichever is
	/// this view's parent, or else to the standalone profile screen.
	/// </summary>
	private void LoadDataViewProfileCallback(ISFSObject data)
	{
		if ((UILeaderboard.Instance != null) && (transform.parent == UILeaderboard.Instance.transform))
		{
			UILeaderboard.Instance.viewProfile.SetContent(data);
		}
		else if ((UIClan.Instance != null) && (transform.parent == UIClan.Instance.transform))
		{
			UIClan.Instance.ccViewProfile.SetContent(data);
		}
		else
		{
			UIViewProfile.Instance.SetContent(data);
		}
	}

	private void LoadDataViewProfileErrorCallback(int errorCode)
	{
		Utils.Log("LoadDataViewProfileErrorCallback: " + errorCode);
	}

	void HandleErrorParse(int error)
	{
		LoadingTransition.Instance.FadeOut();
		HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error), Color.red, 0, 2, false, 1f);
	}

	/// <summary>
	/// Puts the overflow mode of every row's name label back to ResizeFreely before returning this
	/// view to the pool, undoing the ShrinkContent set in AddRow. Nothing happens if Init never
	/// ran.
	/// </summary>
	public void Destroy()
	{
		if (thisTransform != null)
		{
			for (int i = 0; i < uiTable.children.Count; i++)
			{
				if (uiTable.children[i] != null && uiTable.children[i].GetComponent<ViewClanRowScript>() != null)
				{
					uiTable.children[i].GetComponent<ViewClanRowScript>().lblClan.overflowMethod = UILabel.Overflow.ResizeFreely;
				}
			}
			MyPoolManager.Despawn(thisTransform);
		}
	}
}
