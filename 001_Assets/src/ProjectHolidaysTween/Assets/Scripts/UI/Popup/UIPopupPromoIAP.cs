/*
 * Shows a one-button success message for a promotional purchase, with the quantity from the init
 * data inserted into the localized text. The popup destroys itself on close and clears UIPopup's
 * reference to it.
 */
using UnityEngine;

public class UIPopupPromoIAP : Popup
{
    public UIButtonMessage btnOK;
    public UILabel text;

    public override void Init(object[] data)
    {
        thisTransform = transform;
        thisTransform.localPosition = new Vector3(15000, -14.37197f, -6.66f);
        btnOK.target = gameObject;
        btnOK.functionName = "ClosePopup";
        // data[1] must be a boxed int. "N0" adds group separators and no decimals, so 1500 shows
        // as "1,500" in an English culture.
        text.text = StringProcessor.GetProcessString("PromotionIAP_Success_Text", new string[] { "quantity" }
                                                                                , new string[] { ((int)data[1]).ToString("N0") });
        Open();
    }
    public override void Open()
    {
        base.Open();
    }
    public override void HandleClosePopupCallback()
    {
        base.HandleClosePopupCallback();
        Destroy(gameObject);
        UIPopup.Instance.popupPromoIAP = null;
    }
}
