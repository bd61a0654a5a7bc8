/*
 * Confirms surrender during a battle. The unit list camera is hidden while the popup shows and
 * turned back on when it closes.
 */
using UnityEngine;

public class UIPopupSurrender : UIPopupConfirm
{
    public override void Open()
    {
        if(FightUIManager.Instance != null)
        {
            FightUIManager.Instance.SetUnitListCamera(false);
        }
        base.Open();
        btnCancel.functionName = "EventCancel";
        lblTitle.SetText("UIPopupConfirm_Title_Surrender");
        lblText.ProcessString("UIPopupConfirm_Surrender");
        ShowNormalBox();
    }

    public override void HandleClosePopupCallback()
    {
        // FightUIManager.Instance is not null-checked here, unlike in Open.
        FightUIManager.Instance.SetUnitListCamera(true);
        base.HandleClosePopupCallback();
    }

    public override void EventConfirm()
    {
        FightUIManager.Instance.StopBattle(false);
        ClosePopup();
    }

    public void EventCancel()
    {
        ClosePopup();
        // Cancel also clears Global.openingPopup after closing.
        Global.openingPopup = false;
    }
}
