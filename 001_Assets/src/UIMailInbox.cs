/*
 * Builds and drives the mail inbox list: ReceiveData stores the server's message objects,
 * PopulateData spawns one pooled row per message and wires its buttons, and Open chooses between
 * the list and the empty-state panel. Rows route clicks back to this component by method name
 * through UIButtonMessage: accept and reject for clan invites, claim for tournament rewards, and a
 * sender tip box. Server callbacks then update or destroy the affected rows and prune
 * inboxMessages so that a later rebuild matches. Init must run before the others, since every
 * later method uses the transforms it looks up.
 */
using UnityEngine;
using Sfs2X.Entities.Data;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class UIMailInbox : MonoBehaviour
{
	private Transform 				thisTransform;
	private UITable					tableContent;
	private GameObject				noNewMessagePanel;
	private Transform				child;
	private UIDraggableCamera draggableCamera;
	private GameObject 				tournamentReward;
	private UIButtonMessage			btn;
	/// <summary>
	/// Seconds between a message's server time and the current server time; only
	/// GetMessageTimeString writes it.
	/// </summary>
	private int 					tempSeconds;
	private UILabel 				messageLabel;
	
	private bool isSendingRequest = false;
	/// <summary>
	/// Guard shared by invite accept and reject. It is set before the request is sent and cleared
	/// only in their success or error callbacks, so a second click while a request is pending does
	/// nothing.
	/// </summary>
	public bool isProcessInviteRequest = false;
	
	/// <summary>
	/// Raw message objects from the last ReceiveData call. The invite handlers remove entries from
	/// it, and the reward callback marks entries as claimed.
	/// </summary>
	private List<JSONObject> inboxMessages = new List<JSONObject>();
	/// <summary>
	/// Rows whose reward claim was sent. The success callback takes the first entry and the error
	/// callback drops the last one.
	/// </summary>
	private List<Transform> rewardRows = new List<Transform>();
	/// <summary>
	/// Invite rows built by PopulateData, each holding its message data so the accept and reject
	/// callbacks can find and destroy it.
	/// </summary>
	private List<UIClanChatData> clanInviteRows = new List<UIClanChatData>();
	
	private int currentIndex = -1;
	/// <summary>
	/// Message index of the row whose tip box was last opened, used to toggle the box off when the
	/// same row is clicked again.
	/// </summary>
	private int lastClickedIndex = -1;
	private int leagueLevel = -1;
	
	#region Initialization

	/// <summary>
	/// Looks up the child objects this component depends on and hides the empty-state panel. It
	/// also tells the scroll camera to send drag releases to OnDragReleased on this object.
	/// </summary>
	public void Init()
	{
		thisTransform = transform;
		tableContent = thisTransform.Find("DragContent").GetComponent<UITable>();
		noNewMessagePanel = thisTransform.Find("NoNewMessage").gameObject;
		draggableCamera = thisTransform.Find("Camera").GetComponent<UIDraggableCamera>();
		noNewMessagePanel.SetActive(false);
		
		draggableCamera.eventHandler = gameObject;
		draggableCamera.eventName = "OnDragReleased";
	}
	
	/// <summary>
	/// Hides the shared tip box once a drag starts, since the box is placed against a row's
	/// position and would not follow the scrolled list.
	/// </summary>
	void OnDragReleased(bool dragStarted)
	{
		if (dragStarted)
		{
			NGUITools.SetActive(UIInbox.Instance.tipBox.gameObject, false);
		}
		
	}

	/// <summary>
	/// With no stored messages, the empty-state panel is shown in place of the table. Otherwise the
	/// table is re-laid out so rows added or removed since the last layout are positioned.
	/// </summary>
	public void Open() {
		if (inboxMessages.Count == 0) {
			NGUITools.SetActive(tableContent.gameObject, false);
			NGUITools.SetActive(noNewMessagePanel.gameObject, true);
		} else {
			NGUITools.SetActive(tableContent.gameObject, true);
			NGUITools.SetActive(noNewMessagePanel.gameObject, false);
			tableContent.Reposition();
		}
	}

	/// <summary>
	/// Replaces the stored messages with the objects in the "list" array. No rows are built or
	/// destroyed here; that needs PopulateData or ClearTable.
	/// </summary>
	public void ReceiveData(JSONObject data) {
		inboxMessages.Clear();
		
		JSONArray messages = data.GetArray("list");
		
		for (int i = 0; i < messages.Length; i++) {
			inboxMessages.Add(messages[i].Obj);
		}
	}
	
	#endregion
	
	#region Populating Data

	private string GetMessageTimeString(string timeFromServer)
	{
		// Elapsed time equals server now minus the message's parsed time. For example, a message
		// stamped 12:00:00 read at server time 12:05:30 gives 330 seconds, which GetChatTime then
		// formats.
		tempSeconds = (int)(SFSConnector.GetCurrentServerTime().Subtract((Utils.ConvertStringToTime(timeFromServer)).Value)).TotalSeconds;
		return Utils.GetChatTime(tempSeconds);
	}

	/// <summary>
	/// Spawns a row for every stored message, walking from the last index down to 0, and fills it
	/// according to the message type. New rows are parented under the table alongside any rows
	/// already there. Only the reward rows list is reset on entry.
	/// </summary>
	public void PopulateData() {		
		rewardRows.Clear();

		bool isSpecialMessage = false;
		string resolverName = string.Empty;

		for (int inboxIdx = inboxMessages.Count - 1; inboxIdx >= 0; inboxIdx--) {
			// Each message is copied into a new JSONObject, then passed through ClanMessage.Handle
			// to get the fields used below.
			JSONObject jsonObject = new JSONObject(inboxMessages[inboxIdx]);
			JSONObject data = ClanMessage.Handle(jsonObject);
			
			ClanMessage.Type messageType = (ClanMessage.Type)data.GetInt("type");

			child = MyPoolManager.Spawn("MessageRow");
			// The row's name starts with characters derived from its message index, which gives
			// every row a name tied to its message.
			child.name = Utils.GetSortCharacters(inboxIdx) + "_MessageRow";
			
			NGUITools.AddChildNoInstantiate(tableContent.gameObject, child.gameObject);
			
			child.Find("Child/TableUsername/01_LblUsername").GetComponent<UILabel>().text = Utils.ChatUnescape(data.GetString("username"));
			// Clan name and flag are shown for every message except league up and league down
			// events. Those events hide both.
			if (!((messageType == ClanMessage.Type.EVENT) && 
					((data.GetInt("eventType") == (int)ClanMessage.EventType.CLAN_LEAGUE_UP) || 
					 (data.GetInt("eventType") == (int)ClanMessage.EventType.CLAN_LEAGUE_DOWN))))
			{
				child.Find("Child/LblClanName").GetComponent<UILabel>().text = Utils.ChatUnescape(data.GetString("clanName"));
				NGUITools.SetActive(child.Find("Child/IconClan").gameObject, true);
				child.Find("Child/IconClan").GetComponent<UISprite>().spriteName = UIClanContent.GetFlagSpriteName(data.GetInt("clanSymbol"));
			}
			else
			{
				NGUITools.SetActive(child.Find("Child/LblClanName").gameObject, false);
				NGUITools.SetActive(child.Find("Child/IconClan").gameObject, false);
			}
			
			child.Find("Child/LblTime").GetComponent<UILabel>().text = GetMessageTimeString(data.GetString("serverTime"));
			
			tournamentReward = child.Find("Child/TournamentReward").gameObject;
			messageLabel = child.Find("Child/LblMessage").GetComponent<UILabel>();
			
			leagueLevel = data.GetInt("leagueLevel");
			child.Find("Child/LeagueIcon").gameObject.SetActive(true);
			// A negative league level means no league, so the blank badge is used. Otherwise the
			// level is mapped to a league type that indexes the sprite name table.
			if (leagueLevel >= 0)
			{
				child.Find("Child/LeagueIcon").GetComponent<UISprite>().spriteName = UIMyLeagueContent.leagueSpriteNames[HUDUser.Instance.GetLeagueType(leagueLevel)];
			}
			else
			{
				child.Find("Child/LeagueIcon").GetComponent<UISprite>().spriteName = "LeagueBadge_Blank";
			}
				
			// Reset for every row. Otherwise a rejected or kicked event would carry its
			// resolver-name handling into the rows that follow.
			isSpecialMessage = false;
			
			switch (messageType) {
				case ClanMessage.Type.EVENT: {
						NGUITools.SetActive(child.Find("Child/InviteMessage").gameObject, false);
						
						ClanMessage.EventType eventMessageType = (ClanMessage.EventType)(data.GetInt("eventType"));
						switch (eventMessageType) {
							case ClanMessage.EventType.REJECTED_TO_CLAN: {
								// Rejection and kick events are special messages: after the
								// switch, the row shows resolverName instead of the username and
								// the info button always appears.
								isSpecialMessage = true;
								messageLabel.text = Localization.instance.Get("PopupMail_RequestDeclined");
								resolverName = data.GetString("resolverName");
								break;
							}
							case ClanMessage.EventType.KICKED_MEMBER_OUT_OF_CLAN: {
								isSpecialMessage = true;
								if (Localization.instance.currentLanguage == "English")
								{
									messageLabel.alreadyPatch = true;
								}
								messageLabel.text = StringProcessor.GetProcessString("PopupMail_KickOut", new string[] { "clanName" }, new string[] { data.GetString("text") }); 
								resolverName = data.GetString("resolverName");
								break;
							}
							// Feature lock and unlock events show a fixed text and label the
							// sender "Admin".
							case ClanMessage.EventType.LOCK_CLAN_FEATURE: {
								 
								messageLabel.text = Localization.instance.Get("Inbox_CLAN_FEATURE_IS_LOCKED");
								child.Find("Child/TableUsername/01_LblUsername").GetComponent<UILabel>().text = "Admin";
								break;
							}
							case ClanMessage.EventType.UNLOCK_CLAN_FEATURE: {
								 
								messageLabel.text = Localization.instance.Get("Inbox_CLAN_FEATURE_IS_UNLOCKED");
								child.Find("Child/TableUsername/01_LblUsername").GetComponent<UILabel>().text = "Admin";
								break;
							}
							case ClanMessage.EventType.LOCK_BATTLE_ATTACK: {
								 
								messageLabel.text = Localization.instance.Get("Inbox_LOCK_BATTLE_ATTACK");
								child.Find("Child/TableUsername/01_LblUsername").GetComponent<UILabel>().text = "Admin";
								break;
							}
							case ClanMessage.EventType.UNLOCK_BATTLE_ATTACK: {
								 
								messageLabel.text = Localization.instance.Get("Inbox_UNLOCK_BATTLE_ATTACK");
								child.Find("Child/TableUsername/01_LblUsername").GetComponent<UILabel>().text = "Admin";
								break;
							}
						}
						NGUITools.SetActive(tournamentReward, false);
						
						break;
					}
					
				case ClanMessage.Type.CLAN_LEADER_INBOX: {
						NGUITools.SetActive(child.Find("Child/InviteMessage").gameObject, false);
						
						messageLabel.text = data.GetString("text");
						NGUITools.SetActive(tournamentReward, false);
						break;
					}

				case ClanMessage.Type.TOURNAMENT_REWARD:
					{
						child.Find("Child/LeagueIcon").gameObject.SetActive(false);
						NGUITools.SetActive(child.Find("Child/InviteMessage").gameObject, false);
						NGUITools.SetActive(tournamentReward, true);

						tournamentReward.transform.Find("LblPrice").GetComponent<UILabel>().text = data.GetInt("numRewardedGems").ToString();
						
						btn = tournamentReward.transform.Find("BtnAccept").GetComponent<UIButtonMessage>();
						// A state of 0 means the reward is unclaimed, so the accept button gets
						// the message data and this row as its parameters. Any other state hides
						// the button and shows the claimed text.
						if (data.GetInt("state") == 0)
						{
							btn.inputParams = new object[] { data, child };
							btn.target = gameObject;
							btn.functionName = "AcceptTournamentReward";

							messageLabel.text = Localization.instance.Get("PopupMail_HaveTournamentReward");
						}
						else
						{
							NGUITools.SetActive(btn.gameObject, false);
							messageLabel.text = Localization.instance.Get("PopupMail_GotTournamentReward");
						}
						
						break;
					}

				// Invite rows get a UIClanChatData component holding the message, so the invite
				// callbacks can find them later. The plain message label is hidden in favour of
				// the invite panel. Accept carries clanId and userId; reject carries only clanId.
				case ClanMessage.Type.CLAN_JOIN_INVITE:
				{
					child.Find("Child/IconClan").GetComponent<UISprite>().spriteName = UIClanContent.GetFlagSpriteName(data.GetInt("clanIcon"));
					UIClanChatData clanInviteScipt = child.gameObject.AddComponent<UIClanChatData>();
					clanInviteScipt.Init(data);
					clanInviteRows.Add(clanInviteScipt);
					NGUITools.SetActive(tournamentReward, false);
					NGUITools.SetActive(messageLabel.gameObject, false);
					child.Find("Child/InviteMessage/ClanName").GetComponent<UILabel>().text = Utils.ChatUnescape(data.GetString("clanName"));
					btn = child.Find("Child/InviteMessage/BtnAccept").GetComponent<UIButtonMessage>();
					btn.inputParams = new object[] { data.GetString("clanId"), data.GetString("userId") };
					btn.target = gameObject; 
					btn.functionName = "AcceptClanInvitation";
					btn = child.Find("Child/InviteMessage/BtnReject").GetComponent<UIButtonMessage>();
					btn.inputParams = new object[] { data.GetString("clanId") };
					btn.target = gameObject; 
					btn.functionName = "RejectClanInvitation";
					break;
				}
			} 	
			// The info button is shown when the message is from another user or is a special
			// message. For special messages the displayed name and the tip box parameter switch to
			// resolverName.
			if (data.GetString("userId") != AccountManager.userId || isSpecialMessage) {
				NGUITools.SetActive(child.Find("Child/TableUsername/02_BtnInfo").gameObject, true);
				btn = child.GetComponent<UIButtonMessage>();
				btn.target = gameObject;
				btn.functionName = "ShowTipboxInMail";
				btn.inputParams = new object[] { data, inboxIdx, data.GetString("username") };
				if (isSpecialMessage)	{
					child.Find("Child/TableUsername/01_LblUsername").GetComponent<UILabel>().text = Utils.ChatUnescape(resolverName);
					btn.inputParams = new object[] { data, inboxIdx, resolverName };
				}
			}
			else {
				NGUITools.SetActive(child.Find("Child/TableUsername/02_BtnInfo").gameObject, false);
			}

			// Dragging on the row then scrolls the inbox camera, not only dragging on empty space.
			child.GetComponent<UIDragCamera>().draggableCamera = draggableCamera;
			// Scale is reset to 1 after parenting so the pooled row renders at its normal size.
			child.localScale = new Vector3(1,1,1);
		}
	}
	#endregion
	
	#region Clan Invitation
	
	/// <summary>
	/// Reads clanId and userId from the button parameters set in PopulateData and sends the accept
	/// request. The result comes back to AcceptClanInvitationSuccess or AcceptClanInvitationError.
	/// </summary>
	private void AcceptClanInvitation(UIButtonMessage button)
	{
		if (!isProcessInviteRequest)
		{
			isProcessInviteRequest = true;
			string inviteClanId = (string)button.inputParams[0];
			string inviteUserId = (string)button.inputParams[1];
	
			SFSConnector.Self.AcceptJoinClanInvite(inviteUserId, inviteClanId, gameObject, "AcceptClanInvitationSuccess", "AcceptClanInvitationError");
		}
	}
	
	/// <summary>
	/// Stores the banned clans from the response and removes pending invite rows before the guard
	/// is cleared. When clanId is not empty, it logs the join and, for policy 0, shows an accepted
	/// fly text. The inbox popup is closed at the end in every case.
	/// </summary>
	private void AcceptClanInvitationSuccess(ISFSObject data)
	{
		AccountManager.SetBannedClans(data.GetUtfString("bannedClans"));
		RemoveAllPendingClanInvitations(data.GetUtfString("clanId"));
		isProcessInviteRequest = false;
		string clanId = data.GetUtfString("clanId");
		// The fly text and the log entry both need a non-empty clanId in the response.
		if (clanId != string.Empty)
		{
			if ( data.GetInt("clanPolicy") == 0 )
			{
				HUDRoot.Instance.AddFlyText(Vector3.zero, 
						StringProcessor.GetProcessString("FlyText_RequestJoinIsAccepted", new string[] { "clanName" }, new string[] { Utils.ChatUnescape(data.GetUtfString("clanName")) }),
						Color.white, 2f, 2f, false);
			}
			// Logging failures are caught and written to the error log, so a logging failure does
			// not stop the popup from closing.
			try
			{
				JSONObject logData = new JSONObject ();
				logData.Add ("command", "Join from mail");
				logData.Add ("clanId", clanId);
				logData.Add ("policy", data.GetInt("clanPolicy"));
				logData.Add ("clanName", data.GetUtfString ("clanName"));
				logData.Add ("targetUser", AccountManager.userId);
				
				Singleton<LogManager>.Instance.WriteLog(
						13, 
						SFSConnector.GetCurrentServerTime (), 
						logData.ToString (), 
						logData);
			}
			catch (System.ArgumentNullException e)
			{
				Debug.LogError ("LeaveClanSucceeded ArgumentNullException " + e.ToString ());
			}
			catch (System.Exception e) {
				Debug.LogError ("LeaveClanSucceeded Second ArgumentNullException " + e.ToString ());
			}
		}

		if (UIInbox.Instance != null)
		{
			UIInbox.Instance.HideTopbox();
			UIInbox.Instance.ClosePopup();
		}
	}
	
	/// <summary>
	/// Clears the guard so the player can retry, and shows the server error text.
	/// </summary>
	private void AcceptClanInvitationError(int errorCode)
	{
		isProcessInviteRequest = false;
		HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(errorCode),
		                            Color.red, 0f, 3f, false);
	}
	
	/// <summary>
	/// Removes every invite row whose data lacks a true isFinished flag, whatever clan it belongs
	/// to. It then removes only those stored invite messages whose clanId matches. The table is
	/// re-laid out only if a row was removed.
	/// </summary>
	private void RemoveAllPendingClanInvitations(string clanId)
	{
		bool hasClanIntive = false;
		// RemoveAt shifts later rows down, so the scan restarts from index 0 after each removal
		// and ends on the first pass that finds no unfinished row.
		while (true)
		{
			bool hasFoundRow = false;
			for (int i = 0; i < clanInviteRows.Count; i++)
			{
				JSONObject inviteData = clanInviteRows[i].messageData;
				if (!inviteData.GetBoolean("isFinished"))
				{
					hasClanIntive = true;
					hasFoundRow = true;
					if (clanInviteRows[i].thisTransform != null)
					{
						DestroyImmediate(clanInviteRows[i].thisTransform.gameObject);
					}
					clanInviteRows.RemoveAt(i);
					break;
				}
			}

			if (!hasFoundRow)
			{
				break;
			}
		}

		for (int i = 0; i < inboxMessages.Count; i++)
		{
			if ((inboxMessages[i].GetInt("type") == (int)ClanMessage.Type.CLAN_JOIN_INVITE) && 
				(inboxMessages[i].GetString("clanId") == clanId))
			{
				inboxMessages.RemoveAt(i);
				// Stepping back keeps the element that shifted into slot i from being skipped. For
				// example, with two matching entries at indices 0 and 1, the first removal brings
				// i back to -1, the loop raises it to 0, and the second entry is removed too.
				i--;
			}
		}
		
		if (hasClanIntive)
		{
			tableContent.Reposition();
		}
	}
	
	/// <summary>
	/// Sends a reject for the clanId stored on the button. It is guarded by the same flag as
	/// accept, so the two requests never overlap.
	/// </summary>
	void RejectClanInvitation(UIButtonMessage button)
	{
		if (!isProcessInviteRequest)
		{
			isProcessInviteRequest = true;
			string inviteClanId = (string)button.inputParams[0];
	
			SFSConnector.Self.RejectJoinClanInvite(inviteClanId, gameObject, "RejectClanInvitationSuccess", "RejectClanInvitationError");
		}
	}
	
	void RejectClanInvitationSuccess(ISFSObject data)
	{
		RemovePendingClanInvitation(data.GetUtfString("clanId"));
		isProcessInviteRequest = false;
		UIInbox.Instance.HideTopbox();
	}
	
	void RejectClanInvitationError(int errorCode)
	{
		isProcessInviteRequest = false;
		HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(errorCode),
		                            Color.red, 0f, 3f, false);
	}
	
	/// <summary>
	/// Destroys only the first invite row with a matching clanId and re-lays out the table. It then
	/// removes every stored invite message for that clan.
	/// </summary>
	void RemovePendingClanInvitation(string clanId)
	{
		for (int i = 0; i < clanInviteRows.Count; i++)
		{
			JSONObject inviteData = clanInviteRows[i].messageData;
			if (inviteData.GetString("clanId") == clanId)
			{
				if (clanInviteRows[i].thisTransform != null)
				{
					DestroyImmediate(clanInviteRows[i].thisTransform.gameObject);
				}
				clanInviteRows.RemoveAt(i);
				tableContent.Reposition();
				break;
			}
		}

		for (int i = 0; i < inboxMessages.Count; i++)
		{
			if ((inboxMessages[i].GetInt("type") == (int)ClanMessage.Type.CLAN_JOIN_INVITE) && 
				(inboxMessages[i].GetString("clanId") == clanId))
			{
				inboxMessages.RemoveAt(i);
				i--;
			}
		}
	}
	#endregion
	
	#region Update Mail
	
	/// <summary>
	/// Shows the tip box next to the clicked row, or hides it when the box is already open for the
	/// same message index. The box's target user is the message sender, except for rejection and
	/// kick events, where it is the resolver.
	/// </summary>
	void ShowTipboxInMail(UIButtonMessage button)
	{
		currentIndex = (int)button.inputParams[1];
		if (UIInbox.Instance.tipBox.gameObject.active && (currentIndex == lastClickedIndex))
		{
			UIInbox.Instance.HideTopbox();
			return;
		}
		NGUITools.SetActive(UIInbox.Instance.tipBox.gameObject, true);
		lastClickedIndex = currentIndex;
		JSONObject messageObj = (JSONObject)button.inputParams[0];
		
		// The tip box camera takes the inbox camera's vertical position, so the box scrolls in
		// step with the list.
		UIInbox.Instance.cameraTipBox.transform.position = new Vector3(UIInbox.Instance.cameraTipBox.transform.position.x, draggableCamera.transform.position.y, UIInbox.Instance.cameraTipBox.transform.position.z);
		UIInbox.Instance.usernameTipBox.text = Utils.ChatUnescape(button.inputParams[2].ToString());
		UIInbox.Instance.currentUserId = messageObj.GetString("userId");
		UIInbox.Instance.currentClanId = messageObj.GetString("clanId");
		
		ClanMessage.Type messageType = (ClanMessage.Type)messageObj.GetInt("type");
		if (messageType == ClanMessage.Type.EVENT)
		{
			ClanMessage.EventType eventMessageType = (ClanMessage.EventType)(messageObj.GetInt("eventType"));
			if (eventMessageType == ClanMessage.EventType.REJECTED_TO_CLAN ||
				eventMessageType == ClanMessage.EventType.KICKED_MEMBER_OUT_OF_CLAN)
			{
				UIInbox.Instance.currentUserId = messageObj.GetString("resolverId");
			}
		}
			
		// The box is placed 0.05 world units below the clicked row.
		Utils.SetPositionY(UIInbox.Instance.tipBox, button.gameObject.transform.position.y - 0.05f);

		NGUITools.SetActive(UIInbox.Instance.tipBox.gameObject, true);
		NGUITools.SetActive(UIInbox.Instance.btnInvite.gameObject, false);
		// The view-clan button is shown only when the message has a clan id.
		if (messageObj.GetString("clanId") != string.Empty)
		{
			NGUITools.SetActive(UIInbox.Instance.tipBox.Find("Table/02_BtnViewClan").gameObject, true);
		}
		else
		{
			NGUITools.SetActive(UIInbox.Instance.tipBox.Find("Table/02_BtnViewClan").gameObject, false);
		}
		// Resetting the table and the background anchor and stretch makes the box re-fit its newly
		// shown or hidden buttons.
		UIInbox.Instance.tipBox.transform.Find("Table").GetComponent<UITable>().Reset();
		UIInbox.Instance.backgroundAnchor.Reset();
		UIInbox.Instance.backgroundStretch.Reset();
	
	}
	
	#endregion
	
	#region Tournament Reward
	
	/// <summary>
	/// Guarded by the inbox-wide sending flag. Clearing functionName stops this button from
	/// dispatching again. The row is queued in rewardRows for the callback, and the message data is
	/// sent as text.
	/// </summary>
	private void AcceptTournamentReward(UIButtonMessage obj)
	{
		if ( !UIInbox.Instance.isSendingRequest )
		{
			UIInbox.Instance.isSendingRequest = true;
			obj.functionName = string.Empty;
			rewardRows.Add((Transform)obj.inputParams[1]);
			UIPopup.Instance.DisableDimFunction();
			SFSConnector.Self.AcceptTournamentReward(obj.inputParams[0].ToString(), gameObject, "AcceptTournamentRewardCallback", "AcceptTournamentRewardError");
		}
	}
	
	/// <summary>
	/// Adds the granted gems, then updates the oldest queued row to the claimed state and removes
	/// it from the queue. Stored reward messages are set to state 1 only where their full text
	/// matches the response text, so a later PopulateData shows them as claimed.
	/// </summary>
	public void AcceptTournamentRewardCallback(JSONObject  message)
	{
		HUDUser.Instance.AddResource(HUDUser.UseResource.GEM, message.GetInt("numRewardedGems"), false);

		if (rewardRows.Count > 0)
		{
			child = rewardRows[0];
			
			tournamentReward = child.Find("Child/TournamentReward").gameObject;
			
			tournamentReward.transform.Find("LblPrice").GetComponent<UILabel>().text = message.GetInt("numRewardedGems").ToString();
			btn = tournamentReward.transform.Find("BtnAccept").GetComponent<UIButtonMessage>();
			NGUITools.SetActive(btn.gameObject, false);
			child.Find("Child/LblMessage").GetComponent<UILabel>().text = Localization.instance.Get("PopupMail_GotTournamentReward");

			rewardRows.RemoveAt(0);

			for (int i = 0; i < inboxMessages.Count; i++)
			{
				if ((inboxMessages[i].GetInt("type") == (int)ClanMessage.Type.TOURNAMENT_REWARD) &&
					(inboxMessages[i].ToString() == message.ToString()))
				{
					inboxMessages[i].Add("state", 1d);
				}
			}
		}

		UIInbox.Instance.isSendingRequest = false;
		UIPopup.Instance.EnableDimFunction();
	}
	
	/// <summary>
	/// Drops the most recently queued row, clears the sending flag, shows the error text and
	/// restores the popup dim. The row's button keeps its cleared functionName.
	/// </summary>
	public void AcceptTournamentRewardError(int error)
	{
		if (rewardRows.Count > 0)
		{
			rewardRows.RemoveAt(rewardRows.Count - 1);
		}
		UIInbox.Instance.isSendingRequest = false;
		HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error),
		                            Color.red, 0f, 2f, false);
		UIPopup.Instance.EnableDimFunction();
	}
	
	#endregion
	
	/// <summary>
	/// Destroys every object under the table, inactive ones included, but not the table itself, and
	/// forgets the invite rows. Stored messages are kept, so PopulateData can rebuild the rows
	/// afterwards.
	/// </summary>
	public void ClearTable(){
		clanInviteRows.Clear();
		Transform[] tableContentList = tableContent.gameObject.GetComponentsInChildren<Transform> (true);
		foreach (Transform child in tableContentList) {
			if (child != null
				&& child != tableContent.transform) {

				DestroyImmediate(child.gameObject);
			}
		}
		tableContent.Reposition();
	}
}
