// Tells the player that the human check passed and the pearls (gems) were given.
using UnityEngine;

public class UIPopupClickPearlSuccess : Popup
{
	public override void Init()
	{
		thisTransform = transform;
		UIButtonMessage btn = thisTransform.Find("BtnOkay").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "ClosePopup";
		UIVariables.AddVar("pearl", GameConstants.PEARL_REWARD_AUTOTAP_CHECK.ToString());
		thisTransform.Find("Content").GetComponent<StringProcessor>().ProcessString("PopupClickPearlSuccess_Content");
		Open();
	}

	public override void HandleClosePopupCallback()
	{
		base.HandleClosePopupCallback();
		Destroy(gameObject);
		UIPopup.Instance.popupClickPearlSuccess = null;
	}
}
