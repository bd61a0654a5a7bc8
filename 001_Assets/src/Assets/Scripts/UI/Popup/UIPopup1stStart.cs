// The first-start popup: asks for the player's name; "continue" keeps it and tells whoever asked (the tutorial).
using UnityEngine;

public class UIPopup1stStart : Popup
{
	public UIInput inputName;
	public UIButtonMessage btnContinue;
	public GameObject onContinueClickedHandler;
	public string onContinueClickedFunction;

	public override void Init()
	{
		thisTransform = transform;
		inputName = thisTransform.Find("Input").GetComponent<UIInput>();
		btnContinue = thisTransform.Find("BtnContinue").GetComponent<UIButtonMessage>();
		btnContinue.target = gameObject;
		btnContinue.functionName = "EventContinue";
	}

	// keepName: the field starts with the current name; otherwise empty, with the hint text.
	public void SetInput(bool keepName)
	{
		inputName.defaultText = Localization.instance.Get("DefaultText_TypeHere");
		inputName.value = keepName ? AccountManager.username : string.Empty;
	}

	public override bool ShouldShowDim()
	{
		return true;
	}

	public override void ClosePopupByBtnBack()
	{
		// The name must be given: the back button does not close this popup.
	}

	void EventContinue()
	{
		string name = Utils.RemoveEmoji(inputName.value.Trim());
		if (string.IsNullOrEmpty(name))
		{
			HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("FlyText_EnterName"), Color.red, 0f, 2f);
			return;
		}
		AccountManager.SetUsername(name);
		UIManager.Instance.UpdateUsername(name);
		Manager.gameData.Save(true);
		CloseNoAnimation(false, true, false);
		if (onContinueClickedHandler != null && !string.IsNullOrEmpty(onContinueClickedFunction))
		{
			onContinueClickedHandler.SendMessage(onContinueClickedFunction, gameObject, SendMessageOptions.DontRequireReceiver);
		}
	}
}
