// Confirm box: demote a clan mate to clan elder (DEMOTE_TO_CLAN_ELDER); popupData holds the member (name, userId, league).
using UnityEngine;
using Sfs2X.Entities.Data;

/// <summary>
/// Shows the member's name in the box's text and hides the title, clan name and icon it doesn't
/// use. On yes it asks the server to set the member's role to ELDER. The server's reply arrives by
/// method name at DemoteToClanElderSucceeded or DemoteToClanElderFailed, and either one closes the
/// box.
/// </summary>
public class UIPopupDemoteToClanElder : UIPopupConfirm
{
    public override void Open()
    {
        base.Open();
        // The text label's alreadyPatch flag is set only for English and is cleared again in
        // HandleClosePopupCallback, so it doesn't carry over to the next use of the shared box.
        if (Localization.instance.currentLanguage == "English")
        {
            normalBox.Find("Text").GetComponent<UILabel>().alreadyPatch = true;
        }
        normalBox.Find("Text").GetComponent<UILabel>().text = StringProcessor.GetProcessString("UIPopupConfirm_DemoteToClanElder", new string[] { "name" }, new string[] { popupData.GetUtfString("name") });
        ShowNormalBox();
        HideUnusedObjects();
    }

    public override void EventConfirm()
    {
        SFSConnector.Self.ChangeClanRole(AccountManager.clanId, popupData.GetUtfString("userId"), ClanRole.ELDER, popupData.GetInt("league"), gameObject, "DemoteToClanElderSucceeded", "DemoteToClanElderFailed");
    }

    public void DemoteToClanElderSucceeded(ISFSObject roleData)
    {
        // The local member list is updated from the server's reply, not from popupData.
        Clan.UpdateClanUsers(roleData.GetUtfString("memberId"), roleData.GetInt("memberNewRole"));
        ClosePopup();
    }

    public void DemoteToClanElderFailed(int error)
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
