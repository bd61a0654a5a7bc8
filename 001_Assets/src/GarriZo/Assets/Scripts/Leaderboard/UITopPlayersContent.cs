/*
 * Drives a leaderboard panel that lists top players under two tabs, one for the global list and
 * one for the local list, and shows a pop-up box of actions for a clicked row. Init must run
 * first: it finds the child objects by path and points NGUI button messages at methods of this
 * component by name. Open and the tab handlers either show the cached list again or start
 * SendRequestToServer. The server reply comes back through ListPlayersCallback, which fills a
 * static cache and hands it to DraggableCameraExtend to build rows. EventClickRow then builds a
 * Player from the same cached entry, indexed by the row, and places the tip box beside that row.
 */
using UnityEngine;
using System.Collections;
using System;
using Sfs2X.Entities.Data;
using System.Collections.Generic;
using Boomlagoon.JSON;

[AddComponentMenu("Scripts/Leaderboard/UITopPlayersContent")]
public class UITopPlayersContent : MonoBehaviour
{
    public enum Type
    {
        NULL,
        GLOBAL,
        LOCAL
    }

    #region Definitions
    private Transform thisTransform;
    private UIButtonMessage btn;
    private UIGrid uiTable;
    private UITable actionUiTable;
    private Transform child;
    private Transform tipBox;
    private UIDraggableCamera draggableCamera;
    private Camera cam;
    private Camera cameraTipBox;
    private Transform rankChange;
    private Transform rankKeep;
    private UILabel label;
    /// <summary>
    /// Vertical offset added to the scroll camera's Y when the tip-box camera is moved in
    /// EventClickRow.
    /// </summary>
    private float cameraGap = -0.1f;
    /// <summary>
    /// Index of the row whose tip box was last opened. It starts at -1 so the first click never
    /// counts as a repeat click.
    /// </summary>
    private int currentIndex = -1;

    private UIButtonMessage btnGlobal;
    private UIButtonMessage btnLocal;
    private UISprite tabGlobalBg;
    private UISprite tabLocalBg;
    /// <summary>
    /// Tab last asked for. ListPlayersCallback reads it to choose which cache to fill, and
    /// EventClickRow reads it to choose which cache to index.
    /// </summary>
    private UITopPlayersContent.Type playerType = UITopPlayersContent.Type.GLOBAL;
    /// <summary>
    /// Set to false by ShowTopPlayerGlobal and to true by ShowTopPlayerLocal.
    /// </summary>
    private bool shouldGetData = true;  //flag to send server request or not
    
    #region Popup player profile
    private Player selectedPlayer;
    private GameObject lastClickedRow;
    private ViewClanRowScript tempRowScript;
    private UIButtonMessage btnViewClan;
    private UIButtonMessage btnInvite;

    private UIAnchor backgroundAnchor;
    private UIStretch backgroundStretch;
    #endregion

    /// <summary>
    /// True from the start of SendRequestToServer until ListPlayersCallback or ListPlayersError
    /// runs. While it is true the tab handlers return at once, so only one request is pending.
    /// </summary>
    private bool isSendingRequest = false;

    private DraggableCameraExtend draggableCameraExtend;

    /// <summary>
    /// Static, so the lists are shared by every instance and outlive the panel. ResetAll clears
    /// only the local list, so global data stays cached across resets.
    /// </summary>
    private static List<JSONObject> globalTopPlayers = new List<JSONObject>();
    private static List<JSONObject> localTopPlayers = new List<JSONObject>();

    /// <summary>
    /// Tab whose rows are on screen now. It is not set on creation, so it starts as NULL, the first
    /// enum member, and the first Display call for either tab passes its guard.
    /// </summary>
    private Type currentType;

    #endregion

    // Use this for initialization
    public void Init()
    {
        thisTransform = transform;
        // Both viewports render relative to the leaderboard's camera, which must exist before Init
        // is called.
        thisTransform.Find("Camera").GetComponent<UIViewport>().sourceCamera = UILeaderboard.Instance.camera;
        thisTransform.Find("CameraTipBox").GetComponent<UIViewport>().sourceCamera = UILeaderboard.Instance.camera;

        cam = thisTransform.Find("Camera").GetComponent<Camera>();
        cameraTipBox = thisTransform.Find("CameraTipBox").GetComponent<Camera>();

        // Starts the tip-box camera at the scroll camera's height so the tip box lines up with the
        // rows.
        Utils.SetPositionY(cameraTipBox.transform, cam.transform.position.y);

        uiTable = thisTransform.Find("DragContent").GetComponent<UIGrid>();

        draggableCamera = thisTransform.Find("Camera").GetComponent<UIDraggableCamera>();
        draggableCamera.eventHandler = gameObject;
        // UIDraggableCamera sends this message name to this object; it must match the
        // OnDragReleased method below.
        draggableCamera.eventName = "OnDragReleased";

        draggableCameraExtend = gameObject.GetComponent<DraggableCameraExtend>();
                
        btnGlobal = thisTransform.Find("Tabs/Global").GetComponent<UIButtonMessage>();
        btnGlobal.target = gameObject;
        // UIButtonMessage calls the method by its name string, so renaming a handler here needs
        // the same change in its string.
        btnGlobal.functionName = "ShowTopPlayerGlobal";

        btnLocal = thisTransform.Find("Tabs/Local").GetComponent<UIButtonMessage>();
        btnLocal.target = gameObject;
        btnLocal.functionName = "ShowTopPlayerLocal";

        tabGlobalBg = btnGlobal.gameObject.transform.Find("Background").GetComponent<UISprite>();
        tabLocalBg = btnLocal.gameObject.transform.Find("Background").GetComponent<UISprite>();


        tipBox = thisTransform.Find("TipBox");
        actionUiTable = tipBox.Find("Table").GetComponent<UITable>();
        NGUITools.SetActive(tipBox.gameObject, false);

        btn = tipBox.Find("Table/01_BtnVisit").GetComponent<UIButtonMessage>();

        tipBox.Find("Table/01_BtnVisit/Label").GetComponent<UILabel>().text = "Attack(Dev)";
        btn.target = gameObject;
        btn.functionName = "EventVisit";

        btn = tipBox.Find("Table/02_BtnViewClan").GetComponent<UIButtonMessage>();
        btn.target = gameObject;
        btn.functionName = "EventViewClan";

        btn = tipBox.Find("Table/00_BtnViewProfile").GetComponent<UIButtonMessage>();
        btn.target = gameObject;
        btn.functionName = "EventViewProfile";

        // The panel's own button acts as a click on empty space and closes the tip box.
        btn = thisTransform.GetComponent<UIButtonMessage>();
        btn.target = gameObject;
        btn.functionName = "HideTipbox";

        // This is the same button wired above as 02_BtnViewClan. It is kept in a field so
        // EventClickRow can show or hide it per player.
        btnViewClan = tipBox.Find("Table/02_BtnViewClan").GetComponent<UIButtonMessage>();
        btnInvite = tipBox.Find("Table/03_BtnInvite").GetComponent<UIButtonMessage>();

        btnInvite.target = gameObject;
        btnInvite.functionName = "EventInvite";


        backgroundAnchor = tipBox.Find("Background").GetComponent<UIAnchor>();
        backgroundStretch = tipBox.Find("Background").GetComponent<UIStretch>();

        // UHD padding is exactly twice the standard padding on both axes.
        if (Global.isUHD)
            backgroundStretch.borderPadding = new Vector2(-46f, -110);
        else
            backgroundStretch.borderPadding = new Vector2(-23f, -55);
    }

    /// <summary>
    /// Any drag that really started closes the tip box, so it does not stay beside a row that has
    /// scrolled away.
    /// </summary>
    private void OnDragReleased(bool dragStarted)
    {
        if (dragStarted)
        {
            HideTipbox();
        }
    }

    private void ClearTableContent()
    {
        uiTable.ClearChildren();
    }

    public void ResetAll()
    {
        localTopPlayers.Clear();
        gameObject.SetActive(false);
        
    }

    /// <summary>
    /// Rows are taken to exist once the grid has any child, which means some earlier Open or tab
    /// click already built them.
    /// </summary>
    private bool IsRowInited()
    {
        return uiTable.transform.childCount > 0;
    }

    /// <summary>
    /// Closes any open tip box, puts the locale after the local tab's label, then shows the panel.
    /// </summary>
    public void Open()
    {
        tipBox.gameObject.active = false;
        thisTransform.Find("Tabs/Local/Label").GetComponent<UILabel>().text = Localization.instance.Get("Leaderboard_TopPlayers_BtnLocal") + " " + AccountManager.locale;

        this.gameObject.SetActive(true);

        if (IsRowInited())
        {
            // Rows exist but the draggable camera holds no child, so the global list is built
            // again from the cache. If currentType is still GLOBAL, DisplayTopPlayersGlobal
            // returns without doing anything.
            if (!draggableCameraExtend.HasChild())
            {
                tabGlobalBg.spriteName = "Global_Btn_MetalActive";
                tabLocalBg.spriteName = "Global_Btn_MetalInactive";

                playerType = Type.GLOBAL;
                DisplayTopPlayersGlobal();
            }
        }
        else
        {
            tabGlobalBg.spriteName = "Global_Btn_MetalActive";
            tabLocalBg.spriteName = "Global_Btn_MetalInactive";
            playerType = Type.GLOBAL;
            // First open: the global tab is requested from the server, and the callback displays
            // it.
            StartCoroutine(SendRequestToServer(Type.GLOBAL));
        }
    }

    private void ShowTopPlayerGlobal()
    {
        if (isSendingRequest)
            return;

        GetPlayers(Type.GLOBAL);
        shouldGetData = false;
    }

    private void ShowTopPlayerLocal()
    {
        if (isSendingRequest)
            return;

        GetPlayers(Type.LOCAL);
        shouldGetData = true;
    }

    /// <summary>
    /// Ignores the call while rows are still being built, or when the global tab is already shown,
    /// so repeated taps do not rebuild.
    /// </summary>
    private void DisplayTopPlayersGlobal()
    {
        if(draggableCameraExtend.IsIniting || currentType == UITopPlayersContent.Type.GLOBAL) //don't allow touch button multiple time
            return;

        currentType = UITopPlayersContent.Type.GLOBAL;
        int rowCount = globalTopPlayers.Count;

        tabGlobalBg.spriteName = "Global_Btn_MetalActive";
        tabLocalBg.spriteName = "Global_Btn_MetalInactive";

        // Resets the drag position before rebuilding, so the new list starts at its top.
        draggableCamera.Reset();
        draggableCameraExtend.Init(rowCount, globalTopPlayers, gameObject);
    }

    private void DisplayTopPlayersLocal()
    {
        if (draggableCameraExtend.IsIniting || currentType == UITopPlayersContent.Type.LOCAL)
            return;

        currentType = UITopPlayersContent.Type.LOCAL;

        tabGlobalBg.spriteName = "Global_Btn_MetalInactive";
        tabLocalBg.spriteName = "Global_Btn_MetalActive";

        int rowCount = localTopPlayers.Count;

        draggableCamera.Reset();
        draggableCameraExtend.Init(rowCount, localTopPlayers, gameObject);
    }

    /// <summary>
    /// Fetches a tab only when its cache is empty. For example, the first local-tab click finds
    /// localTopPlayers empty and starts a request. Later clicks show the cached list with no
    /// request, until ResetAll empties the local cache.
    /// </summary>
    private void GetPlayers(Type type)
    {
        tipBox.gameObject.SetActive(false);
        playerType = type;

        switch (playerType)
        {
            case Type.GLOBAL:
                if (globalTopPlayers.Count == 0)
                {
                    StartCoroutine(SendRequestToServer(playerType));
                }
                else
                {
                    DisplayTopPlayersGlobal();
                }

                break;

            case Type.LOCAL:
                if (localTopPlayers.Count == 0)
                {
                    StartCoroutine(SendRequestToServer(playerType));
                }
                else
                {
                    DisplayTopPlayersLocal();
                }

                break;
        }
    }
    
    private IEnumerator SendRequestToServer(Type type)
    {
        isSendingRequest = true;

        // Waits one frame before the request is sent, so isSendingRequest is already set when the
        // next input arrives.
        yield return null;

        switch (type)
        {
            case Type.GLOBAL:
                // The loading overlay is shown only for the global request. Both paths still end
                // in HideLoading.
                if (UILeaderboard.Instance != null)
                    UILeaderboard.Instance.ShowLoading();

                // The bool picks the global list (true) or the local list (false). The callback
                // and error methods are passed by name and must stay public on this object.
                SFSConnector.Self.ListPlayers(true, gameObject, "ListPlayersCallback", "ListPlayersError");

                break;

            case Type.LOCAL:
                SFSConnector.Self.ListPlayers(false, gameObject, "ListPlayersCallback", "ListPlayersError");

                break;
        }
    }

    /// <summary>
    /// The reply is routed by playerType as it stands when the reply arrives, not by the type that
    /// started the request.
    /// </summary>
    public void ListPlayersCallback(string playersData)
    {
        JSONArray response = JSONArray.Parse(playersData);

        switch (playerType)
        {
            case Type.GLOBAL:
                InitGlobalTopPlayers(response);
                DisplayTopPlayersGlobal();
                break;

            case Type.LOCAL:
                InitLocalTopPlayers(response);
                DisplayTopPlayersLocal();
                break;
        }

        if (UILeaderboard.Instance != null)
            UILeaderboard.Instance.HideLoading();

        // Cleared last, so the tab buttons stay blocked until the rows have been handed to the
        // display.
        isSendingRequest = false;

    }

    /// <summary>
    /// Both caches stay as they were, and the server error code is shown as red floating text.
    /// </summary>
    public void ListPlayersError(int error)
    {
        isSendingRequest = false;

        if (UILeaderboard.Instance != null)
            UILeaderboard.Instance.HideLoading();

        HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error), Color.red, 0.0f, 2.0f, false, 1, 0, 0.5f, 0, true);
    }

    /// <summary>
    /// Replaces the cache with the array in its given order, so entry i matches the row index that
    /// EventClickRow reads.
    /// </summary>
    private void InitGlobalTopPlayers(JSONArray playersJson)
    {
        globalTopPlayers.Clear();

        for (int i = 0; i < playersJson.Length; i++)
        {
            globalTopPlayers.Add(playersJson[i].Obj);
        }
    }

    private void InitLocalTopPlayers(JSONArray playersJson)
    {
        localTopPlayers.Clear();
        for (int i = 0; i < playersJson.Length; i++)
        {
            localTopPlayers.Add(playersJson[i].Obj);
        }
    }

    //Not Used
    private void UpdateRow(int arrayIndex, Player player)
    {
    }


    //Not Used
    private void AddRow(int arrayIndex, Player player)
    {
    }

    private void HideTipbox()
    {
        NGUITools.SetActive(tipBox.gameObject, false);
    }

    private void EventClickRow(UIButtonMessage button)
    {
        // The row's index in the current cache comes from the first input parameter of its button.
        int index = (int)button.inputParams[0];

        // Clicking the same row while its tip box is open works as a toggle and closes it.
        if (tipBox.gameObject.active && currentIndex == index)
        {
            HideTipbox();
            return;
        }

        lastClickedRow = button.gameObject;

        currentIndex = index;

        
        switch (playerType)
        {
            case Type.GLOBAL:
                selectedPlayer = new Player(globalTopPlayers[currentIndex]);
                break;

            case Type.LOCAL:
                selectedPlayer = new Player(localTopPlayers[currentIndex]);
                break;

        }


        // The player's own row opens no tip box.
        if (selectedPlayer.userId == AccountManager.userId)
        {
            NGUITools.SetActive(tipBox.gameObject, false);
            return;
        }

        
        NGUITools.SetActive(tipBox.gameObject, true);

        tipBox.Find("Label").GetComponent<UILabel>().text = Utils.ChatUnescape(selectedPlayer.name);
        tipBox.Find("Label").localScale = new Vector3(0.33f, 0.33f, 1);
        
        // View Clan is shown only when the player has a non-empty clanId.
        if (selectedPlayer.clanId == string.Empty)
        {
            NGUITools.SetActive(btnViewClan.gameObject, false);
        }
        else
        {
            NGUITools.SetActive(btnViewClan.gameObject, true);
        }

        NGUITools.SetActive(btnInvite.gameObject, Clan.CanInvite(selectedPlayer.clanId));

        // Lays out the action table again after buttons were shown or hidden, so it has no gaps.
        actionUiTable.Reset();

        


        // Only the Y of the tip-box camera moves: it is the scroll camera's Y plus cameraGap. For
        // example, a scroll camera at 1.0 gives 0.9.
        cameraTipBox.transform.position = new Vector3(cameraTipBox.transform.position.x, cam.transform.position.y + cameraGap, cameraTipBox.transform.position.z);


        Utils.SetPositionY(tipBox, button.transform.position.y);

        // Resetting the anchor and the stretch makes the background fit the moved, re-laid-out
        // table.
        backgroundAnchor.Reset();
        backgroundStretch.Reset();

    }

    private void EventVisit()
    {
        UIManager.Instance.EvenVisit(selectedPlayer.userId);
    }

    private void EventInvite()
    {
        // EventInvite runs only from the tip box, so in practice selectedPlayer is set; the check
        // still avoids a null access.
        if (selectedPlayer != null)
        {
            SFSConnector.Self.InviteJoinClan(selectedPlayer.userId);
        }

        HideTipbox();
    }

    private void EventRevengeCallBack(JSONObject response)
    {
        // Entries 2, 3 and 4 of the HUD array are turned into text and then parsed with int.Parse,
        // so they must be in integer form or a FormatException is thrown.
        JSONArray gameInfoJson = response.GetObject("HUD").GetArray("hInfo");

        FightScreen.SetOpponent(response.GetObject("Objects"),
                                response.GetString("opponentId"),
                                response.GetString("opponentName"),
                                response.GetInt("opponentLevel"),
                                response.GetString("opponentClanId"),
                                response.GetString("opponentClanName"),
                                response.GetInt("opponentClanSymbol"),
                                response.GetInt("opponentTrophies"),
                                int.Parse(gameInfoJson[2].ToString()),
                                int.Parse(gameInfoJson[3].ToString()),
                                int.Parse(gameInfoJson[4].ToString()),
                                false, 0, 0, 0, 1,
                                response.GetObject("clanUnits"),
                                response.GetIntArray("battleTrophies"));

        // Switches to the fight screen only after the opponent has been set.
        Director.Instance.SetScreen(Director.SCREEN.FIGHT_SCREEN);
    }

    private void EventViewClan()
    {
        // The clan id is stored in the static field before the tab changes, so the clan tab can
        // read it when it opens.
        Clan.viewClanId = selectedPlayer.clanId;
        UIPopup.Instance.popupLeaderboard.ChangeContent(UILeaderboard.TabType.VIEW_CLAN, UILeaderboard.TabType.TOP_PLAYERS);
    }

    /// <summary>
    /// Hides the tip box and this panel, registers this object with the back button, shows the
    /// profile view, and only then asks UIManager to load the profile.
    /// </summary>
    private void EventViewProfile()
    {
        Utils.Log("View profile : " + selectedPlayer.userId);
        HideTipbox();
        thisTransform.gameObject.SetActive(false);

        UILeaderboard.Instance.ShowBtnBackWhenViewProfile(gameObject);

        UILeaderboard.Instance.viewProfile.gameObject.SetActive(true);

        UIManager.Instance.EvenViewProfile(selectedPlayer.userId,UIManager.Instance.gameObject);
    }

    private void LoadDataViewProfileCallback(ISFSObject data)
    {
        UILeaderboard.Instance.viewProfile.SetContent(data);
    }

    private void LoadDataViewProfileErrorCallback(int errorCode)
    {
        Utils.Log("LoadDataViewProfileErrorCallback: " + errorCode);
    }

    private void HandleErrorParse(int error)
    {
        // Fades out the loading transition before showing the error, so the message is not
        // covered.
        LoadingTransition.Instance.FadeOut(false);
        
        HUDRoot.Instance.AddFlyText(Vector3.zero, 
            ServerError.ToString(error),
            Color.red, 0.0f, 2.0f, false, 1, 0, 0.5f, 0, true);
    }        
}

/// <summary>
/// Holds one leaderboard entry, read from a JSON object in the cached lists.
/// </summary>
public class Player
{
    public string userId;
    public string name;
    public int level;
    public int trophies;
    public int rank;
    public int rankChanged;
    public string clanId;
    public int clanSymbol;
    public string clanName;


    public Player(JSONObject playerData)
    {
        userId = playerData.GetString("userId");
        name = playerData.GetString("name");

        level = playerData.GetInt("level");
        trophies = playerData.GetInt("trophies");
        rank = playerData.GetInt("rank");
        rankChanged = playerData.GetInt("rankChanged");

        clanId = playerData.GetString("clanId");

        // Clan symbol and clan name are read only when there is a clan. Without one they stay 0
        // and null.
        if (clanId != string.Empty)
        {
            clanSymbol = playerData.GetInt("clanSymbol");
            clanName = playerData.GetString("clanName");
        }

    }
}       
