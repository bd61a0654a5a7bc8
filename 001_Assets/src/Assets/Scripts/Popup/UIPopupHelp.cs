/*
 * Shows a help popup with a scrolling list of localized help entries, plus buttons for links and
 * for sending issue reports by email. Init connects each button to a method on this object by
 * name, so it must run before Open, which relies on subButton, dragContent and dragCamera. Open
 * hides the settings popup, builds one entry for each counted help text and lays out the tables.
 * The Report button shows or hides a submenu of four issue buttons; SendIssue turns the chosen
 * IssueType into a mailto URL with a signature of diagnostic lines. When the close callback runs,
 * the object is destroyed and UIPopup.Instance.popupHelp is cleared.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIPopupHelp : Popup
{
	private UIDraggableCamera dragCamera;
	private UITable dragContent;
	private Transform item;
	private UILabel title;
	private UILabel info;
	private UIButtonMessage btn;
	/// <summary>
	/// These three fields are overwritten on every SendIssue call and are only used while that call
	/// builds its URL.
	/// </summary>
	private string emailAddrress;
	private string emailSubject;
	private string emailBody;
	/// <summary>
	/// Filled by parsing the localized Count_HelpText value; if parsing fails it becomes 0 and Open
	/// adds no entries.
	/// </summary>
	private int countHelpText;
	private Transform subButton;
	/// <summary>
	/// Each Find path must exist, because Find returns null for a missing child and the chained
	/// GetComponent call would then throw.
	/// </summary>
	public void Init ()
	{
		gameObject.SetActive (true);
		thisTransform = this.transform;
		dragCamera = thisTransform.Find ("Content/Camera").GetComponent<UIDraggableCamera> ();
		dragContent = thisTransform.Find ("Content/DragContent").GetComponent<UITable> ();
		// The drag camera sends OnDragReleased to this object, so a scroll gesture closes the
		// issue submenu.
		dragCamera.eventHandler = this.gameObject;
		dragCamera.eventName = "OnDragReleased";

		btn = thisTransform.Find ("BtnClose").GetComponent<UIButtonMessage> ();
		btn.target = gameObject;
		btn.functionName = "CloseAll";

		btn = thisTransform.Find ("BtnBack/Btn").GetComponent<UIButtonMessage> ();
		btn.target = gameObject;
		btn.functionName = "BackToPopupSettings";

		// Tapping the shadow behind the popup hides the submenu instead of closing the popup.
		btn = thisTransform.Find ("Background/Shadow").GetComponent<UIButtonMessage> ();
		btn.target = gameObject;
		btn.functionName = "HideSubButton";
		
		//Bottom
		btn = thisTransform.Find ("Bottom/BtnLatestUpdates").GetComponent<UIButtonMessage> ();
		btn.target = gameObject;
		btn.functionName = "EventLatestUpdate";
		
		btn = thisTransform.Find ("Bottom/BtnContact").GetComponent<UIButtonMessage> ();
		btn.target = gameObject;
		btn.functionName = "EventContact";
		
		btn = thisTransform.Find ("Bottom/BtnReport").GetComponent<UIButtonMessage> ();
		btn.target = gameObject;
		btn.functionName = "EventReport";
		subButton = thisTransform.Find ("SubButton");

		btn = subButton.Find ("Table/01_BtnPurchasingIssue").GetComponent<UIButtonMessage> ();
		btn.target = gameObject;
		btn.functionName = "SendIssue";
		// SendIssue reads element 0 of inputParams back to find which of the four issue buttons
		// was pressed.
		btn.inputParams = new object[]{IssueType.PURCHASING_ISSUE};

		btn = subButton.Find ("Table/02_BtnConnectionIssue").GetComponent<UIButtonMessage> ();
		btn.target = gameObject;
		btn.functionName = "SendIssue";
		btn.inputParams = new object[]{IssueType.CONNECTION_ISSUE};

		btn = subButton.Find ("Table/03_BtnOtherProblem").GetComponent<UIButtonMessage> ();
		btn.target = gameObject;
		btn.functionName = "SendIssue";
		btn.inputParams = new object[]{IssueType.OTHER_PROBLEM};

		btn = subButton.Find ("Table/04_BtnFeedback").GetComponent<UIButtonMessage> ();
		btn.target = gameObject;
		btn.functionName = "SendIssue";
		btn.inputParams = new object[]{IssueType.FEEDBACK};
		UILabel lblTitle = thisTransform.Find ("Title").gameObject.GetComponent<UILabel> ();
		lblTitle.autoFontSize = false;
	}

	private void OnDragReleased (bool dragStarted)
	{
		if (dragStarted == true) {
			this.HideSubButton ();
		}	
	}
	
	public override void ClosePopup ()
	{
		base.ClosePopup ();
	}
	
	public void CloseAll ()
	{
		UIPopup.Instance.CloseAll ();
	}
	
	public override void HandleOpenPopupCallback ()
	{
		base.HandleOpenPopupCallback ();
	}
	
	/// <summary>
	/// Clearing the shared reference leaves UIPopup.Instance holding nothing that points at the
	/// destroyed popup.
	/// </summary>
	public override void HandleClosePopupCallback ()
	{
		base.HandleClosePopupCallback ();
		GameObject.Destroy (this.gameObject);
		UIPopup.Instance.popupHelp = null;
	}

	public override void Open ()
	{
		if (UIPopup.Instance.popupSettings != null)
			UIPopup.Instance.popupSettings.CloseNoAnimation (false, true, false);
		// The submenu always starts hidden, whatever state it was left in.
		subButton.gameObject.SetActive (false);
		base.Open ();
		int.TryParse (Localization.instance.Get ("Count_HelpText"), out countHelpText);
		// Counts down, so with a count of 3 it creates the entries for 3, 2 and 1, each with the
		// matching Help_Title_ and Help_Info_ keys.
		for (int i = countHelpText; i > 0; i--) {
			item = NGUITools.AddChild (dragContent.gameObject, Resources.Load (Global.uiPrefabPath + "HelpText", typeof(GameObject)) as GameObject).transform;

			item.Find ("Background").GetComponent<UIDragCamera> ().draggableCamera = dragCamera;

			item.name = Utils.GetSortCharacters (i) + "_HelpText";
			title = item.Find ("Table/01_Title").GetComponent<UILabel> ();
			info = item.Find ("Table/02_Label").GetComponent<UILabel> ();
			title.text = Localization.instance.Get ("Help_Title_" + i);
			info.text = Localization.instance.Get ("Help_Info_" + i);

			// For language code 1 the inner table is reset one frame later through the coroutine;
			// every other language resets it at once.
			if (Localization.GetLanguageCode () != 1) {
				item.Find ("Table").GetComponent<UITable> ().Reset ();
			} else {
				StartCoroutine (RepositionTable(item.Find ("Table").GetComponent<UITable> (), 0));
			}

			// The background anchors are refreshed after the text is set so it follows the new
			// label size.
			item.Find ("Background").GetComponent<UISprite> ().ResetAnchors ();
			item.Find ("Background").GetComponent<UISprite> ().UpdateAnchors ();
		}

		if (Localization.GetLanguageCode () != 1) {
			dragContent.Reset ();
		} else {
			// The outer table waits 0.1 seconds, which lets the per-entry resets, delayed by one
			// frame, finish before the list is laid out.
			StartCoroutine (RepositionTable (dragContent, 0.1f));
		}
	}

	/// <summary>
	/// A time of 0 waits a single frame; any other value waits that many seconds before Reset.
	/// </summary>
	private IEnumerator RepositionTable(UITable mTable, float time=0){
		if (time == 0) {
			yield return null;
		} else {
			yield return new WaitForSeconds (time);
		}
		mTable.Reset ();
	}
	
	public void EventLatestUpdate ()
	{
		Application.OpenURL (Utils.GetLink (Localization.instance.Get ("Http_Updates")));
	}
	
	public void EventContact ()
	{
		Application.OpenURL (Utils.GetLink (Localization.instance.Get ("Http_Contact")));
	}
	
	/// <summary>
	/// Toggles the submenu, so pressing Report a second time hides it again.
	/// </summary>
	public void EventReport ()
	{
		if (!subButton.gameObject.active)
			subButton.gameObject.SetActive (true);
		else
			subButton.gameObject.SetActive (false);
	}

	private void SendIssue (UIButtonMessage button)
	{
		IssueType type = (IssueType)(int)button.inputParams [0];
		// If the type matches no case, category stays empty and the three email fields keep the
		// values from the last call.
		string category = string.Empty;
		switch (type) {
		case IssueType.PURCHASING_ISSUE:
			category = "Purchasing Issue";
			emailAddrress = Localization.instance.Get ("Email_Address_PurchasingIssue");
			emailSubject = Localization.instance.Get ("Email_Subject_PurchasingIssue");
			emailBody = Localization.instance.Get ("Email_Body_PurchasingIssue");
			break;
		case IssueType.CONNECTION_ISSUE:
			category = "Connection Issue";
			emailAddrress = Localization.instance.Get ("Email_Address_ConnectionIssue");
			emailSubject = Localization.instance.Get ("Email_Subject_ConnectionIssue");
			emailBody = Localization.instance.Get ("Email_Body_ConnectionIssue");
			break;
		case IssueType.OTHER_PROBLEM:
			category = "Other Problem";
			emailAddrress = Localization.instance.Get ("Email_Address_OtherProblem");
			emailSubject = Localization.instance.Get ("Email_Subject_OtherProblem");
			emailBody = Localization.instance.Get ("Email_Body_OtherProblem");
			break;
		case IssueType.FEEDBACK:
			category = "Feedback";
			emailAddrress = Localization.instance.Get ("Email_Address_Feedback");
			emailSubject = Localization.instance.Get ("Email_Subject_Feedback");
			emailBody = Localization.instance.Get ("Email_Body_Feedback");
			break;
		}

		emailBody = emailBody + "\n\n\n------------------------\nTribal Rivals";
		// SIGNATURE_ORDER is a comma-separated list that sets which signature lines appear and in
		// what order; for example "SIGNATURE_PLAYER_ID, SIGNATURE_CATEGORY" trims to two keys and
		// adds two lines. Keys that match no case are skipped.
		string[] signArray = GameConstants.SIGNATURE_ORDER.Split (new char[] {','});
		for (int i = 0; i < signArray.Length; i++) {
			string key = signArray [i].Trim ();
			switch (key) {
			case "SIGNATURE_UTC_TIME":
				// Each line pairs a localized label, looked up with the key itself, with a value
				// read at send time.
				emailBody += ("\n" + Localization.instance.Get (key) + ": " + SFSConnector.GetCurrentServerTime ());
				break;
			case "SIGNATURE_CLIENT_VERSION":
				emailBody += ("\n" + Localization.instance.Get (key) + ": " + ServerConfig.Instance.GetVersion ());
				break;
			case "SIGNATURE_SFS_VERSION":
				emailBody += ("\n" + Localization.instance.Get (key) + ": " + ServerConfig.Instance.GetSFSVersion ());
				break;
			case "SIGNATURE_PLAYER_ID":
				emailBody += ("\n" + Localization.instance.Get (key) + ": " + AccountManager.userId);
				break;
			case "SIGNATURE_VILLAGE_NAME":
				emailBody += ("\n" + Localization.instance.Get (key) + ": " + AccountManager.username);
				break;
			case "SIGNATURE_CATEGORY":
				emailBody += ("\n" + Localization.instance.Get (key) + ": " + category);
				break;
			case "SIGNATURE_LANGUAGE":
				emailBody += ("\n" + Localization.instance.Get (key) + ": " + Utils.GetLanguageString (Localization.instance.currentLanguage));
				break;
			case "SIGNATURE_DEVICE_TYPE":
				emailBody += ("\n" + Localization.instance.Get (key) + ": " + Utils.GetDeviceType ());
				break;
			case "SIGNATURE_OS_VERSION":
				emailBody += ("\n" + Localization.instance.Get (key) + ": " + Utils.GetOSVersion ());
				break;
			case "SIGNATURE_BUILD_DATE":
				emailBody += ("\n" + Localization.instance.Get (key) + ": " + ServerConfig.Instance.GetBuildDate ());
				break;
			case "SIGNATURE_BUILD_NUMBER":
				emailBody += ("\n" + Localization.instance.Get (key) + ": " + ServerConfig.Instance.GetBuildNumber ());
				break;
			}
		}
		// These four lines are added after the configured signature whatever SIGNATURE_ORDER
		// contains.
		emailBody += ("\n" + "P.U" + ": " + ((AccountManager.isPaidUser) ? "Yes" : "No"));
		emailBody += ("\n" + "Proxy" + ": " + ((SFSConnector.Self.IsUsingBluebox()) ? "Yes" : "No"));
		emailBody += ("\n" + "IP" + ": " + AccountManager.userIP);
		emailBody += ("\n" + "J.B" + ": " + KeyChainBindings.IsDeviceJailbroken());
		emailSubject = WWW.EscapeURL (emailSubject);
		emailBody = WWW.EscapeURL (emailBody);
		emailSubject = emailSubject.Replace ("+", "%20");
		emailBody = emailBody.Replace ("+", "%20");
		// Only the subject and body are escaped; the address is put into the URL as it was read
		// from localization.
		Application.OpenURL ("mailto:" + emailAddrress + "?subject=" + emailSubject + "&body=" + emailBody);
	}

	/// <summary>
	/// The transform is handed back to MyPoolManager for despawning rather than destroyed here.
	/// </summary>
	public override void Destroy ()
	{
		if (thisTransform != null) {
			MyPoolManager.Despawn (thisTransform);
		}
	}

	private void HideSubButton ()
	{
		subButton.gameObject.SetActive (false);
	}

	public enum IssueType
	{
		PURCHASING_ISSUE,
		CONNECTION_ISSUE,
		OTHER_PROBLEM,
		FEEDBACK
	}

}
