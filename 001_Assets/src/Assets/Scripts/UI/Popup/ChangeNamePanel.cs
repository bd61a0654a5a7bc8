// The change-name panel (in Settings and in the link-device popup): a new name, checked free on the server, then the gem confirmation (CONFIRM_CHANGE_NAME).
using UnityEngine;

public class ChangeNamePanel : Popup
{
	public UIInput inputName;
	public UIButtonMessage btnConfirm;
	private string newName;

	public override void Init()
	{
		thisTransform = transform;
		inputName = thisTransform.Find("Input").GetComponent<UIInput>();
		inputName.defaultText = Localization.instance.Get("DefaultText_TypeHere");
		inputName.value = string.Empty;
		btnConfirm = thisTransform.Find("BtnConfirm").GetComponent<UIButtonMessage>();
		btnConfirm.target = gameObject;
		btnConfirm.functionName = "EventConfirm";
		UIButtonMessage btnClose = thisTransform.Find("BtnClose").GetComponent<UIButtonMessage>();
		btnClose.target = gameObject;
		btnClose.functionName = "ClosePopup";
	}

	public override void EventConfirm()
	{
		string name = Utils.RemoveEmoji(ChatFilter.Exec(inputName.value.Trim(), true).Trim());
		if (string.IsNullOrEmpty(name) || name == AccountManager.username)
		{
			HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("FlyText_EnterName"), Color.red, 0f, 2f);
			return;
		}
		newName = name;
		SFSConnector.Self.CheckUniqueUsername(name, gameObject, "CheckUniqueUsernameCallback", "CheckUniqueUsernameError");
	}

	// The server's answer: a name that another player has is refused; a free one goes on to the gem confirmation.
	void CheckUniqueUsernameCallback(bool exist)
	{
		if (exist)
		{
			HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("FlyText_NameExisted"), Color.red, 0f, 2f);
			return;
		}
		CloseNoAnimation(false, false, false);
		UIPopup.Instance.SetContent(UIPopup.PopupType.CONFIRM_CHANGE_NAME, null, newName);
	}

	void CheckUniqueUsernameError(int error)
	{
		HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error), Color.red, 0f, 2f);
	}

	public override void HandleClosePopupCallback()
	{
		base.HandleClosePopupCallback();
		if (UIPopup.Instance.popupChangeNamePanel == this)
		{
			UIPopup.Instance.popupChangeNamePanel = null;
			Destroy(gameObject);
		}
	}
}
