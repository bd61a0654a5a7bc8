/*
 * Shows a confirmation for loading another account's village, built from the user id, town hall
 * level, username and level that arrive in Init's data array. Init wires OK to ConfirmReplace and
 * Cancel to ClosePopup by method name, fills the labels, mirrors the layout for languages other
 * than English, and then opens. The shouldDisconnectedGooglePlay flag links the paths: it starts
 * true, ConfirmReplace clears it after starting the account load, and the close and focus handlers
 * disconnect from Google Play only while it is still set.
 */
using UnityEngine;

public class UIPopupConfirmReplaceVillage : Popup {
	public UILabel title;
	public UISprite levelIcon;
	public UIButtonMessage btnOK, btnCancel;
	public UILabel usernameLabel;
	public UILabel levelLabel;
	public UILabel townHallLevelLabel;
	private string userId;
	private bool shouldDisconnectedGooglePlay = true;
	
	public override void Init (object[] data)
	{
		thisTransform = transform;
		thisTransform.localPosition = new Vector3(15000f, -14.37197f, -6.66f);
		btnCancel.target = this.gameObject;
		btnCancel.functionName = "ClosePopup";
		btnOK.target = this.gameObject;
		btnOK.functionName = "ConfirmReplace";
		// data needs at least four entries in this order: user id, town hall level, username,
		// level; a shorter array throws IndexOutOfRangeException here.
		userId = data[0].ToString();
		townHallLevelLabel.text = StringProcessor.GetProcessString("TownHallLevelText", new string[]{"level"}, new string[]{data[1].ToString()});
		usernameLabel.text = data[2].ToString();
		levelLabel.text = data[3].ToString();
		if(Localization.instance.currentLanguage == "English")
		{
			title.pivot = UIWidget.Pivot.Left;
			usernameLabel.pivot = UIWidget.Pivot.Left;
			townHallLevelLabel.pivot = UIWidget.Pivot.Left;
			townHallLevelLabel.width = 550;
			levelIcon.transform.localPosition = new Vector3(0, 0, 0);
		}else{
			title.pivot = UIWidget.Pivot.Right;
			usernameLabel.pivot = UIWidget.Pivot.Right;
			townHallLevelLabel.pivot = UIWidget.Pivot.Right;
			townHallLevelLabel.width = 610;
			townHallLevelLabel.transform.localPosition = new Vector3(255, -22, 0);
			levelIcon.transform.localPosition = new Vector3(300, 0, 0);
		}
		Open();
		// Reset after Open, so every Init starts with the rule that closing without confirming
		// disconnects.
		shouldDisconnectedGooglePlay = true;
	}

    public override void Open()
    {
        base.Open();
        UIPopup.Instance.DisableDimFunction();
    }

	void ConfirmReplace()
	{
		AccountManager.Self.LoadAccountFromEmail(userId);
		// Cleared only after the load call, so the close that follows keeps the Google Play
		// session.
		shouldDisconnectedGooglePlay = false;
	}

    public override void HandleClosePopupCallback()
    {
		if(shouldDisconnectedGooglePlay)
		{
			Debug.Log("<color=red>--------- CANCEL village loading ! Log out of Google Play Account </color>");
            MyGooglePlay.DisconnectedFromGoogle();
		}
        base.HandleClosePopupCallback();
        UIPopup.Instance.EnableDimFunction();
        // The instance destroys itself and UIPopup drops its reference, so each showing needs a
        // fresh instance.
        Destroy(gameObject);
        UIPopup.Instance.popupConfirmReplaceVillage = null;
    }

    /// <summary>
    /// Runs on any focus change: unless the user has confirmed it disconnects, and both branches
    /// close without animation.
    /// </summary>
    void OnApplicationFocus(bool isLeaving)
    {
        if (shouldDisconnectedGooglePlay)
        {
            MyGooglePlay.DisconnectedFromGoogle();
        }
        if (isLeaving)
        {
            CloseNoAnimation(biHide: false, biDim: true, hideRoot: false);
        }
        else
        {
            CloseNoAnimation(biHide: false, biDim: true, hideRoot: false);
        }
    }
}
