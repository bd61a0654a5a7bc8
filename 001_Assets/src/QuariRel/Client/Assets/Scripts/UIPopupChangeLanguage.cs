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
		string language = objectData[0].ToString();
		Localization.instance.currentLanguage = language;
		AccountManager.SavedLanguage = language;
		Manager.gameData.SaveWithCallback(HUDUser.Instance.gameObject, "SaveAndRestartCallback", "SaveAndRestartCallback", false);
	}
}
