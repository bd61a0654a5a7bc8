// Confirm box: stop the boost of a building (CANCEL_BOOST_CONFIRM); objectData[0] is the building.
using UnityEngine;

public class UIPopupCancelBoost : UIPopupConfirm
{
	public override void Open()
	{
		base.Open();
		selectedObj = (TileObject)objectData[0];
		lblTitle.SetText("UIPopupConfirm_Title_AreYouSure");
		UIVariables.AddVar("name", Localization.instance.Get(selectedObj.reference.type.ToString().ToUpper() + "_NAME"));
		lblText.ProcessString("UIPopupConfirm_CancelBoost");
		ShowNormalBox();
	}

	public override void EventConfirm()
	{
		selectedObj.SendMessage("CancelBoost", SendMessageOptions.DontRequireReceiver);
		ClosePopup();
	}
}
