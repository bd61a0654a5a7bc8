using UnityEngine;

/// <summary>
/// Manages the UI for UIPopupSignInReminder.
/// </summary>
public class UIPopupSignInReminder : Popup
{
	public UIButtonMessage btnSignIn;
	public UIButtonMessage btnCancel;
	public UIButtonMessage btnClose;
	public UILabel lblTextContent;
	
	/// <summary>
	/// Initialize required components for UIPopupSignInReminder.
	/// </summary>
	public void Init()
	{
		btnSignIn.target = gameObject;
		btnSignIn.functionName = "SignInToGoogle";
		
		btnClose.target = gameObject;
		btnClose.functionName = "ClosePopup";
		
		btnCancel.target = gameObject;
		btnCancel.functionName = "ClosePopup";

		if (Localization.instance.currentLanguage == "English")
		{
			lblTextContent.pivot = UIWidget.Pivot.TopLeft;
		}
		else
		{
			lblTextContent.pivot = UIWidget.Pivot.TopRight;
		}
	}

	/// <summary>
	/// Closes all popups.
	/// </summary>
	private void ClosePopup()
	{
		CloseAll(false);
	}
	/// <summary>
	/// Sign in to Google Play
	/// </summary>
	private void SignInToGoogle()
	{
		MyGooglePlay.ConnectToGooglePlay();
		ClosePopup();
	}
}
