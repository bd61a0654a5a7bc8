// Confirm box: change the language, which restarts the game (CHANGE_LANGUAGE_CONFIRM); objectData[0] is the language.
using UnityEngine;

public class UIPopupChangeLanguage : UIPopupConfirm
{
	public override void Open()
	{
		base.Open();
		lblTitle.SetText("UIPopupConfirm_Title_AreYouSure");
		lblText.ProcessString("UIPopupConfirm_ChangeLanguage");
		ShowNormalBox();
	}

	public override void EventConfirm()
	{
		CloseNoAnimation(true, true, false);
		if (UIPopup.Instance.popupSettings != null)
		{
			UIPopup.Instance.popupSettings.SendMessage("DoChangeLanguage", objectData != null && objectData.Length > 0 ? objectData[0] : null, SendMessageOptions.DontRequireReceiver);
		}
	}
}
