using UnityEngine;

/// <summary>
/// Manages the UI for UIPopupTakeBreak.
/// </summary>
public class UIPopupTakeBreak : Popup 
{
	public UIButtonMessage continueBtn;
	public UIStretch stretchBackground;

	/// <summary>
	/// Initialize required components for UIPopupTakeBreak.
	/// </summary>
	public void Init()
	{
		transform.localPosition = new Vector3(45000, 0, 0);
		continueBtn.target = gameObject;
		continueBtn.functionName = "Continue";

		stretchBackground.Reset();

		Open();
	}

	/// <summary>
	/// Closes UIPopupTakeBreak.
	/// </summary>
	private void Continue()
	{
		ClosePopup();
	}
	
	/// <summary>
	/// Handles what happens after popup closes. Destroys PopupPrefab. Overriden from base.
	/// </summary>
	public override void HandleClosePopupCallback ()
	{
		base.HandleClosePopupCallback ();
		Destroy(gameObject);
		UIPopup.Instance.popupTakeBreak = null;
	}
}
