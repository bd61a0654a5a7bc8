/*
 * Asks a yes/no question during the story tutorial and forwards the answer to ChapterManager. The
 * button labels, the cancel handler and DisableDim2Close are changed for this popup. ClosePopup
 * restores the button keys and handler, so Open must run before ClosePopup.
 */
using UnityEngine;
using Sfs2X.Entities.Data;

public class UIPopupStoryConfirm : UIPopupConfirm
{
    private UILocalize btnOkayLocalize;
    private UILocalize btnCancelLocalize;

    public override void Init(ISFSObject data, object[] bData)
    {
        base.Init(data, bData);
        // Cancel is rerouted here because Init runs before Open.
        btnCancel.functionName = "EventCancel";
    }

    public override void Open()
    {
        base.Open();
        lblTitle.SetText(" ");
        lblText.ProcessString("Tutorial_confirm_message");
        btnOkayLocalize = btnConfirm.transform.Find("Label").GetComponent<UILocalize>();
        btnOkayLocalize.key = "Tutorial_confirm_okay";
        btnCancelLocalize = btnCancel.transform.Find("Label").GetComponent<UILocalize>();
        btnCancelLocalize.key = "Tutorial_confirm_cancel";
        ShowNormalBox();
        // Set true while open, and cleared by either answer before closing.
        UIPopup.Instance.DisableDim2Close = true;
    }

    public override void ClosePopup()
    {
        // Restores the default button keys and cancel handler, so later uses of these buttons show
        // their normal labels and behavior.
        btnOkayLocalize.key = "BtnOkay";
        btnCancelLocalize.key = "BtnCancel";
        btnCancel.functionName = "ClosePopup";
        base.ClosePopup();
    }

    public override void EventConfirm()
    {
        UIPopup.Instance.DisableDim2Close = false;
        if (ChapterManager.Instance != null)
        {
            // SendMessage with DontRequireReceiver is silent if no OnStoryConfirmYes handler
            // exists.
            ChapterManager.Instance.SendMessage("OnStoryConfirmYes", SendMessageOptions.DontRequireReceiver);
        }
        ClosePopup();
    }

    public void EventCancel()
    {
        UIPopup.Instance.DisableDim2Close = false;
        if (ChapterManager.Instance != null)
        {
            ChapterManager.Instance.SendMessage("OnStoryConfirmNo", SendMessageOptions.DontRequireReceiver);
        }
        ClosePopup();
    }
}
