/*
 * Asks for confirmation before removing a clan member, using a message that the user may edit.
 * Open fills the text from popupData's name and resets the input and the send guard. EventConfirm
 * sends the kick request once per opening; the success and failure replies go by name to the
 * shared callback handler.
 */
using UnityEngine;

public class UIPopupKickOutClanMember : UIPopupConfirm
{
    /// <summary>
    /// Set on the first confirm and cleared only by Open, so repeated taps send a single request.
    /// </summary>
    public bool isSendingRequest = false;

    public override void Open()
    {
        base.Open();
        UIVariables.AddVar("name", popupData.GetUtfString("name"));
        lblClanName.text = StringProcessor.GetProcessString("UIPopupConfirm_KickoutClanMember", true);
        inputMsg.defaultText = Localization.instance.Get("DefaultText_KickOut", false);
        inputMsg.value = string.Empty;
        ShowClanMsgBox();
        HideUnusedObjects();
        isSendingRequest = false;
    }

    public override void EventConfirm()
    {
        if (isSendingRequest)
        {
            return;
        }

        isSendingRequest = true;

        // Emoji are stripped after trimming; if nothing is left, the localized default text is
        // sent.
        string message = Utils.RemoveEmoji(inputMsg.value.Trim());
        if (string.IsNullOrEmpty(message))
        {
            message = inputMsg.defaultText;
        }

        SFSConnector.Self.KickOutClanMember(AccountManager.clanId, popupData.GetUtfString("userId"), message, popupData.GetInt("league"), SFSExtraCallbackHandler.Instance.gameObject, "KickOutClanMemberSucceeded", "KickOutClanMemberFailed");
    }

    private void HideUnusedObjects()
    {
        NGUITools.SetActive(clanIcon.gameObject, false);
    }
}
