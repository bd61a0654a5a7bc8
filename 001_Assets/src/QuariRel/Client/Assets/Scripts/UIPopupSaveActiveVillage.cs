/*
 * Confirms saving the active village layout through EditVillageUI.
 */
using UnityEngine;

public class UIPopupSaveActiveVillage : UIPopupConfirm
{
    public override void Open()
    {
        base.Open();
        lblTitle.SetText("UIPopupSaveActiveVillage_Title");
        lblText.ProcessString("UIPopupSaveActiveVillage_Content");
        ShowNormalBox();
    }

    public override void EventConfirm()
    {
        if (EditVillageUI.Instance != null)
        {
            EditVillageUI.Instance.DoSaveLayout();
        }
        // Closes without animation even when EditVillageUI is missing.
        CloseNoAnimation(true, true, true);
    }
}
