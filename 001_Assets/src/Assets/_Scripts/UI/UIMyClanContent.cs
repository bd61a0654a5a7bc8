/*
 * Loads the player's clan from the server and shows its members in a scrollable NGUI table, with a
 * clan title box and a tip box of role actions for each member. Init caches the cameras, the table
 * and the tip box, and wires every button to a method here by name; it must run before Open. Open
 * clears the table and calls SFSConnector.LoadClan. LoadClanCallback stores Clan.current, and
 * Display then spawns pooled rows through AddRow and a title through AddTitle. A row click sets
 * selectedClanUser and currentIndex and opens the tip box, and the action handlers read that
 * selection to open confirm popups.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Logging;
using Sfs2X.Requests;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;

public class UIMyClanContent : MonoBehaviour
{
	Transform thisTransform;
	UILabel lblName;
	UILabel lblTotalPoints;
	UILabel lblMembers;
	UILabel lblRequiredTrophies;
	UILabel lblType;
	UIButtonMessage btnLeave;
	UIButtonMessage btnEdit;
	UIButtonMessage btn;
	UITable uiTable;
	Transform child;

	UILabel nameLable;

	private UIDraggableCamera draggableCamera;
	private Camera cam;

	private bool mIsVisible;

	private Vector2 pos;

	/// <summary>
	/// Set true only after a successful load. Open resets it before testing it, so in Open only
	/// isLoadingData can block a new request.
	/// </summary>
	private bool isLoaded;

	UILabel lblRowIndex;
	UILabel lblRowLevel;
	UILabel lblRowClan;
	UILabel lblRowClanStatus;
	UILabel lblTroopsDonatedValue;
	UILabel lblTroopsReceivedValue;
	UILabel lblTrophyNumber;
	
	/// <summary>
	/// Set by Display to the last user whose IsOwner is true; AddTitle uses it to decide whether
	/// the Edit button shows.
	/// </summary>
	ClanUserInfo clanOwner;
	ClanUserInfo clanCoLeader;
	/// <summary>
	/// Set by EventClickRow and read by every tip box action handler.
	/// </summary>
	ClanUserInfo selectedClanUser;
	GameObject lastClickedRow;

	/// <summary>
	/// Display sets this false, and the UpdateUsername coroutine sets it true once it finishes.
	/// </summary>
	bool startUpdate = false;

	/// <summary>
	/// Holds the pool key while spawning, then the "00_"-prefixed child name, which UpdateUsername
	/// uses to skip the title row.
	/// </summary>
	string titleBoxName;

	UIAnchor backgroundAnchor;
	UIStretch backgroundStretch;
	UISprite tipBoxBackground;
	Transform tipboxContent;

	/// <summary>
	/// Scratch reference reused by AddRow and Destroy for the row currently being handled.
	/// </summary>
	ViewClanRowScript viewClanRowScript;

	#region TipBox
	public Camera cameraTipBox;
	public Transform tipBox;
	public UITable actionUiTable;
	/// <summary>
	/// Label colours for rank changes, with channels scaled from 0–255 to 0–1: greenish for a rise
	/// and reddish for a fall.
	/// </summary>
	Color rankUpColor = new Color(66f/255, 171f/255, 66f/255);
	Color rankDownColor = new Color(198f/255, 95f/255, 95f/255);
	/// <summary>
	/// -1 means no row is selected; EventClickRow compares it with the clicked row so a second
	/// click on the same row closes the tip box.
	/// </summary>
	int currentIndex = -1;
	/// <summary>
	/// Added to the list camera's y when EventClickRow lines up the tip box camera with it.
	/// </summary>
	float cameraGap = -0.15f;
	#endregion

	/// <summary>
	/// Wires this panel's own button to HideTipbox, so a tap on empty space closes the tip box. The
	/// btn field is reused for each button it wires.
	/// </summary>
	public void Init()
	{
		thisTransform = transform;

		btn = thisTransform.GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "HideTipbox";

		cam = thisTransform.Find("Camera").GetComponent<Camera>();

		uiTable = thisTransform.Find("DragContent").GetComponent<UITable>();

		draggableCamera = thisTransform.Find("Camera").GetComponent<UIDraggableCamera>();

		// The draggable camera sends OnDragReleased to this object.
		draggableCamera.eventHandler = gameObject;
		draggableCamera.eventName = "OnDragReleased";

		NGUITools.SetActive(tipBox.gameObject, false);
		//TipBox
		btn = tipBox.Find("Content/Table/00_BtnViewProfile").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "EventViewProfile";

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

		// btn still points at the kick-out button here, so only that button is grayed while
		// viewing another player.
		if (Global.isViewingOther)
		{
			GrayScale.SetGrayScale(btn.gameObject, true);
		}
		isLoaded = false;

		tipboxContent = tipBox.Find("Content");
		NGUITools.SetActive(tipBox.gameObject, false);
		backgroundAnchor = tipBox.Find("Content/Background").GetComponent<UIAnchor>();
		backgroundStretch = tipBox.Find("Content/Background").GetComponent<UIStretch>();
		tipBoxBackground = tipBox.Find("Content/Background").GetComponent<UISprite>();
		nameLable = tipBox.Find("Content/Label").GetComponent<UILabel>();
		// UHD padding is exactly double the normal padding: -46,-110 against -23,-55.
		if (Global.isUHD)
			backgroundStretch.borderPadding = new Vector2(-46, -110);
		else 
			backgroundStretch.borderPadding = new Vector2(-23, -55);
	}

	/// <summary>
	/// Closes the tip box as soon as a drag starts, so it doesn't stay over rows that have scrolled
	/// away.
	/// </summary>
	void OnDragReleased(bool dragStarted)
	{
		if(dragStarted)
			HideTipbox();
	}

	/// <summary>
	/// Row children with a ViewClanRowScript go back to the pool. Any other child, such as the
	/// title box, is destroyed at once. The table is then repositioned over what is left.
	/// </summary>
	public void ClearTableContent()
	{
		foreach (Transform item in uiTable.children)
		{
			if (item != null)
			{
				if (item.GetComponent<ViewClanRowScript>() != null)
					MyPoolManager.Despawn(item);
				else
					DestroyImmediate(item.gameObject);
			}
		}
		uiTable.Reposition();
	}

	public void ClearOnClose()
	{
		isLoaded = false;
	}

	/// <summary>
	/// The reply comes back by method name: LoadClanCallback on success, LoadClanErrorCallback on
	/// failure.
	/// </summary>
	public void Open()
	{
		isLoaded = false;

		NGUITools.SetActive(tipBox.gameObject, false);
		if (!isLoaded && !isLoadingData) 
		{
			ClearTableContent();
			isLoadingData = true;
			SFSConnector.Self.LoadClan(AccountManager.clanId, gameObject, "LoadClanCallback", "LoadClanErrorCallback");
		}
	}

	/// <summary>
	/// Stops duplicate requests while one is pending. OnDisable clears it, so a load cut short by
	/// hiding the panel doesn't block the next Open.
	/// </summary>
	bool isLoadingData = false;
	void OnDisable()
	{
		isLoadingData = false;
	}

	/// <summary>
	/// Replaces the shared Clan.current before Display reads it. The loading flags are cleared only
	/// after the table is built.
	/// </summary>
	public void LoadClanCallback(JSONObject clanJsonObject)
	{
		Clan.current = new Clan(clanJsonObject);
		Display();
		isLoaded = true;
		isLoadingData = false;
	}

	public void LoadClanErrorCallback(int error)
	{
		// Error code 1 is remapped to 34 before ServerError.ToString turns it into the red fly
		// text.
		if (error == 1)
			error = 34;
		isLoadingData = false;
		HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error), Color.red, 0f,2f,false,1f,0f, 0.5f,0f,true);
	}

	/// <summary>
	/// Returns early if the table already has children, so a repeated callback can't add duplicate
	/// rows.
	/// </summary>
	private void Display()
	{
		if (uiTable.children.Count > 0)
			return;
		startUpdate = false;
		NGUITools.SetActive(tipBox.gameObject, false);

		int userCount = Clan.current.users.Count;
		// Rows follow server order, and the shown position is i+1, so the first user gets "1".
		for (int i = 0; i < userCount; ++i)
		{
			ClanUserInfo user = Clan.current.users[i];
			if (user.IsOwner())
			{
				clanOwner = Clan.current.users[i];
			}
			// Clan.you is only assigned when a match is found here; it is not cleared beforehand.
			if (user.GetUserId() == AccountManager.userId)
				Clan.you = user;
			AddRow(	i, 
			       (i+1).ToString(),
			       user.level.ToString(),
			       user.league,
			       user.name,
			       user.GetRole(),
			       user.troopsDonated.ToString("N0"),
			       user.troopsReceived.ToString("N0"),
			       user.trophies.ToString("N0"),
			       user.rankChanged,
			       Clan.current.users.Count);
		}
		AddTitle();
		uiTable.Reposition ();
	}

	/// <summary>
	/// Waits one frame so labels have their new sizes, then repositions each row's NameTable,
	/// skipping the title child.
	/// </summary>
	IEnumerator UpdateUsername()
	{
		yield return null;
		int countTable = uiTable.children.Count;
		for (int i = 0; i < countTable; i++)
        {
            if (uiTable.children[i].name != titleBoxName)
            {
				uiTable.children[i].Find("Child/NameTable").GetComponent<UITable>().Reposition();
            }
        }
		startUpdate = true;
	}

	void AddTitle()
	{
		// Language code 1 picks the Arabic variant of the title prefab from the pool.
		titleBoxName = Localization.GetLanguageCode() == 1? "0TitleBoxArabic" : "0TitleBox";
		child = MyPoolManager.Spawn (titleBoxName);
		NGUITools.AddChildNoInstantiate(uiTable.gameObject, child.gameObject);
		titleBoxName = "00_"+titleBoxName;
		child.name = titleBoxName;

		child.Find ("Child/TextAlignLeft/ClanName").GetComponent<UILabel>().text = Clan.current.name;
		child.Find ("Child/TextAlignLeft/Description").GetComponent<UILabel>().text = ClanMessage.ParseMessage( Clan.current.description);
		child.Find ("Child/TextAlignRight/LblTotalPoints").GetComponent<UILabel>().text = Clan.current.GetPoints().ToString();
		child.Find ("Child/TextAlignRight/LblMembers").GetComponent<UILabel>().text = Clan.current.GetMembersStat();
		child.Find ("Child/TextAlignRight/LblType").GetComponent<UILocalize>().SetText(Clan.current.GetType());
		child.Find ("Child/TextAlignRight/LblRequiredTrophies").GetComponent<UILabel>().text = Clan.current.requiredTrophies.ToString();
		child.Find ("Child/ClanIcon").GetComponent<UISprite>().spriteName = UIClanContent.GetFlagSpriteName(Clan.current.symbol);
        // The Join button is always hidden in this view.
        Utils.SetActive(child.Find("Child/BtnJoin").gameObject, false);

        btnLeave = child.Find("Child/BtnLeave").GetComponent<UIButtonMessage>();
		// While viewing another player, Leave and Edit are both hidden.
		if (Global.isViewingOther)
		{
			Utils.SetActive(btnLeave.gameObject, false);
			NGUITools.SetActive(child.Find("Child/BtnEdit").gameObject, false);
		}
		else 
		{
            btnLeave.target = gameObject;
            btnLeave.functionName = "EventLeave";
            Utils.SetActive(btnLeave.gameObject, true);

            btn = child.GetComponent<UIButtonMessage>();
            btn.target = gameObject;
            btn.functionName = "HideTipbox";
            btn = child.Find("Child/BtnEdit").GetComponent<UIButtonMessage>();
            btn.target = gameObject;
            btn.functionName = "EventEdit";
            NGUITools.SetActive(btn.gameObject, true);
            // Edit starts visible, is hidden unless the found owner is the current user, then is
            // shown again if Clan.you is a co-leader. So with no owner found and a co-leader
            // viewer, Edit is visible.
            if (clanOwner == null)
            {
                NGUITools.SetActive(btn.gameObject, false);
            }
            else
            {
                if (clanOwner.GetUserId() != AccountManager.userId)
                    NGUITools.SetActive(btn.gameObject, false);
            }
            if (Clan.you != null)
            {
                if (Clan.you.IsCoLeader())
                {
                    NGUITools.SetActive(btn.gameObject, true);
                }
            }
        }
        child.GetComponent<UIDragCamera>().draggableCamera = draggableCamera;
		child.localScale = new Vector3 (1,1,1);
	}

	/// <summary>
	/// The row is named with sort characters from arrayIndex. Its click passes {arrayIndex,
	/// clanName}, which EventClickRow reads back; clanName holds the member's name.
	/// </summary>
	void AddRow(int arrayIndex, string index, string level, int league, string clanName, string clanStatus, string troopsDonated, string troopsReceived, string trophies, int rankChanged, int userCount)
	{
		child = MyPoolManager.Spawn ("ViewClanRow");
		viewClanRowScript = child.GetComponent<ViewClanRowScript>();
		NGUITools.AddChildNoInstantiate(uiTable.gameObject, child.gameObject);
		child.name = Utils.GetSortCharacters(arrayIndex) + "_ViewClanRow";

		btn = child.GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "EventClickRow";
		btn.inputParams = new object[] {arrayIndex, clanName};
		
		// The player's own row gets the brown background with no name background; every other row
		// gets blue with a name background.
		if (Clan.current.users[arrayIndex].GetUserId() == AccountManager.userId)
        {
			child.Find("Child/Background").GetComponent<UISprite>().spriteName = "Global_Window_DivBrown";
			Utils.SetActive(child.Find("Child/NameTable/MBackground").gameObject, false);
        }
		else
        {
			child.Find("Child/Background").GetComponent<UISprite>().spriteName = "Global_Window_DivBlue";
			Utils.SetActive(child.Find("Child/NameTable/MBackground").gameObject, true);
		}

		viewClanRowScript.iconRank.spriteName = UILeaderboard.rankIcons[3];
		viewClanRowScript.dragCamera.draggableCamera = draggableCamera;
		
		viewClanRowScript.lblIndex.text = index;
		viewClanRowScript.levelLabel.text = level;

		// The label is first allowed to resize freely so its width matches the text; a wider label
		// is then capped at 340 and set to shrink its content.
		viewClanRowScript.lblClan.overflowMethod = UILabel.Overflow.ResizeFreely;
		viewClanRowScript.lblClan.text = Utils.ChatUnescape(clanName);
		if (viewClanRowScript.lblClan.width>340)
		{
			viewClanRowScript.lblClan.overflowMethod = UILabel.Overflow.ShrinkContent;
			viewClanRowScript.lblClan.width = 340;
		}
		viewClanRowScript.lblClan.transform.localScale = new Vector3(0.5f,0.5f,1);
		if (viewClanRowScript.lblClan.width>400)
		{
			viewClanRowScript.lblClan.overflowMethod = UILabel.Overflow.ShrinkContent;
			viewClanRowScript.lblClan.width = 400;
		}
		NGUITools.SetActive(viewClanRowScript.lblClanStatus.gameObject, true);
		viewClanRowScript.lblClanStatus.text = Localization.instance.Get(clanStatus);

		NGUITools.SetActive(viewClanRowScript.iconClan.gameObject, true);
		viewClanRowScript.iconClan.spriteName = UIClanContent.GetFlagSpriteName(Clan.current.symbol);

		viewClanRowScript.troopsDonated.transform.Find("LblTroopsDonatedValue").GetComponent<UILabel>().text = troopsDonated;
		viewClanRowScript.troopsReceived.transform.Find("LblTroopsReceivedValue").GetComponent<UILabel>().text = troopsReceived;

		viewClanRowScript.trophyNumb.text = trophies;

		// In a one-member clan both rank markers are hidden.
		if(userCount == 1)
		{
			ShowRankStatus (child.transform, rankChanged, false);
		}
		else
		{
			ShowRankStatus (child.transform, rankChanged, true);
		}
		
		child.localScale = new Vector3(1, 1, 1);
		child.localPosition = new Vector3(0, 0,-1);

		// A league above 0 maps to a badge sprite and a level string through HUDUser; 0 or less
		// shows a blank badge and empty text.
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

		// Rows come from a pool, so the anchors of mBackground are reset and recomputed for the
		// new parent.
		if (viewClanRowScript.mBackground != null)
		{
			viewClanRowScript.mBackground.ResetAnchors();
			viewClanRowScript.mBackground.UpdateAnchors();
		}

	}

	/// <summary>
	/// A negative aValue means the rank rose, a positive one that it fell, and zero that it is
	/// unchanged. Only the size is shown: -3 gives the up icon with a green "3", and 2 gives the
	/// down icon with a red "2".
	/// </summary>
	private void ShowRankStatus(Transform row, int aValue, bool showRank)
	{
		UITopClansContent.RankStatus status = UITopClansContent.RankStatus.KEEP;
		if (aValue < 0) 
		{
			status = UITopClansContent.RankStatus.UP;
		}
		else if (aValue > 0) 
		{
			status = UITopClansContent.RankStatus.DOWN;
		}
		
		aValue = Mathf.Abs (aValue);
		Transform change = row.Find ("Child/RankStatus/Change");
		Transform equal = row.Find ("Child/RankStatus/Equal");
		UILabel changeValue = change.Find ("Label").GetComponent<UILabel>();
		
		// Cleared first so a reused row shows no stale number in the KEEP case or when showRank is
		// false.
		changeValue.text = string.Empty;
		
		if(!showRank)
		{
			NGUITools.SetActive (change.gameObject, false);
			NGUITools.SetActive (equal.gameObject, false);
			return;
		}
		
		switch (status)
		{
		case UITopClansContent.RankStatus.KEEP:
			NGUITools.SetActive (equal.gameObject, true);
			NGUITools.SetActive (change.gameObject, false);
			break;
		case UITopClansContent.RankStatus.UP:
			NGUITools.SetActive (equal.gameObject, false);
			NGUITools.SetActive (change.gameObject, true);
			change.Find ("Icon").GetComponent<UISprite>().spriteName = "Leaderboard_Standing_RankUp";
			changeValue.text = aValue.ToString();
			changeValue.color = rankUpColor;
			break;
		case UITopClansContent.RankStatus.DOWN:
			NGUITools.SetActive (equal.gameObject, false);
			NGUITools.SetActive (change.gameObject, true);
			change.Find ("Icon").GetComponent<UISprite>().spriteName = "Leaderboard_Standing_RankDown";
			changeValue.text = aValue.ToString();
			changeValue.color = rankDownColor;
			break;
		}
	}

	private void EventVisit()
	{
		UIManager.Instance.EvenVisit(selectedClanUser.userId);
	}

	/// <summary>
	/// The promote and demote handlers share one pattern: close open popups without animation, open
	/// a typed confirm popup with the selected user as an SFSObject, and hide the tip box whether
	/// or not anything was selected.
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
	/// Seconds since the last kick, measured in server time; EventKickOut and SelectTipBoxActions
	/// both write it.
	/// </summary>
	int kickTimeCountDown;
	/// <summary>
	/// Refused with a message while viewing another player, and in that branch the tip box stays
	/// open. Otherwise, once a last kick time exists, a new kick waits for the cooldown. With a
	/// 3600-second cooldown and 1000 seconds elapsed, 2600 seconds are passed to Utils.GetTime for
	/// the wait message.
	/// </summary>
	private void EventKickOut(GameObject obj)
	{
		if (Global.isViewingOther == false)
		{
			if (selectedClanUser != null)
			{
				if (AccountManager.lastKickMemberTime != null)
				{
					kickTimeCountDown = (int)SFSConnector.GetCurrentServerTime().Subtract((DateTime)AccountManager.lastKickMemberTime).TotalSeconds;
					if (kickTimeCountDown < GameConstants.KICK_OUT_COOLDOWN_SECONDS)
					{
						string time = Utils.GetTime(GameConstants.KICK_OUT_COOLDOWN_SECONDS - kickTimeCountDown, 2);
						HUDRoot.Instance.AddFlyText(Vector3.zero, StringProcessor.GetProcessString("Kick_Member_Wait_Time", new string[] {"time"}, new string[] {time}), Color.red, 0f,2f,false,1f,0f, 0.5f,0f,true);
					}
					else
					{
						UIPopup.Instance.CloseAllNoAnimation();
						UIManager.Instance.OpenPopupConfirm(UIPopup.PopupType.KICK_OUT_CLAN, selectedClanUser.ToSFSObject());
					}
				}
				else
				{
					UIPopup.Instance.CloseAllNoAnimation();
					UIManager.Instance.OpenPopupConfirm(UIPopup.PopupType.KICK_OUT_CLAN, selectedClanUser.ToSFSObject());
				}
			}
			NGUITools.SetActive(tipBox.gameObject, false);
		}
		else
		{
			HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("Cant_Kick_Member_When_Visit"), Color.red, 0f, 2f, false, 1f, 0f, 0.5f, 0f, true);
		}
	}
	
	/// <summary>
	/// A click on the selected row while the tip box is visible closes it. Otherwise the row
	/// becomes the selection; the player's own row hides the tip box. A viewer with no Clan.you is
	/// offered only VISIT, and anyone else gets the actions ClanRole allows for their role against
	/// the target's role.
	/// </summary>
	private void EventClickRow(UIButtonMessage button)
	{
		int buttonIndex = (int)button.inputParams[0];
		if (tipBox.gameObject.active && currentIndex == buttonIndex)
			HideTipbox();
		else 
		{
			tipBox.Find("Content/Table/08_BtnInvite").gameObject.SetActive(false);
			lastClickedRow = button.gameObject;

			currentIndex = (int)button.inputParams[0];
			selectedClanUser = Clan.current.users[currentIndex];
			nameLable.text = Utils.ChatUnescape(button.inputParams[1].ToString());

            if (selectedClanUser.GetUserId() != AccountManager.userId)
            {
				NGUITools.SetActive(tipBox.gameObject, true);

				tipboxContent.localPosition = Vector3.zero;
                List<ClanRole.Action> actions = null;

                if (Clan.you == null)
                {
					actions = new List<ClanRole.Action>();
                    actions.Add(ClanRole.Action.VISIT);
                }
                else
                {					
					actions = ClanRole.GetActions(Clan.you.role, selectedClanUser.role);
                }
				SelectTipBoxActions(actions);
            }
            else
            {
				HideTipbox();
            }
			// The tip box is positioned even when the player's own row hid it.
			actionUiTable.Reposition();
            cameraTipBox.transform.position = new Vector3(cameraTipBox.transform.position.x, cam.transform.position.y + cameraGap, cameraTipBox.transform.position.z);

            // The tip box is moved to the clicked row's height. Anchor and stretch are reset once
            // to size the background, then disabled so they don't undo the manual shift below.
            Utils.SetPositionY(tipBox, button.gameObject.transform.position.y);
            backgroundAnchor.Reset();
			backgroundStretch.Reset();
			backgroundAnchor.enabled = false;
			backgroundStretch.enabled = false;

			// The last NGUI world corner is the bottom-right, and GetSides index 3 is the camera's
			// bottom edge. If the background reaches further down, the content is raised by the
			// gap: a corner at -1.3 against a side at -1.0 raises it 0.3. The test compares
			// absolute values.
			Vector3 tipboxBackgroundDownBound = tipBoxBackground.worldCorners[tipBoxBackground.worldCorners.Length - 1];
            Vector3[] sides = NGUITools.GetSides(cameraTipBox);
			if (Mathf.Abs(tipboxBackgroundDownBound.y) > Mathf.Abs(sides[3].y))
			{
				tipboxContent.position = new Vector3(tipboxContent.position.x, tipboxContent.position.y + (Mathf.Abs(tipboxBackgroundDownBound.y) - Mathf.Abs(sides[3].y)), tipboxContent.position.z);
			}
		}
	
	}

	#region  tipbox

	private void HideTipbox()
	{
		NGUITools.SetActive (tipBox.gameObject, false);
	}
	
    /// <summary>
    /// Each index in ClanRole.FULL_ACTIONS is paired with the button name at the same index in
    /// ACTION_BUTTONS. A button shows only if its action is in the list. Matched entries are
    /// removed from the caller's list, so each one matches a single button.
    /// </summary>
    private void SelectTipBoxActions(List<ClanRole.Action> actions)
    {
        int buttonCount = ClanRole.FULL_ACTIONS.Count;
        for (int i = 0; i < buttonCount; i++)
		{
            int actionIndex = -1;
            for (int j = 0; j < actions.Count; j++)
            {
                if (actions[j] == ClanRole.FULL_ACTIONS[i])
                {					
					actionIndex = j;
                    break;
                }
            }

			GameObject actionButton = tipBox.Find("Content/Table/" + ClanRole.ACTION_BUTTONS[i]).gameObject;

            if(actionIndex != -1)
            {
                NGUITools.SetActive(actionButton, true);
                actions.RemoveAt(actionIndex);
				// During the kick cooldown the button is grayed but still shown; with no last kick
				// time its gray state is left as it was.
				if (ClanRole.ACTION_BUTTONS [i] == "06_BtnKickOut")
				{
					if (AccountManager.lastKickMemberTime != null)
					{
						kickTimeCountDown = (int)SFSConnector.GetCurrentServerTime().Subtract((DateTime)AccountManager.lastKickMemberTime).TotalSeconds;
						if (kickTimeCountDown >= GameConstants.KICK_OUT_COOLDOWN_SECONDS)
						{
							GrayScale.SetNormal(actionButton, true);
						} 
						else 
						{
							GrayScale.SetGrayScale(actionButton, true);
						}
					}
				}
            }
            else
            {
                NGUITools.SetActive(actionButton, false);
            }
        }
    }
	#endregion

	/// <summary>
	/// Clearing functionName makes further Leave taps do nothing until AddTitle wires the button
	/// again.
	/// </summary>
	private void EventLeave(GameObject obj)
	{
		btnLeave.functionName = string.Empty;

		ClearOnClose();
		UIPopup.Instance.SetContent(UIPopup.PopupType.LEAVE_CLAN, null, null);
	}

	/// <summary>
	/// Clears the load flag and the rows so the member list rebuilds on return, then switches the
	/// clan popup to the edit tab and passes the My Clan tab as the second argument.
	/// </summary>
	private void EventEdit(GameObject obj)
	{
        ClearOnClose();
		ClearTableContent();
		UIPopup.Instance.popupClan.ChangeContent(UIClan.TabType.CLAN_CASTLE_EDIT_CLAN, UIClan.TabType.CLAN_CASTLE_MY_CLAN, true);
	}
	
	/// <summary>
	/// Hides this panel, then shows the back button and the profile view and asks UIManager to load
	/// that user's profile.
	/// </summary>
	private void EventViewProfile()
	{
		Utils.Log("View profile : "+selectedClanUser.userId);
		HideTipbox();
		Utils.SetActive (thisTransform.gameObject, false);
		
		UIClan.Instance.ShowBtnBackWhenViewProfile(gameObject);
		Utils.SetActive (UIClan.Instance.ccViewProfile.gameObject, true);
		UIManager.Instance.EvenViewProfile(selectedClanUser.userId, UIManager.Instance.gameObject);
	}

	/// <summary>
	/// Passes the loaded profile data straight to the clan profile view.
	/// </summary>
	private void LoadDataViewProfileCallback(ISFSObject data)
	{
		UIClan.Instance.ccViewProfile.SetContent(data);
	}

	private void LoadDataViewProfileErrorCallback(int errorCode)
	{
		Utils.Log("LoadDataViewProfileErrorCallback: " + errorCode);
	}

	/// <summary>
	/// Does nothing if Init never ran. Rows stay pooled, but their name label is set back to
	/// ResizeFreely so a respawned row measures its text again; other children are destroyed. The
	/// table is then reset and this panel despawned.
	/// </summary>
	public void Destroy()
	{
		if(thisTransform != null)
		{
			foreach (Transform item in uiTable.children)
			{
				if (item != null)
				{
					viewClanRowScript = item.GetComponent<ViewClanRowScript>();
					if (viewClanRowScript != null)
						viewClanRowScript.lblClan.overflowMethod = UILabel.Overflow.ResizeFreely;
					else
						DestroyImmediate(item.gameObject);
				}
			}
			uiTable.Reset();
			MyPoolManager.Despawn(thisTransform);
		}
	}
}
