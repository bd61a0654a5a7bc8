/*
 * Alerts the user that the signed-in game-service account has an existing village, and lets them
 * load it or cancel. Open reads the user id, town hall level, username and level from objectData,
 * fills the text, and enlarges the shared background collider. On confirm, a Google Play login
 * loads the account directly; any other login goes on to the replace-village confirmation with the
 * same four values. PreClosePopup restores the collider and logs out of Google Play unless
 * shouldLogOut was cleared by a confirm.
 */
using UnityEngine;

public class UIPopupGameServiceAlert : UIPopupConfirm
{
    private string userId;
    private int townHallLevel;
    private string username;
    private int userLevel;
    public BoxCollider backGroundCollider;
    private bool shouldLogOut = true;

    public override void Open()
    {
        base.Open();
        // The title key ends in Global.platform, so each platform needs its own localized title.
        lblTitle.SetText("UIPopupGameServiceAlert_Title_" + Global.platform);

        userId = objectData[0].ToString();
        // objectData[1] and objectData[3] must be boxed ints; a string or long here throws
        // InvalidCastException.
        townHallLevel = (int)objectData[1];
        username = objectData[2].ToString();
        userLevel = (int)objectData[3];
        UILabel lalbelText = lblText.GetComponent<UILabel>();
        // Every language except Arab gets alreadyPatch set.
        if (Localization.instance.currentLanguage != "Arab")
        {
            lalbelText.alreadyPatch = true;
        }
        lalbelText.text = StringProcessor.GetProcessString("UIPopupGameServiceAlert_Content", new string[] { "level", "username" }, new string[] { objectData[1].ToString(), objectData[2].ToString() });

        shouldLogOut = true;

        ShowNormalBox();
        UIPopup.Instance.DisableDimFunction();
        // The lookup uses a fixed scene path, so renaming or moving that hierarchy makes
        // backGround null and throws.
        GameObject backGround = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/PanelPopup/Popup/UIPopup/PopupConfirm/Camera/Normal/Background");
        backGroundCollider = backGround.gameObject.GetComponent<BoxCollider>();
        // PreClosePopup puts the size back to 549x360x0, so every close must go through it.
        backGroundCollider.size = new Vector3(5000f, 5000f, 1);
    }

    public override void EventConfirm()
    {
        if (AccountManager.IsLoginUsingGooglePlay())
        {
            AccountManager.Self.LoadAccountFromEmail(userId);
        }
        else
        {
            UIPopup.Instance.SetContent(UIPopup.PopupType.CONFIRM_REPLACE_VILLAGE,
                                    null,
                                    new object[] { userId, townHallLevel, username, userLevel });

        }
        // Cleared before ClosePopup, so a later PreClosePopup or focus change does not disconnect
        // the account just chosen.
        shouldLogOut = false;
        UIPopup.Instance.EnableDimFunction();
        ClosePopup();
    }

    public override void PreClosePopup()
    {
        backGroundCollider.size = new Vector3(549f, 360f, 0);
        UIPopup.Instance.EnableDimFunction();
        base.PreClosePopup();
        if (shouldLogOut)
        {
            Debug.Log("<color=red> CANCEL village loading ! Log out of Google Play Account </color>");
            MyGooglePlay.DisconnectedFromGoogle();
        }
    }

    /// <summary>
    /// Any focus change disconnects unless confirmed, then runs PreClosePopup to restore the
    /// collider before closing without animation.
    /// </summary>
    void OnApplicationFocus(bool isLeaving)
    {
        if (shouldLogOut)
        {
            MyGooglePlay.DisconnectedFromGoogle();
        }
        if (isLeaving)
        {
            PreClosePopup();
            CloseNoAnimation(biHide: false, biDim: true, hideRoot: false);
        }
        else
        {
            PreClosePopup();
            CloseNoAnimation(biHide: false, biDim: true, hideRoot: false);
        }
    }

    /// <summary>
    /// The back button runs PreClosePopup explicitly before closing.
    /// </summary>
    public override void ClosePopupByBtnBack()
    {
        PreClosePopup();
        ClosePopup();
    }
}
