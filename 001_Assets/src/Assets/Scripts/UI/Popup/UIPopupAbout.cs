// The About popup (from Help): the game's version and build.
using UnityEngine;

public class UIPopupAbout : Popup
{
	/// <summary>
	/// Both buttons send their messages to this popup: close runs ClosePopup, and back runs
	/// EventBack.
	/// </summary>
	public override void Init()
	{
		thisTransform = transform;
		UIButtonMessage btn = thisTransform.Find("BtnClose").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "ClosePopup";
		btn = thisTransform.Find("BtnBack").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "EventBack";
	}

	public override void OpenNoAnimation()
	{
		// Fills the label with the version and the build number in brackets before the base class
		// shows the popup.
		thisTransform.Find("Version").GetComponent<UILabel>().text = ServerConfig.Instance.GetVersion() + " (" + ServerConfig.Instance.GetBuildNumber() + ")";
		base.OpenNoAnimation();
	}

	/// <summary>
	/// Closes this popup without animation first, then the shared popup shows the Help content
	/// again.
	/// </summary>
	void EventBack()
	{
		CloseNoAnimation(false, false, false);
		UIPopup.Instance.SetContent(UIPopup.PopupType.HELP);
	}

	public override void Destroy()
	{
		// Without Init, thisTransform is null and nothing is returned to the pool.
		if (thisTransform != null)
		{
			MyPoolManager.Despawn(thisTransform);
		}
	}
}
