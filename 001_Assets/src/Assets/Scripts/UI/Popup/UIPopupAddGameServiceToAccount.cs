// Asks the player to link the village to the game service (Google Play) they are signed in to; "link" signs in, which stays signed out here.
using UnityEngine;

public class UIPopupAddGameServiceToAccount : Popup
{
	public override void Init(object[] data)
	{
		thisTransform = transform;
		UIButtonMessage btn = thisTransform.Find("BtnClose").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "ClosePopup";
		btn = thisTransform.Find("BtnConfirm").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "EventConfirm";
		GoogleAchievement.isAddGameServiceToAccountPopupShowing = true;
		Open();
	}

	public override void EventConfirm()
	{
		if (!MyGooglePlay.IsConnectedToGooglePlay())
		{
			MyGooglePlay.ConnectToGooglePlay();
		}
		ClosePopup();
	}

	public override void HandleClosePopupCallback()
	{
		GoogleAchievement.isAddGameServiceToAccountPopupShowing = false;
		base.HandleClosePopupCallback();
		Destroy(gameObject);
		UIPopup.Instance.popupAddGameServiceToAccount = null;
	}
}
