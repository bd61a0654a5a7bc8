/*
 * Runs a popup with several panels that moves a game account between devices using a short link
 * code, and it switches views by hiding every panel and then showing one. On the old device it
 * shows a code and counts down to its server-side expiry, which is kept in static fields shared by
 * every instance. When the cached code is missing or expired, it asks the server for a new one. On
 * the new device it checks the typed code locally and asks the server which account the code
 * names, then shows a confirm panel. After confirmation it sends the cached code again and loads
 * that account. Buttons are wired by giving each one a target object and a method name, and
 * ClosePopupByBtnBack reads the back button's current method name, so the two must stay in step.
 */
using UnityEngine;
using System;
using Sfs2X.Entities.Data;

public class UIPopupLinkDevice_NEW : Popup
{
    /// <summary>
    /// Static, so the code outlives the popup, which destroys itself on close. Nothing in this
    /// class assigns a code to it: GetLinkDeviceCodeSuccess reads it and Reset clears it.
    /// </summary>
    public static string linkDeviceCode = string.Empty;
    /// <summary>
    /// Expiry measured against SFSConnector.GetCurrentServerTime rather than the device clock. Null
    /// means there is no usable expiry.
    /// </summary>
    public static DateTime? codeExpireTime = null;

    /// <summary>
    /// Chooses the title, text and button wiring in OpenMessagePanel. Other has no case there and
    /// only logs.
    /// </summary>
    public enum PopUpMessageType
    {
        AlreadyLinkedWarning,
        OldDevice_Sync_With_GooglePlay,
        OldDevice_Expire,
        OldDevice_Not_Attached,
        OldDevice_WrongAccount,

        NewDevice_Invalid,
        NewDevice_Cannot_Overwrite,

        CodeLinkNotAvaiable,
        Linking_Cancel,
        Linking_Success,

        Other
    }

    public UILabel title;
    public UIButtonMessage btnBack;
    public UIButtonMessage btnClose;

    //---MESSAGE----------------------------
    public GameObject MessagePanel;
    public UILabel MessagePanel_Title;
    public UILabel MessagePanel_Description;
    public UIButtonMessage MessagePanel_Button;


    //---Main Panel---------------------
    public GameObject mainPanel;

    //---Not Login Panel---------------------
    public GameObject NotLoggedInWarningPanel;
    public UIButtonMessage btn_LogIn;

    //---Old Device Panel---------------------
    public GameObject oldDevicePanel;
    public UIButtonMessage btnOldDevice;

    public GameObject oldDevice_Selection_Panel;
    public UIButtonMessage btnLink_To_SamePlatfrom;
    public UIButtonMessage btnLink_To_Another;
    public UILabel btnLink_To_SamePlatfromLabel;

    public GameObject oldDevice_validPanel;
    public UILabel oldDevice_lblCode;
    public UILabel oldDevice_lblTime;
    public UILabel lblInstruction;
    public UILabel lblAnotherDeviceInstruction;
    public UILabel lblAnotherDeviceInstruction2;
    public UILabel lblCodeValid;
    public UILabel lblTime;


    //---New Device Panel---------------------
    public GameObject newDevicePanel;
    public UIButtonMessage btnNewDevice;

    public GameObject newDevice_inputPanel;
    public UIInput newDevice_codeInput;
    public UIButtonMessage newDevice_btnLoad;
    //---
    public GameObject Confirm_Replace_Panel;
    public UIButtonMessage Confirm_Replace_Panel_btnOK;
    public UIButtonMessage Confirm_Replace_Panel_btnCancel;
    public UILabel Confirm_Replace_Panel_usernameLabel;
    public UILabel Confirm_Replace_Panel_levelLabel;
    public UILabel Confirm_Replace_Panel_townHallLevelLabel;
    public UILabel Confirm_Replace_Panel_title;

    public UILabel Not_Sign_In_To_Google_Play_Title;
    public UILabel Not_Sign_In_To_Google_Play_Instruction;

    public GameObject LevelIcon;

    private string userId;
    /// <summary>
    /// Set when OnBtnLinkToAnotherClicked starts showing or fetching a code, which blocks repeat
    /// clicks. Only OpenOldDevicePanel and HandleClosePopupCallback clear it.
    /// </summary>
    private bool isSendingRequest;
    /// <summary>
    /// True while the first account lookup for a typed code is waiting for a reply.
    /// VerifyLinkDeviceCode ignores clicks while it is set, and both lookup callbacks clear it.
    /// </summary>
    private bool isLinkingDevice;
    /// <summary>
    /// The space-free code typed on this device, kept from the lookup until the confirmed replace
    /// in OnBtnLinkSuccessOKClicked. It is cleared on error, on cancel and in Destroy.
    /// </summary>
    private string cacheLinkDeviceCode;
    /// <summary>
    /// Whole seconds left on the shown code, refreshed on each tick of UpdateCodeExpireTime.
    /// </summary>
    private int timeCounter;

    #region Public Core Functions

    /// <summary>
    /// Positions the popup and wires each button to a method name on this object. It picks the
    /// first panel from platform sign-in and sets the title scale and label alignment from the
    /// language. Platforms other than iPhone and Android leave loggedIn false and get the
    /// not-signed-in panel.
    /// </summary>
    public override void Init()
    {
        thisTransform = transform;
        thisTransform.localPosition = new Vector3(0f, 86.97f, 0);
        btnClose.target = gameObject;
        btnClose.functionName = "ClosePopup";

        //check login;
        bool loggedIn = false;
        // iOS asks Unity's Social API and Android asks the Google Play wrapper. Open repeats this
        // check, but reads the connection state instead.
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            loggedIn = Social.localUser.authenticated;
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            loggedIn = MyGooglePlay.IsConnectedToGooglePlay();
        }

        if (loggedIn == true)
        {
            OpenMainPanel();
        }
        else
        {
            OpenNotLoggedInWarningPanel();
        }



        //define old device eventlistener
        btnOldDevice.target = gameObject;
        btnOldDevice.functionName = "OpenOldDevicePanel";

        //define new device eventlistener
        btnNewDevice.target = gameObject;
        btnNewDevice.functionName = "OpenNewDevicePanel";

        //define another device
        btnLink_To_SamePlatfrom.target = gameObject;
        btnLink_To_SamePlatfrom.functionName = "OnBtnLinkToAndroidClicked";
        btnLink_To_SamePlatfromLabel.text = Localization.instance.Get("Link_Device_Android_Android");
        //
        btnLink_To_Another.target = gameObject;
        btnLink_To_Another.functionName = "OnBtnLinkToAnotherClicked";

        //define not login panel
        btn_LogIn.target = gameObject;
        btn_LogIn.functionName = "OnBtnLogInClicked";

        Confirm_Replace_Panel_btnOK.target = gameObject;
        Confirm_Replace_Panel_btnOK.functionName = "OpenLinkingSuccessPanel";
        Confirm_Replace_Panel_btnCancel.target = gameObject;
        Confirm_Replace_Panel_btnCancel.functionName = "OpenLinkingCancelPanel";

        //adjush layout based on language
        this.title.autoFontSize = false;
        // Auto size is turned off so the fixed scale holds: 0.5 for any language code other than
        // 1, and 0.38 for code 1.
        if (Localization.GetLanguageCode() != 1)
        {
            this.title.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
        }
        else
        {
            this.title.transform.localScale = new Vector3(0.38f, 0.38f, 0.38f);
        }

        //SetLayout;
        if (Localization.instance.currentLanguage == "English")
        {
            lblInstruction.pivot = UIWidget.Pivot.Left;
            lblAnotherDeviceInstruction.pivot = UIWidget.Pivot.Left;
            lblAnotherDeviceInstruction2.pivot = UIWidget.Pivot.Left;
            lblCodeValid.pivot = UIWidget.Pivot.Left;
            lblTime.pivot = UIWidget.Pivot.Left;

            Confirm_Replace_Panel_title.pivot = UIWidget.Pivot.Left;
            Confirm_Replace_Panel_usernameLabel.pivot = UIWidget.Pivot.Left;
            Confirm_Replace_Panel_townHallLevelLabel.pivot = UIWidget.Pivot.Left;

            LevelIcon.transform.localPosition = new Vector3(0, 0, 0);

        }
        else
        {
            lblInstruction.pivot = UIWidget.Pivot.Right;
            lblAnotherDeviceInstruction.pivot = UIWidget.Pivot.Right;
            lblAnotherDeviceInstruction2.pivot = UIWidget.Pivot.Right;
            lblCodeValid.pivot = UIWidget.Pivot.Right;
            lblTime.pivot = UIWidget.Pivot.Right;

            Confirm_Replace_Panel_title.pivot = UIWidget.Pivot.Right;
            Confirm_Replace_Panel_usernameLabel.pivot = UIWidget.Pivot.Right;
            Confirm_Replace_Panel_townHallLevelLabel.pivot = UIWidget.Pivot.Right;

            LevelIcon.transform.localPosition = new Vector3(300, 0, 0);
        }
    }


    /// <summary>
    /// Re-runs the sign-in check on each open, so a player who signed in after Init reaches the
    /// main panel. The back button is reset to return to settings.
    /// </summary>
    public override void Open()
    {
        base.Open();
        NGUITools.SetActive(btnClose.gameObject, true);
        NGUITools.SetActive(btnBack.gameObject, true);
        btnBack.target = gameObject;
        btnBack.functionName = "BackToPopupSetting";

        //check login;
        bool loggedIn = false;
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            loggedIn = Social.localUser.authenticated;
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            if (GooglePlayConnection.state == GPConnectionState.STATE_CONNECTED)
				loggedIn = true;
			else loggedIn = false;
        }


        if (loggedIn == true)
        {
            OpenMainPanel();
        }
        else
        {
            OpenNotLoggedInWarningPanel();
        }
    }

    /// <summary>
    /// Closes without animation and puts the settings content back into the shared popup.
    /// </summary>
    public void BackToPopupSetting()
    {
        base.CloseNoAnimation(false, true, false);
        UIPopup.Instance.SetContent(UIPopup.PopupType.SETTINGS);
    }

    /// <summary>
    /// Back from the main panel leads to settings, so the back target is rebound each time this
    /// panel opens.
    /// </summary>
    public void OpenMainPanel()
    {
        this.DeactiveAll();
        NGUITools.SetActive(this.mainPanel.gameObject, true);

        btnBack.target = gameObject;
        btnBack.functionName = "BackToPopupSetting";
    }

    /// <summary>
    /// Shows the shared message panel with defaults of a close-popup button and a visible back
    /// button, then lets each case retitle it and override those defaults. The back target is left
    /// as the caller set it, except in the wrong-account case. NewDevice_Invalid keeps back
    /// visible, so callers set its target around this call.
    /// </summary>
    private void OpenMessagePanel(PopUpMessageType messageType)
    {
        this.DeactiveAll();
        NGUITools.SetActive(this.MessagePanel, true);
        NGUITools.SetActive(this.MessagePanel_Button.gameObject, true);
        this.MessagePanel_Button.target = gameObject;
        this.MessagePanel_Button.functionName = "ClosePopup";
        NGUITools.SetActive(this.btnBack.gameObject, true);

        switch (messageType)
        {
            case PopUpMessageType.AlreadyLinkedWarning:
                this.MessagePanel_Title.text = Localization.instance.Get("Link_Device_Already_Linked_Title");
                this.MessagePanel_Description.text = Localization.instance.Get("Link_Device_Already_Linked_Description");
                this.MessagePanel_Button.functionName = "ClosePopup";
                NGUITools.SetActive(this.btnBack.gameObject, false);
                break;

            case PopUpMessageType.OldDevice_Sync_With_GooglePlay:
                this.MessagePanel_Title.text = Localization.instance.Get("Link_Device_Sync_with_Google_Account_Title");
                this.MessagePanel_Description.text = StringProcessor.GetProcessString("Link_Device_Sync_with_Google_Account_Description",
                                                                                        new string[] { "platform", "platformAccount" },
                                                                                        new string[] { Localization.instance.Get("platform_" + Global.platform), Localization.instance.Get("platformAccount_" + Global.platform) });
                this.MessagePanel_Button.functionName = "ClosePopup";
                NGUITools.SetActive(this.btnBack.gameObject, false);
                break;

            case PopUpMessageType.OldDevice_Expire:
                this.MessagePanel_Title.text = Localization.instance.Get("Link_To_Another_Code_Expired_Title");
                this.MessagePanel_Description.text = Localization.instance.Get("Link_To_Another_Code_Expired_Instruction");
                this.MessagePanel_Button.functionName = "ClosePopup";
                NGUITools.SetActive(this.btnBack.gameObject, false);
                break;

            case PopUpMessageType.OldDevice_Not_Attached:
                this.MessagePanel_Title.text = Localization.instance.Get("Link_Device_Not_Attached_Title");
                this.MessagePanel_Description.text = StringProcessor.GetProcessString("Link_Device_Not_Attached_Description",
                                                                                        new string[] { "platform" },
                                                                                        new string[] { Localization.instance.Get("platform_" + Global.platform) });
                // Hides the action button as well as back, leaving only the close button.
                NGUITools.SetActiveSelf(this.MessagePanel_Button.gameObject, false);
                NGUITools.SetActive(this.btnBack.gameObject, false);
                break;

            case PopUpMessageType.OldDevice_WrongAccount:
                this.MessagePanel_Title.text = Localization.instance.Get("Link_Device_Wrong_Account_Title");
                this.MessagePanel_Description.text = StringProcessor.GetProcessString("Link_Device_Wrong_Account_Description",
                                                                                        new string[] { "platform" },
                                                                                        new string[] { Localization.instance.Get("platform_" + Global.platform) });
                this.MessagePanel_Button.functionName = "ClosePopup";
                // This is the only case that keeps back visible, and it points back at the
                // old-device choice.
                SetBackButton("OpenOldDevicePanel");
                break;

            case PopUpMessageType.NewDevice_Invalid:
                this.MessagePanel_Title.text = Localization.instance.Get("Link_Device_Invalid_Link_Code_Title");
                this.MessagePanel_Description.text = Localization.instance.Get("Link_Device_Invalid_Link_Code_Description");
                break;

            case PopUpMessageType.NewDevice_Cannot_Overwrite:
                this.MessagePanel_Title.text = Localization.instance.Get("Link_Device_Cannot_Overwrite_Title");
                // The level placed in the text is the same threshold VerifyLinkDeviceCode uses to
                // refuse overwriting.
                this.MessagePanel_Description.text = StringProcessor.GetProcessString("Link_Device_Cannot_Overwrite_Description",
                                                                                        new string[] { "platformAccount", "level" },
                                                                                        new string[] { Localization.instance.Get("platformAccount_" + Global.platform), GameConstants.TOWN_HALL_LEVEL_LOGIN_GAMESERVICE_AUTO.ToString() });
                NGUITools.SetActive(this.btnBack.gameObject, false);
                break;

            case PopUpMessageType.Linking_Cancel:
                this.MessagePanel_Title.text = Localization.instance.Get("Link_Device_Link_Cancelled_Title");
                this.MessagePanel_Description.text = Localization.instance.Get("Link_Device_Link_Cancelled_Description");
                NGUITools.SetActive(this.btnBack.gameObject, false);
                break;

            case PopUpMessageType.Linking_Success:
                this.MessagePanel_Title.text = Localization.instance.Get("Link_Device_Linking_Successful_Title");
                this.MessagePanel_Description.text = Localization.instance.Get("Link_Device_Linking_Successful_Description");
                NGUITools.SetActive(this.btnBack.gameObject, false);
                NGUITools.SetActive(this.btnClose.gameObject, false);
                // Hides both back and close, so the player's only way on is this button. It starts
                // the actual account replace in OnBtnLinkSuccessOKClicked.
                this.MessagePanel_Button.functionName = "OnBtnLinkSuccessOKClicked";
                break;

            case PopUpMessageType.CodeLinkNotAvaiable:
                this.MessagePanel_Title.text = Localization.instance.Get("Link_Device_Code_Linking_Not_Avaiable_Title");
                this.MessagePanel_Description.text = StringProcessor.GetProcessString("Link_Device_Code_Linking_Not_Avaiable_Description",
                                                                                        new string[] { "platform", "platformAccount" },
                                                                                        new string[] { Localization.instance.Get("platform_" + Global.platform), Localization.instance.Get("platformAccount_" + Global.platform) });
                NGUITools.SetActive(this.btnBack.gameObject, false);
                break;
            // Reached by Other; the panel shows whatever text it held before.
            default:
                Debug.Log("Errr ?");
                break;
        }
    }

    /// <summary>
    /// Returns to the old-device choice. Clearing isSendingRequest allows a new code request, and
    /// cancelling the countdown stops updates to a hidden label. SetActiveSelf switches on only the
    /// container, and only the selection sub-panel is turned on with it.
    /// </summary>
    public void OpenOldDevicePanel()
    {
        this.isSendingRequest = false;
        this.DeactiveAll();
        NGUITools.SetActiveSelf(this.oldDevicePanel.gameObject, true);
        NGUITools.SetActive(this.oldDevice_Selection_Panel.gameObject, true);

        btnBack.target = gameObject;
        btnBack.functionName = "OpenMainPanel";

        base.CancelInvoke("UpdateCodeExpireTime");
    }

    /// <summary>
    /// Clears the input, caps it at LINK_DEVICE_CODE_LENGTH and greys the load button until the
    /// typed code passes CorrecCodeFormat. EventDelegate.Set replaces earlier listeners, so
    /// reopening does not stack change handlers.
    /// </summary>
    public void OpenNewDevicePanel()
    {
        this.DeactiveAll();
        NGUITools.SetActiveSelf(this.newDevicePanel.gameObject, true);
        NGUITools.SetActive(this.newDevice_inputPanel.gameObject, true);
        newDevice_btnLoad.target = gameObject;
        newDevice_btnLoad.functionName = "VerifyLinkDeviceCode";
        newDevice_codeInput.value = string.Empty;
        newDevice_codeInput.characterLimit = GameConstants.LINK_DEVICE_CODE_LENGTH;
        EventDelegate.Set(newDevice_codeInput.onChange, EventOnInputLinkDeviceCode);
        GrayScale.SetGrayScale(this.newDevice_btnLoad.gameObject, true);

        btnBack.target = gameObject;
        btnBack.functionName = "OpenMainPanel";
    }

    /// <summary>
    /// Accepts a code whose trimmed length equals LINK_DEVICE_CODE_LENGTH, and returns false for
    /// null or empty. Trim drops only leading and trailing whitespace, so spaces inside the code
    /// count toward the length.
    /// </summary>
    private bool CorrecCodeFormat(string inputValue)
    {
        if (inputValue != null && inputValue != string.Empty && inputValue != string.Empty)
        {
            return inputValue.Trim().Length == GameConstants.LINK_DEVICE_CODE_LENGTH;
        }
        return false;
    }

    /// <summary>
    /// Runs on each input change: it rewrites the field through AddSpaceToLinkCode, then greys or
    /// restores the load button from the format check.
    /// </summary>
    private void EventOnInputLinkDeviceCode()
    {
        this.newDevice_codeInput.value = Utils.AddSpaceToLinkCode(this.newDevice_codeInput.value);
        if (!CorrecCodeFormat(this.newDevice_codeInput.value))
        {
            GrayScale.SetGrayScale(this.newDevice_btnLoad.gameObject, true);
        }
        else
        {
            GrayScaleNGUI.SetNormal(this.newDevice_btnLoad.gameObject, true);
        }
    }

    /// <summary>
    /// The checks run in order. A waiting lookup or a bad format ignores the click. An account
    /// logged in with both services gets the already-linked message. A town hall level at or above
    /// the auto-login threshold, or a paid account, gets cannot-overwrite. Only otherwise is the
    /// lookup sent.
    /// </summary>
    private void VerifyLinkDeviceCode()
    {


        if (!this.isLinkingDevice && CorrecCodeFormat(this.newDevice_codeInput.value))
        {
            Debug.Log("VerifyLinkDeviceCode");
            if (AccountManager.IsLoginUsingGooglePlay() && AccountManager.IsLoginUsingGameCenter())
            {
                this.OpenAlreadyLinkedPanel();
            }
            else if (HUDUser.Instance.GetTownHallLevel() >= GameConstants.TOWN_HALL_LEVEL_LOGIN_GAMESERVICE_AUTO || AccountManager.isPaidUser)
            {
                this.OpenCanNotOverWritePanel();
            }
            else
            {
				// The flag is set before the request so a second click while waiting sends
				// nothing. The space-free code is cached for the confirm step.
				isLinkingDevice = true;
				cacheLinkDeviceCode = Utils.RemoveSpaceFromString(newDevice_codeInput.value);
                // The false flag and these callback names route the reply to the two methods
                // below. OnBtnLinkSuccessOKClicked later sends the same code with true.
                SFSConnector.Self.LoadAccountByLinkDeviceCode(this.gameObject, Utils.RemoveSpaceFromString(this.newDevice_codeInput.value), false, "LoadAccountByLinkDeviceCodeSuccess", "LoadAccountByLinkDeviceCodeError");
            }
        }
    }

    /// <summary>
    /// Reads userId, townHallLevel, name and level from the reply to fill the confirm panel, then
    /// frees the verify button.
    /// </summary>
    private void LoadAccountByLinkDeviceCodeSuccess(ISFSObject objData)
    {
        Debug.Log("LoadAccountByLinkDeviceCodeSuccess " + objData.GetUtfString("userId") + " " + objData.GetInt("townHallLevel"));
        this.OpenConfirmReplacePanel(objData.GetUtfString("userId"), objData.GetInt("townHallLevel"), objData.GetUtfString("name"), objData.GetInt("level"));
        isLinkingDevice = false;
    }

    /// <summary>
    /// Shared by the lookup and the confirmed replace. The cached code is dropped first, so after
    /// any error a code must be typed and verified again. 110 and 112 show invalid-code with back
    /// leading to the input panel, 113 shows not-available and 114 shows already-linked. 111 and
    /// any other value keep the current panel and only clear the flag.
    /// </summary>
    private void LoadAccountByLinkDeviceCodeError(int error)
    {
        cacheLinkDeviceCode = string.Empty;
        Debug.Log("LoadAccountByLinkDeviceCodeError " + error);
        switch (error)
        {
            case 110:
            case 112:
                // Set before OpenMessagePanel because the invalid-code case leaves back visible
                // and does not retarget it.
                this.btnBack.target = this.gameObject;
                this.btnBack.functionName = "OpenNewDevicePanel";
                this.OpenMessagePanel(PopUpMessageType.NewDevice_Invalid);
                break;

            case 113:
                this.OpenCodeLinkNotAvaiablePanel();
                break;

            case 114:
                this.OpenAlreadyLinkedPanel();
                break;
            case 111:
                break;
        }
        isLinkingDevice = false;
    }

    private void OpenAlreadyLinkedPanel()
    {
        this.OpenMessagePanel(PopUpMessageType.AlreadyLinkedWarning);
    }

    /// <summary>
    /// Fills both texts with the localized platform account name each time the panel opens.
    /// </summary>
    private void OpenNotLoggedInWarningPanel()
    {
        this.DeactiveAll();
        NGUITools.SetActive(this.NotLoggedInWarningPanel.gameObject, true);
        this.Not_Sign_In_To_Google_Play_Title.text = StringProcessor.GetProcessString("Not_Sign_In_To_Google_Play_Title",
                                                                                                        new string[] { "platformAccount" },
                                                                                                        new string[] { Localization.instance.Get("platformAccount_" + Global.platform) });
        this.Not_Sign_In_To_Google_Play_Instruction.text = StringProcessor.GetProcessString("Not_Sign_In_To_Google_Play_Instruction",
                                                                                                        new string[] { "platformAccount" },
                                                                                                        new string[] { Localization.instance.Get("platformAccount_" + Global.platform) });

    }

    /// <summary>
    /// Starts a Google Play connection and then calls CloseAll; the sign-in result is not awaited
    /// here.
    /// </summary>
    private void OnBtnLogInClicked()
    {
        MyGooglePlay.ConnectToGooglePlay();
        CloseAll(false);
    }


    private void OpenWrongAccountPanel()
    {
        this.OpenMessagePanel(PopUpMessageType.OldDevice_WrongAccount);
    }

    /// <summary>
    /// Shows the back button and binds it to the given method name on this object.
    /// </summary>
    private void SetBackButton(string functionName)
    {
        NGUITools.SetActive(this.btnBack.gameObject, true);
        this.btnBack.target = gameObject;
        this.btnBack.functionName = functionName;
    }

    /// <summary>
    /// Only shows the message about syncing with the platform account; no server call is made.
    /// </summary>
    public void OnBtnLinkToAndroidClicked()
    {
        DeactiveAll();
        this.OpenMessagePanel(PopUpMessageType.OldDevice_Sync_With_GooglePlay);

    }



    /// <summary>
    /// Shows wrong-account when IsLoginSameGooglPlay returns false, and already-linked when both
    /// services are logged in. Otherwise, once per request, it shows a code: an unexpired cached
    /// code is shown directly, else the server is asked. The server callbacks go to
    /// SFSExtraCallbackHandler's object, not to this popup.
    /// </summary>
    public void OnBtnLinkToAnotherClicked()
    {
        if (!AccountManager.IsLoginSameGooglPlay())
        {
            this.OpenWrongAccountPanel();
        }
        else if (AccountManager.IsLoginUsingGameCenter() && AccountManager.IsLoginUsingGooglePlay())
        {
            this.OpenAlreadyLinkedPanel();
        }
        else if (!this.isSendingRequest)
        {
            this.isSendingRequest = true;
            if (IsLinkDeviceCodeExpired())
            {
                SFSConnector.Self.GetLinkDeviceCode(SFSExtraCallbackHandler.Instance.gameObject, "GetLinkDeviceCodeSuccess", "GetLinkDeviceCodeError");
            }
            else
            {
                this.GetLinkDeviceCodeSuccess();
            }
        }
    }

    /// <summary>
    /// Treats a missing code or a missing expiry as expired, so the caller fetches a new code.
    /// Example: expiry 12:00:30 and server time 12:00:00 give 30 seconds, so the code is not
    /// expired. At 12:00:30 the difference is 0, which counts as expired.
    /// </summary>
    private static bool IsLinkDeviceCodeExpired()
    {
        if (UIPopupLinkDevice_NEW.linkDeviceCode != null && UIPopupLinkDevice_NEW.linkDeviceCode != string.Empty && UIPopupLinkDevice_NEW.codeExpireTime != null)
        {
            return (UIPopupLinkDevice_NEW.codeExpireTime.Value.Subtract(SFSConnector.GetCurrentServerTime()).TotalSeconds <= 0);
        }
        return true;
    }

    /// <summary>
    /// Shows the cached code with spaces added and the remaining time, then starts a half-second
    /// countdown. The IsInvoking check stops a second call from adding another repeat, which would
    /// tick twice as often. Without an expiry the code still shows, but no timer runs.
    /// </summary>
    public void GetLinkDeviceCodeSuccess()
    {
        this.DeactiveAll();
        this.oldDevicePanel.SetActive(true);
        NGUITools.SetActive(this.oldDevice_validPanel.gameObject, true);
        this.oldDevice_lblCode.text = Utils.AddSpaceToLinkCode(UIPopupLinkDevice_NEW.linkDeviceCode);
        if (UIPopupLinkDevice_NEW.codeExpireTime != null)
        {
            this.oldDevice_lblTime.text = Utils.GetTime((int)UIPopupLinkDevice_NEW.codeExpireTime.Value.Subtract(SFSConnector.GetCurrentServerTime()).TotalSeconds, 2);
            if (!base.IsInvoking("UpdateCodeExpireTime"))
            {
                base.InvokeRepeating("UpdateCodeExpireTime", 0f, 0.5f);
            }
        }

        btnBack.target = gameObject;
        btnBack.functionName = "OpenOldDevicePanel";
    }

    /// <summary>
    /// Recomputes the remaining time from server time on each tick rather than counting down, so a
    /// stalled frame does not drift. The cast truncates, so 0.9 seconds left becomes 0 and expires
    /// the code on that tick. On expiry it stops itself, hides back and the code panel, shows the
    /// expired message and clears the static code so the next request fetches a new one.
    /// </summary>
    private void UpdateCodeExpireTime()
    {
        if (UIPopupLinkDevice_NEW.codeExpireTime != null)
        {
            this.timeCounter = (int)UIPopupLinkDevice_NEW.codeExpireTime.Value.Subtract(SFSConnector.GetCurrentServerTime()).TotalSeconds;
            oldDevice_lblTime.text = Utils.GetTime(this.timeCounter, 2);
            if (this.timeCounter <= 0)
            {
                base.CancelInvoke("UpdateCodeExpireTime");
                NGUITools.SetActive(this.btnBack.gameObject, false);
                NGUITools.SetActive(this.oldDevice_validPanel.gameObject, false);
                this.OpenLinkExpiredPanel();
                Reset();
            }
        }
    }

    /// <summary>
    /// Clears the shared code and expiry, after which IsLinkDeviceCodeExpired returns true.
    /// </summary>
    public static void Reset()
    {
        UIPopupLinkDevice_NEW.linkDeviceCode = string.Empty;
        UIPopupLinkDevice_NEW.codeExpireTime = null;
    }

    /// <summary>
    /// The expired message hides back, so this target matters only if back is shown again. While
    /// back is hidden, ClosePopupByBtnBack closes the popup.
    /// </summary>
    public void OpenLinkExpiredPanel()
    {
        OpenMessagePanel(PopUpMessageType.OldDevice_Expire);
        this.btnBack.target = this.gameObject;
        this.btnBack.functionName = "OpenOldDevicePanel";
    }


    /// <summary>
    /// Shows the invalid-code message, with back leading to the main panel rather than to the input
    /// panel.
    /// </summary>
    public void OpenInvalidCodePanel()
    {
        OpenMessagePanel(PopUpMessageType.NewDevice_Invalid);
        this.btnBack.target = this.gameObject;
        this.btnBack.functionName = "OpenMainPanel";
    }

    /// <summary>
    /// The cannot-overwrite message hides back, so this main-panel target applies only once back is
    /// shown again.
    /// </summary>
    public void OpenCanNotOverWritePanel()
    {

        OpenMessagePanel(PopUpMessageType.NewDevice_Cannot_Overwrite);
        this.btnBack.target = this.gameObject;
        this.btnBack.functionName = "OpenMainPanel";
    }

    /// <summary>
    /// No back target is set here, because this message hides back.
    /// </summary>
    public void OpenCodeLinkNotAvaiablePanel()
    {

        OpenMessagePanel(PopUpMessageType.CodeLinkNotAvaiable);
    }

    /// <summary>
    /// Stops the countdown and clears the request flag before destroying the object, and drops
    /// UIPopup's reference to it. The static code and expiry are left alone for reuse.
    /// </summary>
    public override void HandleClosePopupCallback()
    {
        base.HandleClosePopupCallback();
        base.CancelInvoke("UpdateCodeExpireTime");
        isSendingRequest = false;
        // Destroy popup
        Destroy(this.gameObject);
        UIPopup.Instance.popupLinkDevice = null;
    }

    /// <summary>
    /// Does what the back button would do, by matching its current method name against four
    /// methods; any other name does nothing. With back hidden it closes the popup. A new back
    /// target name must also get a branch here.
    /// </summary>
    public void ClosePopupByBtnBack()
    {
        if (this.btnBack.gameObject.activeSelf)
        {
            if (btnBack.functionName == "BackToPopupSetting")
            {
                BackToPopupSetting();
            }
            else if (btnBack.functionName == "OpenMainPanel")
            {
                OpenMainPanel();
            }
            else if (btnBack.functionName == "OpenOldDevicePanel")
            {
                OpenOldDevicePanel();
            }
            else if (btnBack.functionName == "OpenNewDevicePanel")
            {
                OpenNewDevicePanel();
            }
        }
        else
        {
            this.ClosePopup();
        }
    }

    #endregion endregion -------------------------------------------------------------

    /// <summary>
    /// Hides back so the player must choose OK or Cancel. It keeps the looked-up userId and shows
    /// the town hall level, name and level for comparison.
    /// </summary>
    private void OpenConfirmReplacePanel(string _userID, int _townHallLevel, string _playerName, int _level)
    {
        this.DeactiveAll();
        NGUITools.SetActive(this.btnBack.gameObject, false);
        NGUITools.SetActive(this.Confirm_Replace_Panel, true);

        this.userId = _userID;
        this.Confirm_Replace_Panel_townHallLevelLabel.text = StringProcessor.GetProcessString("TownHallLevelText",
                                                                                              new string[] { "level" },
                                                                                              new string[] { _townHallLevel.ToString() });
        this.Confirm_Replace_Panel_usernameLabel.text = _playerName;
        this.Confirm_Replace_Panel_levelLabel.text = _level.ToString();

    }

    /// <summary>
    /// Dropping the cached code means a later replace cannot reuse it.
    /// </summary>
    private void OpenLinkingCancelPanel()
    {
        this.cacheLinkDeviceCode = string.Empty;
        this.OpenMessagePanel(PopUpMessageType.Linking_Cancel);
    }

    /// <summary>
    /// OK on the confirm panel only shows the success message; the replace request goes out when
    /// that message's button is pressed.
    /// </summary>
    private void OpenLinkingSuccessPanel()
    {
        this.OpenMessagePanel(PopUpMessageType.Linking_Success);
    }

    /// <summary>
    /// Sends the cached code again with true. The reply goes to EventConfirmReplaceVillage and
    /// errors go to the shared handler.
    /// </summary>
    private void OnBtnLinkSuccessOKClicked()
    {
        Debug.Log("<color=yellow>Load new account !!!!</color>");
        SFSConnector.Self.LoadAccountByLinkDeviceCode(this.gameObject, this.cacheLinkDeviceCode, true, "EventConfirmReplaceVillage", "LoadAccountByLinkDeviceCodeError");
    }

    /// <summary>
    /// Loads the account named by the reply's userId through AccountManager.
    /// </summary>
    private void EventConfirmReplaceVillage(ISFSObject objData)
    {
        AccountManager.Self.LoadAccountFromEmail(objData.GetUtfString("userId"));
    }

    /// <summary>
    /// Clears the cached code before destroying the object.
    /// </summary>
    public override void Destroy()
    {
        cacheLinkDeviceCode = string.Empty;
        GameObject.Destroy(this.gameObject);
    }



    /// <summary>
    /// Hides all nine panels and sub-panels, and each panel opener here calls it first so that only
    /// one view shows. The back and close buttons are not touched, so each caller sets those
    /// itself.
    /// </summary>
    private void DeactiveAll()
    {
        NGUITools.SetActive(this.MessagePanel, false);
        NGUITools.SetActive(this.mainPanel, false);
        NGUITools.SetActive(this.NotLoggedInWarningPanel, false);
        NGUITools.SetActive(this.oldDevicePanel, false);
        NGUITools.SetActive(this.newDevicePanel, false);
        NGUITools.SetActive(this.oldDevice_Selection_Panel, false);
        NGUITools.SetActive(this.oldDevice_validPanel, false);
        NGUITools.SetActive(this.newDevice_inputPanel, false);
        NGUITools.SetActive(this.Confirm_Replace_Panel, false);
    }
}
