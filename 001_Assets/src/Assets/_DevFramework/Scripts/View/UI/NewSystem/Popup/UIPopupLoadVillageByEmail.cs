/*
 * Shows a popup where the player types an email and password to load an account, then sends that
 * request to the server. Init wires the Load and Back buttons by method-name strings, which NGUI's
 * UIButtonMessage invokes on this object when clicked. LoadAccountFromEmail validates the input
 * and sends it through SFSConnector along with the Google Play ID and email. The reply is routed
 * by callback name to the SFSExtraCallbackHandler object, not to this popup. isSendingRequest and
 * the disabled Load collider block repeat sends until LoadAccountByEmailWithGameServiceIdCallback
 * clears them. Closing restores the dim layer, destroys the popup and clears UIPopup's reference
 * to it.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;

public class UIPopupLoadVillageByEmail : Popup 
{
    /// <summary>
    /// Regex.IsMatch tests this against the trimmed, lowercased email. The local part may be quoted
    /// or unquoted. The domain may be a bracketed dotted-quad IP, or dot-separated labels ending in
    /// a 2–17 character suffix.
    /// </summary>
    private const string emailformat = @"^(?(\"")(\""[^\""]+?\""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z_])@))" + @"(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9]{2,17}))$";
    
    public UILabel title;
    public UIButtonMessage btnLoad;
    public UIButtonMessage btnBack;
    public UIInput emailInput;
    public UIInput passwordInput;
    public GameObject loadAnotherVillageWarning;
    /// <summary>
    /// Set to true when a request is sent and back to false only by
    /// LoadAccountByEmailWithGameServiceIdCallback; while true, Load taps send nothing.
    /// </summary>
    bool isSendingRequest;
    string currentUserId = string.Empty;

    public UIPopupLoadVillageByEmail()
    {
    }
    
    /// <summary>
    /// data[0] must be a boxed bool, or the cast below throws. It selects where the Back button
    /// leads.
    /// </summary>
    public override void Init (object[] data)
	{
        thisTransform = transform;

        emailInput.defaultText = Localization.instance.Get("DefaultText_TypeHere");
        passwordInput.defaultText = Localization.instance.Get("DefaultText_TypeHere");
        passwordInput.value = string.Empty;
        passwordInput.inputType = UIInput.InputType.Password;

        btnLoad.target = gameObject;
        // UIButtonMessage resolves this name when clicked, so renaming LoadAccountFromEmail
        // silently breaks the button.
        btnLoad.functionName = "LoadAccountFromEmail";

        // ClosePopupByBtnBack compares against these exact function-name strings, so any change
        // here must match there.
        var hasFullMenu = (bool)data[0];
        if (hasFullMenu)
        {
            btnBack.target = gameObject;
            btnBack.functionName = "OpenPopupSetting";
        }
        else
        {
            btnBack.target = gameObject;
            btnBack.functionName = "OpenPopupAddGameServiceToAccount";
        }

        // With auto font sizing off, the scale alone sets the title size: 0.4 for non-English
        // languages and 0.3 for English.
        title.autoFontSize = false;
        if (Localization.GetLanguageCode() != Localization.SupportLanguage.EN)
        {
            title.transform.localScale = new Vector3(0.4f, 0.4f, 1);
        }
        else
        {
            title.transform.localScale = new Vector3(0.3f, 0.3f, 1);
        }
	}

	/// <summary>
	/// The dim disabled here is re-enabled in HandleClosePopupCallback.
	/// </summary>
	public override void Open ()
	{
		base.Open();

        // Close dim object behind
        UIPopup.Instance.DisableDimFunction();
	}

    void OpenPopupSetting()
    {
        CloseNoAnimation(false, true, false);
        UIPopup.Instance.SetContent(UIPopup.PopupType.SETTINGS);
    }

    /// <summary>
    /// Validation runs in order: empty email, then email format, then empty password. The first
    /// failure shows red fly text for 2 and returns without sending. The email is trimmed and
    /// lowercased, but the password is used exactly as typed.
    /// </summary>
    void LoadAccountFromEmail()
    {
        var email = emailInput.value.Trim().ToLower();
        var password = passwordInput.value;

        if (string.IsNullOrEmpty(email))
        {
            HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("Settings_EmailEmptyPopup_Text"), Color.red, 0f, 2);
            return;
        }

        if (!Regex.IsMatch(email, emailformat))
        {
            HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("Settings_InvalidEmailPopup_Text"), Color.red, 0f, 2);
            return;
        }

        if (string.IsNullOrEmpty(password))
        {
            HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("Settings_PasswordEmptyPopup_Text"), Color.red, 0f, 2);
            return;
        }

        // Taps made while a request is pending are dropped without feedback.
        if (!isSendingRequest)
        {
            isSendingRequest = true;
            DisableButtonLoad();
            // Success and error are reported by method name on SFSExtraCallbackHandler's object,
            // so the Load button stays disabled until something calls
            // LoadAccountByEmailWithGameServiceIdCallback.
            SFSConnector.Self.LoadAccountByEmailWithGameServiceId(SFSExtraCallbackHandler.Instance.gameObject, email, password, MyGooglePlay.GetGooglePlayID(), MyGooglePlay.GetGooglePlayEmail(), "LoadAccountByEmailWithGameServiceIdSuccess", "LoadAccountByEmailWithGameServiceIdError");
        }
    }

    /// <summary>
    /// Reopens the Load path after a server reply. Without this call, the collider stays off and
    /// isSendingRequest stays true.
    /// </summary>
    public void LoadAccountByEmailWithGameServiceIdCallback()
    {
        EnableButtonLoad();
        isSendingRequest = false;
    }

    void EventOpenWarningPanel()
    {
        NGUITools.SetActive(loadAnotherVillageWarning, true);

        // Clears earlier onFinished handlers so they don't fire again when the scale tween plays
        // forward. The warning object must have a TweenScale.
        var tweenScale = loadAnotherVillageWarning.GetComponent<TweenScale>();
        tweenScale.onFinished.Clear();
        tweenScale.PlayForward();
    }

    public void DisableButtonLoad()
    {
        // Turning off the BoxCollider stops NGUI from receiving clicks while leaving the button
        // visible.
        btnLoad.gameObject.GetComponent<BoxCollider>().enabled = false;
    }

    public void EnableButtonLoad()
    {
        btnLoad.gameObject.GetComponent<BoxCollider>().enabled = true;
    }

    void OpenPopupAddGameServiceToAccount()
    {
        CloseNoAnimation(false, true, false);
        // Passes the Google Play ID as the next popup's data.
        UIPopup.Instance.SetContent(UIPopup.PopupType.ADD_GAME_SERVICE_TO_VILLAGE, null, new object[] { MyGooglePlay.GetGooglePlayID() });
    }

    public override void HandleClosePopupCallback()
    {
        base.HandleClosePopupCallback();
        UIPopup.Instance.EnableDimFunction();
        Destroy(gameObject);
        // Nulled after Destroy so UIPopup no longer refers to the destroyed instance.
        UIPopup.Instance.popupLoadVillageByEmail = null;
    }

    /// <summary>
    /// If the Back button is active, this repeats whatever route Init gave it; any other function
    /// name does nothing. If the button is hidden, the popup simply closes.
    /// </summary>
    public void ClosePopupByBtnBack()
    {
        if (btnBack.gameObject.activeSelf)
        {
            if (btnBack.functionName == "OpenPopupSetting")
            {
                OpenPopupSetting();
            }
            else if (btnBack.functionName == "OpenPopupAddGameServiceToAccount")
            {
                OpenPopupAddGameServiceToAccount();
            }
        }
        else
        {
            ClosePopup();
        }
    }
}
