/*
 * Confirms handing the clan leader role to the member named in popupData and handles the server
 * reply itself. EventConfirm asks for OWNER for that member with this gameObject as the callback
 * target. On success the local role is set, and the clan castle buttons are refreshed if they are
 * the ones showing; on failure an error fly text is shown. Either reply closes the popup.
 */
using UnityEngine;
using Sfs2X.Entities.Data;

public class UIPopupPromoteToClanLeader : UIPopupConfirm
{
    public override void Open()
    {
        base.Open();
        if (Localization.instance.currentLanguage == "English")
        {
            // The alreadyPatch flag is set for English only and cleared again in
            // HandleClosePopupCallback, so it does not carry over to later popups that use the
            // same Text label.
            normalBox.Find("Text").GetComponent<UILabel>().alreadyPatch = true;
        }
        normalBox.Find("Text").GetComponent<UILabel>().text = StringProcessor.GetProcessString("UIPopupConfirm_PromoteToClanLeader", new string[] { "name" }, new string[] { popupData.GetUtfString("name") });
        ShowNormalBox();
        HideUnusedObjects();
    }

    public override void EventConfirm()
    {
        // The reply methods below are found by name on this gameObject, so renaming them breaks
        // the callback.
        SFSConnector.Self.ChangeClanRole(AccountManager.clanId, popupData.GetUtfString("userId"), ClanRole.OWNER, popupData.GetInt("league"), gameObject, "PromoteToClanLeaderSucceeded", "PromoteToClanLeaderFailed");
    }

    public void PromoteToClanLeaderSucceeded(ISFSObject roleData)
    {
        // Once the target becomes OWNER, the local user's role is set to COLEADER.
        AccountManager.clanRole = ClanRole.COLEADER;
        // Buttons are rebuilt only when the object info panel is showing the clan castle.
        if (UIObjectInfo.Instance != null && UIObjectInfo.Instance.currentObj != null && UIObjectInfo.Instance.currentObj.type == TileObject.Type.CLAN_CASTLE)
        {
            ObjectManager.Instance.clanCastle.SetButtonsInfo();
            UIManager.Instance.ShowButtonsInfo(UIObjectInfo.Instance.currentObj);
        }
        ClosePopup();
    }

    public void PromoteToClanLeaderFailed(int error)
    {
        HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error), Color.red, 0f, 2f, false, 1f, 0f, 0.5f, 0f, true);
        ClosePopup();
    }

    private void HideUnusedObjects()
    {
        lblTitle.gameObject.SetActive(false);
        NGUITools.SetActive(lblClanName.gameObject, false);
        NGUITools.SetActive(clanIcon.gameObject, false);
    }

    public override void HandleClosePopupCallback()
    {
        normalBox.Find("Text").GetComponent<UILabel>().alreadyPatch = false;
        base.HandleClosePopupCallback();
    }
}
