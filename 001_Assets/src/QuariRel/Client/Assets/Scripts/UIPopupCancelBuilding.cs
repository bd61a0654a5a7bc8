// Confirm box: cancel the construction or upgrade of a building (CANCEL_BUILDING); objectData[0] is the building.
using UnityEngine;

public class UIPopupCancelBuilding : UIPopupConfirm
{
	public override void Open()
	{
		base.Open();
		selectedObj = (TileObject)objectData[0];
		lblTitle.SetText("UIPopupConfirm_Title_AreYouSure");
		UIVariables.AddVar("name", Localization.instance.Get(selectedObj.reference.type.ToString().ToUpper() + "_NAME"));
		lblText.ProcessString(selectedObj.isUpgrading ? "UIPopupConfirm_CancelUpgrade" : "UIPopupConfirm_CancelBuilding");
		ShowNormalBox();
	}

	public override void EventConfirm()
	{
		if (selectedObj != null)
		{
			selectedObj.CancelUpgrade();
		}
		ClosePopup();
	}
}
