/*
 * A popup that lets the player link an email and password to the current account, load a different
 * account by email, and reset a forgotten password through a code. Init looks up the panels and
 * points each NGUI button's UIButtonMessage at a method name on this object. Open uses the panel
 * references that Init caches, so Init has to run first. Panels are swapped with
 * NGUITools.SetActive. Server work goes through SFSConnector, which is given the names of a
 * success method and a failure method, and those methods are later invoked on this object with the
 * result.
 */
using UnityEngine;
using System.Text.RegularExpressions;


public class UIPopupLinkDevice : Popup {
    /// <summary>
    /// Matches either a quoted local part or an unquoted one made of letters, digits and listed
    /// symbols, with no two dots in a row and ending in a letter, digit or underscore. After the @
    /// it takes either a bracketed dotted-number literal or dot-separated labels ending in a 2 to
    /// 17 character suffix. No RegexOptions are passed and the classes use lower-case a-z only, so
    /// input is lower-cased before it is matched.
    /// </summary>
    private const string emailformat = @"^(?("")(""[^""]+?""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z_])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9]{2,17}))$";

    private Transform mainScene;
	private Transform createProfilePanel;
	private Transform loadProfilePanel;
	private Transform changeNamePanel;
	
	/// <summary>
	/// The ChangeNamePanel component on the ChangeName child. Its Init runs every time that panel
	/// is opened.
	/// </summary>
	private ChangeNamePanel popupChangeName;
    /// <summary>
    /// Main scene
    /// </summary>
    public Transform main_noLinkInfo;
    public Transform main_hadLinkInfo;
	public UILocalize main_btnCreateProfileText;
	public UILabel main_AccountLabel;
	public UILabel main_EmailLabel;
    public UIButtonMessage btnChangeName;
	
	/// <summary>
	/// Create profile panel
	/// </summary>
	public UILocalize create_Title;
	/// <summary>
	/// Init overwrites create_Title, noLinkDevicePanel and the four create inputs by looking them
	/// up under CreateProfileArabic, so any inspector assignment for these fields is replaced.
	/// </summary>
	public Transform noLinkDevicePanel;
	/// No link device panel
	public UIInput createEmail;
	public UIInput confirmEmail;
	public UIInput createPassword;
	public UIInput createConfirmPassword;
	public UIButtonMessage btnSubmit;
	
	/// <summary>
	/// Load profile panel
	/// </summary>
	public UILocalize load_Title;
	/// Load email panel
	public UIInput loadEmail;
	public UIInput loadPassword;
	/// Reset password panel
	public UIInput resetCode;
	public UIInput resetPassword;
	public UIInput resetConfirmPassword;
	public UIInput resetEmail;
	public UIInput resetEmailWithCode;
	
	
	/// <summary>
	/// The load panel has a single back button. Each sub-panel opener rewrites its functionName so
	/// it steps back one level: code entry goes to the reset request, the reset request goes to
	/// load content, and load content goes to the main scene.
	/// </summary>
	private UIButtonMessage loadEmail_btnBack;
	private UIButtonMessage btnLoad;
	private UIButtonMessage btnResetPassword;
	
	/// <summary>
	/// A scratch reference that Init reuses while wiring buttons that need no later access.
	/// </summary>
	private UIButtonMessage btn;
	private Transform subButton;
	
	/// <summary>
	/// Set by AccountIDLoadedFromDatabase and read by DoLoadAccount once the player confirms the
	/// warning. It stays empty until the server answers.
	/// </summary>
	private string currentUserId = string.Empty;

	private string emailAddrress;
	private string emailSubject;
	private string emailBody;

    private bool isConnecting = false;
	
	/// <summary>
	/// Called from popup setting, need back to popup setting when click back
	/// </summary>
	private bool openFromSetting = false;
	

    /// <summary>
    /// Each functionName below must exactly match a method on this object. Private methods still
    /// receive the message because dispatch is by name.
    /// </summary>
    public void Init()
    {
        thisTransform = transform;
        thisTransform.localPosition = new Vector3(0, 86.97f, 0);
		
        mainScene = thisTransform.Find("MainScene");
        loadProfilePanel = thisTransform.Find("LoadProfile");
		changeNamePanel = thisTransform.Find("ChangeName");
		popupChangeName = changeNamePanel.GetComponent<ChangeNamePanel>();
		
		// The CreateProfileArabic hierarchy is the create-profile panel for every language. It is
		// switched on here, hidden by BackToMainScene, and shown again by
		// EventOpenCreateProfilePanel.
		thisTransform.Find("CreateProfileArabic").gameObject.SetActive(true);
		createProfilePanel = thisTransform.Find("CreateProfileArabic");
		
		#region Init for create profile panel
		create_Title = createProfilePanel.Find("Title").GetComponent<UILocalize>();
		noLinkDevicePanel = createProfilePanel.Find("NoLinkDevice");
		createEmail = noLinkDevicePanel.Find("EmailInput").GetComponent<UIInput>();
		confirmEmail = noLinkDevicePanel.Find("ConfirmEmailInput").GetComponent<UIInput>();
		createPassword = noLinkDevicePanel.Find("PasswordInput").GetComponent<UIInput>();
		createConfirmPassword = noLinkDevicePanel.Find("ConfirmPasswordInput").GetComponent<UIInput>();
		#endregion
		
		#region Init for others button on main scene
		// Every panel's close button calls CloseAll, which also clears openFromSetting.
		btn = thisTransform.Find("MainScene/BtnClose").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "CloseAll";
		
		btn = thisTransform.Find("CreateProfileArabic/BtnClose").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "CloseAll";
		
		btn = thisTransform.Find("LoadProfile/BtnClose").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "CloseAll";
		
		btn = thisTransform.Find("ChangeName/BtnClose").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "CloseAll";
		
		// The warning's close button only dismisses the warning; it leaves the rest of the popup
		// open.
		btn = thisTransform.Find("LoadProfile/Warning/BtnClose").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "CloseWarningPopup";
		
        btn = mainScene.Find("BtnBack").GetComponent<UIButtonMessage>();
        btn.target = gameObject;
        btn.functionName = "BackToPopupSetting";

        btn = mainScene.Find("NoLinkInfo/BtnCreateProfile").GetComponent<UIButtonMessage>();
        btn.target = gameObject;
        btn.functionName = "EventOpenCreateProfilePanel";
		
        btn = mainScene.Find("BtnLoadProfile").GetComponent<UIButtonMessage>();
        btn.target = gameObject;
        btn.functionName = "EventOpenLoadProfilePanel";
		
        // btnChangeName comes from the inspector rather than from a Find.
        btnChangeName.target = gameObject;
        btnChangeName.functionName = "EventOpenChangeNamePanel";

        btn = createProfilePanel.Find("BtnBack").GetComponent<UIButtonMessage>();
        btn.target = gameObject;
        btn.functionName = "BackToMainScene";
		
		btnSubmit = noLinkDevicePanel.Find("BtnSubmit").GetComponent<UIButtonMessage>();
		btnSubmit.target = gameObject;
		btnSubmit.functionName = "EventCreateProfile";
		
		btn = changeNamePanel.Find("BtnBack").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "BackToMainScene";

		// The initial target is BackToMainScene; EventOpenResetPasswordPanel and
		// EventOpenEnterResetPasswordPanel retarget it.
		loadEmail_btnBack = loadProfilePanel.Find("BtnBack").GetComponent<UIButtonMessage>();
		loadEmail_btnBack.target = gameObject;
		loadEmail_btnBack.functionName = "BackToMainScene";
		#endregion
		
		#region Init for load profile panel	
		btnLoad = loadProfilePanel.Find("Content/BtnLoad").GetComponent<UIButtonMessage>();
		btnLoad.target = gameObject;
		btnLoad.functionName = "LoadAccountFromEmail";
		
		// Cancel dismisses the warning. OK calls DoLoadAccount, which loads the user id that the
		// server returned.
		btn = loadProfilePanel.Find("Warning/BtnCancel").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "CloseWarningPopup";
		btn = loadProfilePanel.Find("Warning/BtnOk").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "DoLoadAccount";
		
		btnResetPassword = loadProfilePanel.Find("Content/BtnResetPassword").GetComponent<UIButtonMessage>();
		btnResetPassword.target = gameObject;
		btnResetPassword.functionName = "EventOpenResetPasswordPanel";
		
		// Reset password panel
		// Enter email address panel
		btn = loadProfilePanel.Find("ResetPasswordPanel/BtnCancel").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "EventOpenLoadProfilePanel";
		btn = loadProfilePanel.Find("ResetPasswordPanel/BtnOk").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "EventResetPassword";
			// Request reset password succeeded panel
		btn = loadProfilePanel.Find("ResetPasswordPanel/ResetPasswordSucceededPopup/BtnOk").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "EventOpenLoadProfilePanel";
		
		
		btn = loadProfilePanel.Find("ResetPasswordPanel/BtnEnterResetPassword").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "EventOpenEnterResetPasswordPanel";
		// Enter new password panel
		btn = loadProfilePanel.Find("EnterResetPasswordPanel/BtnCancel").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "EventOpenLoadProfilePanel";
		btn = loadProfilePanel.Find("EnterResetPasswordPanel/BtnOk").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "EventEnterResetPassword";
			// Reset password succeeded panel
		btn = loadProfilePanel.Find("EnterResetPasswordPanel/PasswordChangedPopup/BtnOk").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "EventOpenLoadProfilePanel";

		// Labels on the load and reset inputs are left-aligned, except in Arabic, where they are
		// right-aligned. The create inputs are not adjusted here.
		if(Localization.GetLanguageCode() != (int)Localization.AvailableLanguage.ARABIC){
			loadEmail.label.pivot = UIWidget.Pivot.Left;
			loadPassword.label.pivot = UIWidget.Pivot.Left;
		
			resetEmail.label.pivot = UIWidget.Pivot.Left;
			resetCode.label.pivot = UIWidget.Pivot.Left;
			resetPassword.label.pivot = UIWidget.Pivot.Left;
			resetConfirmPassword.label.pivot = UIWidget.Pivot.Left;
		}else{
			loadEmail.label.pivot = UIWidget.Pivot.Right;
			loadPassword.label.pivot = UIWidget.Pivot.Right;
		
			resetEmail.label.pivot = UIWidget.Pivot.Right;
			resetCode.label.pivot = UIWidget.Pivot.Right;
			resetPassword.label.pivot = UIWidget.Pivot.Right;
			resetConfirmPassword.label.pivot = UIWidget.Pivot.Right;
		}
		#endregion
    }
	
	/// <summary>
	/// Hides the main scene and shows the change-name panel, then re-initialises its component so
	/// each opening starts fresh.
	/// </summary>
	private void EventOpenChangeNamePanel()
	{
		NGUITools.SetActive(mainScene.gameObject, false);
		NGUITools.SetActive(changeNamePanel.gameObject, true);
		
		popupChangeName.Init();
	}

    /// <summary>
    /// openFromSetting is cleared before BackToMainScene runs, so that call stays in this popup
    /// instead of returning to settings. After that, every input gets the localized placeholder, is
    /// emptied, and the password fields are masked again.
    /// </summary>
    public override void Open()
    {
		openFromSetting = false;
		UIPopup.Instance.popupSettings.CloseNoAnimation(false, true, false);
        base.Open();
        BackToMainScene();
		resetEmailWithCode.defaultText = Localization.instance.Get("DefaultText_TypeHere");
		resetEmailWithCode.value = string.Empty;
		createEmail.defaultText = Localization.instance.Get("DefaultText_TypeHere");
		createEmail.value = string.Empty;
		confirmEmail.defaultText = Localization.instance.Get("DefaultText_TypeHere");
		confirmEmail.value = string.Empty;
		createPassword.defaultText = Localization.instance.Get("DefaultText_TypeHere");
		createPassword.value = string.Empty;
		createConfirmPassword.defaultText = Localization.instance.Get("DefaultText_TypeHere");
		createConfirmPassword.value = string.Empty;
		loadEmail.defaultText = Localization.instance.Get("DefaultText_TypeHere");
		loadEmail.value = string.Empty;
		loadPassword.defaultText = Localization.instance.Get("DefaultText_TypeHere");
		loadPassword.value = string.Empty;
		resetEmail.defaultText = Localization.instance.Get("DefaultText_TypeHere");
		resetEmail.value = string.Empty;
		resetCode.defaultText = Localization.instance.Get("DefaultText_TypeHere");
		resetCode.value = string.Empty;
		resetEmailWithCode.defaultText = Localization.instance.Get("DefaultText_TypeHere");
		resetEmailWithCode.value = string.Empty;
		resetPassword.defaultText = Localization.instance.Get("DefaultText_TypeHere");
		resetPassword.value = string.Empty;
		resetConfirmPassword.defaultText = Localization.instance.Get("DefaultText_TypeHere");
		resetConfirmPassword.value = string.Empty;
		createPassword.inputType = UIInput.InputType.Password;
		createConfirmPassword.inputType = UIInput.InputType.Password;
		loadPassword.inputType = UIInput.InputType.Password;
		
		resetPassword.inputType = UIInput.InputType.Password;
		resetConfirmPassword.inputType = UIInput.InputType.Password;
    }
	
	/// <summary>
	/// Closes this popup without animation and opens the settings popup, passing openFromSetting
	/// along. BackToMainScene calls this while the flag is still true.
	/// </summary>
	private void BackToPopupSetting()
	{
		CloseNoAnimation(false, true, false);
		UIPopup.Instance.SetContent(UIPopup.PopupType.SETTINGS, null, openFromSetting);
	}

    /// <summary>
    /// When the popup was entered from settings, control goes back to the settings popup first and
    /// the flag is cleared. The panels are then still reset so the next opening starts on the main
    /// scene.
    /// </summary>
    private void BackToMainScene()
    {
		if(openFromSetting)
		{
			BackToPopupSetting();
			openFromSetting = false;
		}
		NGUITools.SetActive(loadProfilePanel.gameObject, false);
		NGUITools.SetActive(createProfilePanel.gameObject, false);
		NGUITools.SetActive(changeNamePanel.gameObject, false);
		
		NGUITools.SetActive(mainScene.gameObject, true);
		
		// An empty email means the account is not linked yet, so the create button shows the
		// create text; otherwise it shows the new-link text.
		if (string.IsNullOrEmpty(AccountManager.email))
		{
			main_noLinkInfo.gameObject.SetActive(true);
			main_hadLinkInfo.gameObject.SetActive(false);
			main_btnCreateProfileText.SetText("PopupLinkDevice_MainScene_CreateProfile");
		}
		else
		{
			main_noLinkInfo.gameObject.SetActive(false);
			main_hadLinkInfo.gameObject.SetActive(true);
			// Addresses longer than 25 characters are shortened for display. For example, a
			// 30-character address shows its first 25 characters followed by "...".
			string showEmail = AccountManager.email.Length > 25 ? AccountManager.email.Substring(0, 25) + "..." : AccountManager.email;
			if(Localization.instance.currentLanguage == "English")
			{
				main_AccountLabel.alreadyPatch = true;
			}
			// The truncated address is stored as the "email" variable before the email label's
			// string is processed from its key.
			UIVariables.AddVar("email", showEmail);
			main_EmailLabel.text = StringProcessor.GetProcessString("PopupLinkDevice_MainScene_EmailInfo");
			main_AccountLabel.text = StringProcessor.GetProcessString("PopupLinkDevice_MainScene_AccountInfo", new string[] { "username" }, new string[] { AccountManager.username });
			main_btnCreateProfileText.SetText("PopupLinkDevice_MainScene_BtnNewLink");
		}
    }
	
	/// <summary>
	/// Hides the loading indicator, and the connecting-server popup if it is still active, before
	/// the base close handling runs, so no waiting overlay is left behind.
	/// </summary>
	public override void HandleClosePopupCallback()
	{
        UIManager.Instance.HideLoadingIndicator();
        if (UIPopup.Instance.popupConnectingServer != null && UIPopup.Instance.popupConnectingServer.gameObject.active)
        {
            UIPopup.Instance.popupConnectingServer.ClosePopup();
        }
		base.HandleClosePopupCallback();
	}

	/// <summary>
	/// Entry point used from the settings popup. The flag makes the create panel's back button
	/// (BackToMainScene) return to settings.
	/// </summary>
	public void EventOpenCreateProfilePanelFromSetting()
	{
		openFromSetting = true;
		EventOpenCreateProfilePanel();
	}

    /// <summary>
    /// noLinkDevicePanel is switched on explicitly, so the email and password form shows whenever
    /// this panel opens.
    /// </summary>
    public void EventOpenCreateProfilePanel()
    {
        NGUITools.SetActive(mainScene.gameObject, false);
        NGUITools.SetActive(createProfilePanel.gameObject, true);
		
		noLinkDevicePanel.gameObject.SetActive(true);
		create_Title.SetText("PopupLinkDevice_CreateProfile_Title");
    }
	
	private void EventCreateProfile()
	{
		string newEmail = createEmail.value.Trim().ToLower();
        string newPassword = createPassword.value;
		if (string.IsNullOrEmpty(newEmail))
		{
			HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("Settings_EmailEmptyPopup_Text"), Color.red, 0f, 2f, false, 1f, 0f, 0.5f, 0f, true);
			return;
		}

		if (newEmail != confirmEmail.value.Trim().ToLower())
		{
			HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("PopupLinkDevice_CreateProfile_NewEmailSameOldEmail"), Color.red, 0f, 2f, false, 1f, 0f, 0.5f, 0f, true);
			return;
		}
		
		if(!Regex.IsMatch(newEmail, emailformat))
		{
			HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("Settings_InvalidEmailPopup_Text"), Color.red, 0f, 2f, false, 1f, 0f, 0.5f, 0f, true);
			return;
		}
	
		if (string.IsNullOrEmpty(newPassword))
		{
			HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("Settings_PasswordEmptyPopup_Text"), Color.red, 0f, 2f, false, 1f, 0f, 0.5f, 0f, true);
			return;
		}

		if (newPassword != createConfirmPassword.value)
		{
			HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("Settings_PasswordsDontMatchPopup_Text"), Color.red, 0f, 2f, false, 1f, 0f, 0.5f, 0f, true);
			return;
		}

		// The result arrives later through EmailAddedInDatabase or EmailExistsInDatabase, named
		// here as strings.
		SFSConnector.Self.AddEmailToAccount(newEmail, newPassword, gameObject, "EmailAddedInDatabase", "EmailExistsInDatabase");
	}
	
	/// <summary>
	/// Stores the linked address before BackToMainScene runs, so the main scene switches to the
	/// linked-account view.
	/// </summary>
	public void EmailAddedInDatabase(string email)
	{
        HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("FlyText_AddEmail"), Color.green, 0f, 2f, false, 1f, 0f, 0.5f, 0f, true);
        AccountManager.email = email;
        BackToMainScene();
	}

    /// <summary>
    /// Shows a message only for the invalid-characters and already-exists codes. Any other error
    /// code produces no feedback.
    /// </summary>
    public void EmailExistsInDatabase(int error)
    {
        if (error == ServerError.INVALID_EMAIL_CHARACTERS)
        {
            // Email not valid
            HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("Settings_InvalidEmailPopup_Text"), Color.red, 0f, 2f, false, 1f, 0f, 0.5f, 0f, true);
        }
        else if (error == ServerError.USER_ALREADY_EXISTS)
        {
            // Account exists
            HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("Settings_AccountExistPopup_Text"), Color.red, 0f, 2f, false, 1f, 0f, 0.5f, 0f, true);
        }
    }

    /// <summary>
    /// Also the target for cancel and success buttons in the reset flow, so it hides both reset
    /// panels and the warning and shows the load content. It re-enables the load and reset buttons
    /// because an earlier load request may have left them disabled.
    /// </summary>
    private void EventOpenLoadProfilePanel()
    {
        NGUITools.SetActive(mainScene.gameObject, false);
        NGUITools.SetActive(loadProfilePanel.gameObject, true);
		
        load_Title.SetText("PopupLinkDevice_LoadProfile_Title");
		NGUITools.SetActive(loadProfilePanel.Find("Content").gameObject, true);
		NGUITools.SetActive(loadProfilePanel.Find("Warning").gameObject, false);
		NGUITools.SetActive(loadProfilePanel.Find("ResetPasswordPanel").gameObject, false);
		NGUITools.SetActive(loadProfilePanel.Find("EnterResetPasswordPanel").gameObject, false);
		
		loadEmail_btnBack.functionName = "BackToMainScene";
		
		// Avoid enable the tweenColor disable collider
		EnableButtonLoad();
    }
	
	/// <summary>
	/// onFinished is cleared first because CloseWarningPopup registers HideWarning on the same
	/// tween. If it were left registered, the forward play would hide the warning as soon as it
	/// appeared.
	/// </summary>
	private void EventOpenWarningPanel()
	{
		NGUITools.SetActive(loadProfilePanel.Find("ResetPasswordPanel").gameObject, false);
		NGUITools.SetActive(loadProfilePanel.Find("EnterResetPasswordPanel").gameObject, false);
		GameObject warning = loadProfilePanel.Find("Warning").gameObject;
		NGUITools.SetActive(warning, true);
		TweenScale temp = warning.GetComponent<TweenScale>();
		temp.onFinished.Clear();
		temp.PlayForward();
	}
	
	/// <summary>
	/// Shows the email step of the reset flow with its success popup hidden. Back now returns to
	/// the load content.
	/// </summary>
	private void EventOpenResetPasswordPanel()
	{
		load_Title.SetText("PopupLinkDevice_LoadProfile_ResetPassword_Title");
		
		NGUITools.SetActive(loadProfilePanel.Find("Warning").gameObject, false);
		
		NGUITools.SetActive(loadProfilePanel.Find("Content").gameObject, false);
		NGUITools.SetActive(loadProfilePanel.Find("EnterResetPasswordPanel").gameObject, false);
		
		NGUITools.SetActive(loadProfilePanel.Find("ResetPasswordPanel").gameObject, true);	

		NGUITools.SetActive(loadProfilePanel.Find("ResetPasswordPanel/ResetPasswordSucceededPopup").gameObject, false);
		
		loadEmail_btnBack.functionName = "EventOpenLoadProfilePanel";
	}
	
	/// <summary>
	/// Shows the code-and-new-password step with its success popup hidden. Back now returns to the
	/// email step.
	/// </summary>
	private void EventOpenEnterResetPasswordPanel()
	{
		load_Title.SetText("PopupLinkDevice_LoadProfile_ResetPassword_Title");
		
		NGUITools.SetActive(loadProfilePanel.Find("Warning").gameObject, false);
		
		NGUITools.SetActive(loadProfilePanel.Find("Content").gameObject, false);
		NGUITools.SetActive(loadProfilePanel.Find("ResetPasswordPanel").gameObject, false);
		
		NGUITools.SetActive(loadProfilePanel.Find("EnterResetPasswordPanel").gameObject, true);
		
		NGUITools.SetActive(loadProfilePanel.Find("EnterResetPasswordPanel/PasswordChangedPopup").gameObject, false);
		
		loadEmail_btnBack.functionName = "EventOpenResetPasswordPanel";
	}

    /// <summary>
    /// After validation, both buttons lose their colliders so a second request cannot start. When
    /// Global.isViewingOther is false, game data is saved first, and LoadDataFromEmail is named as
    /// both the success and the failure callback, so the load goes ahead whether or not the save
    /// succeeds.
    /// </summary>
    private void LoadAccountFromEmail()
    {
        string email = loadEmail.value.Trim().ToLower();
        string password = loadPassword.value;
        if (string.IsNullOrEmpty(email))
        {
            HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("Settings_EmailEmptyPopup_Text"), Color.red, 0f, 2f, false, 1f, 0f, 0.5f, 0f, true);
            return;
        }
		
		if(!Regex.IsMatch(email, emailformat))
		{
			HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("Settings_InvalidEmailPopup_Text"), Color.red, 0f, 2f, false, 1f, 0f, 0.5f, 0f, true);
			return;
		}

        if (string.IsNullOrEmpty(password))
        {
            HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("Settings_PasswordEmptyPopup_Text"), Color.red, 0f, 2f, false, 1f, 0f, 0.5f, 0f, true);
            return;
        }
		
		// Avoid enable the tweenColor disable collider
		DisableButtonLoad();
		if (!Global.isViewingOther)
		{
			Manager.gameData.SaveWithCallback(gameObject, "LoadDataFromEmail", "LoadDataFromEmail", false);
		}
		else
		{
			LoadDataFromEmail();
		}
    }
	
	/// <summary>
	/// Reads the inputs again when it runs, because it is also reached as a save callback and
	/// receives no arguments.
	/// </summary>
	private void LoadDataFromEmail()
	{
        string email = loadEmail.value.Trim().ToLower();
        string password = loadPassword.value;
		isConnecting = true;
		SFSConnector.Self.LoadAccountFromEmail(email, password, gameObject, "AccountIDLoadedFromDatabase", "EmailDoesNotExistInDatabase");
	}
	
	/// <summary>
	/// Re-enables the load and reset buttons so the player can try again after a failed lookup.
	/// </summary>
	public void EmailDoesNotExistInDatabase(int error)
	{
        HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("Settings_InvalidLoadEmailPopup_Text"), Color.red, 0f, 2f, false, 1f, 0f, 0.5f, 0f, true);
		
		EnableButtonLoad();
	}
	
	/// <summary>
	/// The returned id is kept for DoLoadAccount. The buttons stay disabled until the warning is
	/// closed.
	/// </summary>
	public void AccountIDLoadedFromDatabase(string userId)
	{
		EventOpenWarningPanel();

		currentUserId = userId;
	}
	
	/// <summary>
	/// Disabling the BoxCollider stops the buttons from receiving clicks without deactivating them.
	/// </summary>
	public void DisableButtonLoad()
	{
		btnLoad.gameObject.GetComponent<BoxCollider>().enabled = false;
		btnResetPassword.gameObject.GetComponent<BoxCollider>().enabled = false;
	}
	
	public void EnableButtonLoad()
	{
		btnLoad.gameObject.GetComponent<BoxCollider>().enabled = true;
		btnResetPassword.gameObject.GetComponent<BoxCollider>().enabled = true;
	}
	
	/// <summary>
	/// Uses whatever currentUserId the last successful lookup stored; it is empty if no lookup has
	/// succeeded yet.
	/// </summary>
	public void DoLoadAccount()
	{
		AccountManager.Self.LoadAccountFromEmail(currentUserId);
	}
	
	/// <summary>
	/// Unlike the other forms, the address here is only trimmed, not lower-cased or format-checked.
	/// The connecting popup opened here is closed by ResetPasswordSucceeded or ResetPasswordFailed.
	/// </summary>
	private void EventResetPassword()
	{
		string email = resetEmail.value.Trim();
		if (string.IsNullOrEmpty(email))
		{
			HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("Settings_EmailEmptyPopup_Text"), Color.red, 0f, 2f, false, 1f, 0f, 0.5f, 0f, true);
		}
		else
		{		
			UIManager.Instance.OpenPopupConnectingServer("WaitForResetPasswordText");
			SFSConnector.Self.RequestEmailPasswordReset(email, gameObject, "ResetPasswordSucceeded", "ResetPasswordFailed");
		}
	}
	
	public void ResetPasswordSucceeded(string email)
	{
		// Shortened to 24 characters plus "..." when longer. For example, a 40-character address
		// shows its first 24 characters.
		string showEmail = email.Length > 24 ? email.Substring(0, 24) + "..." : email;
		
		loadProfilePanel.Find("ResetPasswordPanel/ResetPasswordSucceededPopup/Email").GetComponent<UILabel>().text = showEmail;
		NGUITools.SetActive(loadProfilePanel.Find("ResetPasswordPanel/ResetPasswordSucceededPopup").gameObject, true);
		
        if (UIPopup.Instance.popupConnectingServer != null && UIPopup.Instance.popupConnectingServer.gameObject.active)
        {
            UIPopup.Instance.popupConnectingServer.ClosePopup();
        }
	}
	
	/// <summary>
	/// A not-found code reuses the invalid-email message; any other code shows the text ServerError
	/// gives for it.
	/// </summary>
	public void ResetPasswordFailed(int error)
	{
        if (error == ServerError.EMAIL_NOT_FOUND_IN_SYSTEM)
        {
            HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("Settings_InvalidEmailPopup_Text"), Color.red, 0f, 2f, false, 1f, 0f, 0.5f, 0f, true);
		}
		else
		{
            HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error), Color.red, 0f, 2f, false, 1f, 0f, 0.5f, 0f, true);
		}
		
        if (UIPopup.Instance.popupConnectingServer != null && UIPopup.Instance.popupConnectingServer.gameObject.active)
        {
            UIPopup.Instance.popupConnectingServer.ClosePopup();
        }
	}
	
	/// <summary>
	/// Validation order is: email present, email format, code present, password present, passwords
	/// match. Only the email is trimmed and lower-cased; the code and passwords are sent exactly as
	/// typed.
	/// </summary>
	private void EventEnterResetPassword()
	{
		string code = resetCode.value;
		string newPassword = resetPassword.value;
		string confirmNewPassword = resetConfirmPassword.value;
		string email = resetEmailWithCode.value.Trim().ToLower();
		if (string.IsNullOrEmpty(email))
		{
			HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("Settings_EmailEmptyPopup_Text"), Color.red, 0f, 2f, false, 1f, 0f, 0.5f, 0f, true);
			return;
		}
		
		if(!Regex.IsMatch(email, emailformat))
		{
			HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("Settings_InvalidEmailPopup_Text"), Color.red, 0f, 2f, false, 1f, 0f, 0.5f, 0f, true);
			return;
		}
		
		if (string.IsNullOrEmpty(code))
		{
			HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("Settings_CodeEmpty"), Color.red, 0f, 2f, false, 1f, 0f, 0.5f, 0f, true);
			return;
		}

		if (string.IsNullOrEmpty(newPassword))
		{
			HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("Settings_PasswordEmptyPopup_Text"), Color.red, 0f, 2f, false, 1f, 0f, 0.5f, 0f, true);
			return;	
		}

		if (newPassword != confirmNewPassword)
		{
			HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("Settings_PasswordsDontMatchPopup_Text"), Color.red, 0f, 2f, false, 1f, 0f, 0.5f, 0f, true);
			return;
		}

		SFSConnector.Self.ResetEmailPassword(email, code, newPassword, gameObject, "ChangePasswordSucceeded", "ChangePasswordFailed");
	}
	
	/// <summary>
	/// Shows the password-changed popup, whose OK button returns to the load content.
	/// </summary>
	public void ChangePasswordSucceeded()
	{
		NGUITools.SetActive(loadProfilePanel.Find("EnterResetPasswordPanel/PasswordChangedPopup").gameObject, true);
	}
	
	/// <summary>
	/// Leaves the form as it is, so the player can correct the entries and submit again.
	/// </summary>
	public void ChangePasswordFailed(int error)
	{
		HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error), Color.red, 0f, 2f, false, 1f, 0f, 0.5f, 0f, true);
		
	}
	
	/// <summary>
	/// Plays the scale tween in reverse and deactivates the warning when the tween finishes. The
	/// buttons are re-enabled immediately rather than waiting for the tween.
	/// </summary>
	public void CloseWarningPopup()
	{
		TweenScale temp = loadProfilePanel.Find("Warning").GetComponent<TweenScale>();
		temp.PlayReverse();
		temp.SetOnFinished(HideWarning);
		
		// Avoid enable the tweenColor disable collider
		EnableButtonLoad();
	}
	
	private void HideWarning()
	{
		NGUITools.SetActive(loadProfilePanel.Find("Warning").gameObject, false);
	}
	
	
    /// <summary>
    /// Clears openFromSetting after the base close, so the next Open or back action does not return
    /// to settings.
    /// </summary>
    public void CloseAll()
    {
        base.CloseAll(false);
		openFromSetting = false;
    }
}
