// Confirm box: upgrading a boosted building ends its boost (CANCEL_BOOST_CONFIRM); objectData[0] is the building.
using UnityEngine;

public class UIPopupCancelBoost : UIPopupConfirm
{
	public override void Open()
	{
		base.Open();
		selectedObj = (TileObject)objectData[0];
		lblTitle.SetText("UIPopupConfirm_Title_AreYouSure");
		UIVariables.AddVar("name", Localization.instance.Get(selectedObj.reference.type.ToString().ToUpper() + "_NAME"));
		lblText.ProcessString("UIPopupConfirm_UpgradeBoosting");
		ShowNormalBox();
	}

	public override void EventConfirm()
	{
		ClosePopup();
		selectedObj.UpgradeBuilding(true);
	}
}
