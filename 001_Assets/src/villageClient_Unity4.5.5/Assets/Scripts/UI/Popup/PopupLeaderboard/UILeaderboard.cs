/*
 * Runs a leaderboard popup: a row of tab buttons, and several content panels of which
 * ChangeContent shows one at a time. Init wires the close, back and tab buttons through
 * UIButtonMessage target, functionName and inputParams. It also readies the three panels built
 * into the prefab and starts loading the player's clan. Open only highlights a tab and remembers
 * it; the panel is shown once the open callback runs RepositionTable. The search, clan and profile
 * panels are built from prefabs on first use. The back button's inputParams hold a small stack of
 * what to restore: a panel, a tab, or both.
 */
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class UILeaderboard : Popup
{
    public enum TabType
    {
        MY_LEAGUE,
        TOP_CLANS,
        TOP_PLAYERS,
        SEARCH_CLANS,
        VIEW_CLAN,
        FRIENDS
    }

    #region init
    Transform child;
    UIButtonMessage btn;
    UITable tableTabs;
    UISprite sprite;
    /// <summary>
    /// Sprite names in rank order from gold down to grey, indexed 0 to 3.
    /// </summary>
    public static string[] rankIcons = new string[]
	{
		"Leaderboard_Standing_Gold",
		"Leaderboard_Standing_Silver",
		"Leaderboard_Standing_Bronze",
		"Leaderboard_Standing_Grey"
	};
    #endregion
    #region DC
    UIDraggableCamera dragCamera;
    int tabIndex;
    UIButtonMessage btnBack;
    public TabType currentTab;
    /// <summary>
    /// Tab passed to Open, kept until HandleOpenPopupCallback shows its content.
    /// </summary>
    TabType tempTab;
    public UIMyLeagueContent myLeagueContent;
    UITopClansContent topClansContent;
    UITopPlayersContent topPlayersContent;
    UISearchClanContent searchClansContent;
    public UIViewClanContent viewClanContent;
    UIViewProfile mViewProfile;
    /// <summary>
    /// Every panel ChangeContent must hide before showing another. A panel created later must be
    /// appended here, or it stays visible under the next one.
    /// </summary>
    List<GameObject> listContents = new List<GameObject>();
    /// <summary>
    /// Tab transforms whose names ChangeTab parses as TabType numbers.
    /// </summary>
    List<Transform> listTabs = new List<Transform>();
    public Camera camera;
    #endregion
    #region Properties

    /// <summary>
    /// Reading this property instantiates the profile prefab the first time. ChangeContent
    /// therefore tests mViewProfile, so hiding a profile never creates one.
    /// </summary>
    public UIViewProfile viewProfile
    {
        get
        {
            if (mViewProfile == null)
            {
                GameObject viewProfileContent = NGUITools.AddChild(gameObject, Resources.Load(Global.uiPrefabPath + "Popup/PopupViewProfile", typeof(GameObject)) as GameObject);
                viewProfileContent.name = "PopupViewProfile";
                mViewProfile = viewProfileContent.GetComponent<UIViewProfile>();
                mViewProfile.isLeaderboard = true;
                mViewProfile.Init();
                listContents.Add(mViewProfile.gameObject);
            }
            return mViewProfile;
        }
    }
    #endregion
    public static UILeaderboard Instance
    {
        get;
        private set;
    }


    public override void Init()
    {
        Instance = this;
        thisTransform = transform;
        thisTransform.localPosition = new Vector3(9743, 0, 0);
        camera = thisTransform.Find("Camera").GetComponent<Camera>();
        btn = thisTransform.Find("BtnClose").GetComponent<UIButtonMessage>();
        btn.target = gameObject;
        btn.functionName = "CloseAll";
        btnBack = thisTransform.Find("BtnBack").GetComponent<UIButtonMessage>();
        btnBack.target = gameObject;
        btnBack.functionName = "EventBack";

        // Each tab child is named by its TabType number, so Tabs/0 parses to MY_LEAGUE, Tabs/1 to
        // TOP_CLANS and Tabs/2 to TOP_PLAYERS.
        child = thisTransform.Find("Tabs/0");
        btn = child.GetComponent<UIButtonMessage>();
        btn.target = gameObject;
        btn.functionName = "EventChangeTab";
        btn.inputParams = new object[] { (TabType)(int.Parse(child.name)) };
        listTabs.Add(child);

        child = thisTransform.Find("Tabs/1");
        btn = child.GetComponent<UIButtonMessage>();
        btn.target = gameObject;
        btn.functionName = "EventChangeTab";
        btn.inputParams = new object[] { (TabType)(int.Parse(child.name)) };
        listTabs.Add(child);

        child = thisTransform.Find("Tabs/2");
        btn = child.GetComponent<UIButtonMessage>();
        btn.target = gameObject;
        btn.functionName = "EventChangeTab";
        btn.inputParams = new object[] { (TabType)(int.Parse(child.name)) };
        listTabs.Add(child);

        child = thisTransform.Find("Tabs/3");
        btn = child.GetComponent<UIButtonMessage>();
        btn.target = gameObject;
        btn.functionName = "EventChangeTab";
        // SEARCH_CLANS is 3, the same value as this tab's name, so ChangeTab still finds and
        // highlights it.
        btn.inputParams = new object[] { TabType.SEARCH_CLANS };
        listTabs.Add(child);

        // Prefab panels are initialized and hidden here. Nothing shows until Open and the open
        // callback pick a tab.
        myLeagueContent = thisTransform.Find("MyLeague").gameObject.GetComponent<UIMyLeagueContent>();
        myLeagueContent.Init();
        Utils.SetActive(myLeagueContent.gameObject, false);
        listContents.Add(myLeagueContent.gameObject);

        topClansContent = thisTransform.Find("TopClansContent").gameObject.GetComponent<UITopClansContent>();
        topClansContent.Init();
        Utils.SetActive(topClansContent.gameObject, false);
        listContents.Add(topClansContent.gameObject);

        topPlayersContent = thisTransform.Find("TopPlayersContent").gameObject.GetComponent<UITopPlayersContent>();
        topPlayersContent.Init();
        Utils.SetActive(topPlayersContent.gameObject, false);
        listContents.Add(topPlayersContent.gameObject);
        // Fills Clan.current and Clan.you in the background when the player is in a clan.
        LoadClanFirst();
    }
    public void ShowLoading()
    {
        UIManager.Instance.ShowLoadingIndicator();
    }
    public void HideLoading()
    {
        UIManager.Instance.HideLoadingIndicator();
    }
    public void CloseAll()
    {
        UIPopup.Instance.CloseAll();
    }

    public override void HandleClosePopupCallback()
    {
        // Panels are reset before the object is destroyed. Clan.Reset drops the clan data loaded
        // by LoadClanFirst. Clearing popupLeaderboard means the next open needs a new instance.
        ResetContents();
        HideLoading();
        base.HandleClosePopupCallback();
        Clan.Reset();
        Destroy(this.gameObject);
        UIPopup.Instance.popupLeaderboard = null;
    }
    void LoadClanFirst()
    {
        if (AccountManager.HasJoinedClan())
        {
            SFSConnector.Self.LoadClan(AccountManager.clanId, gameObject, "LoadClanCallbackFirst", "LoadClanErrorCallback");
        }
    }

    /// <summary>
    /// Builds Clan.current from the reply and scans its members for the player's id. With no match,
    /// Clan.you keeps its old value; with several matches, the last one wins.
    /// </summary>
    void LoadClanCallbackFirst(JSONObject clanJsonObject)
    {

        Clan.current = new Clan(clanJsonObject);
        for (int i = 0; i < Clan.current.users.Count; i++)
        {
            ClanUserInfo user = Clan.current.users[i];
            if (user.GetUserId() == AccountManager.userId)
            {
                Clan.you = user;
            }
        }
    }

    /// <summary>
    /// Load errors are ignored and leave Clan.current unchanged.
    /// </summary>
    public void LoadClanErrorCallback(int error)
    {

    }
    #region BtnBack
    /// <summary>
    /// Two entries mean ShowBtnBackWhenViewProfile stored [panel, tab]; the saved tab replaces
    /// type. For example, [clanPanel, TOP_CLANS] becomes [TOP_CLANS]. Otherwise type alone becomes
    /// the back target.
    /// </summary>
    public void ShowBtnBack(TabType type)
    {
        NGUITools.SetActive(this.btnBack.gameObject, true);
        this.btnBack.functionName = "EventBack";
        if (btnBack.inputParams.Length > 1)
        {
            btnBack.inputParams = new object[] { btnBack.inputParams[1] };
        }
        else
        {
            btnBack.inputParams = new object[] { type };
        }
    }
    /// <summary>
    /// Puts the visible panel in front of any pending tab target. Back then restores that panel
    /// first and returns to the tab on a later press.
    /// </summary>
    public void ShowBtnBackWhenViewProfile(GameObject currentGameOject)
    {
        NGUITools.SetActive(this.btnBack.gameObject, true);
        this.btnBack.functionName = "EventBackWhenViewProfile";
        if (btnBack.inputParams != null && btnBack.inputParams.Length > 0)
        {
            btnBack.inputParams = new object[] { currentGameOject, btnBack.inputParams[0] };
        }
        else
        {
            btnBack.inputParams = new object[] { currentGameOject };
        }
    }
    void HideBtnBack()
    {
        // An empty array means no pending back target, so the next ShowBtnBackWhenViewProfile
        // stores only the panel.
        btnBack.inputParams = new object[0];
        NGUITools.SetActive(this.btnBack.gameObject, false);
    }
    void EventBack(UIButtonMessage button)
    {
        // ChangeContent gets the default fromType, so a stored VIEW_CLAN would point its own back
        // button at SEARCH_CLANS.
        ChangeTab((TabType)(int)button.inputParams[0]);
        ChangeContent((TabType)(int)button.inputParams[0], TabType.SEARCH_CLANS);
    }
    void EventBackWhenViewProfile(UIButtonMessage button)
    {
        // Acts only while the profile content is active; otherwise the press does nothing.
        if (viewProfile.viewProfileContent.gameObject.activeSelf)
        {
            Utils.SetActive(viewProfile.gameObject, false);
            Utils.SetActive((GameObject)button.inputParams[0], true);
            // A second entry is the tab saved beneath the panel, so the button switches to
            // EventBack mode for it. Without one, the button is cleared and hidden.
            if (button.inputParams.Length > 1)
            {
                ShowBtnBack((TabType)(int)button.inputParams[1]);
            }
            else
            {
                button.inputParams = new object[0];
                HideBtnBack();
            }
        }
    }

    #endregion

    public override void ClosePopup()
    {
        base.ClosePopup();
    }
    #region open/close tabs
    public void EventChangeTab(UIButtonMessage button)
    {
        var tabType = (TabType)(int)button.inputParams[0];
        // Pressing the already selected tab does nothing.
        if (tabType != currentTab)
        {
            ChangeTab(tabType);
            ChangeContent(tabType, TabType.SEARCH_CLANS);
        }
    }

    public void Open(TabType type)
    {
        base.Open();

        // Clears back-button state left from an earlier session, before a tab is chosen.
        HideBtnBack();
        UISearchClanContent.isOpeningClan = false;
        tempTab = type;
        ChangeTab(type);
    }
    #region Handle callback when open
    /// <summary>
    /// Content is shown only after the base open handling has run, using the tab remembered by
    /// Open.
    /// </summary>
    public override void HandleOpenPopupCallback()
    {
        base.HandleOpenPopupCallback();
        RepositionTable(tempTab);
    }

    #endregion
    void RepositionTable(TabType type)
    {
        ChangeContent(type, TabType.SEARCH_CLANS);
    }
    void ResetContents()
    {
        topPlayersContent.ResetAll();
    }
    public void ChangeContent(TabType type, TabType fromType = TabType.SEARCH_CLANS)
    {
        if (mViewProfile)
        {
            Utils.SetActive(viewProfile.gameObject, false);
        }
        foreach (var obj in listContents)
        {
            if (obj.active)
            {
                NGUITools.SetActive(obj, false);
            }
        }
        if (type != TabType.VIEW_CLAN)
        {
            currentTab = type;
        }
        currentTab = type;
        HideLoading();
        switch (type)
        {
            case TabType.MY_LEAGUE:
                Utils.SetActive(myLeagueContent.gameObject, true);
                HideBtnBack();
                myLeagueContent.Open();
                break;
            case TabType.TOP_CLANS:
                NGUITools.SetActive(topClansContent.gameObject, true);
                HideBtnBack();
                topClansContent.Open();
                break;
            case TabType.TOP_PLAYERS:
                HideBtnBack();
                topPlayersContent.Open();
                break;
            case TabType.SEARCH_CLANS:
                // Built on first use and registered in listContents, so later switches hide it.
                if (searchClansContent == null)
                {
                    GameObject searchClanContent = NGUITools.AddChild(gameObject, Resources.Load(Global.uiPrefabPath + "Leaderboard/SearchClanContent", typeof(GameObject)) as GameObject);
                    searchClanContent.name = "SearchClanContent";
                    searchClansContent = searchClanContent.GetComponent<UISearchClanContent>();
                    searchClansContent.Init();
                    listContents.Add(searchClansContent.gameObject);
                }
                Utils.SetActive(searchClansContent.gameObject, true);
                HideBtnBack();
                searchClansContent.Open(false, true);
                break;
            case TabType.VIEW_CLAN:
                if (viewClanContent == null)
                {
                    GameObject viewClanGameObject = NGUITools.AddChild(gameObject, Resources.Load(Global.uiPrefabPath + "Leaderboard/ViewClanContent", typeof(GameObject)) as GameObject);
                    viewClanGameObject.name = "ViewClanContent";
                    viewClanContent = viewClanGameObject.GetComponent<UIViewClanContent>();
                    viewClanContent.Init();
                    listContents.Add(viewClanContent.gameObject);
                }
                Utils.SetActive(viewClanContent.gameObject, true);
                // The back button is shown only here; every other case hides it.
                ShowBtnBack(fromType);
                viewClanContent.Open(true, false);
                break;
        }
    }
    /// <summary>
    /// Compares each tab's numeric name with type. VIEW_CLAN (4) and FRIENDS (5) match no tab, so
    /// every tab is drawn inactive.
    /// </summary>
    public void ChangeTab(TabType type)
    {
        foreach (var tab in listTabs)
        {
            UILabel label = tab.Find("Label").GetComponent<UILabel>();
            if (int.Parse(tab.name) == (int)type)
            {
                tab.GetComponent<UISprite>().spriteName = "Global_Window_TabActive";
                label.color = new Color(40f / 255f, 122f / 255f, 199f / 255f, 1);
            }
            else
            {
                tab.GetComponent<UISprite>().spriteName = "Global_Window_TabInactive";
                label.color = new Color(38f / 255f, 71f / 255f, 96f / 255f, 1);
            }
        }
    }
    #endregion

    public void Destroy()
    {
        // thisTransform is assigned in Init, so an instance that never ran Init is left alone.
        if (thisTransform != null)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Handles a back press from outside the popup. While the back button is visible, it replays
    /// whichever handler the button is currently set to. When the button is hidden, the popup
    /// closes.
    /// </summary>
    public override void ClosePopupByBtnBack()
    {
        if (btnBack.gameObject.activeSelf)
        {
            if (btnBack.functionName == "EventBackWhenViewProfile")
            {
                EventBackWhenViewProfile(btnBack);
            }
            else
            {
                EventBack(btnBack);
            }
        }
        else
        {
            ClosePopup();
        }
    }
}
