/*
 * Confirms stopping an obstacle removal in progress on the TileObject passed in objectData.
 */
using UnityEngine;

public class UIPopupStopRemoveObstacle : UIPopupConfirm
{
    public override void Open()
    {
        base.Open();
        selectedObj = (TileObject)objectData[0];
        lblTitle.SetText("UIPopupConfirm_Title_StopRemoval");
        UIVariables.AddVar("name", Localization.instance.Get(selectedObj.reference.type.ToString().ToUpper() + "_NAME"));
        lblText.ProcessString("UIPopupConfirm_StopRemoveObstacle");
        ShowNormalBox();
    }

    public override void EventConfirm()
    {
        if (selectedObj != null)
        {
            // Removal is stopped with CancelUpgrade; if the object is gone, the popup only closes.
            selectedObj.CancelUpgrade();
        }
        ClosePopup();
    }
}
