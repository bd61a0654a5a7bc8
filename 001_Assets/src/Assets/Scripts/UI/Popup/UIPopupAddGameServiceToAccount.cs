// Asks the player to link the village to the game service (Google Play) they are signed in to; "link" adds the game service to the village
// on the server (LOAD_GAME_SERVICES), whose answer UIManager handles; not signed in, it signs in first.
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
		else
		{
			SFSConnector.Self.LoadUsingGameCenter(UIManager.Instance.gameObject, MyGooglePlay.GetGooglePlayID(), MyGooglePlay.GetGooglePlayEmail(), "LoadUsingGameCenterSuccess", "LoadUsingGameCenterError");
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
