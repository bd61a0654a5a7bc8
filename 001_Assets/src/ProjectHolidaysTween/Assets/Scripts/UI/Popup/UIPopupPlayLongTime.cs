/*
 * Shows an "are you still there" popup and starts a half-second timer that measures real elapsed
 * time since it opened. If the player does not continue before the idle limit, the timer records
 * an online check point, stops itself, and then either saves the game or skips saving before
 * showing the next popup through Director. Pressing either button stops the timer, closes the
 * popup, and routes the player home or to a human-confirm popup. Closing always cancels the timer,
 * destroys the object and clears UIPopup's reference to it.
 */
using System;
using UnityEngine;

public class UIPopupPlayLongTime : Popup
{
    public UIButtonMessage continueBtn;
    public UIStretch stretchBackground;
    public UIButtonMessage btnBackground;

    float idleTime;
    float startTime;

    public void Init() {
        transform.localPosition = new Vector3(45000, 0, 0);
        continueBtn.target = gameObject;
        continueBtn.functionName = "Continue";
		btnBackground.target = gameObject;
		btnBackground.functionName = "Continue";

        // realtimeSinceStartup is not affected by Time.timeScale, so the idle time still grows
        // while the game is paused or slowed.
        startTime = Time.realtimeSinceStartup;
        InvokeRepeating("CheckIdleTime", 0.5f, 0.5f);
        UIManager.CONTINUE_AUTO_TAP_CHECK = false;
        stretchBackground.Reset();
        Open();
    }

    void CheckIdleTime() {
        idleTime = Time.realtimeSinceStartup - startTime;
        if (idleTime > GameConstants.MAX_IDLE_TIME_ARE_YOU_THERE)
        {
            DateTime currentTime = SFSConnector.GetCurrentServerTime();
            AccountManager.SetCheckOnlinePoint(currentTime);
            // The timer is cancelled before the kick so the save and the popup run only once.
            CancelInvoke("CheckIdleTime");
            Debug.Log("Idle more than # seconds, user got kick");
            // In edit mode, while viewing another player or during a replay, no save is made and
            // the callback runs at once.
            if (Global.isEditMode || Global.isViewingOther || FightScreen.isReplay)
            {
                SaveAndKickCallback();
            }else{
                // The same callback name is passed for success and failure, so the popup appears
                // whether or not the save succeeds.
                Manager.gameData.SaveWithCallback(gameObject, "SaveAndKickCallback", "SaveAndKickCallback");
            }
        }
    }

    void SaveAndKickCallback()
    {
        Director.Instance.DisplayAnyBodyTherePopup();
    }

    void Continue() {
        CancelInvoke("CheckIdleTime");
        CloseNoAnimation(false, true, false);
        // A replay returns home through the fight UI, and viewing another player returns through
        // UIManager. Every other case asks the player to confirm they are human.
        if (Global.isViewingOther || FightScreen.isReplay)
        {
            if (FightScreen.isReplay)
            {
                FightUIManager.Instance.EventReturnHome();
            }
            else
            {
                UIManager.Instance.ReturnHome();
            }
        }
        else
        {
            UIPopup.Instance.DisableDimFunction();
            UIPopup.Instance.SetContent(UIPopup.PopupType.HUMAN_CONFIRM);
        }
    }

    public override void HandleClosePopupCallback()
    {
        // The timer is cancelled here as well, because the popup can close by a path that does not
        // go through Continue.
        CancelInvoke("CheckIdleTime");
        base.HandleClosePopupCallback();
        Destroy(gameObject);
        UIPopup.Instance.popupPlayLongtime = null;
    }

    /// <summary>
    /// This override is empty, so the back button does not close this popup.
    /// </summary>
    public override void ClosePopupByBtnBack() {
    }
}
