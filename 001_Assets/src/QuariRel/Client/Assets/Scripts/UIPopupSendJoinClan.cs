/*
 * Sends a request to join the clan in Clan.current, with an optional message, after checking
 * whether a request may be sent yet.
 */
using UnityEngine;

public class UIPopupSendJoinClan : UIPopupConfirm
{
    public override void Open()
    {
        base.Open();
        lblClanName.text = popupData.GetUtfString("name");
        inputMsg.defaultText = Localization.instance.Get("DefaultText_RequestJoin");
        inputMsg.value = string.Empty;
        ShowClanMsgBox();
        clanIcon.spriteName = UIClanContent.GetFlagSpriteName(Clan.current.symbol);
    }

    public override void EventConfirm()
    {
        // When allowed, the clan id and server time are recorded before sending and the game is
        // saved; otherwise a wait message is shown. The popup closes in both cases.
        if (ClanCastle.CanSendRequestJoiningClan(Clan.current.id))
        {
            ClanCastle.sentRequestClanIdList.Add(Clan.current.id);
            ClanCastle.requestJoinStartTimeList.Add(SFSConnector.GetCurrentServerTime());
            // An input that is empty after emoji removal falls back to the localized default
            // request text.
            string message = Utils.RemoveEmoji(inputMsg.value);
            if (string.IsNullOrEmpty(message))
            {
                message = inputMsg.defaultText;
            }
            SFSConnector.Self.JoinClan(Clan.current.id, 
                ChatFilter.Exec(message), SFSExtraCallbackHandler.Instance.gameObject, "RequestJoinClanCallback", "RequestJoinClanError");
            Manager.gameData.Save(true, false);
        }
        else
        {
            HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("FlyText_WaitForSendRequestJoinClan"), Color.red, 0f, 2f, false, 1f, 0f, 0.5f, 0f, true);
        }
        
        ClosePopup();
    }
}
