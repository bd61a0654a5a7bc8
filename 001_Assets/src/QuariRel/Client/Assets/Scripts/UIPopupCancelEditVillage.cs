// Confirm box: leave the layout editor without saving (CANCEL_EDIT_LAYOUT).
using UnityEngine;

public class UIPopupCancelEditVillage : UIPopupConfirm
{
	public override void Open()
	{
		base.Open();
		lblTitle.SetText("UIPopupCancelEditVillage_Title");
		lblText.ProcessString("UIPopupCancelEditVillage_Content");
		ShowNormalBox();
	}

	public override void EventConfirm()
	{
		// The popup closes first; if no EditVillageUI instance exists, closing it is the only
		// effect of confirming.
		CloseNoAnimation(true, true, false);
		if (EditVillageUI.Instance != null)
		{
			EditVillageUI.Instance.DoCancel();
		}
	}
}
