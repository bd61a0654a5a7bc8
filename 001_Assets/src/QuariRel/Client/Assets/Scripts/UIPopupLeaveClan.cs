/*
 * Confirms leaving the current clan and sends the leave request on confirm.
 */
using UnityEngine;

public class UIPopupLeaveClan : UIPopupConfirm
{
    public override void Open()
    {
        // Every other popup is closed without animation before this one opens.
        UIPopup.Instance.CloseAllNoAnimation();
        base.Open();
        lblTitle.SetText("UIPopupConfirm_Title_LeaveClan");
        lblText.ProcessString("UIPopupConfirm_LeaveClan");
        ShowNormalBox();
    }

    public override void EventConfirm()
    {
        // Taps made while a popup animation is running are ignored.
        if (!Global.isAnimatingPopup)
        {
            SFSConnector.Self.LeaveClan(SFSExtraCallbackHandler.Instance.gameObject, "LeaveClanSucceeded", "LeaveClanFailed");
            Global.stopShowObjectInfoAfterHideDim = true;
            ClosePopup();
        }
    }
}
