/*
 * Runs the settings popup, which has news, settings and "more" tabs and is built on NGUI. Init
 * points each UIButtonMessage at this GameObject with a method name, so clicks arrive at the
 * private handlers below by name; cheat buttons are wired only when Global.isCheat is set. The
 * news and more views are created from Resources prefabs the first time they are accessed. The
 * email forms check their input and then pass callback method names to SFSConnector. The Google
 * Play sign-in state comes from events subscribed in OnEnable and from a polling coroutine, and
 * canClose blocks closing while a sign-in is in progress.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Boomlagoon.JSON;

/// <summary>
/// ReloadSetting and the handlers look up children through thisTransform, which Init assigns, so
/// Init has to run before Open or OpenNoAnimation is used.
/// </summary>
public class UIPopupSetting : Popup {
    /// <summary>
    /// Scratch references that ChangeContent, ReloadSetting, ChangeButtonStatus and
    /// LoadFacebookLoginStatus overwrite on every use; they keep no meaning between calls.
    /// </summary>
    private UILocalize localize;
    private UISprite spriteTmp;
    /// <summary>
    /// Each tab's name must parse as an int equal to a TabType value (0, 1 or 2), and each tab
    /// needs a UISprite and a "Label" child; ChangeTabButton throws on any other name.
    /// </summary>
    public List<Transform> listTabs = new List<Transform>();
    /// <summary>
    /// GooglePlayAction clears this flag while a connect or disconnect is pending, and ClosePopup
    /// returns early while it is false. OnPlayerDisconnected, the end of CheckSignInState, Open and
    /// OpenNoAnimation set it back to true.
    /// </summary>
    public bool canClose = true;

	/// <summary>
	/// Scratch reference that Init reuses for each button it looks up by path.
	/// </summary>
	private UIButtonMessage btn;
    public GameObject onLanguageSelectedHandler;
    public string onLanguageSelectedFunction;

    public UIFont arabicFont;
    public UIFont englishFont;

    public UIFont fontReference;
    public StringProcessor emailAddressLabel;
    public UILabel signInPanelText1, signInPanelText2;
    public UISprite gameServiceIcon;
    public UIButtonMessage btnClose;
    public UIButtonMessage btnMusic, btnSound, btnLinkDevice, btnCurrentLanguage;
    public UILabel currentLanguageText;
    public UIButtonMessage btnReset, btnHelpshift;
    public UILabel copyRightLabel;

    public UIButtonMessage tabNews, tabSetting, tabMore;
    public UIButtonMessage btnPolicy, btnTermOfService, btnCredits;

    /// <summary>
    /// The numeric values must match the tab object names in listTabs, and EventChangeTab reads
    /// them back from boxed inputParams.
    /// </summary>
    public enum TabType {
        NEWS = 0,
        SETTING = 1,
        MORE = 2
    }

    /// <summary>
    /// Starts as NEWS, the enum default. So the first EventChangeTab(SETTING), which comes from
    /// Init through ReloadSetting, does switch content, and a call for NEWS before any switch would
    /// be ignored.
    /// </summary>
    private TabType currentTab;
	private GameObject mContentMore;
    /// <summary>
    /// Creates the prefab under this GameObject the first time it is read and initialises its
    /// ContentMore script once. Later reads return the cached object, so a language change does not
    /// swap the prefab. Code that only wants to hide this view checks mContentMore instead, so that
    /// hiding it never creates it.
    /// </summary>
    private GameObject contentMore {
        get {
			if (mContentMore == null)
			{
                // The Arabic prefab is used only when the language code equals
                // (int)SystemLanguage.Arabic; every other code gets the default prefab.
                string process = Localization.GetLanguageCode() == (int)SystemLanguage.Arabic? "Popup/PopupSetting/ContentMoreArabic" : "Popup/PopupSetting/ContentMore";
                mContentMore = NGUITools.AddChild(gameObject
					, Resources.Load(Global.uiPrefabPath + process, typeof(GameObject)) as GameObject);
				mContentMore.name = "ContentMore";
				
				ContentMore script = mContentMore.GetComponent<ContentMore>();
				script.Init();
			}
            return mContentMore;
        }
    }
	
	private GameObject mContentNews;
    /// <summary>
    /// Reading this property also sets contentNewsScript, which stays null until then. That is why
    /// every HideLoading call is guarded by a null check on mContentNews.
    /// </summary>
    private GameObject contentNews {
        get {
			if (mContentNews == null)
			{
				mContentNews = NGUITools.AddChild(gameObject
					, Resources.Load(Global.uiPrefabPath + "Popup/PopupSetting/ContentNews", typeof(GameObject)) as GameObject);
				mContentNews.name = "ContentNews";
				
				contentNewsScript = mContentNews.GetComponent<ContentNews>();
			}
            return mContentNews;
        }
    }

    public GameObject signInPanel;
    public UIButtonMessage btnSignIn;
    public GameObject contentSetting;
    private ContentNews contentNewsScript;

    public UILabel creditContent;

    public GameObject creditPanel;
    public UIButtonMessage btnBack;

    public GameObject helpShiftNotice;
    public UILabel helpShiftNoticeLabel;

    public bool openNews = false;
    public GameObject googlePlaySignInView;
    public GameObject languageContent;
    public UIButtonMessage btnEnglish, btnArabic;
    public GameObject btnArabicSelected;
    public GameObject btnEnglishSelected;
    public UIButtonMessage btnChangeName;
    public UIButtonMessage btnLinkByEmail;

    public UIButtonMessage btnAccount;

    /// <summary>
    /// Wires every button by target and function name, lays out the sign-in panel for the reading
    /// direction, and calls ReloadSetting to show the settings tab. It then sets the version text
    /// and either wires the cheat panels or hides them.
    /// </summary>
    public void Init() {
        // This is cached first because ReloadSetting and every Find call below depend on it.
        thisTransform = transform;
		thisTransform.localPosition = new Vector3(0, -31, 0);
		
		// The close button is found by child name and stored in the scratch btn field, not in the
		// public btnClose.
		btn = thisTransform.Find("BtnClose").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "ClosePopup";

        tabNews.target = gameObject;
        tabNews.functionName = "EventChangeTab";
        // The boxed TabType travels with the click, and EventChangeTab(UIButtonMessage) reads it
        // back by casting through int.
        tabNews.inputParams = new object[] { TabType.NEWS };

        tabSetting.target = gameObject;
        tabSetting.functionName = "EventChangeTab";
        tabSetting.inputParams = new object[] { TabType.SETTING };

        tabMore.target = gameObject;
        tabMore.functionName = "EventChangeTab";
        tabMore.inputParams = new object[] { TabType.MORE };

        btnPolicy.target = gameObject;
        btnPolicy.functionName = "EventOpenPolicy";

        btnTermOfService.target = gameObject;
        btnTermOfService.functionName = "EventOpenTermOfService";

        btnCredits.target = gameObject;
        btnCredits.functionName = "EventOpenCredits";

        btnMusic.target = gameObject;
        btnMusic.functionName = "ChangeButtonStatus";

        btnSound.target = gameObject;
        btnSound.functionName = "ChangeButtonStatus";

        // The link-by-email button is shown and wired only in non-production builds.
        if (!Global.isProd)
        {
            
            NGUITools.SetActive(btnLinkByEmail.gameObject, true);
            btnLinkByEmail.target = gameObject;
            btnLinkByEmail.functionName = "OpenLinkDeviceByEmail";

        }
        else
        {
            NGUITools.SetActive(btnLinkByEmail.gameObject, false);
        }

        btnChangeName.target = gameObject;
        btnChangeName.functionName = "OpenChangeNamePanel";

        // In English the sign-in texts are pivoted left at x = -318 and the Google Play button
        // sits at x = 307. For any other language the layout is mirrored: the texts are pivoted
        // right at x = 318, the button moves to -307 and the icon goes from -370 to 370.
        if (Localization.instance.currentLanguage == "English")
        {
            signInPanelText1.pivot = UIWidget.Pivot.Left;
            signInPanelText2.pivot = UIWidget.Pivot.Left;
            btnGooglePlayPrefab.transform.localPosition = new Vector3(307f, -43.3f, 0f);
            signInPanelText1.transform.localPosition = new Vector3(-318f, 37f, 0f);
            signInPanelText2.transform.localPosition = new Vector3(-318, 0f, 0f);
            gameServiceIcon.transform.localPosition = new Vector3(-370f, 15f, 0f);
            
        }
        else
        {
            signInPanelText1.pivot = UIWidget.Pivot.Right;
            signInPanelText2.pivot = UIWidget.Pivot.Right;
            btnGooglePlayPrefab.transform.localPosition = new Vector3(-307f, -43.3f, 0f);
            signInPanelText1.transform.localPosition = new Vector3(318f, 37f, 0f);
            signInPanelText2.transform.localPosition = new Vector3(318f, 0f, 0f);
            gameServiceIcon.transform.localPosition = new Vector3(370f, 15f, 0f);
        }

        btnLinkDevice.target = gameObject;
        btnLinkDevice.functionName = "OpenPopupLinkDevice";

        btnCurrentLanguage.target = gameObject;
        btnCurrentLanguage.functionName = "OpenChooseLanguage";

        btnAccount.target = gameObject;
        btnAccount.functionName = "OpenLinkAccountByEmailPopup";
        // Called after the buttons are wired so that the settings tab, the sound toggles, the help
        // badge and the language label match the current state on first display.
        ReloadSetting();

        // The build number is registered under "info" before the version string is processed on
        // the next lines.
        UIVariables.AddVar("info", ServerConfig.Instance.GetBuildNumber());

        if (Global.isProd)
        {
            copyRightLabel.text = StringProcessor.GetProcessString("GameVersion", false);
        }
        else
        {
            // Non-production builds append ".dev" to the processed version text, so a version
            // shown as "1.2" appears as "1.2.dev".
            copyRightLabel.text = StringProcessor.GetProcessString("GameVersion", false) + ".dev";
        }
        
        btnReset.target = gameObject;
        btnReset.functionName = "ResetGame";

        btnHelpshift.target = gameObject;
        btnHelpshift.functionName = "EventShowHelpshift";

        // Each cheat button is found by its path under ContentSetting. Transform.Find returns null
        // for a missing path, so a renamed child makes the .gameObject access throw.
        if (Global.isCheat) {
            btn = thisTransform.Find("ContentSetting/CheatPanel/AddGold").gameObject.GetComponent<UIButtonMessage>();
            btn.target = gameObject;
            btn.functionName = "CheatGold";

            btn = thisTransform.Find("ContentSetting/CheatPanel/AddWater").gameObject.GetComponent<UIButtonMessage>();
            btn.target = gameObject;
            btn.functionName = "CheatWater";

            btn = thisTransform.Find("ContentSetting/CheatPanel/AddGem").gameObject.GetComponent<UIButtonMessage>();
            btn.target = gameObject;
            btn.functionName = "CheatGem";

            btn = thisTransform.Find("ContentSetting/CheatPanel/AddDarkWater").gameObject.GetComponent<UIButtonMessage>();
            btn.target = gameObject;
            btn.functionName = "CheatDarkWater";

            // The resource type goes in inputParams, so CheatAdd10, CheatReduce and CheatReduce10
            // each serve several buttons and read the type back from the clicked button.
            btn = thisTransform.Find("ContentSetting/Cheat10Panel/AddGold").gameObject.GetComponent<UIButtonMessage>();
            btn.target = gameObject;
            btn.functionName = "CheatAdd10";
            btn.inputParams = new object[]{HUDUser.UseResource.GOLD};

            btn = thisTransform.Find("ContentSetting/Cheat10Panel/AddWater").gameObject.GetComponent<UIButtonMessage>();
            btn.target = gameObject;
            btn.functionName = "CheatAdd10";
            btn.inputParams = new object[]{HUDUser.UseResource.WATER};

            btn = thisTransform.Find("ContentSetting/Cheat10Panel/AddDarkWater").gameObject.GetComponent<UIButtonMessage>();
            btn.target = gameObject;
            btn.functionName = "CheatAdd10";
            btn.inputParams = new object[]{HUDUser.UseResource.DARK_WATER};

            btn = thisTransform.Find("ContentSetting/CheatMinusPanel/AddGold").gameObject.GetComponent<UIButtonMessage>();
            btn.target = gameObject;
            btn.functionName = "CheatReduce";
            btn.inputParams = new object[]{HUDUser.UseResource.GOLD};

            btn = thisTransform.Find("ContentSetting/CheatMinusPanel/AddWater").gameObject.GetComponent<UIButtonMessage>();
            btn.target = gameObject;
            btn.functionName = "CheatReduce";
            btn.inputParams = new object[]{HUDUser.UseResource.WATER};

            btn = thisTransform.Find("ContentSetting/CheatMinusPanel/AddGem").gameObject.GetComponent<UIButtonMessage>();
            btn.target = gameObject;
            btn.functionName = "CheatReduce";
            btn.inputParams = new object[]{HUDUser.UseResource.GEM};

            btn = thisTransform.Find("ContentSetting/CheatMinusPanel/AddDarkWater").gameObject.GetComponent<UIButtonMessage>();
            btn.target = gameObject;
            btn.functionName = "CheatReduce";
            btn.inputParams = new object[]{HUDUser.UseResource.DARK_WATER};

            btn = thisTransform.Find("ContentSetting/Cheat10MinusPanel/AddGold").gameObject.GetComponent<UIButtonMessage>();
            btn.target = gameObject;
            btn.functionName = "CheatReduce10";
            btn.inputParams = new object[]{HUDUser.UseResource.GOLD};

            btn = thisTransform.Find("ContentSetting/Cheat10MinusPanel/AddWater").gameObject.GetComponent<UIButtonMessage>();
            btn.target = gameObject;
            btn.functionName = "CheatReduce10";
            btn.inputParams = new object[]{HUDUser.UseResource.WATER};

            btn = thisTransform.Find("ContentSetting/Cheat10MinusPanel/AddDarkWater").gameObject.GetComponent<UIButtonMessage>();
            btn.target = gameObject;
            btn.functionName = "CheatReduce10";
            btn.inputParams = new object[] { HUDUser.UseResource.DARK_WATER };

			//CHEAT BUILDING START
            btn = thisTransform.Find("ContentSetting/CheatBuildingPanel/AddGoldStorage").gameObject.GetComponent<UIButtonMessage>();
            btn.target = gameObject;
            btn.functionName = "CheatBuilding";
            btn.inputParams = new object[]{TileObject.Type.GOLD_STORAGE};

            btn = thisTransform.Find("ContentSetting/CheatBuildingPanel/AddWaterStorage").gameObject.GetComponent<UIButtonMessage>();
            btn.target = gameObject;
            btn.functionName = "CheatBuilding";
            btn.inputParams = new object[]{TileObject.Type.ELIXIR_STORAGE};

            btn = thisTransform.Find("ContentSetting/CheatBuildingPanel/AddDarkWaterStorage").gameObject.GetComponent<UIButtonMessage>();
            btn.target = gameObject;
            btn.functionName = "CheatBuilding";
            btn.inputParams = new object[]{TileObject.Type.DARK_ELIXIR_STORAGE};

            btn = thisTransform.Find("ContentSetting/CheatBuildingPanel/AddAll").gameObject.GetComponent<UIButtonMessage>();
            btn.target = gameObject;
            btn.functionName = "CheatAllBuilding";

            btn = thisTransform.Find("ContentSetting/CheatBuildingPanel/AddZButton").gameObject.GetComponent<UIButtonMessage>();
            btn.target = gameObject;
            btn.functionName = "TestAllBuilding";

            btn = thisTransform.Find("ContentSetting/CheatBuildingPanel/AddCheatTownHall").gameObject.GetComponent<UIButtonMessage>();
            btn.target = gameObject;
            btn.functionName = "EventCheatTownHall";

			btn = thisTransform.Find("ContentSetting/CheatBuildingPanel/ResetGCAchievements").gameObject.GetComponent<UIButtonMessage>();
			btn.target = gameObject;
			btn.functionName = "EventResetGameCenterAchievements";
			//CHEAT BUILDING END
        }
        else {
            // Without cheats, every cheat panel and BtnReset are deactivated, so ResetGame can
            // only be reached from cheat builds even though btnReset is wired above.
            thisTransform.Find("ContentSetting/Cheat10MinusPanel").gameObject.SetActive(false);
            thisTransform.Find("ContentSetting/Cheat10Panel").gameObject.SetActive(false);
            thisTransform.Find("ContentSetting/CheatBuildingPanel").gameObject.SetActive(false);
            thisTransform.Find("ContentSetting/CheatMinusPanel").gameObject.SetActive(false);
            thisTransform.Find("ContentSetting/CheatPanel").gameObject.SetActive(false);
            thisTransform.Find("ContentSetting/BtnReset").gameObject.SetActive(false);
        }

        // The Google Play button fields are declared further down and assigned in the inspector.
        btnGooglePlay.target = gameObject;
        btnGooglePlay.functionName = "GooglePlayAction";
    }

    private void EventResetGameCenterAchievements()
    {
    }
	
	/// <summary>
	/// Works only while connected to Google Play. It closes this popup without animation and then
	/// opens the load-by-email popup with a true argument; otherwise it shows red fly text asking
	/// the player to log in.
	/// </summary>
	private void OpenLinkAccountByEmailPopup()
	{
		if (MyGooglePlay.IsConnectedToGooglePlay())
		{
            CloseNoAnimation(false, true, false);
            UIPopup.Instance.SetContent(UIPopup.PopupType.LOAD_VILLAGE_BY_EMAIL, null, new object[] { true });
		}
		else
		{
			HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("Settings_LoginToGooglePlayText"), Color.red, 0f, 3f);
		}
	}
	
	/// <summary>
	/// Unlike the other openers, this one opens the link-by-email popup without closing the
	/// settings popup first.
	/// </summary>
	private void OpenLinkDeviceByEmail()
	{
        UIPopup.Instance.SetContent(UIPopup.PopupType.LINK_DEVICE_BY_EMAIL,null,null);
	}

    /// <summary>
    /// Closes this popup without animation before opening the change-name popup, so the two are not
    /// shown together.
    /// </summary>
    private void OpenChangeNamePanel()
    {
        CloseNoAnimation(false, true, false);
        UIPopup.Instance.SetContent(UIPopup.PopupType.CHANGE_NAME, null, null);
    }

    /// <summary>
    /// Replaces the settings view with the language list and points the shared back button at
    /// ShowContentSetting, which restores the settings view.
    /// </summary>
    private void OpenChooseLanguage()
    {
        NGUITools.SetActive(languageContent, true);
        NGUITools.SetActive(contentSetting, false);

        NGUITools.SetActive(btnBack.gameObject, true);
        btnBack.target = this.gameObject;
        btnBack.functionName = "ShowContentSetting";

        // Any current language other than "English" marks the Arabic entry as selected.
        NGUITools.SetActive(btnArabicSelected, Localization.instance.currentLanguage != "English");
        NGUITools.SetActive(btnEnglishSelected, Localization.instance.currentLanguage == "English");

        // Both language buttons call the same handler. ChangeLanguage takes the language from the
        // button GameObject's name, so those objects must be named exactly as Localization names
        // its languages.
        btnArabic.target = this.gameObject;
        btnArabic.functionName = "ChangeLanguage";

        btnEnglish.target = this.gameObject;
        btnEnglish.functionName = "ChangeLanguage";
    }

    /// <summary>
    /// Does nothing when the chosen tab is already current, so clicking the active tab again does
    /// not re-initialise its content.
    /// </summary>
    private void EventChangeTab(UIButtonMessage button) {
        TabType type = (TabType)((int)button.inputParams[0]);
        if (type != currentTab) {
            ChangeTabButton(type);
            ChangeContent(type);
        }
    }

    /// <summary>
    /// Overload for code inside this class that already has a TabType, such as ReloadSetting and
    /// Open. It uses the same skip-if-current rule.
    /// </summary>
    private void EventChangeTab(TabType type) {
        if (type != currentTab) {
            ChangeTabButton(type);
            ChangeContent(type);
        }
    }

    /// <summary>
    /// Hides the back button and credits panel, records the new tab, and then shows that tab's view
    /// while hiding the others.
    /// </summary>
    private void ChangeContent(TabType type) {
        NGUITools.SetActive(btnBack.gameObject, false);
        NGUITools.SetActive(creditPanel, false);
        currentTab = type;
        switch (type) {
            case TabType.NEWS:
                // Reading contentNews creates the news view on first use and sets
                // contentNewsScript, so the Init call below always has a script.
                NGUITools.SetActive(contentNews, true);
                NGUITools.SetActive(contentSetting, false);
			    NGUITools.SetActive(languageContent, false);
			    // The field is tested directly so that switching to news never creates the "more"
			    // view just to hide it.
			    if (mContentMore != null) { NGUITools.SetActive(mContentMore, false); };
                
                contentNewsScript.Init();
                break;
            case TabType.SETTING:
                NGUITools.SetActive(contentSetting, true);
                // Repaints the music and sound toggles from AudioManager. A value of 0 shows the
                // red "Off" state, and any other value shows the blue "On" state.
                localize = thisTransform.Find("ContentSetting/Sound/BtnMusic/Label").gameObject.GetComponent<UILocalize>();
                spriteTmp = thisTransform.Find("ContentSetting/Sound/BtnMusic/Background").gameObject.GetComponent<UISprite>();
                if (AudioManager.Instance.music == 0) {
                    localize.key = "Settings_BtnOff";
                    spriteTmp.spriteName = "Global_Btn_GeneralRed";
                }
                else {
                    localize.key = "Settings_BtnOn";
                    spriteTmp.spriteName = "Global_Btn_GeneralBlue";
                }
                localize = thisTransform.Find("ContentSetting/Sound/BtnSound/Label").gameObject.GetComponent<UILocalize>();
                spriteTmp = thisTransform.Find("ContentSetting/Sound/BtnSound/Background").gameObject.GetComponent<UISprite>();
                if (AudioManager.Instance.sound == 0) {
                    localize.key = "Settings_BtnOff";
                    spriteTmp.spriteName = "Global_Btn_GeneralRed";
                }
                else {
                    localize.key = "Settings_BtnOn";
                    spriteTmp.spriteName = "Global_Btn_GeneralBlue";
                }
                localize.Localize();
                
			    // Stops the news loading indicator before deactivating the news view, in case a
			    // load is still showing.
			    if (mContentNews != null) { contentNewsScript.HideLoading(); NGUITools.SetActive(mContentNews, false); };
			    if (mContentMore != null) { NGUITools.SetActive(mContentMore, false); };
			    NGUITools.SetActive(languageContent, false);
                break;
            case TabType.MORE:
                // Reading contentMore creates and initialises the "more" view on its first visit.
                NGUITools.SetActive(contentMore, true);
                NGUITools.SetActive(contentSetting, false);
			    NGUITools.SetActive(languageContent, false);
			    if (mContentNews != null) { contentNewsScript.HideLoading(); NGUITools.SetActive(mContentNews, false); };
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Compares each tab's numeric name with the chosen type. Picking MORE (2), for example, gives
    /// the tab named "2" the active sprite and the lighter label colour (40, 122, 199)/255, while
    /// the others get the inactive sprite and (38, 71, 96)/255.
    /// </summary>
    private void ChangeTabButton(TabType type) {
        foreach (Transform tabTransform in listTabs) {
            UILabel label = tabTransform.Find("Label").GetComponent<UILabel>();
            if (int.Parse(tabTransform.name) == (int)type) {
                tabTransform.GetComponent<UISprite>().spriteName = "Global_Window_TabActive";
                label.color = new Color(40.0f / 255, 122f / 255, 199f / 255);
            }
            else {
                tabTransform.GetComponent<UISprite>().spriteName = "Global_Window_TabInactive";
                label.color = new Color(38f / 255, 71f / 255, 96f / 255);
            }
        }
    }

    /// <summary>
    /// English gets the EN policy link, and every other language falls back to the AR link.
    /// </summary>
    private void EventOpenPolicy() {
		if(Localization.instance.currentLanguage == "English") {
			Application.OpenURL(Utils.GetLink(GameConstants.EN_POLICY_LINK));
		} else {
			Application.OpenURL(Utils.GetLink(GameConstants.AR_POLICY_LINK));
		}
    }

    /// <summary>
    /// Uses the same English-or-else choice as the policy link, here for the terms of service.
    /// </summary>
    private void EventOpenTermOfService() {
		if(Localization.instance.currentLanguage == "English") {
			Application.OpenURL(Utils.GetLink(GameConstants.EN_TERM_SERVICE_LINK));
		} else {
			Application.OpenURL(Utils.GetLink(GameConstants.AR_TERM_SERVICE_LINK));
		}
    }

    /// <summary>
    /// Replaces the settings view with the credits panel and retargets the back button. The credits
    /// text is re-read from "About_info" each time, so it follows the current language.
    /// </summary>
    private void EventOpenCredits() {
        NGUITools.SetActive(creditPanel, true);
        NGUITools.SetActive(contentSetting, false);
        NGUITools.SetActive(btnBack.gameObject, true);
        btnBack.target = this.gameObject;
        btnBack.functionName = "ShowContentSetting";

        creditContent.text = Localization.instance.Get("About_info");
    }

    /// <summary>
    /// Shared return path from the credits panel and the language list; it also hides the back
    /// button again.
    /// </summary>
    private void ShowContentSetting() {
        NGUITools.SetActive(creditPanel, false);
        NGUITools.SetActive(contentSetting, true);
        NGUITools.SetActive(btnBack.gameObject, false);
        NGUITools.SetActive(languageContent.gameObject, false);
    }

    /// <summary>
    /// With unread notices counted in the static helpShiftNoticeNumb it opens the conversation;
    /// with zero it opens the FAQs.
    /// </summary>
    private void EventShowHelpshift() {
        if (helpShiftNoticeNumb > 0) {
            MyHelpshift.Instance.ShowConversation();
        }
        else {
            MyHelpshift.Instance.ShowFAQs();
        }
    }

    /// <summary>
    /// Marks the town hall as upgrading and then finishes the build, which completes an upgrade at
    /// once.
    /// </summary>
    private void EventCheatTownHall() {
        BaseStorage.townHall.isUpgrading = true;
        BaseStorage.townHall.FinishBuilding(false, false);
    }

    private void EventClickButton() {
    }

    /// <summary>
    /// Only deactivates the load-email panel; its field contents are left as they are.
    /// </summary>
    private void ClosePopupLoadEmail() {
        GameObject obj = thisTransform.Find("Email/Popup/LoadEmailPopUp").gameObject;
        NGUITools.SetActive(obj, false);
    }

    /// <summary>
    /// Deducts a flat 1000000 of the chosen resource.
    /// </summary>
    private void CheatReduce(UIButtonMessage button) {
        HUDUser.UseResource item = (HUDUser.UseResource)((int)button.inputParams[0]);

        HUDUser.Instance.DeductResource(item, 1000000);
    }

    /// <summary>
    /// Adds 10% of the resource's maximum capacity, truncated to an int. A capacity of 150000 adds
    /// 15000, and a capacity of 5 adds (int)0.5, which is 0.
    /// </summary>
    private void CheatAdd10(UIButtonMessage button) {
        HUDUser.UseResource item = (HUDUser.UseResource)((int)button.inputParams[0]);

        HUDUser.Instance.AddResource(item, (int)(HUDUser.Instance.GetMaxResourceCapacity(item) * 0.1f), false);
    }

    /// <summary>
    /// Removes 10% of the capacity, truncated the same way as in CheatAdd10.
    /// </summary>
    private void CheatReduce10(UIButtonMessage button) {
        HUDUser.UseResource item = (HUDUser.UseResource)((int)button.inputParams[0]);

        HUDUser.Instance.DeductResource(item, (int)(HUDUser.Instance.GetMaxResourceCapacity(item) * 0.1f));
    }

    private void TestAllBuilding() {
    }

    private void CheatAllBuilding() {
    }

	//CHEAT BUILDING START
    private void CheatBuilding(UIButtonMessage button) {
        TileObject.Type id = (TileObject.Type)((int)button.inputParams[0]);

        JSONObject temp = new JSONObject();
        // The type is stored as a double under "ty", because the JSON numbers here are doubles.
        temp.Add("ty", (double)(int)id);

        // The server time is moved back 43829 minutes and written in yyyy/MM/dd HH:mm:ss form as
        // the time entry of the array.
        System.DateTime time = SFSConnector.GetCurrentServerTime().AddMinutes(-43829);

        JSONValue jtime = new JSONValue(time.ToString("yyyy/MM/dd HH:mm:ss"));

        TileObject tileObject;
        JSONArray jinfo = new JSONArray();
        switch (id) {
            case TileObject.Type.GOLD_STORAGE:
                // Max 4
                if (ObjectManager.GetNumbObject((int)id) < 4) {
                    //x1
                    jinfo.Add(new JSONValue((double)(-1)));
                    //y1
                    jinfo.Add(new JSONValue((double)(-1)));
                    //id
                    jinfo.Add(new JSONValue((double)1));
                    //lp
                    jinfo.Add(new JSONValue((double)11));
                    //isupgrading
                    jinfo.Add(new JSONValue((bool)false));
                    // The array order after the four numbers and the flag is: the time, then this
                    // popup's instance ID as a string.
                    jinfo.Add(jtime);
                    jinfo.Add(new JSONValue((this.GetInstanceID()).ToString()));
                    temp.Add("ti", jinfo);

                    // The uId is then overwritten with the new tile object's own instance ID, and
                    // the gold maximum shown in the UI is refreshed. After that, CheatUpdateMap
                    // runs on the last entry of tileObjects.
                    tileObject = (Director.Instance.currentScreen as GameScreen).objectManager.Add(temp, TileObject.State.PLACED, ObjectManager.Instance.gameObject);
                    tileObject.uId = tileObject.GetInstanceID().ToString();
                    UIManager.Instance.UpdateMaxResourceUI(HUDUser.UseResource.GOLD, false);

                    (Director.Instance.currentScreen as GameScreen).objectManager.tileObjects[(Director.Instance.currentScreen as GameScreen).objectManager.tileObjects.Count - 1].CheatUpdateMap();
                }
                break;
            case TileObject.Type.ELIXIR_STORAGE:
                // Max 4
                if (ObjectManager.GetNumbObject((int)id) < 4) {
                    //x1
                    jinfo.Add(new JSONValue((double)(-1)));
                    //y1
                    jinfo.Add(new JSONValue((double)(-1)));
                    //id
                    jinfo.Add(new JSONValue((double)1));
                    //lp
                    jinfo.Add(new JSONValue((double)11));
                    //isupgrading
                    jinfo.Add(new JSONValue((bool)false));
                    jinfo.Add(jtime);
                    jinfo.Add(new JSONValue((this.GetInstanceID()).ToString()));
                    temp.Add("ti", jinfo);

                    // Same sequence as the gold branch, with the water maximum refreshed.
                    tileObject = (Director.Instance.currentScreen as GameScreen).objectManager.Add(temp, TileObject.State.PLACED, ObjectManager.Instance.gameObject);
                    tileObject.uId = tileObject.GetInstanceID().ToString();
                    UIManager.Instance.UpdateMaxResourceUI(HUDUser.UseResource.WATER, false);
                    (Director.Instance.currentScreen as GameScreen).objectManager.tileObjects[(Director.Instance.currentScreen as GameScreen).objectManager.tileObjects.Count - 1].CheatUpdateMap();
                }
                break;
            case TileObject.Type.DARK_ELIXIR_STORAGE:
                // Max 1
                if (ObjectManager.GetNumbObject((int)id) < 1) {
                    //x1
                    jinfo.Add(new JSONValue((double)(-1)));
                    //y1
                    jinfo.Add(new JSONValue((double)(-1)));
                    //id
                    jinfo.Add(new JSONValue((double)1));
                    //lp
                    jinfo.Add(new JSONValue((double)6));
                    //isupgrading
                    jinfo.Add(new JSONValue((bool)false));
                    jinfo.Add(jtime);
                    jinfo.Add(new JSONValue((this.GetInstanceID()).ToString()));
                    temp.Add("ti", jinfo);

                    tileObject = (Director.Instance.currentScreen as GameScreen).objectManager.Add(temp, TileObject.State.PLACED, ObjectManager.Instance.gameObject);
                    tileObject.uId = tileObject.GetInstanceID().ToString();
                    UIManager.Instance.UpdateMaxResourceUI(HUDUser.UseResource.DARK_WATER, false);

                    (Director.Instance.currentScreen as GameScreen).objectManager.tileObjects[(Director.Instance.currentScreen as GameScreen).objectManager.tileObjects.Count - 1].CheatUpdateMap();
                }
                break;
        }
    }
    //CHEAT BUILDING END

    private void CheatGold() {
        // Adds a full maximum capacity of gold. The water and dark water cheats below do the same
        // for theirs, and gems add a fixed 99999.
        HUDUser.Instance.AddResource(HUDUser.UseResource.GOLD, HUDUser.Instance.GetMaxGoldCapacity(), false);
    }

    private void CheatWater() {
        HUDUser.Instance.AddResource(HUDUser.UseResource.WATER, HUDUser.Instance.GetMaxWaterCapacity(), false);
    }

    private void CheatGem() {
        HUDUser.Instance.AddResource(HUDUser.UseResource.GEM, 99999, false);
    }

    private void CheatDarkWater() {
        HUDUser.Instance.AddResource(HUDUser.UseResource.DARK_WATER, HUDUser.Instance.GetMaxDarkWaterCapacity(), false);
    }

    /// <summary>
    /// Refuses to close while a Google Play action holds canClose false, and hides the news loading
    /// indicator if the news view exists.
    /// </summary>
    public override void ClosePopup() {
		if (!canClose) return;
		canClose = true;

        StopUpdateFbLoginStatus();
		if (mContentNews != null) { contentNewsScript.HideLoading(); };
        base.ClosePopup();
    }

    /// <summary>
    /// Reopening always lands on the settings tab through ReloadSetting. It then switches to news
    /// if there are new notices or openNews was set, and openNews is cleared so it applies only
    /// once.
    /// </summary>
    public override void Open() {
		canClose = true;
        base.Open();
        
        ReloadSetting();
        if (UIManager.Instance.newNewsNotices > 0 || openNews) {
            openNews = false;
            EventChangeTab(TabType.NEWS);
        }

		// The button shows blue "Sign Out" only when connected and the connected ID matches the
		// account's googleId. Being connected under a different ID still shows red "Sign In".
		if (MyGooglePlay.IsConnectedToGooglePlay() && AccountManager.googleId == MyGooglePlay.GetGooglePlayID())
		{
			googlePlayBg.spriteName = "Global_Btn_GeneralBlue";
			lblGooglePlay.text = Localization.instance.Get("GoogleAchivement_Sign_Out");
		}
		else
		{
			googlePlayBg.spriteName = "Global_Btn_GeneralRed";
			lblGooglePlay.text = Localization.instance.Get("GoogleAchivement_Sign_In");
		}
    }

    /// <summary>
    /// Refreshes the settings before the base open. Unlike Open, it neither redirects to news nor
    /// repaints the Google Play button.
    /// </summary>
    public override void OpenNoAnimation() {
        canClose = true;
        ReloadSetting();
        base.OpenNoAnimation();
    }
    
    /// <summary>
    /// Closes this popup without animation, then opens link-device with false. EventOpenSignIn
    /// passes true without closing.
    /// </summary>
    private void OpenPopupLinkDevice() {
        CloseNoAnimation(false, true, false);
        UIPopup.Instance.OpenPopupLinkDevice(false);
    }

    /// <summary>
    /// Sets both placeholder texts from "DefaultText_TypeHere" and hides any earlier error label.
    /// </summary>
    private void OpenLoadEmailPopup() {

        thisTransform.Find("Email/Popup/LoadEmailPopUp/EmailInput").GetComponent<UIInput>().defaultText = Localization.instance.Get("DefaultText_TypeHere");
        thisTransform.Find("Email/Popup/LoadEmailPopUp/PasswordInput").GetComponent<UIInput>().defaultText = Localization.instance.Get("DefaultText_TypeHere");
        NGUITools.SetActive(thisTransform.Find("Email/Popup/LoadEmailPopUp/ErrorLabel").gameObject, false);
    }

    /// <summary>
    /// Reads the typed values from the input labels, and a label that still shows the placeholder
    /// counts as empty. The checks run in order: empty email, pattern mismatch, empty password.
    /// Each failure shows its panel and plays its tween forward. Only when all pass is the request
    /// sent, with callbacks AccountIDLoadedFromDatabase and EmailDoesNotExistInDatabase.
    /// </summary>
    private void LoadAccountFromEmail() {
        string email = thisTransform.Find("Email/Popup/LoadEmailPopUp/EmailInput/Label").GetComponent<UILabel>().text;
        string password = thisTransform.Find("Email/Popup/LoadEmailPopUp/PasswordInput/Label").GetComponent<UILabel>().text;
        if (email.Trim() == Localization.instance.Get("DefaultText_TypeHere")) {
            email = string.Empty;
        }
        if (password.Trim() == Localization.instance.Get("DefaultText_TypeHere")) {
            password = string.Empty;
        }
        if (string.IsNullOrEmpty(email) || email.Trim().Length == 0) {
            UIPanel tempPanel = thisTransform.Find("Email/Popup/EmailEmptyPopup").GetComponent<UIPanel>();
            NGUITools.SetActive(tempPanel.gameObject, true);
            tempPanel.GetComponent<UITweener>().Play(true);
        }
        else if (!Regex.IsMatch(email.Trim().ToLower(), emailformat)) {
            UIPanel tempPanel = thisTransform.Find("Email/Popup/InvalidEmailPopup").GetComponent<UIPanel>();
            NGUITools.SetActive(tempPanel.gameObject, true);
            tempPanel.GetComponent<UITweener>().Play(true);
        }
        else if (password == null || password.Trim().Length == 0) {
            UIPanel tempPanel = thisTransform.Find("Email/Popup/PasswordEmptyPopup").GetComponent<UIPanel>();
            NGUITools.SetActive(tempPanel.gameObject, true);
            tempPanel.GetComponent<UITweener>().Play(true);
        }
        else {
            SFSConnector.Self.LoadAccountFromEmail(email.Trim().ToLower(), password, this.gameObject, "AccountIDLoadedFromDatabase", "EmailDoesNotExistInDatabase");
        }
    }

    public void CloseSubPopUps() {
    }

    /// <summary>
    /// Callers always trim and lowercase the address before matching, so the lowercase ranges in
    /// this pattern also accept addresses typed in uppercase.
    /// </summary>
    private const string emailformat = "^(?(\")(\"[^\"]+?\"@)|(" +
        "([0-9a-z]((\\.(?!\\.))|[-!#\\$%&'\\*\\+/=\\?\\^`\\{\\}\\|~\\w])*)(?<=[0-9a-z])@))(?(\\[)" +
        "(\\[(\\d{1,3}\\.){3}\\d{1,3}\\])|(([0-9a-z][-\\w]*[0-9a-z]*\\.)+[a-z0-9]{2,17}))$";

    // Add thêm email vào cho account.
    private void AddEmailToAccount() {
        
        
        // Uses the same placeholder handling and check order as LoadAccountFromEmail, with one
        // more check that the confirmation equals the password.
        string email = thisTransform.Find("Email/Popup/AddEmailPopUp/EmailInput/Label").GetComponent<UILabel>().text;
        string password = thisTransform.Find("Email/Popup/AddEmailPopUp/PasswordInput/Label").GetComponent<UILabel>().text;
        string confirmPassword = thisTransform.Find("Email/Popup/AddEmailPopUp/ConfirmPasswordInput/Label").GetComponent<UILabel>().text;

        if (email.Trim() == Localization.instance.Get("DefaultText_TypeHere"))
        {
            email = string.Empty;
        }

        if (password.Trim() == Localization.instance.Get("DefaultText_TypeHere"))
        {
            password = string.Empty;
        }

        if (confirmPassword.Trim() == Localization.instance.Get("DefaultText_TypeHere"))
        {
            confirmPassword = string.Empty;
        }


        if (string.IsNullOrEmpty(email) || email.Trim().Length == 0) {
            UIPanel tempPanel = thisTransform.Find("Email/Popup/EmailEmptyPopup").GetComponent<UIPanel>();
            NGUITools.SetActive(tempPanel.gameObject, true);
            tempPanel.GetComponent<UITweener>().Play(true);
        }
        else if (!Regex.IsMatch(email.Trim().ToLower(), emailformat)) {
            UIPanel tempPanel = thisTransform.Find("Email/Popup/InvalidEmailPopup").GetComponent<UIPanel>();
            NGUITools.SetActive(tempPanel.gameObject, true);
            tempPanel.GetComponent<UITweener>().Play(true);
        }
        else if (password == null || password.Trim().Length == 0) {
            UIPanel tempPanel = thisTransform.Find("Email/Popup/PasswordEmptyPopup").GetComponent<UIPanel>();
            NGUITools.SetActive(tempPanel.gameObject, true);
            tempPanel.GetComponent<UITweener>().Play(true);
        }
        else if (password != confirmPassword) {
            UIPanel tempPanel = thisTransform.Find("Email/Popup/PasswordsDontMatchPopup").GetComponent<UIPanel>();
            NGUITools.SetActive(tempPanel.gameObject, true);
            tempPanel.GetComponent<UITweener>().Play(true);
        }
        else {
            // The green fly text appears as soon as the request is sent, before the server replies
            // through EmailAddedInDatabase or EmailExistsInDatabase.
            HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("FlyText_AddEmail"), Color.green, 1.5f, 0.5f);
            
            SFSConnector.Self.AddEmailToAccount(email.Trim().ToLower(), password, this.gameObject, "EmailAddedInDatabase", "EmailExistsInDatabase");
            
        }
    }

    /// <summary>
    /// Error 4 shows the account-exists panel. Error 5, and any code other than 4, leaves the form
    /// as it is.
    /// </summary>
    public void EmailExistsInDatabase(int error) {
       
        if (error == 5) {

        }
        else if (error == 4)
        {
            UIPanel tempPanel = thisTransform.Find("Email/Popup/AccountExistPopup").GetComponent<UIPanel>();
            NGUITools.SetActive(tempPanel.gameObject, true);
            tempPanel.GetComponent<UITweener>().Play(true);
        }
    }

    /// <summary>
    /// Stores the address for StringProcessor, rebuilds the email label, and renames the add button
    /// and title to their change-email versions. It then plays the form's tween backwards, with
    /// HideAddedEmail as the finish callback.
    /// </summary>
    public void EmailAddedInDatabase(string email) {

        UIVariables.AddVar("email", email);
        emailAddressLabel.ProcessString("Settings_EmailLabel");
        thisTransform.Find("Email/BtnAddEmail/Label").GetComponent<UILocalize>().SetText("Settings_ChangeEmail");
        thisTransform.Find("Email/Popup/AddEmailPopUp/AddEmailTitle").GetComponent<UILocalize>().SetText("Settings_ChangeEmailTitle");
        UITweener uitweener = thisTransform.Find("Email/Popup/AddEmailPopUp").GetComponent<UITweener>();
        uitweener.eventReceiver = gameObject;
        uitweener.callWhenFinished = "HideAddedEmail";
        uitweener.Play(false);
    }

    /// <summary>
    /// Clears the finish callback first, so a later forward play of the same tween does not hide
    /// the form again, and then deactivates it.
    /// </summary>
    private void HideAddedEmail() {
        UITweener uitweener = thisTransform.Find("Email/Popup/AddEmailPopUp").GetComponent<UITweener>();
        uitweener.callWhenFinished = string.Empty;
        NGUITools.SetActive(thisTransform.Find("Email/Popup/AddEmailPopUp").gameObject, false);
    }

    /// <summary>
    /// Every error code shows the same invalid-load panel; the code itself is not read.
    /// </summary>
    public void EmailDoesNotExistInDatabase(int error) {
        UIPanel tempPanel = thisTransform.Find("Email/Popup/InvalidLoadEmailPopup").GetComponent<UIPanel>();
        NGUITools.SetActive(tempPanel.gameObject, true);
        tempPanel.GetComponent<UITweener>().Play(true);
    }

    /// <summary>
    /// Hands the user ID returned by the server to AccountManager, which loads that account.
    /// </summary>
    public void AccountIDLoadedFromDatabase(string userId) {
        AccountManager.Self.LoadAccountFromEmail(userId);
    }

    /// <summary>
    /// Paints the Facebook button green "Connected" or red "Disconnected" from
    /// CommonData.isFBLogin, then relocalizes its label.
    /// </summary>
    private void LoadFacebookLoginStatus() {
        localize = thisTransform.Find("Facebook/BtnFacebook/Label").gameObject.GetComponent<UILocalize>();
        spriteTmp = thisTransform.Find("Facebook/BtnFacebook/Background").gameObject.GetComponent<UISprite>();
        if (CommonData.isFBLogin) {
            localize.key = "Settings_BtnConnected";
            spriteTmp.spriteName = "Button_General_Green";
        }
        else {
            localize.key = "Settings_BtnDisconnected";
            spriteTmp.spriteName = "Button_General_Red";
        }
        localize.Localize();

    }

	/// <summary>
	/// Puts the popup back into the plain settings view. EventChangeTab is skipped when SETTING is
	/// already current, so the visibility of each panel is also set explicitly after it. It then
	/// repaints the sound toggles, the help badge and the language label.
	/// </summary>
	public void ReloadSetting()
	{
        EventChangeTab(TabType.SETTING);
        NGUITools.SetActive(creditPanel, false);
        NGUITools.SetActive(btnBack.gameObject, false);
        NGUITools.SetActive(languageContent, false);
        NGUITools.SetActive(contentSetting, true);
		NGUITools.SetActive(googlePlaySignInView, true);



        localize = thisTransform.Find("ContentSetting/Sound/BtnMusic/Label").gameObject.GetComponent<UILocalize>();
		spriteTmp = thisTransform.Find("ContentSetting/Sound/BtnMusic/Background").gameObject.GetComponent<UISprite>();
		if(AudioManager.Instance.music == 0) {
			localize.key = "Settings_BtnOff";
			spriteTmp.spriteName = "Global_Btn_GeneralRed";		
		} else {
			localize.key = "Settings_BtnOn";
			spriteTmp.spriteName = "Global_Btn_GeneralBlue";
		}
		localize = thisTransform.Find("ContentSetting/Sound/BtnSound/Label").gameObject.GetComponent<UILocalize>();
		spriteTmp = thisTransform.Find("ContentSetting/Sound/BtnSound/Background").gameObject.GetComponent<UISprite>();
		if(AudioManager.Instance.sound == 0) {
			localize.key = "Settings_BtnOff";
			spriteTmp.spriteName = "Global_Btn_GeneralRed";
		} else {
			localize.key = "Settings_BtnOn";
			spriteTmp.spriteName = "Global_Btn_GeneralBlue";
		}
		localize.Localize();
		
        // The badge follows the static count, which is shared by every instance of this popup.
        if (helpShiftNoticeNumb > 0) {
            ShowHelpShiftNotif();
        }
        else {
            ClearHelpShiftNotif();
        }

        // Only two labels exist: "English" gets the English label, and any other language shows
        // the Arabic one.
        if (Localization.instance.currentLanguage == "English")
        {
            currentLanguageText.text = Localization.instance.Get("Language_LabelEnglish");
        }
        else
        {
            currentLanguageText.text = Localization.instance.Get("Language_LabelArab");
        }
	}

    private void EventOpenSignIn() {
        UIPopup.Instance.OpenPopupLinkDevice(true);
    }

    /// <summary>
    /// Shows the badge with the current static count as its text.
    /// </summary>
    public void ShowHelpShiftNotif() {
        NGUITools.SetActive(helpShiftNotice, true);
        helpShiftNoticeLabel.text = helpShiftNoticeNumb.ToString();
    }

    public void ClearHelpShiftNotif() {
        NGUITools.SetActive(helpShiftNotice, false);
    }

    /// <summary>
    /// Static, so it outlives each popup instance. A value above 0 shows the badge in ReloadSetting
    /// and opens the conversation in EventShowHelpshift.
    /// </summary>
    public static int helpShiftNoticeNumb = 0;

    /// <summary>
    /// Returns the sound and music volumes as JSON and also writes them to PlayerPrefs under
    /// "sound" and "music", the same keys that ChangeButtonStatus writes.
    /// </summary>
    public static JSONObject Save() {
        JSONObject j = new JSONObject();
        j.Add("sound", (double)AudioManager.Instance.GetSoundVolume());
        j.Add("music", (double)AudioManager.Instance.GetMusicVolume());

        PlayerPrefs.SetFloat("sound", AudioManager.Instance.GetSoundVolume());
        PlayerPrefs.SetFloat("music", AudioManager.Instance.GetMusicVolume());
        return j;
    }

    public static void LoadData(JSONObject j) {
    }

    /// <summary>
    /// Takes the current state from the label's localization key, not from AudioManager, and
    /// switches on the button's GameObject name. A button showing "Settings_BtnOn" turns its
    /// channel to 0, stores 0 in PlayerPrefs, and turns red with "Settings_BtnOff". A key that is
    /// neither On nor Off changes nothing, but SetMusic still runs.
    /// </summary>
    private void ChangeButtonStatus(GameObject obj) {
        localize = obj.transform.Find("Label").gameObject.GetComponent<UILocalize>();
        UISprite bgr = obj.transform.Find("Background").gameObject.GetComponent<UISprite>();
        switch (obj.name) {
            case "BtnMusic":
                if (localize.key == "Settings_BtnOn") {
                    AudioManager.Instance.music = 0;
                    PlayerPrefs.SetFloat("music", 0);
                    localize.key = "Settings_BtnOff";
                    bgr.spriteName = "Global_Btn_GeneralRed";
                }
                else if (localize.key == "Settings_BtnOff") {
                    AudioManager.Instance.music = 1;
                    PlayerPrefs.SetFloat("music", 1);
                    localize.key = "Settings_BtnOn";
                    bgr.spriteName = "Global_Btn_GeneralBlue";
                }
                // After the value is applied, music starts again through GameMusicManager when it
                // is above 0 and stops otherwise. The sound branch below only reapplies the
                // settings.
                AudioManager.Instance.SetMusic();
                if (AudioManager.Instance.music > 0)
                {
                    GameMusicManager.Instance.StartMusic();
                }
                else
                {
                    AudioManager.Instance.StopAllMusic();
                }
                break;
            case "BtnSound":
                if (localize.key == "Settings_BtnOn") {
                    AudioManager.Instance.sound = 0;
                    PlayerPrefs.SetFloat("sound", 0);
                    localize.key = "Settings_BtnOff";
                    bgr.spriteName = "Global_Btn_GeneralRed";
                }
                else if (localize.key == "Settings_BtnOff") {
                    AudioManager.Instance.sound = 1;
                    PlayerPrefs.SetFloat("sound", 1);
                    localize.key = "Settings_BtnOn";
                    bgr.spriteName = "Global_Btn_GeneralBlue";
                }
                AudioManager.Instance.SetMusic();
                break;
            case "BtnFacebook":
                if (CommonData.isFBLogin) {
                    FacebookLogout();
                }
                else {
                    FacebookLogin();
                }
                break;
        }
        // Relocalizes the label whose key was just changed, so the visible text follows the key.
        localize.Localize();
    }

    /// <summary>
    /// Picking the language already in use does nothing. Otherwise every popup, this one included,
    /// closes without animation and the confirm popup opens with the chosen name as its parameter.
    /// </summary>
    private void ChangeLanguage(GameObject obj)
    {
        if ((Localization.instance.currentLanguage) != (obj.name ))
        {
            
            UIPopup.Instance.CloseAllNoAnimation();
            UIPopup.Instance.SetContent(UIPopup.PopupType.CHANGE_LANGUAGE_CONFIRM,null,new object[]{obj.name});
        }
        
    }
    /// <summary>
    /// Asks SFSConnector to restart, passing the localized "TextYes" string, and then to wait for
    /// the restart.
    /// </summary>
    public void SaveAndRestartCallback() {
        SFSConnector.Self.RestartGame(Localization.instance.Get("TextYes"));
        SFSConnector.Self.WaitForRestart();
    }

    private void OpenPopupAbout() {
        StopUpdateFbLoginStatus();
        UIPopup.Instance.OpenPopupAbout();
    }

    private void OpenPopupHelp() {
        StopUpdateFbLoginStatus();
        UIPopup.Instance.OpenPopupHelp();
    }

    /// <summary>
    /// Shows the reset confirmation panel and plays its tween forward.
    /// </summary>
    private void OpenPopupReset() {
        UIPanel tempPanel = thisTransform.Find("Bottom/ResetConfirmPopup").GetComponent<UIPanel>();
        NGUITools.SetActive(tempPanel.gameObject, true);
        tempPanel.GetComponent<UITweener>().Play(true);
    }

    /// <summary>
    /// Saves the game data first, then clears static values held by the shops, the troop request
    /// popup, the pool manager, the storages and the chapter callback, and resets the league. Only
    /// after that does it hand off to AccountManager.ResetGame(true).
    /// </summary>
    private void ResetGame() {
        Manager.gameData.Save(true, false);
        ClanCastle.ResetStaticVars();
        UIShopResources.showNewBuilding = 0;
        UIShopDecorations.showNewBuilding = 0;
        UIShopArmy.showNewBuilding = 0;
        UIShopDefenses.showNewBuilding = 0;
        UIPopupRequestTroop.lastRequestMessage = string.Empty;
        HUDUser.Instance.currentLeague = 0;
        MyPoolManager.alreadyInit = false;
        if (BaseStorage.storages != null) {
            BaseStorage.storages.Clear();
        }
        ChapterManager.onChapterCompleted = null;
        AccountManager.ResetGame(true);
    }

    private void FacebookLogin() {
    }

    private void LoginOk() {
        InitFacebookSession();
    }

    private void LoginFailed(string error) {

    }

    public void InitFacebookSession() {
        bool permissionsNeedPublishing = false;
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
            if (permissionsNeedPublishing)
                FacebookRequest();
        }
    }

    public void FacebookRequest() {
       
    }

    /// <summary>
    /// A non-null error is only logged. Otherwise the result must be a Dictionary&lt;string,
    /// object&gt; with an "id" key; any other type throws InvalidCastException, and a missing key
    /// throws KeyNotFoundException.
    /// </summary>
    public void HandleInfoRequest(string error, object result) {
        if (error != null) {
            Utils.Log("error= " + error);
        }
        else if (result != null) {
            Prime31.Utils.logObject(result);

			System.Collections.Generic.Dictionary<string, object> dict = (System.Collections.Generic.Dictionary<string, object>) result;
            HUDUser.Instance.facebookId = dict["id"].ToString();
        }
    }

    private void FacebookLogout() {
      
    }

    public void StartUpdateFbLoginStatus() {
    }

    public void StopUpdateFbLoginStatus() {
    }

    /// <summary>
    /// Treats the placeholder as empty and shows red fly text when nothing was entered. Otherwise
    /// it sends the address as typed, without trimming or lowercasing, and hides the reset form at
    /// once without waiting for the reply.
    /// </summary>
    public void ResetPassword() {
        string email = thisTransform.Find("Email/Popup/ResetCodePopup/EmailInput/Label").GetComponent<UILabel>().text;
        if (email.Trim() == Localization.instance.Get("DefaultText_TypeHere")) {
            email = string.Empty;
        }
        if (string.IsNullOrEmpty(email) || email.Trim().Length == 0) {
            HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("Settings_EmailEmptyPopup_Text"), Color.red, 1f, 2f);
        }
        else {
            SFSConnector.Self.RequestEmailPasswordReset(email, this.gameObject, "ResetPasswordSucceeded", "ResetPasswordFailed");
            NGUITools.SetActive(thisTransform.Find("Email/Popup/ResetCodePopup").gameObject, false);

        }
    }

    /// <summary>
    /// Shows the success panel with the address the server echoed back.
    /// </summary>
    public void ResetPasswordSucceeded(string email) {
        NGUITools.SetActive(thisTransform.Find("Email/Popup/ResetPasswordSucceededPopup").gameObject, true);
        thisTransform.Find("Email/Popup/ResetPasswordSucceededPopup/Email").GetComponent<UILabel>().text = email;
    }

    /// <summary>
    /// Turns the server error code into text with ServerError.ToString and shows it in red.
    /// </summary>
    public void ResetPasswordFailed(int error) {
        HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error), Color.red, 0, 2f);
    }

    /// <summary>
    /// Checks in order that the code is not empty, the password is not empty and the two passwords
    /// match; each failure shows red fly text. When all three pass, the form is hidden.
    /// </summary>
    public void ChangePassword() {
        string code = thisTransform.Find("Email/Popup/EnterPasswordResetCodePopup/CodeInput/Label").GetComponent<UILabel>().text;
        string password = thisTransform.Find("Email/Popup/EnterPasswordResetCodePopup/PasswordInput/Label").GetComponent<UILabel>().text;
        string confirmPassword = thisTransform.Find("Email/Popup/EnterPasswordResetCodePopup/ConfirmPasswordInput/Label").GetComponent<UILabel>().text;
        if (code.Trim() == Localization.instance.Get("DefaultText_TypeHere")) {
            code = string.Empty;
        }
        if (password.Trim() == Localization.instance.Get("DefaultText_TypeHere")) {
            password = string.Empty;
        }
        if (confirmPassword.Trim() == Localization.instance.Get("DefaultText_TypeHere")) {
            confirmPassword = string.Empty;
        }
        if (string.IsNullOrEmpty(code) || code.Trim().Length == 0) {
            HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("Settings_CodeEmpty"), Color.red, 1f, 2f);
        }
        else if (password == null || password.Trim().Length == 0) {
            HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("Settings_PasswordEmptyPopup_Text"), Color.red, 1f, 2f);
        }
        else if (password != confirmPassword) {
            HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("Settings_PasswordsDontMatchPopup_Text"), Color.red, 1f, 2f);
        }
        else {
            NGUITools.SetActive(thisTransform.Find("Email/Popup/EnterPasswordResetCodePopup").gameObject, false);
        }
    }

    /// <summary>
    /// Success callback for the password change; it only shows the confirmation panel.
    /// </summary>
    public void ChangePasswordSucceeded() {
        NGUITools.SetActive(thisTransform.Find("Email/Popup/PasswordChangedPopup").gameObject, true);
    }

    public void ChangePasswordFailed(int error) {
        HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error), Color.red, 0, 2f);
    }
    #region implemented abstract members of Popup

    /// <summary>
    /// Returns the popup to the pool. Nothing is done when thisTransform was never assigned, which
    /// happens when Init never ran.
    /// </summary>
    public override void Destroy() {
        if (thisTransform != null) {
            MyPoolManager.Despawn(thisTransform);
        }
    }

    #endregion

    /// <summary>
    /// Google Play controls that Open, CheckSignInState and OnPlayerDisconnected repaint. The
    /// prefab is moved by Init for the reading direction.
    /// </summary>
    public UIButtonMessage btnGooglePlay;
    public UISprite googlePlayBg;
    public UILabel lblGooglePlay;
    public GameObject btnGooglePlayPrefab;

    public UILabel musicLabel;
    public UILabel soundLabel;
    public UILabel linkDeviceLabel;
    public UILabel resetLabel;
    public UILabel signInLabel;
    public UILabel helpShiftLabel;
    public UILabel policyLabel;
    public UILabel termOfServiceLabel;
    public UILabel creditLabel;
    

	/// <summary>
	/// Blocks closing until the result arrives, then disconnects if connected and connects
	/// otherwise. OnPlayerDisconnected or CheckSignInState later sets canClose back to true.
	/// </summary>
	public void GooglePlayAction()
	{
		canClose = false;
		Debug.Log("State : " + GooglePlayConnection.state);

		if (MyGooglePlay.IsConnectedToGooglePlay())
		{
			MyGooglePlay.DisconnectedFromGoogle();
		}
		else
		{
			MyGooglePlay.ConnectToGooglePlay();
		}
	}

	/// <summary>
	/// Starts the polling coroutine that repaints the button once the ID is available, then has
	/// UIManager handle the authentication when an instance exists.
	/// </summary>
	private void OnPlayerConnected() 
	{
		Debug.Log("CONNECTED TO GOOGLE");

		StopCoroutine(CheckSignInState());
		StartCoroutine(CheckSignInState());
		if (UIManager.Instance != null)
		{
			//connect google game service and upload data
			UIManager.Instance.ProcessGameCenterAuthentication();
		}
	}

	/// <summary>
	/// Repaints the button as red "Sign In" and allows closing again.
	/// </summary>
	private void OnPlayerDisconnected() 
	{
		Debug.Log("DISCONNECTED FROM GOOGLE");
		googlePlayBg.spriteName = "Global_Btn_GeneralRed";
		lblGooglePlay.text = Localization.instance.Get("GoogleAchivement_Sign_In");
		canClose = true;
	}

	/// <summary>
	/// Polls 8 times at 0.5 second intervals, about 4 seconds in all. Each poll repaints the button
	/// when connected: blue "Sign Out" if the ID matches the account, red "Sign In" if it does not.
	/// Closing is allowed again only after the last poll.
	/// </summary>
	private IEnumerator CheckSignInState()
	{
		for (int i = 0; i < 8; i++)
		{
			yield return new WaitForSeconds(0.5f);
			if (MyGooglePlay.IsConnectedToGooglePlay())
			{
				if (AccountManager.googleId == MyGooglePlay.GetGooglePlayID())
				{
					googlePlayBg.spriteName = "Global_Btn_GeneralBlue";
					lblGooglePlay.text = Localization.instance.Get("GoogleAchivement_Sign_Out");
				}
				else
				{
					googlePlayBg.spriteName = "Global_Btn_GeneralRed";
					lblGooglePlay.text = Localization.instance.Get("GoogleAchivement_Sign_In");
				}
			}
		}
		canClose = true;
	}

	/// <summary>
	/// The static Google Play events are subscribed here and removed in OnDisable, so a disabled or
	/// destroyed popup no longer receives connect or disconnect callbacks.
	/// </summary>
	private void OnEnable()
	{
		GooglePlayConnection.ActionPlayerConnected += OnPlayerConnected;
		GooglePlayConnection.ActionPlayerDisconnected += OnPlayerDisconnected;
	}
	
	private void OnDisable()
	{
		GooglePlayConnection.ActionPlayerConnected -= OnPlayerConnected;
		GooglePlayConnection.ActionPlayerDisconnected -= OnPlayerDisconnected;
	}

    /// <summary>
    /// After the base close completes, the GameObject is destroyed and UIPopup's reference to this
    /// settings popup is cleared.
    /// </summary>
    public override void HandleClosePopupCallback()
    {
        base.HandleClosePopupCallback();

        Destroy(this.gameObject);
        UIPopup.Instance.popupSettings = null;
    }

    /// <summary>
    /// The hardware back button first leaves the language list or the credits panel for the
    /// settings view, and closes the popup only when neither is open.
    /// </summary>
    public override void ClosePopupByBtnBack()
    {
		if (languageContent.activeSelf)
        {
            ShowContentSetting();
        }
        else if (creditPanel.activeSelf)
        {
            ShowContentSetting();
        } 
        else
        {
            ClosePopup();
        }
    }
}
