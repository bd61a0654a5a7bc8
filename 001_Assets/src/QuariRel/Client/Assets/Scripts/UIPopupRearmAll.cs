/*
 * Confirms rearming every trap at the total price that ObjectManager reports, and rearms them all
 * on confirm.
 */
using UnityEngine;

public class UIPopupRearmAll : UIPopupConfirm
{
	HUDUser.UseResource resourceType;
	private TileObject currentObj;

    public override void Open()
    {
        base.Open();
		// objectData[0] must be a TileObject, or the cast throws.
		currentObj = (TileObject)objectData[0];
        // The N0 format adds group separators without decimals, so 12345 appears as "12,345" in a
        // culture that uses commas.
        UIVariables.AddVar("price", ObjectManager.Instance.GetRearmAllPrice().ToString("N0"));
        lblTitle.SetText("UIPopupConfirm_Title_Rearm_All_Traps");
        lblText.ProcessString("UIPopupConfirm_Rearm_All_Traps");
        ShowNormalBox();
    }

    public override void EventConfirm()
    {
        ObjectManager.Instance.RearmAll();
        ClosePopup();
    }
}
