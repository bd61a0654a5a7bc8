using UnityEngine;
using Boomlagoon.JSON;
using Sfs2X.Entities.Data;
using Sfs2X.Entities;
using Sfs2X.Util;
using System;
using System.Collections.Generic;
using System.Linq;

public class UIClanChat : MonoBehaviour
{
    public static UIClanChat Instance = null;
    
    public static int MAX_ROWS = 101;
    public static int MAX_MUTED_PLAYERS = 100;
    public static JSONArray globalMessages = new JSONArray();
    public static JSONArray globalMessageQueue = new JSONArray();
    static List<string> mutedPlayerIds;
    
    float panelHeight;
    float distance;

    // Permanent contents
    UITable chatTable;    
    UITable globalChatTable;
    UIScrollView chatDragPanel;
    
    public DraggablePanelExtend draggablePanelExtend;
    public DraggablePanelExtend globalDraggablePanelExtend;
    public bool isLoadingMessage;
    
    UIDragScrollView tempDragScrollView;

    UIButtonMessage clanSendChatBtn;
    UIInput clanInputChat;
    Transform chatTransform;
    UISprite chatBackground;
    Transform chatContentBackground;
    UIPanel chatContentPanel;
    Transform thisTransform;

    UIButtonMessage btn;
    UIButtonMessage btn2;
    List<UIClanChatData> chatDataList;
    UIClanChatData chatClanData;
    UIClanChatData currentChatClanData;
    Transform donateTroops;
    string currentUserId = "";
    string currentUsername = "";
    string currentIndex = "";
    string lastClickedIndex = "";
    string lastGlobalMes = "";
    string currentTribeMessage = "";
    string currentGlobalMessage = "";
    Color isYouColorName = new Color(0.985f, 0.895f, 0.728f, 1f);

    public int newMessage = 0;    
    public bool isOpen = false;
    UISlider donateSlider;
    UIPanel panel;

    public Type currentChat = Type.TRIBE_CHAT;

    public UIButtonMessage btnOpenChat;
    public static DateTime? lastReadMessage = null;
    public UISprite btnTribeChatBg;
    public UISprite btnGlobalChatBg;
    public Transform chatBackgroundParent;
    
    Transform noClanPanel;
    UILabel notificationLabel;

    Transform clanInfo;
    UISprite clanIcon;
    UILabel clanName;
    UILabel infoLabel;
    UIButtonMessage btnClanInfo;
    UITable inputChatTable;

    Transform tipbox;
    UISprite tipBoxBackground;
    Transform tipboxContent;
    GameObject tipBoxArrow;
    UIButtonMessage btnViewProfile;
    UIButtonMessage btnVisit;
    UIButtonMessage btnMute;
    UIButtonMessage btnInvite;
    UIButtonMessage btnViewClan;

    int tempSeconds;
    string awaitingFunction;
    bool isLocked = false;

    public UIStretch tipBoxBackgroundStretch;
    public UIAnchor tipBoxBackgroundaAnchor;

    Transform rowClanName;
    Transform rowClanIcon;
    
    bool isSendingRequest = false;
    DragRowChatExtend selectedRow;
    JSONArray tribeMessages = new JSONArray();
    
    int textColorIndex = -1;
    Color[] colorsArr = new Color[]
    {
        new Color(250f / 255f, 120f / 255f, 120f / 255f, 255f / 255f),
        new Color(100f / 255f, 255f / 255f, 100f / 255f, 255f / 255f)
    };

    List<Transform> rejectedTransform = new List<Transform>();
    List<DragRowChatExtend> requestTroopRows = new List<DragRowChatExtend>();

    UIButtonMessage btnShowRequestTroopUp;
    UIButtonMessage btnShowRequestTroopDown;
   
    public bool isMovingToRequest = false;

    DateTime? lastSendChatTime = null;
    UILabel labelTribe;
    UILabel labelGlobal;

    public enum Type
    {
        TRIBE_CHAT,
        GLOBAL_CHAT
    }

    public void DoOnDragReleased()
    {
        HideTipbox();
        EventFinishMoveToRequest();
    }

    void Awake() {
        Instance = this;
    }

    void Start()
    {
        ChatFilter.Init();
        mutedPlayerIds = TextFileManager.LoadMutedPlayerIds();
    }

    public static void MutePlayer(string userId)
    {
        if (mutedPlayerIds.Count >= MAX_MUTED_PLAYERS)
        {
            mutedPlayerIds.RemoveAt(MAX_MUTED_PLAYERS - 1);
        }
        mutedPlayerIds.Add(userId);
        TextFileManager.SaveMutedPlayerIds(mutedPlayerIds);
    }

    void UpdateChatTimes()
    {
    }

    void Lock(bool yes)
	{
		if(!yes && awaitingFunction != null)
		{
			gameObject.SendMessage(awaitingFunction, null, SendMessageOptions.DontRequireReceiver);
			awaitingFunction = null;
		}
		
		isLocked = yes;
	}

    // Use this for initialization
    public void Init()
    {
        globalMessageQueue.Clear();
        thisTransform = transform;
        panel = thisTransform.parent.GetComponent<UIPanel>();

        chatDragPanel = thisTransform.Find("Container/Panel").GetComponent<UIScrollView>();        
        chatTable = thisTransform.Find("Container/Panel/ChatTable").gameObject.GetComponent<UITable>();
        globalChatTable = thisTransform.Find("Container/GlobalPanel/ChatTable").gameObject.GetComponent<UITable>();
        tipbox = thisTransform.Find("Container/Tipbox");
        tipBoxBackground = tipbox.Find("Content/Background").GetComponent<UISprite>();
        tipboxContent = tipbox.Find("Content");
        tipBoxArrow = tipbox.Find("Arrow").gameObject;

        draggablePanelExtend.draggablePanel.onDragFinished = DoOnDragReleased;
        globalDraggablePanelExtend.draggablePanel.onDragFinished = DoOnDragReleased;

        btnViewProfile = tipbox.Find("Content/Table/00_BtnViewProfile").GetComponent<UIButtonMessage>();
        btnViewProfile.target = gameObject;
        btnViewProfile.functionName = "EventViewProfile";

        btnVisit = tipbox.Find("Content/Table/01_BtnVisit").GetComponent<UIButtonMessage>();
        btnVisit.target = gameObject;
        btnVisit.functionName = "EventVisit";

        btnViewClan = tipbox.Find("Content/Table/02_BtnViewClan").GetComponent<UIButtonMessage>();
        btnViewClan.target = gameObject;
        btnViewClan.functionName = "ViewOtherClan";

        HideTipbox();

        btnShowRequestTroopUp = thisTransform.Find("Container/BtnShowRequestUp").GetComponent<UIButtonMessage>();
        btnShowRequestTroopUp.target = gameObject;
        btnShowRequestTroopUp.functionName = "EventShowRequestTroopUp";

        btnShowRequestTroopDown = thisTransform.Find("Container/BtnShowRequestDown").GetComponent<UIButtonMessage>();
        btnShowRequestTroopDown.target = gameObject;
        btnShowRequestTroopDown.functionName = "EventShowRequestTroopDown";

        btnMute = tipbox.Find("Content/Table/03_BtnMute").GetComponent<UIButtonMessage>();
        btnMute.target = gameObject;
        btnMute.functionName = "EventMute";

        btnInvite = tipbox.Find("Content/Table/04_BtnInvite").GetComponent<UIButtonMessage>();
        btnInvite.target = gameObject;
        btnInvite.functionName = "EventInvite";
        labelGlobal = thisTransform.Find("Container/ClanChat/LabelGlobe").GetComponent<UILabel>();
        labelTribe = thisTransform.Find("Container/ClanChat/LabelTribe").GetComponent<UILabel>();

        inputChatTable = thisTransform.Find("Container/ClanChat/InputChatTable").GetComponent<UITable>();
        if (Localization.GetLanguageCode() != (int)Localization.Languages.Arabic)
        {
            inputChatTable.order = UITable.Order.Ascending;
        }
        else
        {
            inputChatTable.order = UITable.Order.Descending;
        }
        inputChatTable.Reposition();
        clanSendChatBtn = inputChatTable.transform.Find("01_SendBtn").GetComponent<UIButtonMessage>();
        clanSendChatBtn.target = gameObject;
        clanSendChatBtn.functionName = "SendChatMessage";
        clanInputChat = inputChatTable.transform.Find("02_InputChat").GetComponent<UIInput>();
        clanInputChat.defaultText = Localization.instance.Get("DefaultText_TypeHere");

        // Enter chat
        EventDelegate.Set(clanInputChat.onSubmit, SendChatMessage);

        chatDataList = new List<UIClanChatData>();
        chatBackground = thisTransform.Find("Container/ClanChat/Background").GetComponent<UISprite>();
        chatContentBackground = thisTransform.Find("Container/Background");
        chatContentPanel = thisTransform.Find("Container/Panel").GetComponent<UIPanel>();

        clanInfo = thisTransform.Find("Container/ClanChat/ClanInfoTable");
        clanIcon = clanInfo.Find("01_Icon").GetComponent<UISprite>();
        clanName = clanInfo.Find("02_Name").GetComponent<UILabel>();
        btnClanInfo = clanInfo.Find("03_BtnClanInfo").GetComponent<UIButtonMessage>();
        btnClanInfo.target = thisTransform.gameObject;
        btnClanInfo.functionName = "ViewClan";

        noClanPanel = thisTransform.Find("Container/NoClanPanel");
        infoLabel = noClanPanel.Find("InfoLabel").GetComponent<UILabel>();

        btnOpenChat = thisTransform.Find("Container/BtnOpenChat").GetComponent<UIButtonMessage>();
        btnOpenChat.target = gameObject;
        btnOpenChat.functionName = "OpenChat";
        
        btn = thisTransform.Find("Container/ClanChat/BtnGlobalChat").GetComponent<UIButtonMessage>();
        btn.target	=	gameObject;
        btn.functionName = "ShowGlobalChat";

        btn = thisTransform.Find("Container/ClanChat/BtnTribeChat").GetComponent<UIButtonMessage>();
        btn.target	=	gameObject;
        btn.functionName = "ShowTribeChat";
        
        notificationLabel = thisTransform.Find("Container/BtnOpenChat/Label").GetComponent<UILabel>();

        ShowClanInfoOnChat();
        
        EventCloseClanChat();
        
        tipBoxBackgroundaAnchor = tipbox.Find("Content/Background").GetComponent<UIAnchor>();
        tipBoxBackgroundStretch = tipbox.Find("Content/Background").GetComponent<UIStretch>();
        if(Global.isUHD)
        {
            tipBoxBackgroundStretch.borderPadding = new Vector2(-46f, -110f);
        }
        else
        {
            tipBoxBackgroundStretch.borderPadding = new Vector2(-23f, -55f);
        }

        labelTribe.color = new Color(40f / 255f, 122f / 255f, 199f / 255f, 255f / 255f);
        labelGlobal.color = new Color(38f / 255f, 71f / 255f, 96f / 255f, 255f / 255f);
        AddGlobalChatDefaultMessage();
        AddMessagesToChatTable(false);
        globalChatTable.transform.localPosition = new Vector3(globalChatTable.transform.localPosition.x, globalChatTable.transform.localPosition.y - 5, globalChatTable.transform.localPosition.z);

        if(Global.isViewingOther || (Global.isOnFightScreen && FightScreen.isReplay))
        {
            if (AccountManager.IsInClan())
            {
                noClanPanel.gameObject.SetActive(false);
                ShowClanInfoOnChat();
                AccountManager.Self.LoadClanMessages();
            }
        }

        chatDragPanel.onStoppedMoving = null;
        chatDragPanel.onStoppedMoving += OnChatStoppedMoving;
        globalDraggablePanelExtend.Disable();
        draggablePanelExtend.Disable();
    }

    void OnChatStoppedMoving()
    {
        EventFinishMoveToRequest();
    }

    public void AddRequestTroops(DragRowChatExtend tempRequest)
    {
        if (!requestTroopRows.Contains(tempRequest))
        {
            requestTroopRows.Add(tempRequest);
        }
    }
    
    public void RemoveRequestTroops(DragRowChatExtend tempRequest)
    {
        requestTroopRows.Remove(tempRequest);
    }

    void EventShowRequestTroopUp()
    {
        if(!isMovingToRequest)
        {
            DragRowChatExtend tempRequestRow = CanMoveToRequest(true);
            if(tempRequestRow != null)
            {
                HideTipbox();
                isMovingToRequest = true;
                draggablePanelExtend.draggablePanel.direction = UIScrollView.MoveDirection.UP;
                chatDragPanel.MoveToRow(new Vector3(0f, -tempRequestRow.ParentObject().transform.position.y, 0f), gameObject, "EventFinishMoveToRequest");
            }
        }
    }

    void EventShowRequestTroopDown()
    {
        if (!isMovingToRequest)
        {
            DragRowChatExtend tempRequestRow = CanMoveToRequest(false);
            if (tempRequestRow != null)
            {
                HideTipbox();
                isMovingToRequest = true;
                draggablePanelExtend.draggablePanel.direction = UIScrollView.MoveDirection.DOWN;
                chatDragPanel.MoveToRow(new Vector3(0f, -tempRequestRow.ParentObject().transform.position.y, 0f), gameObject, "EventFinishMoveToRequest");
            }
        }
    }

    void ShowHideFastRequestBtn(bool isUp, bool isActive, bool shouldAnimate)
    {
        if(Global.isViewingOther || Global.isOnFightScreen)
        {
            HideFastRequestBtn(true);
            HideFastRequestBtn(false);
            return;
        }

        if (isActive && currentChat == Type.GLOBAL_CHAT)
            return;

        if (isUp)
        {
            if(shouldAnimate)
            {
                TweenAlpha tempTween = null;
                if (isActive)
                {
                    if(!btnShowRequestTroopUp.gameObject.activeSelf)
                    {
                        btnShowRequestTroopUp.gameObject.SetActive(isActive);
                        tempTween = TweenAlpha.Begin(btnShowRequestTroopUp.gameObject, 0.2f, (isActive ? 1 : 0));
                        tempTween.from = 0f;
                    }                    
                }
                else
                {
                    if(btnShowRequestTroopUp.gameObject.activeSelf)
                    {
                        tempTween = TweenAlpha.Begin(btnShowRequestTroopUp.gameObject, 0.2f, (isActive ? 1 : 0));
                    }
                }

                if (tempTween != null )
                {
                    if (!isActive)
                    {
                        EventDelegate.Set(tempTween.onFinished, delegate { HideFastRequestBtn(true); });
                    }
                    else
                    {
                        EventDelegate.Set(tempTween.onFinished, delegate { });
                    }
                }
            }
            else
            {
                btnShowRequestTroopUp.gameObject.SetActive(isActive);
            }
        }
        else
        {
            if (shouldAnimate)
            {
                TweenAlpha tempTween = null;
                if (isActive)
                {
                    if (!btnShowRequestTroopDown.gameObject.activeSelf)
                    {
                        btnShowRequestTroopDown.gameObject.SetActive(isActive);
                        tempTween = TweenAlpha.Begin(btnShowRequestTroopDown.gameObject, 0.2f, (isActive ? 1 : 0));
                        tempTween.from = 0f;
                    }
                }
                else
                {
                    if (btnShowRequestTroopDown.gameObject.activeSelf)
                    {
                        tempTween = TweenAlpha.Begin(btnShowRequestTroopDown.gameObject, 0.2f, (isActive ? 1 : 0));
                    }
                }

                if (tempTween != null)
                {
                    if (!isActive)
                    {
                        EventDelegate.Set(tempTween.onFinished, delegate { HideFastRequestBtn(false); });
                    }
                    else
                    {
                        EventDelegate.Set(tempTween.onFinished, delegate { });
                    }
                }
            }
            else
            {
                btnShowRequestTroopDown.gameObject.SetActive(isActive);
            }
        }
    }

    void HideFastRequestBtn(bool isUp)
    {
        if (isUp)
        {
            btnShowRequestTroopUp.gameObject.SetActive(false);
        }
        else
        {
            btnShowRequestTroopDown.gameObject.SetActive(false);
        }
    }

    public void EventFinishMoveToRequest()
    {
        isMovingToRequest = false;
        if (CanMoveToRequest(true) == null)
        {
            ShowHideFastRequestBtn(true, false, true);
        }
        else
        {
            ShowHideFastRequestBtn(true, true, true);
        }

        if (CanMoveToRequest(false) == null)
        {
            ShowHideFastRequestBtn(false, false, true);
        }
        else
        {
            ShowHideFastRequestBtn(false, true, true);
        }
    }

    public void StopMoveToRequestTroop()
    {
        if(isMovingToRequest)
        {
            EventFinishMoveToRequest();
            if (chatDragPanel != null)
            {
                chatDragPanel.StopMoving();
            }
        }
    }
    
    bool IsOutPanelView(Transform row, bool isUp)
    {
        if(isUp)
        {
    		var paWorldCorners = draggablePanelExtend.draggablePanel.panel.worldCorners;
            var paCenter = Vector3.Lerp(paWorldCorners[0], paWorldCorners[2], 0.5f);
            panelHeight = Vector3.Distance(paCenter, paWorldCorners[0]);
    		var rc = NGUIMath.CalculateAbsoluteWidgetBounds(row);
            distance = rc.center.y - paCenter.y;
            return distance > panelHeight;
        }
        else
        {
    		var paWorldCorners = draggablePanelExtend.draggablePanel.panel.worldCorners;
            var paCenter = Vector3.Lerp(paWorldCorners[0], paWorldCorners[2], 0.5f);
            panelHeight = Vector3.Distance(paCenter, paWorldCorners[0]);
    		var rc = NGUIMath.CalculateAbsoluteWidgetBounds(row);
            distance = rc.center.y - paCenter.y;
            return distance < -panelHeight;
        }
    }

    DragRowChatExtend CanMoveToRequest(bool isUp)
    {
        DragRowChatExtend tempRow = null;
        if (isUp)
        {
            for (int i = 0; i < requestTroopRows.Count; i++)
            {
                if (requestTroopRows[i] && !requestTroopRows[i].donateEnough && IsOutPanelView(requestTroopRows[i].transform, isUp))
                {
                    tempRow = requestTroopRows[i];
                    break;
                }
            }
        }
        else
        {
            for (int i = requestTroopRows.Count - 1; i >= 0; i--)
            {
                if (requestTroopRows[i] && !requestTroopRows[i].donateEnough && IsOutPanelView(requestTroopRows[i].transform, isUp))
                {
                    tempRow = requestTroopRows[i];
                    break;
                }
            }
        }
        return tempRow;
    }

    void OpenChat()
    {	
		HideTipbox();
		UIManager.Instance.HideHighlightArrow();
		UIObjectInfo.Instance.HideHighlightArrowForTrain();
		UIObjectInfo.Instance.HideHighlightArrowForClan();
    }

    void ShowGlobalChat()
	{
		lastClickedIndex = "";
		if (currentChat != Type.GLOBAL_CHAT && !isMovingToRequest)
		{
            ShowHideFastRequestBtn(false, false, false);
            ShowHideFastRequestBtn(true, false, false);
            HideTipbox();
			draggablePanelExtend.Disable();
			globalDraggablePanelExtend.Enable();
			noClanPanel.gameObject.SetActive(false);
            currentChat = Type.GLOBAL_CHAT;
			clanInfo.gameObject.SetActive(false);
			chatBackgroundParent.localPosition = Vector3.zero;
            btnTribeChatBg.spriteName = "Global_Window_TabInactive";
            btnGlobalChatBg.spriteName = "Global_Window_TabActive";
			labelGlobal.color = new Color((40f / 255f), (122f / 255f), (199f / 255f));
			labelTribe.color = new Color((38f / 255f), (71f / 255f), (96f / 255f));
			inputChatTable.transform.localPosition = new Vector3(inputChatTable.transform.localPosition.x, inputChatTable.transform.localPosition.y + 50, inputChatTable.transform.localPosition.z);
			clanInfo.localPosition = new Vector3(clanInfo.localPosition.x, clanInfo.localPosition.y + 50, clanInfo.localPosition.z);
			if (globalMessages.Length == 0)
			{
				AddGlobalChatDefaultMessage();
				AddMessagesToChatTable(false);				
			}
			else
			{
                for(int i=0;i<globalMessageQueue.Length;i++)
                {
                    AddRow(globalMessageQueue[i].Obj, true);
                }
                globalMessageQueue.Clear();                
			}
            currentTribeMessage = clanInputChat.value;
            clanInputChat.value = currentGlobalMessage;
		}
	}

    void ShowTribeChat()
	{
		lastClickedIndex = "";
        ClearNotification();
        if (currentChat != Type.TRIBE_CHAT)
		{
			HideTipbox();
            currentChat = Type.TRIBE_CHAT;
            currentGlobalMessage = clanInputChat.value;
            clanInputChat.value = currentTribeMessage;
            clanInfo.gameObject.SetActive(true);
            btnTribeChatBg.spriteName = "Global_Window_TabActive";
            btnGlobalChatBg.spriteName = "Global_Window_TabInactive";
			chatBackgroundParent.localPosition = new Vector3(0, -50, 0);
			labelTribe.color = new Color((40f / 255f), (122f / 255f), (199f / 255f));
			labelGlobal.color = new Color((38f / 255f), (71f / 255f), (96f / 255f));
			inputChatTable.transform.localPosition = new Vector3(inputChatTable.transform.localPosition.x, inputChatTable.transform.localPosition.y - 50, inputChatTable.transform.localPosition.z);
			clanInfo.localPosition = new Vector3(clanInfo.localPosition.x, clanInfo.localPosition.y - 50, clanInfo.localPosition.z);
            draggablePanelExtend.Enable();
			globalDraggablePanelExtend.Disable();
			if (AccountManager.clanId != string.Empty)
			{
				noClanPanel.gameObject.SetActive(false);
				clanInfo.gameObject.SetActive(true);
				clanIcon.gameObject.SetActive(true);
				clanName.gameObject.SetActive(true);
			}
			else
			{
				noClanPanel.gameObject.SetActive(true);
				clanInfo.gameObject.SetActive(false);
			}            
            EventFinishMoveToRequest();
		}
	}

    public void HideTipbox()
    {
        if(tipbox != null)
        {
            tipbox.gameObject.SetActive(false);
        }
    }

    public bool IsShowingTipBox()
    {
        if (tipbox != null)
        {
            return tipbox.gameObject.activeSelf;
        }
        return false;
    }

    public void LoadClanCallback(JSONObject clanJsonObject)
    {
        if (clanJsonObject != null)
        {
            Clan.current = new Clan(clanJsonObject);
            clanName.text = Clan.current.name;
            clanIcon.spriteName = UIClanContent.GetFlagSpriteName(Clan.current.symbol);
        }
        else
        {
            clanName.text = AccountManager.clanName;
            clanIcon.spriteName = UIClanContent.GetFlagSpriteName(AccountManager.clanSymbol);
        }
        
        noClanPanel.gameObject.SetActive(false);
        if (currentChat == Type.TRIBE_CHAT)
        {
            clanInfo.gameObject.SetActive(true);
        }
        else
        {
            clanInfo.gameObject.SetActive(false);
        }

        if (Global.isOnFightScreen && FightScreen.isReplay)
        {
            GrayScale.SetGrayScale(btnClanInfo.gameObject, true);
        }
    }

    public void LoadClanErrorCallback(int error)
    {
        if (error == ServerError.FileNotFound)
        {
            error = ServerError.CLAN_MISSING;
        }
        HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error), Color.red, 0f, 2f, false);
    }

    public void ShowClanInfoOnChat()
    {
        if((Global.isOnGameScreen || Global.isViewingOther || (Global.isOnFightScreen && FightScreen.isReplay)))
        {
            if (AccountManager.HasJoinedClan())
            {
                if(Clan.current == null || Clan.current.id != AccountManager.clanId) 
                {
                    SFSConnector.Self.LoadClan(AccountManager.clanId, gameObject, "LoadClanCallback", "LoadClanErrorCallback");
                }
                else
                {
                    LoadClanCallback(null);
                }
            }
            else
            {
                if(currentChat == Type.TRIBE_CHAT)
                {
                    noClanPanel.gameObject.SetActive(true);
                    clanInfo.gameObject.SetActive(false);
                }
                ShowHideFastRequestBtn(false, false, false);
                ShowHideFastRequestBtn(true, false, false);
            }
        }
    }

    public void ClearNotification()
    {
        newMessage = 0;
        if (tribeMessages.Length > 0)
        {
            lastReadMessage = Utils.ConvertStringToTime(tribeMessages[tribeMessages.Length - 1].Obj.GetString("serverTime"));
        }
        else
        {
            lastReadMessage = null;
        }
        UpdateNotification();
    }

    void UpdateNotification()
    {
        if (isOpen && currentChat == Type.TRIBE_CHAT)
        {
            newMessage = 0;
            if (tribeMessages.Length > 0)
            {
                lastReadMessage = Utils.ConvertStringToTime(tribeMessages[tribeMessages.Length - 1].Obj.GetString("serverTime"));
            }
            else
            {
                lastReadMessage = null;
            }
        }

        if (notificationLabel != null)
        {
            if (newMessage == 0)
            {
                notificationLabel.text = string.Empty;
            }
            else
            {
                notificationLabel.text = newMessage > 99 ? "99" : newMessage.ToString();
            }
        }
    }

    public void ClearTribeChat()
    {
        chatDataList.Clear();
        tribeMessages = new JSONArray();
        requestTroopRows.Clear();
        draggablePanelExtend.ClearAll();
        ShowHideFastRequestBtn(false, false, false);
        ShowHideFastRequestBtn(true, false, false);
        if (UIPopupDonateTroops.Instance != null && UIPopupDonateTroops.Instance.gameObject.active)
        {
            UIPopupDonateTroops.Instance.ClosePopup();
        }
    }

    public void LoadTribeMessages(JSONArray messages)
    {
        tribeMessages.Clear();

        for (int i = 0; i < messages.Length; i++)
        {
            JSONObject message = ClanMessage.Handle(messages[i].Obj);            
            tribeMessages.Add(message);

            if (lastReadMessage == null)
            {
                newMessage++;
            }
            else
            {
                // 08/08/2016 17:17:54.210
                DateTime? time = Utils.ConvertStringToTime(message.GetString("serverTime"));
                if (time != null && lastReadMessage != null && time.Value > lastReadMessage.Value)
                {
                    if ((message.GetInt("type") != (int)ClanMessage.Type.ASK_FOR_DONATE 
                          && message.GetString("senderId") != AccountManager.userId)
                        || (message.GetInt("type") == (int)ClanMessage.Type.ASK_FOR_DONATE
                    && message.GetString("userId") != AccountManager.userId))
                    {
                        newMessage++;
                    }
                }
            }
        }
        AddMessagesToChatTable(true);
        if (newMessage > 0)
        {
            UpdateNotification();
        }
        EventFinishMoveToRequest();
        if(currentChat != Type.TRIBE_CHAT)
        {
            draggablePanelExtend.Disable();
        }
    }

    public void AddMessagesToChatTable(bool isTribeChat)
    {
        if (!isTribeChat)
        { 
            globalDraggablePanelExtend.Init(globalMessages.Length, globalMessages, gameObject);
        }
        else
        {
            draggablePanelExtend.Init(tribeMessages.Length, tribeMessages, gameObject);
        }
    }

    void AddGlobalChatDefaultMessage()
    {
        if (globalMessages.Length == 0)
        {
            JSONObject o = new JSONObject();
            o.Add("type", (double)ClanMessage.Type.GLOBAL_CHAT_DEFAULT);
            globalMessages.Add(o);
        }
    }

    void ShowDonateTroops(UIButtonMessage btn)
    {
        if (UIPopupEditVillage.Instance != null && !Global.isEditMode)
        {
            return;
        }
        
        HideTipbox();
        if(Global.isViewingOther || (Global.isOnFightScreen && FightScreen.isReplay))
        {
            HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("Return_Home_To_Donate"), Color.red, 0f, 2f, false);
        }
        else if (UIManager.Instance != null && !UIManager.Instance.isShopOpening && !UIManager.Instance.isUICampOpen && !Global.isAnimatingPopup)
        {
            Manager.gameData.SaveChangesOnly(true, false);
            currentChatClanData = (UIClanChatData)btn.inputParams[0];
            UIManager.Instance.OpenPopupDonateTroops(btn.gameObject.transform.position, (JSONObject)btn.inputParams[1]);
        }       
    }
    
    bool CanSendChat()
    {
        if (lastSendChatTime != null)
        {
            DateTime serverTime = SFSConnector.GetCurrentServerTime();
            if (serverTime.Subtract(lastSendChatTime.Value).TotalSeconds >= GameConstants.CHAT_INTERVAL)
            {
                lastSendChatTime = serverTime;
                return true;
            }
            return false;
        }

        lastSendChatTime = SFSConnector.GetCurrentServerTime();
        return true;
    }

    public void AddNewRow(JSONObject messageData, bool atRealTime = false, bool isTribeChat = true)
    {
        bool updateTribeChat = false;
        bool updateGlobalChat = false;
        
        if (isTribeChat)
        {
            if (!isLoadingMessage)
            {
                ClanMessage.Type msgType = (ClanMessage.Type)messageData.GetInt("type");

                if (atRealTime)
                {
                    if (!isOpen || (isOpen && currentChat == Type.GLOBAL_CHAT))
                    {
                        if(messageData.GetString("senderId") != AccountManager.userId) 
                        {
                            if(msgType != ClanMessage.Type.ASK_FOR_DONATE) 
                            {
                                newMessage ++;
                                UpdateNotification();            
                            }
                            else if(messageData.GetString("userId") != AccountManager.userId 
                                && messageData.GetArray("donators").Length == 0)
                            {
                                newMessage ++;
                                UpdateNotification();            
                            }
                        }
                    }
                }

                if(msgType == ClanMessage.Type.USER)
                {
                    if (!atRealTime || (atRealTime
                                        && messageData.GetString("senderId") != AccountManager.userId))
                    {

                        tribeMessages.Add(new JSONObject(messageData));
                        updateTribeChat = true;
                        UpdateNotification();
                    }
                }
                else
                {
                    
                    ClanMessage.EventType tempEventType = (ClanMessage.EventType)messageData.GetInt("eventType");

                    if (msgType == ClanMessage.Type.EVENT && tempEventType == ClanMessage.EventType.USER_REQUEST_TO_JOIN
                        && messageData.GetString("userId") == AccountManager.userId) 
                    {
                        return;
                    }

                    if(tempEventType == ClanMessage.EventType.REMOVE_CLAN_REQUEST)
                    {
                        RemoveJoinClanRequests(messageData.GetString("userId"));
                        return;
                    }
                    else if (tempEventType == ClanMessage.EventType.REJECTED_TO_CLAN)
                    {
                        UpdateHandledJoinClanRequests(false, messageData);
                        return;
                    }
                    
                    tribeMessages.Add(messageData);
                    updateTribeChat = true;
                }
            }
        }
        else
        {
            if (IsInMutedList(messageData.GetString("senderId"))) return;
            JSONObject handledData = ClanMessage.Handle(new JSONObject(messageData));
            
            if (!atRealTime || (atRealTime
                                && messageData.GetString("senderId") != AccountManager.userId))
            {
                if (isOpen && currentChat == Type.GLOBAL_CHAT)
                {
                    globalMessages.Add(handledData);
                    updateGlobalChat = true;
                }
            }
            if (!isOpen || currentChat != Type.GLOBAL_CHAT)
            {
                if (!updateGlobalChat)
                {
                    if (messageData.GetString("senderId") != AccountManager.userId)
                    {
                        globalMessageQueue.Add(handledData);
                        globalMessages.Add(handledData);
                        updateGlobalChat = false;
                    }
                    else
                    {
                        updateGlobalChat = false;
                    }
                }
            }            
        }

        // First get handled data to get the right icon in clan chat
        if (updateTribeChat || updateGlobalChat)
        {
            if(!isLoadingMessage)
            {
                AddRow(ClanMessage.Handle(messageData), atRealTime, isTribeChat);
            }
        }
    }
    
    public void EventCloseClanChat()
    {
        StopMoveToRequestTroop();
    }

    public void EventOnUpdateOpenClanChat()
    {
        if (currentChat == Type.GLOBAL_CHAT)
        {
            globalDraggablePanelExtend.draggablePanel.Press(true);
        }
        else
        {
            chatDragPanel.Press(true);
        }

    }

    void Update()
    {
        if (isOpen)
        {
            if (currentChat == Type.TRIBE_CHAT && !draggablePanelExtend.IsActive())
            {
                draggablePanelExtend.EnablePanel();
            }
            if (currentChat == Type.GLOBAL_CHAT && !globalDraggablePanelExtend.IsActive())
            {
                globalDraggablePanelExtend.EnablePanel();
                if (globalMessageQueue.Length > 0)
                {
                    for (int i = 0; i < globalMessageQueue.Length; i++)
                    {
                        AddRow(globalMessageQueue[i].Obj, true);
                    }
                    globalMessageQueue.Clear();
                }
            }
        }
        else
        {
            if (draggablePanelExtend.IsActive())
            {
                draggablePanelExtend.DisablePanel();
            }
            if (globalDraggablePanelExtend.IsActive())
            {
                globalDraggablePanelExtend.DisablePanel();
            }
        }
    }

    public void EventOpenClanChat()
    {
        chatDragPanel.Press(true);

    }

    bool IsPanelVisible()
    {
        return chatContentPanel.gameObject.activeSelf;
    }
    
    public void AddRow(JSONObject messageData, bool atRealTime = false, bool isTribeChat = false)
    {
        if (isTribeChat)
        {
            ClanMessage.Type msgType = (ClanMessage.Type)messageData.GetInt("type");


            switch(msgType)
            {
#region ASK FOR DONATE
                case ClanMessage.Type.ASK_FOR_DONATE:
                    // Check if it's new or update
                    bool isNewMessage = true;
                    bool messageGonnaBeUpdated = false;
                    
                    var existingRow = draggablePanelExtend.FindRow(messageData);
                    
                    if (existingRow != null)
                    {
                        if((existingRow as DragRowChatExtend).createdAt != messageData.GetLong("createdAt"))
                        {
                            isNewMessage = false;
                            messageGonnaBeUpdated = false;
                            draggablePanelExtend.RemoveRow(existingRow, null);
                            draggablePanelExtend.AddNewRow(true, messageData);
                        }
                        else
                        {
                            isNewMessage = false;
                            messageGonnaBeUpdated = true;
                        }
                    }

                    if(UIPopupDonateTroops.Instance != null
                        && UIPopupDonateTroops.Instance.gameObject.active
                        && messageData.GetArray("donators").Length == 0)
                    {
                        UIPopupDonateTroops.Instance.ClosePopup();
                    }

                    if (isNewMessage)
                    {
                        draggablePanelExtend.AddNewRow(true, messageData);   
                    }
                    else if(messageGonnaBeUpdated)
                    {
                        existingRow.UpdateRowData(messageData);
                    }                        
                    
                    EventFinishMoveToRequest();
                    break;
#endregion
                default:
                    draggablePanelExtend.AddNewRow(true, messageData);            
                    EventFinishMoveToRequest();
                    break;
            }
            RemoveCutOffMessages(true);        
        }
        else
        {
            globalDraggablePanelExtend.AddNewRow(true, messageData);            
            RemoveCutOffMessages(false);        
        }
        chatTable.Reposition();
    }
    
    void ShowTipbox(UIButtonMessage button)
    {
		if((Global.isOnFightScreen && FightScreen.isReplay || UIManager.Instance.isUICampOpen || isMovingToRequest == true))
		{
			return;
		}
		currentIndex = button.inputParams[2].ToString();
		tipbox.gameObject.active = true;
        if (tipbox.gameObject.active && currentIndex == lastClickedIndex)
		{
			HideTipbox();
			lastClickedIndex = "";
			return;
		}
		lastClickedIndex = currentIndex;
		if(button.inputParams[0].ToString() == AccountManager.userId || button.inputParams[0].ToString() == "Admin")
		{
            HideTipbox();
		}
		else
		{
			tipbox.gameObject.SetActive(true);
			tipbox.position = new Vector3(tipbox.position.x, button.transform.position.y - 0.27f, tipbox.position.z) ;
			tipbox.Find("Content/Label").GetComponent<UILabel>().text = Utils.ChatUnescape(button.inputParams[1].ToString());
			btnViewProfile.inputParams = new object[]{button.inputParams[0].ToString()};
			btnVisit.inputParams = new object[]{button.inputParams[0].ToString()};
			tipboxContent.localPosition = Vector3.zero;
			if(currentChat == Type.GLOBAL_CHAT)
			{
				btnMute.gameObject.SetActive(true);
				btnMute.inputParams = new object[]{button.inputParams[0].ToString()};
			}
			else
			{
				btnMute.gameObject.SetActive(false);
			}
			if(currentChat != Type.TRIBE_CHAT)
			{
				string clanId = button.inputParams[3].ToString();
				btnInvite.inputParams = new object[] {button.inputParams[0].ToString()};
                btnInvite.gameObject.SetActive(Clan.CanInvite(clanId));
                if (clanId != string.Empty)
                {
                    btnViewClan.inputParams = new object[]{clanId};
                    btnViewClan.gameObject.SetActive(true);
                }
                else
                {
                    btnViewClan.gameObject.SetActive(false);
                }
            }
			else
			{
				btnInvite.gameObject.SetActive(false);
				btnViewClan.gameObject.SetActive(false);
			}
			tipbox.Find("Content/Table").GetComponent<UITable>().Reset();
            tipBoxBackgroundStretch.Reset();
            tipBoxBackgroundaAnchor.Reset();
            tipBoxBackgroundStretch.enabled = false;
            tipBoxBackgroundaAnchor.enabled = false;

			Vector3 spriteBottomRight = tipBoxBackground.worldCorners[(tipBoxBackground.worldCorners.Length - 1)];
			Vector3 truSides = NGUITools.GetSides(UIManager.Instance.gameScreenCamera)[3];
			if(Mathf.Abs(spriteBottomRight.y) > Mathf.Abs(truSides.y))
			{
				NGUITools.SetActive(tipBoxArrow, false);
				tipboxContent.position = new Vector3(tipboxContent.position.x, (tipboxContent.position.y + (Mathf.Abs(spriteBottomRight.y) - Mathf.Abs(truSides.y))), tipboxContent.position.z);
			}
			else
			{	
				NGUITools.SetActive(tipBoxArrow, true);
			}
		}
    }

    void EventViewProfile(UIButtonMessage button)
    {
        UIManager.Instance.EvenViewProfile(button.inputParams[0].ToString(), UIManager.Instance.gameObject);
    }

    void ViewOtherClan(UIButtonMessage button)
    {
        string clanId = button.inputParams[0].ToString();
        
        if(clanId == AccountManager.clanId)
        {
            UIManager.Instance.OpenPopupClan();
        }
        else
        {
            Clan.viewClanId = button.inputParams[0].ToString();
            UIPopup.Instance.SetContent(UIPopup.PopupType.CLAN, null, new object[] { false, UIClan.TabType.CLAN_CASTLE_VIEW_CLAN });
        }
    }

    void EventMute(UIButtonMessage button)
    {
		HideTipbox();
        string userId = button.inputParams[0].ToString();
        MutePlayer(userId);
        RemoveMutedPlayerChat(userId);
        HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("FlyText_PlayerMuted"), Color.white, 1f, 2f, false);
    }

    void RemoveMutedPlayerChat(string userId)
    {
        if(currentChat == Type.GLOBAL_CHAT)
        {
            if(!isLocked)
            {
                Lock(true);
                JSONArray newArr = new JSONArray();

                for (int i = 0; i < globalMessages.Length; i++)
                {
                    if ((globalMessages[i].Obj.GetInt("type") != (int)ClanMessage.Type.USER || (globalMessages[i].Obj.GetInt("type") == (int)ClanMessage.Type.USER && globalMessages[i].Obj.GetString("senderId") != userId)))
                    {
                        newArr.Add(ClanMessage.Handle(globalMessages[i].Obj));
                    }
                }
                globalMessages = newArr;
                globalDraggablePanelExtend.Init(globalMessages.Length, globalMessages, gameObject);
                Lock(false);
            }
            else
            {
                awaitingFunction = "RemoveMutedPlayerChat";
            }
        }
    }

    void SendChatMessage()
    {
        HideTipbox();
        if (!string.IsNullOrEmpty(clanInputChat.value) && !string.IsNullOrEmpty(clanInputChat.value.Trim()))
        {
            if(currentChat == Type.GLOBAL_CHAT)
            {
                if (!AccountManager.isBlockFromGlobalChat)
                {
                    SendGlobeMessage();
                }
            }
            else
            {
                if (!AccountManager.isBlockFromTribeChat)
                {
                    SendTribeMessage();
                }
            }
        }
        clanInputChat.value = "";
    }

    void SendGlobeMessage()
    {
        if (CanSendChat())
        {
            // The same message can't be sent 2 times
            if (lastGlobalMes != "")
            {
                if (lastGlobalMes == clanInputChat.value.Trim())
                {
                    return;
                }
                lastGlobalMes = clanInputChat.value.Trim();
            }
            else
            {
                lastGlobalMes = clanInputChat.value.Trim();
            }
            SFSConnector.Self.SendPublicMessage(Utils.ChatEscape(ChatFilter.Exec(clanInputChat.value.Trim(), false)), false);
        }
    }

    void SendTribeMessage()
    {
        if (AccountManager.clanId != "" && CanSendChat())
        {
            SFSConnector.Self.SendPublicMessage(Utils.ChatEscape(clanInputChat.value.Trim()), true);
        }
    }
        
    void AcceptJoinRequest(UIButtonMessage obj)
    {
        if(!isSendingRequest)
        {
            isSendingRequest = true;
            selectedRow = (DragRowChatExtend)obj.inputParams[0];
            var userId = selectedRow.rowData.GetString("userId");
            var clanId = selectedRow.rowData.GetString("clanId");
            int userLevel = 0;
            if (selectedRow.rowData.ContainsKey("cL"))
            {
                userLevel = selectedRow.rowData.GetInt("cL");
            }
            SFSConnector.Self.AcceptJoinClanRequest(clanId, userId, userLevel, gameObject, "AcceptJoinRequestSucceeded", "AcceptJoinRequestFailed");
        }
    }

    public void AcceptJoinRequestSucceeded(ISFSObject acceptData)
    {
        // Update row data status
        isSendingRequest = false;
        selectedRow.clanChatDataScript.buttons.SetActive(false);
        if (Localization.instance.currentLanguage == "English")
        {
            selectedRow.clanChatDataScript.joinClanMessageLabel.alreadyPatch = true;
        }
        selectedRow.clanChatDataScript.joinClanMessageLabel.text = StringProcessor.GetProcessString("ChatPanel_AcceptedBy", new string[] { "name" }, new string[] { acceptData.GetUtfString("resolverName") });
        selectedRow.rowData.Add("status", (double) ClanMessage.JoinRequestStatus.ACCEPTED);

        // Write log
        try
        {
            var logObject = new JSONObject();
            logObject.Add("command", "Join from clan chat");
            logObject.Add("clanId", AccountManager.clanId);
            logObject.Add("policy", (double)AccountManager.clanType);
            logObject.Add("clanName", AccountManager.clanName);
            logObject.Add("targetUser", selectedRow.rowData.GetString("userId"));
            LogManager.Instance.WriteLog(LogManager.LogCode.JoinSendRequest, 
                                       SFSConnector.GetCurrentServerTime(), 
                                       logObject.ToString(),
                                       logObject);
        }
        catch(ArgumentNullException e)
        {
            Debug.LogError("AcceptJoinRequestSucceeded ArgumentNullException " + e.ToString());
        }
        catch(Exception e)
        {
            Debug.LogError("AcceptJoinRequestSucceeded Second ArgumentNullException " + e.ToString());
        }
    }

    public void AcceptJoinRequestFailed(int error)
    {
        isSendingRequest = false;
        selectedRow.rowData.Add("status", (double) ClanMessage.JoinRequestStatus.FAILED);
        HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error), Color.red, 0f, 2f, false);
    }

    void RejectJoinRequest(UIButtonMessage obj)
    {
        if(!isSendingRequest)
        {
            isSendingRequest = true;
            selectedRow = (DragRowChatExtend)obj.inputParams[0];
            var userId = selectedRow.rowData.GetString("userId");
            var clanId = selectedRow.rowData.GetString("clanId");
            int userLevel = 0;
            if (selectedRow.rowData.ContainsKey("cL"))
            {
                userLevel = selectedRow.rowData.GetInt("cL");
            }
            SFSConnector.Self.RejectJoinClanRequest(clanId, userId, userLevel, gameObject, "RejectJoinRequestSucceeded", "RejectJoinRequestFailed");
        }
    }    

    public void RejectJoinRequestSucceeded(ISFSObject rejectData)
    {
        // Update row data status
        isSendingRequest = false;
        selectedRow.clanChatDataScript.buttons.SetActive(false);
        if (Localization.instance.currentLanguage == "English")
        {
            selectedRow.clanChatDataScript.joinClanMessageLabel.alreadyPatch = true;
        }
        selectedRow.clanChatDataScript.joinClanMessageLabel.text = StringProcessor.GetProcessString("ChatPanel_RejectedBy", new string[] { "name" }, new string[] { rejectData.GetUtfString("resolverName") });
        selectedRow.rowData.Add("status", (double)ClanMessage.JoinRequestStatus.REJECTED);
    }

    public void RejectJoinRequestFailed(int error)
    {
        isSendingRequest = false;
        HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error), Color.red, 0f, 2f, false);
    }

    string FilterUsername(string userId, string username)
    {
        currentUserId = userId;
        currentUsername = username;
        return userId == AccountManager.userId ? Localization.instance.Get("ChatPanel_You") : username;
    }

    bool IsYou(string userId)
    {
        return userId == AccountManager.userId;
    }

    void RemoveCutOffMessages(bool isTribeChat)
    {
        if (isTribeChat)
        {
            draggablePanelExtend.RemoveCutOffMessages();
        }
        else
        {
            globalDraggablePanelExtend.RemoveCutOffMessages();
        }
    }

    void ViewClan()
	{
        if((Global.isOnFightScreen && FightScreen.isReplay) || Global.isAnimatingPopup)
		{
			return;
		}
		
 
        if(AccountManager.clanId != string.Empty)
        {
            UIManager.Instance.OpenPopupClan();
        }
        else if(ObjectManager.Instance.clanCastle.reference.level > 0)
        {
            UIManager.Instance.OpenPopupClan(true);
        }	
	}

    public void DonateUnitCallback(ISFSObject sfsData)
    {
        int unitType = sfsData.GetInt("unitType");
        int numDonatedUnits = sfsData.GetInt("numUnitsDonated");
        int unitHouseSpace = SoldierReference.GetUnitHouseSpace(unitType);

        HUDUser.Instance.AddExperience(unitHouseSpace);
        UIAchievements.UpdateAchievement((int)AchievementReference.AchievementType.DONATE_TROOPS, unitHouseSpace);

        Director.Instance.currentScreen.DonateUnit(unitType);
        foreach (BaseBarrack barrack in UnitTrainingManager.listBarracks)
        {
            barrack.ResumeTraining();
        }

        if (UIPopupDonateTroops.Instance != null)
        {
            // Updates donatable data
            UIPopupDonateTroops.Instance.SetContent(false, unitType);
        }

        HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("FlyText_TroopSent"), Color.green, 0f, 2f, false);

        if(numDonatedUnits == 5)
        {
            UIPopup.Instance.CloseAll();
        }
    }

    public void DonateUnitError(int error)
    { 
        HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error), Color.red, 0f, 2f, false);
    }

    void RemoveJoinClanRequests(string memberId)
    {
        var tempRow = draggablePanelExtend.FindRow((int)ClanMessage.Type.EVENT, memberId);
        if (tempRow != null)
        {
            draggablePanelExtend.RemoveRow(tempRow, null);
        }
    }

    void UpdateHandledJoinClanRequests(bool isAccepted, JSONObject messageData)
    {
        var tempData = new JSONObject();
        tempData.Add("userId", messageData.GetString("userId"));
        tempData.Add("type", (double) ClanMessage.Type.EVENT);
        tempData.Add("clanId", messageData.GetString("clanId"));


        var tempRow = draggablePanelExtend.FindRow((int)ClanMessage.Type.EVENT, messageData.GetString("userId"));
        if (tempRow != null)
        {            
            var tempRowChat = tempRow as DragRowChatExtend;
            NGUITools.SetActive(tempRowChat.clanChatDataScript.joinClanMessageLabel.gameObject, true);
            if (isAccepted)
            {
                if (Localization.instance.currentLanguage == "English")
                {
                    tempRowChat.clanChatDataScript.joinClanMessageLabel.alreadyPatch = true;
                }
                tempRowChat.clanChatDataScript.joinClanMessageLabel.text = StringProcessor.GetProcessString("ChatPanel_AcceptedBy", new string[] { "name" }, new string[] { Utils.ChatUnescape(messageData.GetString("resolverName")) });
            }
            else
            {
                if (Localization.instance.currentLanguage == "English")
                {
                    tempRowChat.clanChatDataScript.joinClanMessageLabel.alreadyPatch = true;
                }
                tempRowChat.clanChatDataScript.joinClanMessageLabel.text = StringProcessor.GetProcessString("ChatPanel_RejectedBy", new string[] { "name" }, new string[] { Utils.ChatUnescape(messageData.GetString("resolverName")) });
            }
            tempRowChat.clanChatDataScript.buttons.SetActive(false);
        }
    }

    public void EventVisit(UIButtonMessage button)
	{
		currentUserId = button.inputParams[0].ToString();
		UIManager.Instance.EvenVisit(currentUserId);
	}
	
	void EventInvite(UIButtonMessage button)
	{
		currentUserId = button.inputParams[0].ToString();
		SFSConnector.Self.InviteJoinClan(currentUserId);
		HideTipbox();
	}
		
    bool IsInMutedList(string userId)
    {
        for(int i=0;i<mutedPlayerIds.Count;i++)
        {
            if(mutedPlayerIds[i] == userId)
            {
                return true;
            }
        }
        return false;
    }
}
