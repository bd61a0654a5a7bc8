/*
 * Confirms copying one village layout over another, with the source and target layouts given to
 * Init. Confirm passes both to the edit-village popup if it exists, and closing destroys this
 * instance.
 */
using UnityEngine;

public class UIPopupReplaceLayout : Popup
{
    public UIButtonMessage btnCancel, btnConfirm;
    public UILocalize lblTitle;
    public StringProcessor lblText;
    private LayoutScreenShotScrip fromLayout;
    private LayoutScreenShotScrip toLayout;

    /// <summary>
    /// This popup never asks for the dim background.
    /// </summary>
    public override bool ShouldShowDim()
    {
        return false;
    }

    public override void Init(object[] data)
    {
        transform.localPosition = new Vector3(17500f, 0f, 0f);
        btnCancel.target = gameObject;
        btnCancel.functionName = "ClosePopup";
        btnConfirm.target = gameObject;
        btnConfirm.functionName = "EventConfirm";
        lblTitle.SetText("UIPopupConfirmCopyLayout_Title");
        lblText.ProcessString("UIPopupConfirmCopyLayout_Content");
        // data[0] is the source layout and data[1] the target; they are cast directly, so the
        // order and types must match.
        fromLayout = (LayoutScreenShotScrip)data[0];
        toLayout = (LayoutScreenShotScrip)data[1];
    }

    void EventConfirm()
    {
        // If no edit-village popup exists, confirm only closes.
        if(UIPopupEditVillage.Instance != null)
        {
            UIPopupEditVillage.Instance.DoCopyLayout(fromLayout, toLayout);
        }
        ClosePopup();
    }

    public override void HandleClosePopupCallback()
    {
        base.HandleClosePopupCallback();
        Destroy(gameObject);
        // UIPopup's reference is cleared after Destroy, so the next request builds a new popup.
        UIPopup.Instance.popupReplaceLayout = null;
    }
}
