/*
 * Error popup that parks itself at x -4200 and routes both the dim background and the close button
 * to ClosePopup; while a fight screen is up, it hides FightUIManager's unit list camera until the
 * popup closes.
 */
using UnityEngine;

public class UIPopupError : Popup {
	public UILabel errorContent;
	
	private UIButtonMessage btn;
	private UIButtonMessage dimBg;
	
	public override void Init() {
		thisTransform = transform;
		thisTransform.localPosition = new Vector3(-4200, 0, 0);
		dimBg = thisTransform.Find ("DimBackground").GetComponent<UIButtonMessage>();
		dimBg.target = gameObject;
		dimBg.functionName = "ClosePopup";
		btn = thisTransform.Find ("BtnClose").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "ClosePopup";
		
		if(Global.isOnFightScreen && FightUIManager.Instance != null){
			FightUIManager.Instance.SetUnitListCamera(false);
		}
	}
	
	public override void HandleClosePopupCallback()
	{
		if(Global.isOnFightScreen && FightUIManager.Instance != null){
			FightUIManager.Instance.isLoading = false;
			FightUIManager.Instance.SetUnitListCamera(true);
		}
		
		base.HandleClosePopupCallback();
	}
	
	public void SetErrorContent(string text) {
		errorContent.text = text;
	}
	
	/// <summary>
	/// Returns the popup to the pool rather than destroying it, and does nothing if Init never set
	/// thisTransform.
	/// </summary>
	public override void Destroy()
	{
		if(thisTransform != null)
		{
			MyPoolManager.Despawn(thisTransform);
		}
	}
}
