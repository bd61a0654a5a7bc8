/*
 * Shows a one-button notice that a game service account is already linked, choosing its text from
 * the data array and aligning it by language; closing goes through the base Popup flow, after
 * which the popup destroys itself and clears UIPopup's reference.
 */
using UnityEngine;

public class UIPopupGameServiceAlreadyLinked : Popup
{
	public UIButtonMessage btnOK;
	public UILabel contentLabel;
	
    public override void Init(object[] data)
	{
		thisTransform = transform;
		
		btnOK.target = gameObject;
		btnOK.functionName = "ClosePopup";
		
		if(Localization.instance.currentLanguage!="Arab"){
			contentLabel.alreadyPatch = true;
		}
		
		// data[0] is read as an int; only 116 uses the template, filling its name and level
		// placeholders from data[1] and data[2].
		if ((int)data[0] == 116) {
			contentLabel.text = StringProcessor.GetProcessString(
				"PopupGameServiceAlreadyLinked_Content_Android"
				,new string[]{"name","level"}
				,new string[]{data[1].ToString(),data[2].ToString()});
		} else {
			contentLabel.text = Localization.instance.Get("PopupGameServiceAlreadyLinked_Content_Android_2");
		}
		if(Localization.instance.currentLanguage == "English"){
			contentLabel.pivot = UIWidget.Pivot.TopLeft;
		}else{
			contentLabel.pivot = UIWidget.Pivot.TopRight;
		}
		Open();
	}

	public override void Open() {
		base.Open();
	}

    // for destroy button close.
    public override void  HandleClosePopupCallback ()
	{
		base.HandleClosePopupCallback();
		
		Destroy(gameObject);
		UIPopup.Instance.popupGameServiceAlreadyLinked = null;
	}
}
