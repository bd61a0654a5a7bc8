// Confirm box of the story: play the fourth comic now (CONFIRM_PLAY_COMIC4); the answer goes to ChapterManager.
using UnityEngine;

public class UIPopupConfirmPlayComic4 : UIPopupConfirm
{
	public override void Open()
	{
		base.Open();
		btnCancel.functionName = "EventCancel";
		lblTitle.SetText(" ");
		lblText.ProcessString("Tutorial_confirm_play_comic4");
		ShowNormalBox();
	}

	public override void EventConfirm()
	{
		btnCancel.functionName = "ClosePopup";
		if (ChapterManager.Instance != null)
		{
			ChapterManager.Instance.SendMessage("OnStoryConfirmYes", SendMessageOptions.DontRequireReceiver);
		}
		ClosePopup();
	}

	public void EventCancel()
	{
		btnCancel.functionName = "ClosePopup";
		if (ChapterManager.Instance != null)
		{
			ChapterManager.Instance.SendMessage("OnStoryConfirmNo", SendMessageOptions.DontRequireReceiver);
		}
		ClosePopup();
	}
}
