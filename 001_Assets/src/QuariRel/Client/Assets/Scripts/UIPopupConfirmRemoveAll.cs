// Confirm box of the layout editor: take every building off the layout (CONFIRM_REMOVE_ALL).
using UnityEngine;

public class UIPopupConfirmRemoveAll : UIPopupConfirm
{
	public override void Open()
	{
		base.Open();
		lblTitle.SetText("UIPopupConfirmRemoveAll_Title");
		lblText.ProcessString("UIPopupConfirmRemoveAll_Content");
		ShowNormalBox();
	}

	public override void EventConfirm()
	{
		CloseNoAnimation(true, true, false);
		if (EditVillageUI.Instance != null)
		{
			EditVillageUI.Instance.DoRemoveAll();
		}
	}
}
