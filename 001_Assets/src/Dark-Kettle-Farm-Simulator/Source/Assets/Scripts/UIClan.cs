/*
 * Runs the clan popup: it builds a row of tabs whose set depends on the requested tab and on
 * whether the player already has a clan, and it shows one content panel for the selected tab. Open
 * resets the contents, then calls ChangeTab to rebuild the tab row and ChangeContent to show the
 * matching panel. Tab clicks and the back button go through the same two calls. The back button
 * keeps the tab to return to in inputParams, and the profile viewer puts its source object in
 * front of that value so going back can restore both. The search, view-clan and profile panels are
 * loaded from prefabs the first time they are needed and added to listContents, the list that
 * every content switch hides.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIClan : Popup {

	/// <summary>
	/// Holds the tab that AddTab spawned most recently.
	/// </summary>
	private Transform child;
	/// <summary>
	/// Reused field: after Init it holds the close button, and later it holds each new tab's
	/// button.
	/// </summary>
	private UIButtonMessage btn;

	private UITable tableTabs;

	private UISprite sprite;
	private UIDraggableCamera dragCamera;

	/// <summary>
	/// Prefix for tab object names: ChangeTab resets it to 0 and AddTab increments it, so tabs are
	/// named 0_Tab_..., 1_Tab_... in order.
	/// </summary>
	private int tabIndex;

	private TabType currentTab;

	public UIButtonMessage btnBack;

	private UIClanContent ccCreateClanContent;
	private UIClanContent ccEditClanContent;
	private UIJoinClanContent ccJoinClanContent;
	public UIBlockMemberList ccBlockMemberList;
	public UIViewClanContent ccViewClanContent;
	private UISearchClanContent ccSearchClanContent;
	private UIMyClanContent ccMyClanContent;
	private UIViewProfile mViewProfile;
	/// <summary>
	/// On first access this loads the profile prefab and marks it as opened from the clan screen
	/// rather than the leaderboard. It then initialises it and registers it in listContents so that
	/// content switches hide it too.
	/// </summary>
	public UIViewProfile ccViewProfile {
		get {
			if (mViewProfile == null) {
				GameObject viewProfileObject = NGUITools.AddChild (gameObject, Resources.Load (Global.uiPrefabPath + "Popup/PopupViewProfile", typeof(GameObject)) as GameObject);
				viewProfileObject.name = "PopupViewProfile";
				mViewProfile = viewProfileObject.GetComponent<UIViewProfile>();
				mViewProfile.isLeaderboard = false;
				mViewProfile.isUIClan = true;
				mViewProfile.Init();
				listContents.Add(mViewProfile.gameObject);
			}
			return mViewProfile;
		}
	}

	/// <summary>
	/// Set by Init.
	/// </summary>
	public static UIClan Instance   { get; private set; }

	/// <summary>
	/// Set by Open. When true, only the requested tab stays visible, and the edit panel opens with
	/// this flag.
	/// </summary>
	private bool hideOtherTab;

	public Camera camera;

	public GameObject shadowBackground;
	public Transform tipboxPanel;

	/// <summary>
	/// Every panel here is hidden by Open and ChangeContent before the chosen one is shown.
	/// </summary>
	private List<GameObject> listContents = new List<GameObject> ();

	public enum TabType {
		CLAN_CASTLE_JOIN_CLAN,
		CLAN_CASTLE_CREATE_CLAN,
		CLAN_CASTLE_EDIT_CLAN,
		CLAN_CASTLE_SEARCH_CLAN,
		CLAN_CASTLE_MY_CLAN,
		CLAN_CASTLE_VIEW_CLAN,
		CLAN_CASTLE_BLOCK_MEMBER
	};

	/// <summary>
	/// Must run before Open. It wires the close and back buttons, finds the camera and the panels
	/// that are always present, initialises them hidden and records them in listContents. The popup
	/// is parked at x 14500.
	/// </summary>
	public void Init () {
		Instance = this;

		thisTransform = transform;
		thisTransform.localPosition = new Vector3 (14500, -30, 0);

		btn = thisTransform.Find("BtnClose").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "CloseAll";

		tableTabs = thisTransform.Find("Tabs").GetComponent<UITable>();

		btnBack = thisTransform.Find("BtnBack").GetComponent<UIButtonMessage>();
		btnBack.target = gameObject;
		btnBack.functionName = "EventBack";

		camera = thisTransform.Find("Camera").GetComponent<Camera>();

		ccCreateClanContent = thisTransform.Find ("ClanContent").gameObject.GetComponent<UIClanContent>();
		ccCreateClanContent.Init(UIClanContent.Type.CREATE);
		NGUITools.SetActive(ccCreateClanContent.gameObject, false);
		listContents.Add(ccCreateClanContent.gameObject);

		// Reads the same ClanContent child as the create panel and has no separate Init.
		// ChangeContent picks create or edit mode through ResetWithType.
		ccEditClanContent = thisTransform.Find ("ClanContent").gameObject.GetComponent<UIClanContent>();
		NGUITools.SetActive(ccEditClanContent.gameObject, false);
		listContents.Add(ccEditClanContent.gameObject);

		ccJoinClanContent = thisTransform.Find ("JoinClanContent").gameObject.GetComponent<UIJoinClanContent>();
		ccJoinClanContent.Init();
		NGUITools.SetActive(ccJoinClanContent.gameObject, false);
		listContents.Add(ccJoinClanContent.gameObject);

		ccMyClanContent = thisTransform.Find ("MyClan").gameObject.GetComponent<UIMyClanContent>();
		ccMyClanContent.Init();
		NGUITools.SetActive(ccMyClanContent.gameObject, false);
		listContents.Add(ccMyClanContent.gameObject);
	}

	public TabType CurrentTab {
		get {
			return currentTab;
		}
	}

	/// <summary>
	/// Points the back button at EventBack, with the return tab as its only parameter.
	/// </summary>
	private void ShowBtnBack (TabType type) {
		NGUITools.SetActive(btnBack.gameObject, true);

		btnBack.functionName = "EventBack";
		btnBack.inputParams = new object[]{ type };
	}

	/// <summary>
	/// If a return tab is already stored, it is kept as the second parameter. For example,
	/// {MY_CLAN} becomes {currentGameOject, MY_CLAN}, so EventBackWhenViewProfile can reshow the
	/// object and restore the tab.
	/// </summary>
	public void ShowBtnBackWhenViewProfile(GameObject currentGameOject) {
		NGUITools.SetActive(btnBack.gameObject, true);
		NGUITools.SetActive(shadowBackground.gameObject, false);

		btnBack.functionName = "EventBackWhenViewProfile";
		if (btnBack.inputParams != null && btnBack.inputParams.Length > 0) {
			btnBack.inputParams = new object[]{currentGameOject, btnBack.inputParams[0]};
		} else {
			btnBack.inputParams = new object[]{currentGameOject};
		}
	}

	private void HideBtnBack () {
		// Clearing the parameters stops a later ShowBtnBackWhenViewProfile from keeping an old
		// return tab.
		btnBack.inputParams = new object[0];
		NGUITools.SetActive(btnBack.gameObject, false);
	}

	/// <summary>
	/// Rebuilds the tabs and content for the stored tab, passing search as the source tab.
	/// </summary>
	private void EventBack (UIButtonMessage button) {
		ChangeTab((TabType)button.inputParams[0]);
		ChangeContent((TabType)button.inputParams[0], TabType.CLAN_CASTLE_SEARCH_CLAN, true);
		tableTabs.Reposition();
	}

	/// <summary>
	/// Hides the profile and reshows the object that was recorded when it opened. The normal back
	/// action is restored only if a return tab was stored and the game screen is active; otherwise
	/// the button is hidden.
	/// </summary>
	private void EventBackWhenViewProfile(UIButtonMessage button) {
		Utils.SetActive(ccViewProfile.gameObject, false);
		Utils.SetActive(shadowBackground.gameObject, true);
		Utils.SetActive((GameObject)button.inputParams[0], true);

		if (button.inputParams.Length > 1 && Director.Instance.IsGameScreen()) {
			ShowBtnBack((TabType)button.inputParams[1]);
		} else {
			button.inputParams = new object[0];
			HideBtnBack();
		}
	}

	/// <summary>
	/// My-clan data is cleared before the base close runs.
	/// </summary>
	public override void ClosePopup () {
		ccMyClanContent.ClearOnClose();

		base.ClosePopup();
	}

	/// <summary>
	/// Device back: when the on-screen back button is visible, its current action is chosen by
	/// function name, so both kinds of back behave the same. With no back button showing, the popup
	/// closes.
	/// </summary>
	public override void ClosePopupByBtnBack () {
		if (btnBack.gameObject.activeSelf) {
			if (btnBack.functionName == "EventBackWhenViewProfile") {
				EventBackWhenViewProfile(btnBack);
			} else if (btnBack.functionName == "BackToCreatingContent") {
				BackToCreatingContent();
			} else {
				EventBack(btnBack);
			}
		} else {
			ClosePopup();
		}
	}

	public void CloseAll () {
		UIPopup.Instance.CloseAll();
	}

	/// <summary>
	/// DestroyImmediate removes the tabs at once, so the Reposition and AddTab calls that follow
	/// see an empty table.
	/// </summary>
	private void ClearTabTable() {
		foreach (Transform t in tableTabs.children) {
			GameObject.DestroyImmediate(t.gameObject);
		}
		tableTabs.Reposition();
	}

	/// <summary>
	/// Spawns a pooled tab under the table and names it with tabIndex and the type so HideOtherTabs
	/// can find it by name. Its click goes to EventChangeTab with the type. It is styled active or
	/// inactive before its localized label is set.
	/// </summary>
	private void AddTab (TabType type, bool active = false) {
		child = MyPoolManager.Spawn("Tab", false, true);
		NGUITools.AddChildNoInstantiate(tableTabs.gameObject, child.gameObject, false);
		child.name = tabIndex + "_Tab_" + type;

		btn = child.GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "EventChangeTab";
		btn.inputParams = new object[]{ type };

		UILocalize text = child.Find("Label").GetComponent<UILocalize>();

		sprite = child.Find ("Background").GetComponent<UISprite>();

		if (active) {
			sprite.spriteName = "Global_Window_TabActive";
			child.Find ("Label").GetComponent<UILabel>().color = new Color(40.0f / 255.0f, 122.0f / 255.0f, 199.0f / 255.0f, 1.0f);
		} else {
			sprite.spriteName = "Global_Window_TabInactive";
			child.Find ("Label").GetComponent<UILabel>().color = new Color(38.0f / 255.0f, 71.0f / 255.0f, 96.0f / 255.0f, 1.0f);
		}

		switch (type) {
		case TabType.CLAN_CASTLE_JOIN_CLAN:
			text.SetText("ClanTap_JoinClan");
			break;
		case TabType.CLAN_CASTLE_CREATE_CLAN:
			text.SetText("ClanTap_CreateClan");
			break;
		case TabType.CLAN_CASTLE_EDIT_CLAN:
			text.SetText("ClanTap_EditClan");
			break;
		case TabType.CLAN_CASTLE_SEARCH_CLAN:
			text.SetText("ClanTap_SearchClan");
			break;
		case TabType.CLAN_CASTLE_MY_CLAN:
			text.SetText("ClanTap_MyClan");
			break;
		case TabType.CLAN_CASTLE_VIEW_CLAN:
			text.SetText("Tipbox_BtnViewClan");
			break;
		case TabType.CLAN_CASTLE_BLOCK_MEMBER:
			text.SetText("ClanTap_BlockMember");
			break;
		}

		child.localScale = new Vector3(1, 1, 1);

		tableTabs.Reposition();

		tabIndex ++;
	}

	/// <summary>
	/// Clicks on the tab already shown are ignored. The shadow background is shown only for my
	/// clan.
	/// </summary>
	public void EventChangeTab(UIButtonMessage button) {
		TabType tab = (TabType)button.inputParams[0];
		if (tab != currentTab) {
			if (tab == TabType.CLAN_CASTLE_MY_CLAN) {
				NGUITools.SetActive(shadowBackground.gameObject, true);
			} else {
				NGUITools.SetActive(shadowBackground.gameObject, false);
			}

			ChangeTab(tab);
			ChangeContent(tab, TabType.CLAN_CASTLE_SEARCH_CLAN, true);
			tableTabs.Reposition();
		}
	}

	/// <summary>
	/// After the close callback, the object is destroyed and the popup manager's reference is
	/// cleared, so the next opening needs a new UIClan.
	/// </summary>
	public override void HandleClosePopupCallback () {
		base.HandleClosePopupCallback();
		Destroy (gameObject);
		UIPopup.Instance.popupClan = null;
	}

	/// <summary>
	/// Hides every registered panel and resets the join, search and my-clan lists before building
	/// the requested tab. With hideOtherTabInput set, only that tab stays visible and back is
	/// hidden; otherwise all tabs are reactivated. The table is repositioned again 0.01 s later
	/// through Invoke.
	/// </summary>
	public void Open (TabType type, bool hideOtherTabInput = false, bool showButtonBack = true) {
		hideOtherTab = hideOtherTabInput;
		base.Open();

		UISearchClanContent.isOpeningClan = true;

		foreach(GameObject go in listContents) {
			if (go.active)
				NGUITools.SetActive(go, false);
		}

		ResetContents();

		ChangeTab(type);
		ChangeContent(type, TabType.CLAN_CASTLE_SEARCH_CLAN, showButtonBack);
		if (hideOtherTab) {
			HideOtherTabs(type);
			HideBtnBack();
			UIViewClanContent.isViewClan = true;
		} else {
			UIViewClanContent.isViewClan = false;
			for (int i = 0; i < tableTabs.children.Count; i ++) {
				NGUITools.SetActive(tableTabs.children[i].gameObject, true);
			}
		}

		Invoke("RepositionTable", 0.01f);
	}

	private void HideOtherTabs(TabType aType) {
		for (int i = 0; i < tableTabs.children.Count; i ++) {
			// Matches by name because AddTab puts the type string into each name. The tab that is
			// kept is handed to UIViewClanContent.viewTab.
			if (!tableTabs.children[i].name.Contains(aType.ToString())) {
				NGUITools.SetActive(tableTabs.children[i].gameObject, false);
			} else {
				UIViewClanContent.viewTab = tableTabs.children[i];
			}
		}
	}

	private void RepositionTable() {
		tableTabs.Reposition();
	}

	private void ResetContents() {
		ccJoinClanContent.ResetAll();
		// The search panel exists only after it has been shown once.
		if (ccSearchClanContent != null) {
			ccSearchClanContent.ResetAll();
		}
		ccMyClanContent.ClearTableContent();
	}

	/// <summary>
	/// Hides all registered panels and the tipbox, then shows the panel for type. fromType is the
	/// tab that back returns to, and only edit, view and block member use it. Join, create, search
	/// and my clan hide back.
	/// </summary>
	public void ChangeContent(TabType type, TabType fromType = TabType.CLAN_CASTLE_SEARCH_CLAN, bool showButtonBack = true) {
		foreach(GameObject go in listContents) {
			if (go.active)
				NGUITools.SetActive(go, false);
		}
		NGUITools.SetActive(tipboxPanel.gameObject, false);
		
		switch(type) {
		case TabType.CLAN_CASTLE_JOIN_CLAN:
			NGUITools.SetActive(ccJoinClanContent.gameObject, true);
			HideBtnBack();
			ccJoinClanContent.Open();
			break;
		case TabType.CLAN_CASTLE_CREATE_CLAN:
			NGUITools.SetActive(ccCreateClanContent.gameObject, true);
			ccCreateClanContent.ResetWithType(UIClanContent.Type.CREATE);
			HideBtnBack();
			ccCreateClanContent.Open(false);
			break;
		case TabType.CLAN_CASTLE_EDIT_CLAN:
			NGUITools.SetActive(ccEditClanContent.gameObject, true);
			ccEditClanContent.ResetWithType(UIClanContent.Type.EDIT);
			ShowBtnBack(fromType);
			ccEditClanContent.Open(hideOtherTab);
			break;
		case TabType.CLAN_CASTLE_SEARCH_CLAN:
			// Loaded and registered on first use, then reused.
			if (ccSearchClanContent == null) {
				GameObject viewProfileObject = NGUITools.AddChild (gameObject, Resources.Load (Global.uiPrefabPath + "Leaderboard/SearchClanContent", typeof(GameObject)) as GameObject);
				viewProfileObject.name = "SearchClanContent";
				ccSearchClanContent = viewProfileObject.GetComponent<UISearchClanContent> ();
				ccSearchClanContent.Init ();
				listContents.Add (ccSearchClanContent.gameObject);
			}

			Utils.SetActive(ccSearchClanContent.gameObject, true);
			HideBtnBack();
			ccSearchClanContent.Open(false, false);
			break;
		case TabType.CLAN_CASTLE_MY_CLAN:
			NGUITools.SetActive(tipboxPanel.gameObject, true);
			NGUITools.SetActive(ccMyClanContent.gameObject, true);
			HideBtnBack();
			ccMyClanContent.Open();
			break;
		case TabType.CLAN_CASTLE_VIEW_CLAN:
			if (ccViewClanContent  == null) {
				GameObject viewProfileObject = NGUITools.AddChild (gameObject, Resources.Load (Global.uiPrefabPath + "Leaderboard/ViewClanContent", typeof(GameObject)) as GameObject);
				viewProfileObject.name = "ViewClanContent";
				ccViewClanContent = viewProfileObject.GetComponent<UIViewClanContent>();
				ccViewClanContent.Init();
				listContents.Add(ccViewClanContent.gameObject);
			}

			NGUITools.SetActive(ccViewClanContent.gameObject, true);
			// Open, EventBack and EventChangeTab run ChangeTab first, and ChangeTab sets
			// currentTab to type. On those paths this test therefore sees VIEW_CLAN and hides
			// back. Only a direct ChangeContent call from another tab can show it.
			if (showButtonBack && currentTab != TabType.CLAN_CASTLE_MY_CLAN && currentTab != TabType.CLAN_CASTLE_VIEW_CLAN) {
				ShowBtnBack(fromType);
			} else {
				HideBtnBack();
			}
			ccViewClanContent.Open(false, false);
			break;
		case TabType.CLAN_CASTLE_BLOCK_MEMBER:
			NGUITools.SetActive(ccBlockMemberList.gameObject, true);
			ShowBtnBack(fromType);
			ccBlockMemberList.Open();
			break;
		}
	}

	/// <summary>
	/// Rebuilds the tab row from scratch and resets back to EventBack. The set of tabs depends on
	/// type and on AccountManager.clanId. For example, search with no clan gives join, create and
	/// search (active), while with a clan it gives my clan and search (active).
	/// </summary>
	public void ChangeTab(TabType type) {
		btnBack.functionName = "EventBack";
		currentTab = type;
		tabIndex = 0;
		ClearTabTable();
		
		NGUITools.SetActive(tipboxPanel.gameObject, false);
		switch(type) {
		case TabType.CLAN_CASTLE_JOIN_CLAN:
			AddTab (TabType.CLAN_CASTLE_JOIN_CLAN, true);
			AddTab (TabType.CLAN_CASTLE_CREATE_CLAN);
			AddTab (TabType.CLAN_CASTLE_SEARCH_CLAN);
			break;
		case TabType.CLAN_CASTLE_CREATE_CLAN:
			// The join tab is offered only to players without a clan.
			if (AccountManager.clanId == string.Empty) {
				AddTab (TabType.CLAN_CASTLE_JOIN_CLAN);
			}
			AddTab (TabType.CLAN_CASTLE_CREATE_CLAN, true);
			AddTab (TabType.CLAN_CASTLE_SEARCH_CLAN);
			break;
		case TabType.CLAN_CASTLE_EDIT_CLAN:
			AddTab (TabType.CLAN_CASTLE_EDIT_CLAN, true);
			AddTab (TabType.CLAN_CASTLE_SEARCH_CLAN);
			break;
		case TabType.CLAN_CASTLE_SEARCH_CLAN:
			if (AccountManager.clanId != string.Empty) {
				AddTab (TabType.CLAN_CASTLE_MY_CLAN);
				AddTab (TabType.CLAN_CASTLE_SEARCH_CLAN, true);
			} else {
				AddTab (TabType.CLAN_CASTLE_JOIN_CLAN);
				AddTab (TabType.CLAN_CASTLE_CREATE_CLAN);
				AddTab (TabType.CLAN_CASTLE_SEARCH_CLAN, true);
			}
			break;
		case TabType.CLAN_CASTLE_MY_CLAN:
			AddTab (TabType.CLAN_CASTLE_MY_CLAN, true);
			AddTab (TabType.CLAN_CASTLE_SEARCH_CLAN);
			NGUITools.SetActive(tipboxPanel.gameObject, true);
			break;
		case TabType.CLAN_CASTLE_VIEW_CLAN:
			AddTab (TabType.CLAN_CASTLE_MY_CLAN);
			AddTab (TabType.CLAN_CASTLE_VIEW_CLAN, true);
			break;
		case TabType.CLAN_CASTLE_BLOCK_MEMBER:
			AddTab (TabType.CLAN_CASTLE_MY_CLAN);
			AddTab (TabType.CLAN_CASTLE_SEARCH_CLAN);
			AddTab (TabType.CLAN_CASTLE_BLOCK_MEMBER, true);
			NGUITools.SetActive(tipboxPanel.gameObject, true);
			break;
		}

		tableTabs.Reposition();
	}

	/// <summary>
	/// Passed on to the clan content singleton.
	/// </summary>
	public void BackToCreatingContent() {
		UIClanContent.Instance.BackToCreatingContent();
	}

	/// <summary>
	/// Returns the transform to the pool without delay. This is skipped if Init never set
	/// thisTransform.
	/// </summary>
	public override void Destroy() {
		if (thisTransform != null) {
			MyPoolManager.Despawn (thisTransform, 0f);
		}
	}
}
