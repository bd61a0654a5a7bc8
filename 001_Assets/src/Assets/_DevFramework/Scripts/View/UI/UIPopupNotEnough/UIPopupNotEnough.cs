/*
 * Base class for the gem-cost popups. Init finds child objects by fixed hierarchy paths and wires
 * the close, shop and confirm buttons to methods by name. It then stores data in popupData and
 * calls Open, which subclasses override to read that data and fill the labels. While a chapter is
 * running, it records the popup in a static field, notifies ChapterManager and enlarges the
 * background collider. Otherwise it shows the close button and restores the collider.
 */
using UnityEngine;

public class UIPopupNotEnough : Popup
{
    private bool isFreeForUpgrade;
    private int mPrice;
    /// <summary>
    /// Subclasses override EventConfirm and OpenShopTreasure for the confirm and shop buttons.
    /// </summary>
    public int resource;

    public TileObject currentObj;
    public HUDUser.UseResource resourceType;
    public object[] popupData;

    public Transform openShopTreasure;
    public Transform finishNowPanel;

    public StringProcessor title;

    public UILabel finishNowBtnLabel;
    public StringProcessor finishNowLabel;
    public UIButtonMessage confirmBtn;

    public enum PopupType
    {
        CONFIRM_CANCEL,
        SELL
    }

    UIButtonMessage btn;
    public static GameObject unit;
    /// <summary>
    /// Holds the background collider's size from before the chapter enlargement, so the else branch
    /// of Init can restore it.
    /// </summary>
    private Vector3? _orginalSize;

    public UIPopupNotEnough()
    {
    }
    
    /// <summary>
    /// Set to this popup's object while a chapter runs and back to null otherwise.
    /// </summary>
    public static GameObject UIPopupObject = null;

    /// <summary>
    /// Stored XORed with BuildingReference.random and XORed again on read, so the value
    /// round-trips: setting v stores v^r, and reading gives (v^r)^r = v.
    /// </summary>
    public int price
    {
        get
        {
            return mPrice ^ BuildingReference.random;
        }
        set
        {
            mPrice = value ^ BuildingReference.random;
        }
    }

    /// <summary>
    /// Reruns Init with data stored earlier. Does nothing if popupData was never set.
    /// </summary>
    public override void Init()
    {   
        if (popupData != null)
        {
            Init(popupData);
        }
    }
    
    public override void Init (object[] data)
    {
		thisTransform = transform;

		// Each Find path must exist in the prefab, or the GetComponent call on a null result
		// throws.
		btn = thisTransform.Find("Camera/BtnClose").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "ClosePopup";

		title = thisTransform.Find("Camera/Title").gameObject.GetComponent<StringProcessor>();

		openShopTreasure = thisTransform.Find("Camera/OpenShopTreasure");
		btn = openShopTreasure.Find("OpenShopBtn").gameObject.GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "OpenShopTreasure";
        
		finishNowPanel = thisTransform.Find("Camera/FinishNow");
		confirmBtn = finishNowPanel.Find("FinishBtn").gameObject.GetComponent<UIButtonMessage>();
		confirmBtn.target = gameObject;
		confirmBtn.functionName = "EventConfirm";

		finishNowLabel = finishNowPanel.Find("Label").gameObject.GetComponent<StringProcessor>();
		finishNowBtnLabel = finishNowPanel.Find("FinishBtn/Label").gameObject.GetComponent<UILabel>();
        
		// popupData must be set before Open, because subclass Open methods read it.
		popupData = data;
		Open();

		if (ChapterManager.IsRunning)
		{
            UIPopupObject = gameObject;
            
		    // DontRequireReceiver keeps this from logging an error if ChapterManager has no
		    // OnShowUIPopupNotEnough method.
		    ChapterManager.Instance.SendMessage("OnShowUIPopupNotEnough", gameObject, SendMessageOptions.DontRequireReceiver);

			var backgroundTrans = transform.Find("Camera/Background");
			if (backgroundTrans != null)
			{
				var backgroundCollider = backgroundTrans.GetComponent<BoxCollider>();
				if(backgroundCollider != null)
				{
					_orginalSize = backgroundCollider.size;
					
					// The 3000×3000 collider covers the screen so taps behind the popup are
					// blocked while a chapter runs.
					backgroundCollider.size = new Vector3(3000f, 3000f, 0f);
				}
			}
		}
		else{
			var btnCloseTrans = transform.Find("Camera/BtnClose");
			if(btnCloseTrans != null){
                NGUITools.SetActiveSelf(btnCloseTrans.gameObject, true);
			}

            UIPopupObject = null;
			// The size is restored only if this same instance enlarged the collider earlier.
			if(_orginalSize != null)
			{
				var backgroundTrans = transform.Find("Camera/Background");
				
				if (backgroundTrans != null)
				{
					var backgroundCollider = backgroundTrans.GetComponent<BoxCollider>();
					if(backgroundCollider != null)
					{
						backgroundCollider.size = _orginalSize.Value;
					}
				}
			}
		}
    }

    /// <summary>
    /// The defaults do nothing, so a subclass that doesn't override them has inert buttons.
    /// </summary>
    public virtual void EventConfirm() { }

    public virtual void OpenShopTreasure() { }
}
