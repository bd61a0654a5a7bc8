// Confirm box: quit the game (EXIT_CONFIRM).
using UnityEngine;

/// <summary>
/// Confirming saves the game data, then closes the box and quits, so the save is done before
/// Application.Quit.
/// </summary>
public class UIPopupExitConfirm : UIPopupConfirm
{
	public override void Open()
	{
		base.Open();
		lblTitle.SetText("UIPopupConfirm_Title_AreYouSure");
		lblText.ProcessString("UIPopupConfirm_Exit");
		ShowNormalBox();
	}

	public override void EventConfirm()
	{
		Manager.gameData.Save(true);
		ClosePopup();
		Application.Quit();
	}
}
